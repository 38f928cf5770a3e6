/*
 * Runs sample scenes of the project and checks their visible output and the captured log.
 * StartExampleServer starts the test server and sets EXAMPLE_HOSTS_URL to its address, and Dispose
 * clears that variable before the base cleanup. Scenes that need no server are loaded directly
 * with LoadFirstScene. Several tests drive the UI by sending handler method names as messages
 * instead of clicking.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SamplesTests : Player
    {
        /// <summary>The server stand-in, with the samples' `*.example` hosts pointed at it as the host does.</summary>
        void StartExampleServer()
        {
            // StartServer returns the address the server is bound to, so with the default port 0
            // this is the port actually in use.
            Environment.SetEnvironmentVariable("EXAMPLE_HOSTS_URL", StartServer());
        }

        public override void Dispose()
        {
            // Cleared before base.Dispose, because the base cleanup only resets GAME_SERVER_URL
            // and the next test would otherwise inherit this address.
            Environment.SetEnvironmentVariable("EXAMPLE_HOSTS_URL", null);
            base.Dispose();
        }

        [Fact]
        public void TheIdManagerExampleShowsTheDeviceIds()
        {
            Engine.LoadFirstScene("IdManagerExample");
            Engine.Frame();
            Assert.Equal("UUID : XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX \n TTID : XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX", GameObject.Find("TextUUID").GetComponent<GUIText>().text);
        }

        [Fact]
        public void TheNativeUtilitiesExampleShowsItsCallsOnceTheAlertReplies()
        {
            Engine.LoadFirstScene("NativeUtilitiesExample");
            Engine.Frame();
            // The example asks the native side whether the device is rooted and names the camera
            // and callback. The test sends both callbacks itself, and the text must then end with
            // the two replies.
            Assert.Contains("[android] jp.co.daldatra.android.aries.nativeutilities.NativeUtil.isRooted(\"Main Camera\", \"TestIsRooted\")", Log);
            Engine.Send("Main Camera", "TestIsRooted", "false");
            Engine.Send("Main Camera", "TestShowAlert", "ok");
            var text = GameObject.Find("TestNativeUtilities").GetComponent<GUIText>().text;
            Assert.StartsWith("GetVersionName: \nGetVersionCode: 0\n", text);
            Assert.EndsWith("From Native(isRooted): false\nFrom Native(showAlert): ok\n", text);
        }

        [Fact]
        public void TheLoginExampleRegistersGetsTheStatusAndTheDeck()
        {
            StartExampleServer();
            Engine.LoadFirstScene("LoginExample");
            // LogText is taken once; RunUntil reads its text on every frame after that.
            var log = UnityEngine.Object.FindObjectOfType<LoginExampleScene>().LogText;
            Assert.True(RunUntil(() => log.text.Contains("IsLoggedInUser? : True"), 5f));
            Assert.Contains("ログイン成功!\n", log.text);
            Assert.Contains("sessionId : example-session-0001\n", log.text);
            Assert.Contains("status : NormalUserStatus\n", log.text);
            Engine.Send("LoginExampleScene", "GetDeckButton_OnClicked", null);
            Assert.True(RunUntil(() => log.text.Contains("deckName ... sample deck 1\nuserId ... 10001\n"), 5f));
            // The deck request must carry the session id from the login as a cookie, along with
            // the userId argument.
            Assert.Contains("POST /api/debug/get_user_deck_list_sample cookie PHPSESSID=example-session-0001;", Log);
            Assert.Contains("\"args\":{\"userId\":1}", Log);
        }

        [Fact]
        public void TheSocketTestJoinsSendsToTheServerBroadcastsAndUnicastsThroughTheReflector()
        {
            StartServer();
            Engine.LoadFirstScene("SocketTest");
            Engine.Frame();
            var log = UnityEngine.Object.FindObjectOfType<SocketTestGemini>().LogText;
            // The toggle turns on the dump lines that are checked below.
            Engine.Click("ShowDumpMessageToggle");
            Engine.Send("SocketTestGemini", "JoinButton_OnClicked", null);
            Assert.True(RunUntil(() => log.text.Contains("join! uuid(XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX) / room(1003) / entry_number(1)"), 5f));
            Assert.Contains("[dump_message] joined room 1003 as entry 1\n", log.text);
            Assert.Contains("master is me?(True)", log.text);
            Engine.Send("SocketTestGemini", "SendServerButton_OnClicked", null);
            Assert.True(RunUntil(() => log.text.Contains("XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXXがinitialize_factをしました\n{\"current_time\":"), 5f));
            Engine.Send("SocketTestGemini", "SendBroadcastButton_OnClicked", null);
            Assert.True(RunUntil(() => log.text.Contains("} :by XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX"), 5f));
            Assert.Contains("\"テストキャスト\":\"ぶろーどきゃすと\"", log.text);
            Engine.Send("SocketTestGemini", "SendUnicastButton_OnClicked", null);
            Engine.Frame();
            // Polls the captured log by wall-clock time, up to 5000 ms, without running further
            // frames.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Log.Contains("unicast {") && Log.Contains("\"target_uuid\":\"e1e5e377-a31a-4342-9071-d5a4c286c942\""), 5000));
        }

        [Fact]
        public void TheWebviewSampleShowsItsPageAndHidesItOnClose()
        {
            StartExampleServer();
            Engine.LoadFirstScene("WebviewSample");
            Assert.True(RunUntil(() => Log.Contains("[webview] show"), 5f));
            Assert.Contains("GET /account/", Log);
            Assert.Contains("link uniwebview://close", Log);
            Tap("uniwebview://close");
            Assert.Contains("[webview] hide", Log);
        }

        /// <summary>
        /// A panel counts as loaded when its texture is set; the gallery keeps only the panel in
        /// view loaded.
        /// </summary>
        static bool Loaded(string panel) { return GameObject.Find(panel).GetComponent<UITexture>().mainTexture != null; }

        [Fact]
        public void TheGalleryMovesByArrowAndSwipeKeepingOnlyTheImageInView()
        {
            Engine.LoadFirstScene("ScrollView");
            Assert.True(RunUntil(() => Loaded("center1"), 2f));
            // Pressing and releasing the right arrow moves from center1 to center2. A 200 px swipe
            // to the left then reaches center3, and a 200 px swipe down (y 568 to 368) reaches
            // top3.
            Engine.Send("ScrollViewManager", "OnClickButtonRightDown", null);
            Engine.Send("ScrollViewManager", "OnClickButtonRightUp", null);
            Assert.True(RunUntil(() => Loaded("center2") && !Loaded("center1"), 2f));
            Assert.False(UnityEngine.Object.FindObjectOfType<ScrollViewManager>().arrorBtn.arrorBtnImg[2].activeSelf);
            Engine.Swipe(new Vector2(320f, 568f), new Vector2(120f, 568f));
            Assert.True(RunUntil(() => Loaded("center3") && !Loaded("center2"), 2f));
            Engine.Swipe(new Vector2(320f, 568f), new Vector2(320f, 368f));
            Assert.True(RunUntil(() => Loaded("top3") && !Loaded("center3"), 2f));
            Assert.Equal(new Vector3(-1280f, -1020f, 0f), GameObject.Find("ScrollContents").transform.localPosition);
        }

        [Fact]
        public void TheBossTestPutsTheDownloadedImageOnTheBoss()
        {
            StartExampleServer();
            Engine.LoadFirstScene("BossTest");
            var boss = UnityEngine.Object.FindObjectOfType<BossTest>().BossRoot.GetComponent<Renderer>();
            Assert.True(RunUntil(() => boss.material.mainTexture != null, 5f));
            Assert.Contains("GET /img/solo/Douzanmoto.png", Log);
            Assert.Equal("Douzanmoto", boss.material.mainTexture.name);
        }

        [Fact]
        public void TheSoldierTestCutsTheDownloadedSheetIntoItsFrames()
        {
            // LogIn provides the server for the downloaded sheet. The 64-wide sheet is cut into
            // two 32 by 48 frames, the second starting at x 32, and the first frame is the one
            // shown.
            LogIn();
            Engine.LoadFirstScene("SoldierTest");
            Engine.Frame();
            var job = GameObject.Find("Job");
            var frames = job.GetComponent<FrameOrder>().Sol;
            Assert.Equal(2, frames.Length);
            Assert.Equal(new Rect(32, 0, 32, 48), frames[1].rect);
            Assert.Equal(64, frames[1].texture.width);
            Assert.Same(frames[0], job.GetComponent<SpriteRenderer>().sprite);
        }

        [Fact]
        public void TheTestMotionButtonsPlayTheLancersStates()
        {
            Engine.LoadFirstScene("TestMotion");
            Engine.Frame();
            var lancer = GameObject.Find("Lancer01").GetComponent<Animator>();
            // Each button click switches the lancer's animator state at once, without running a
            // frame.
            Engine.Click("atk");
            Assert.True(lancer.GetCurrentAnimatorStateInfo(0).IsName("front_attack"));
            Engine.Click("down");
            Assert.True(lancer.GetCurrentAnimatorStateInfo(0).IsName("status_down"));
        }
    }
}
