using System.Collections.Generic;
using System.IO;
using Aries.Common;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WebviewTests : Player
    {
        /// <summary>
        /// Looked up again on every read, so it is null while no UniWebView exists. RunUntil
        /// conditions therefore test for null first.
        /// </summary>
        static UniWebView WebView { get { return Object.FindObjectOfType<UniWebView>(); } }

        /// <summary>
        /// Expected URLs are built with GlobalDefine.CreateConnectionUrl, not literals, so they
        /// follow whatever base address it builds.
        /// </summary>
        string Page(string path) { return GlobalDefine.CreateConnectionUrl(path); }

        [Fact]
        public void AScheduledUrlIsVisitedInsteadOfTheTopPage()
        {
            LogIn();
            WebviewController.SetVisitSceduleUrl(Page("menu/"));
            Application.LoadLevel("Webview");
            Assert.True(RunUntil(() => WebView != null && WebView.url == Page("menu/"), 2f));
            // The scheduled page must also be fetched with the sample session cookie, as recorded
            // in Log.
            Assert.True(RunUntil(() => Log.Contains("GET /menu/ cookie PHPSESSID=sample-session-0001"), 2f));
        }

        [Fact]
        public void TheHistoryGoesBackThroughPagesAndScenes()
        {
            LogIn();
            // Two pages are pushed, and one step back lands on the first.
            Tap("uniwebview://addhistory?url=" + WWW.EscapeURL(Page("")));
            Tap("uniwebview://addhistory?url=" + WWW.EscapeURL(Page("menu/")));
            Tap("uniwebview://historyback");
            Assert.Equal(Page(""), WebView.url);

            Tap("uniwebview://addhistory?url=" + WWW.EscapeURL(Page("menu/")));
            Tap("uniwebview://addhistory?url=" + WWW.EscapeURL(Page("battle/1")));
            // After battle/1, the top entry is a BlankHistoryInfo. With GVG pushed above it, going
            // back must reach the Webview scene and reload menu/.
            Assert.IsType<BlankHistoryInfo>(HistoryManager.Instance.GetPeek());
            Engine.Scenes["GVG"] = () => { };
            Application.LoadLevel("GVG");
            Engine.Frame();
            HistoryManager.Instance.PushUnitySceneHistory("GVG");
            HistoryManager.Instance.HistoryBack();
            Assert.True(RunUntil(() => WebView != null && WebView.url == Page("menu/"), 2f));
            Assert.Equal("Webview", Application.loadedLevelName);
        }

        [Fact]
        public void EscapeWithNothingToGoBackToQuits()
        {
            // Only the server is started and Login loaded, with no history pushed, so Escape must
            // set QuitRequested.
            StartServer();
            Engine.LoadFirstScene("Login");
            Engine.Frame();
            Engine.Press(KeyCode.Escape);
            Engine.Frame();
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void PageMessagesPlaySounds()
        {
            LogIn();
            Tap("uniwebview://playSound?bgm=1&loop=-1");
            // menu_opened leaves an AudioLowPassFilter in the scene. menu_closed and bgm=-1 remove
            // it and stop the music.
            Tap("uniwebview://playSound?event=menu_opened");
            Assert.Contains("[audio] play \"" + DataPath + "/unity_files/sound/bgm/1.ogg\" loop True", Log);
            Assert.NotNull(Object.FindObjectOfType<AudioLowPassFilter>());
            Tap("uniwebview://playSound?event=menu_closed");
            Tap("uniwebview://playSound?bgm=-1");
            Assert.Null(Object.FindObjectOfType<AudioLowPassFilter>());
            Assert.Contains("[audio] stop", Log);
            Tap("uniwebview://playSound?se=101");
            Tap("uniwebview://playVoice?file=201");
            Assert.Contains("/unity_files/sound/se/101.ogg\" loop False", Log);
            Assert.Contains("/unity_files/sound/voice/201.ogg\" loop False", Log);
        }

        [Fact]
        public void PrefsWrittenByThePageAreReadBackAndRuleTheSound()
        {
            LogIn();
            Tap("uniwebview://writeprefs?bgm=0&nickname=ab");
            Tap("uniwebview://readprefs?keys=bgm,nickname,unset");
            Assert.Contains("trigger('writeprefs', { 'result': true })", Log);
            Assert.Contains("trigger('readprefs', {\"bgm\":\"\\u0030\",\"nickname\":\"\\u0061\\u0062\",\"unset\":\"\"})", Log);

            // Once the saved bgm=0 is applied, a BGM request must log no play line.
            Tap("uniwebview://synchronizesoundconfig");
            Tap("uniwebview://playSound?bgm=1");
            Assert.DoesNotContain("[audio] play", Log);
        }

        [Fact]
        public void TransitionSceneHandsItsParametersToTheSceneItLoads()
        {
            Dictionary<string, string> received = null;
            Engine.Scenes["GVG"] = () => { };
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=GVG&battle_status=2");
            Assert.True(RunUntil(() => Application.loadedLevelName == "GVG", 1f));
            // Parameters from the transition query are kept as strings under ReceivedParameter
            // after GVG loads.
            received = SingletonMonoBehaviour<PersistentDataManager>.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
            Assert.Equal("2", received["battle_status"]);
        }

        [Fact]
        public void ABundleSceneLoadsAfterItsBundlesAndOnceCachedAtOnce()
        {
            Engine.Scenes["Campaign"] = () => { };
            LogIn();
            Directory.CreateDirectory(Path.Combine(DataPath, "unity_files/asset_bundle/Android"));
            File.WriteAllText(Path.Combine(DataPath, "unity_files/asset_bundle/Android/campaign"), "bundle");
            Tap("uniwebview://trasitionscene?scene_name=Campaign&tips=1");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Campaign", 1f));
            Assert.NotNull(AssetLoader.Instance.GetLoadedAssetBundle("common_materials"));

            Application.LoadLevel("Webview");
            Engine.Frame();
            // With common_materials already loaded, the same scene must load within one frame and
            // log no exception.
            AssetLoader.Instance.LoadBundleScene("Campaign", new[] { "common_materials" });
            Engine.Frame();
            Assert.Equal("Campaign", Application.loadedLevelName);
            Assert.DoesNotContain("Exception", Log);
        }

        [Fact]
        public void UpdatingResourcesOrLoggingInAgainReturnsToLogin()
        {
            LogIn();
            Tap("uniwebview://updateresources");
            Assert.Equal("Login", Application.loadedLevelName);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 5f));
            Assert.True(RunUntil(() => WebView != null && WebView.url != null, 1f));
            Tap("login/relogin");
            Assert.Equal("Login", Application.loadedLevelName);

            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 5f));
            Engine.Send("LaunchSchemeReceiver", "TriggerOpenURL", "game://open");
            Engine.Frame();
            Assert.Equal("Login", Application.loadedLevelName);
        }

        [Fact]
        public void ClearingTheCacheRemovesTheResourcesAndQuitsOnTheReply()
        {
            LogIn();
            Tap("uniwebview://clearcachedata");
            // The files and the resourcelist_timestamp pref are gone as soon as the tap returns.
            // Quitting waits for the dialog's close callback.
            Assert.False(File.Exists(Path.Combine(DataPath, "unity_files/sound/bgm/1.ogg")));
            Assert.False(PlayerPrefs.HasKey("resourcelist_timestamp"));
            Engine.Send(Object.FindObjectOfType<NativeDialogViewer>().name, "NativeDialog_OnClosed", "");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void OtherSchemesOpenOutsideTheGame()
        {
            LogIn();
            // A non-uniwebview scheme goes to Application.OpenURL, while vibrate is handled inside
            // the game.
            Tap("market://details?id=game");
            Tap("uniwebview://vibrate");
            Assert.Contains("[Application.OpenURL] market://details?id=game", Log);
            Assert.Contains("[handheld] vibrate", Log);
        }

        [Fact]
        public void TheHostSelectSceneMovesOnToTheWebview()
        {
            LogIn();
            // Only log text written after the tap is searched, so webview loads from LogIn cannot
            // satisfy the check.
            int before = Log.Length;
            Tap("uniwebview://trasitionscene?scene_name=HostSelect");
            Assert.True(RunUntil(() => Log.Substring(before).Contains("[webview] loaded"), 10f));
            Assert.Contains("[scene] HostSelect loaded", Log.Substring(before));
        }
    }
}
