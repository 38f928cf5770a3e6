/*
 * WebviewController hosts a UniWebView page and connects it to native game features. Start
 * subscribes the view's events, registers URL schemes and passes the session ID. It then loads a
 * queued URL, queued HTML, or the default connection URL, in that order of precedence. Queued
 * values are static, so they can be set before the controller exists, and each is used once.
 * Messages from page JavaScript are dispatched by path to history navigation, sound, movie
 * playback, scene changes, cache clearing and a PlayerPrefs store. Results go back to the page as
 * jQuery events through evaluated JavaScript.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Gemini;


using UnityEngine;

using Aries.Common;
using Aries.Http;
using Aries.Login;
using Aries.NativeInterfaces;

using Boomlagoon.JSON;


namespace Gemini
{
/// <summary>
/// Pairs HTML text with the base URL that its relative links resolve against, for the one-shot HTML
/// load in Start.
/// </summary>
public class WebviewVisitSceduleHtml
{
    public string Html;
    public string BaseUrl;

    public WebviewVisitSceduleHtml (string html, string baseUrl)
    {
        Html = html;
        BaseUrl = baseUrl;
    }
}
    
public class WebviewController : MonoBehaviour
{
    //--- field ---

    public GameObject[] UniWebViews;

    public UniWebView webview;

    public GameObject MainCameraObject;
    /// <summary>
    /// Applied when the page reports "menu_opened". It caps the low-pass cutoff at 2000.
    /// </summary>
    private static Action<AudioLowPassFilter> actionForAudioLowPassFilter = filter => filter.cutoffFrequency = 2000;
    /// <summary>
    /// Used as the only button action of the cache-cleared alert. It quits because the alert asks
    /// the user to restart.
    /// </summary>
    private static Action actionForClearCacheData = () => {
        Debug.Log("called quit dialog.");
        Application.Quit();
    };

    private string[] disposeList = 
    new string[]
    {
        "SingleCampaign", "SA_UI",
        "job003", "Stamp", "enemy_zako",
        "chat_flame", "TargetCursorForFriendly",
        "TargetCursorForFriendly_2",
        "Background", "UISprite",
        "def_buff", "buff_atk",
        "EF7_sprite"
    };

    // fieldS for visit trigger webview call
    private static string visitSceduleUrl;
    private static WebviewVisitSceduleHtml visitSceduleHtml;



    //--- Public Method ---
    public static void SetVisitSceduleUrl (string url)
    {
        // If both a URL and HTML are queued, Start uses the URL and leaves the HTML queued for a
        // later controller.
        visitSceduleUrl = url;
    }

    public static void SetVisitSceduleHtml (WebviewVisitSceduleHtml html)
    {
        visitSceduleHtml = html;
    }



    //--- Unity Method ---

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake()
    {
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        Application.targetFrameRate = 60;
        Debug.Log("WebviewController has been instantiated");

        // All handlers subscribe here, before any load below, so the first page's events are
        // caught.
        webview.OnReceivedMessage += UniWebview_OnReceivedMessage;
        webview.OnLoadComplete += UniWebview_OnLoadComplete;
        webview.OnWebViewShouldClose += UniWebview_OnWebViewShouldClose;
        webview.OnEvalJavaScriptFinished += UniWebview_OnEvalJavaScriptFinished;
        webview.InsetsForScreenOreitation += UniWebview_InsetsForScreenOreitation;

    	// The LTV purchase handler is subscribed only when IsAuSmartPass is false.
    	if (!GlobalDefine.IsAuSmartPass) webview.OnSendFoxLTV += UniWebview_OnSendFoxLTV;
    	webview.OnSendCroProPurchase += UniWebview_OnSendCroProPurchase;
        webview.OnLoadBegin += UniWebview_OnLoadBegin;
        
        // Registered schemes are delivered as messages instead of being navigated. The last branch
        // of the message handler opens them outside the app.
        foreach (var urlScheme in GlobalDefine.UrlSchemesToOpen)
        {
            webview.AddUrlScheme(urlScheme);
        }
        
        Uniwebview_SynchronizeSessionId();
        
        // The queued value is cleared after use, so only one Start consumes it.
        if (visitSceduleUrl != null)
        {
        	webview.Load(visitSceduleUrl);
        	visitSceduleUrl = null;
        }
        else if (visitSceduleHtml != null)
        {
        	webview.LoadHTMLString(visitSceduleHtml.Html, visitSceduleHtml.BaseUrl);
        	visitSceduleHtml = null;
        }
        else
        {
            // The default page is the connection root plus the saved resources timestamp as an
            // rtime query parameter.
            webview.Load(GlobalDefine.CreateConnectionUrl(string.Empty) + "?rtime=" + SingletonMonoBehaviour<LoginDataStore>.Instance.GetSavedResourcesTimestamp());
        }
    }

    void UniWebview_OnLoadBegin (UniWebView webView, string loadingUrl)
    {
        // The relogin address is matched with or without a trailing slash. On a match, the view is
        // stopped and hidden, this object is destroyed, and the Login scene loads.
        if (loadingUrl.Equals(GlobalDefine.CreateConnectionUrl("login/relogin")) || loadingUrl.Equals(GlobalDefine.CreateConnectionUrl("login/relogin") + "/"))
        {
            LoginRequest paramater = LoginRequest.CreateDefaultLoginRequest("login/login", APIConfigManager.GetConfig().GetCryptKey());

			webview.Stop();
            webview.Hide();
            Destroy(gameObject);

            Application.LoadLevel(GlobalDefine.ESceneNames.Login.ToString());
        }
        // Recording the URL here lets the reload branch fall back to the last page that began
        // loading.
        webView.url = loadingUrl;
    }


    /// <summary>
    /// JavaScript呼び出し時に呼ばれるコールバックメソッドの実装
    /// 
    /// メソッドをコールバックメソッドにするには、 UniWebview.OnReceivedMessageに
    /// 関数を登録する
    /// 
    /// このスクリプトでいうと、:
    /// webivew.OnReceivedMessage() に UniWebview_OnReceivedMessage()を登録している
    /// 
    /// </summary>
    /// <param name="_webView">_web view.</param>
    /// <param name="message">Message.</param>
    void UniWebview_OnReceivedMessage(UniWebView _webView, UniWebViewMessage message)
    {
        if (string.Equals(message.path, "addhistory"))
        {
            // Pushes the page-supplied URL onto the shared history.
            Debug.Log("OnReceivedMessage:history: JS Interface[" + message.path + "], Url[" + message.args["url"] + "]");
            SingletonMonoBehaviour<HistoryManager>.Instance.PushWebviewHistory(message.args["url"]);
        }
        else if (string.Equals(message.path, "historyback"))
        {
            Debug.Log("OnReceivedMessage:history: " + message.path);
            SingletonMonoBehaviour<HistoryManager>.Instance.HistoryBack();
        }
        else if (string.Equals(message.path, "reload"))
        {
            Debug.Log("OnReceivedMessage:history:reload: " + message.path);

            var peekHistory = SingletonMonoBehaviour<HistoryManager>.Instance.GetPeek();

            // Only an exact WebviewHistoryInfo top entry is replayed, because the type comparison
            // excludes subclasses. Any other case reloads the current URL.
            if (peekHistory != null && peekHistory.GetType() == typeof(WebviewHistoryInfo))
            {
                peekHistory.Go();
            }
            else
            {
                Debug.LogError("History error, nothing peek history");
                Debug.LogError("webview url " + _webView.url);
                _webView.Load (_webView.url);
            }
        }
        else if (string.Equals(message.path, "playSound")) { 
            Debug.Log("OnReceivedMessage:playSound: JS Interface[" + message.path + "], " + CreateOutputParmas(message));

            // Only one of bgm, se or event is handled per message, in that order, and each returns
            // early.
            int bgm = 0;
            if (message.args.ContainsKey("bgm") && int.TryParse(message.args["bgm"], out bgm))
            {
                int volume = -1;
                // The loop argument shares the volume variable. A missing "loop" leaves -1, which
                // plays looped. A value of 0 or an unparsable value plays once. For example, bgm=5
                // with no loop calls PlayBGM("5", true).
                if (message.args.ContainsKey("loop")) int.TryParse(message.args["loop"], out volume);
                // A value of -1 stops the last BGM, but only when one has been played. Otherwise
                // -1 reaches PlayBGM.
                if (bgm == -1 && !string.IsNullOrEmpty(SoundManager.Instance.LastPlayedBackNameOfBGM))
                {
                    SoundManager.Instance.StopBGM(SoundManager.Instance.LastPlayedBackNameOfBGM);
                }
                else
                {
                    SoundManager.Instance.PlayBGM(bgm.ToString(), volume == -1);
                }
                return;
            }

            int se = 0;
            if (message.args.ContainsKey("se") && int.TryParse(message.args["se"], out se))
            {
                SoundManager.Instance.PlaySE(se.ToString());
                return;
            }

            // "menu_opened" adds the low-pass filter and "menu_closed" removes it. Other event
            // names do nothing.
            if (message.args.ContainsKey("event"))
            {
                var eventName = message.args["event"];
                if (eventName.Equals("menu_opened")) {
                    SoundManager.Instance.AttachLowPassFilter(actionForAudioLowPassFilter);
                }
                else if (eventName.Equals("menu_closed")) {
                    SoundManager.Instance.DetachLowPassFilter();
                }
                return;
            }
        }
        
        // Received message for playing voice and sound comes from UniWebView
        else if (string.Equals(message.path, "playVoice"))
        {
            // Files that are not whole numbers are silently ignored.
            int file = 0;
            if ( message.args.ContainsKey("file") &&
                   int.TryParse(message.args["file"], out file))
            {
                Debug.Log("OnReceivedMessage:playVoice: JS Interface[" + message.path + "], file[" + message.args["file"] + "]");
                SoundManager.Instance.PlayVoice(file.ToString());
            }
        }
        else if (string.Equals(message.path, "playMovie"))
        {
            playMovie(message.args);
        }
        else if (string.Equals(message.path, "startBGMPlayer"))
        {
            Debug.Log("OnReceivedMessage:startBGMPlayer: " + message.path);
            // Settings are re-read before resuming, so the latest native values apply.
            SoundConfig.Instance.SynchronizeSettings();
            if (!string.IsNullOrEmpty(SoundManager.Instance.LastPlayedBackNameOfBGM))
            {
                SoundManager.Instance.ResumeBGM(SoundManager.Instance.LastPlayedBackNameOfBGM);
            }
        }
        else if (string.Equals(message.path, "pauseBGMPlayer"))
        {
            Debug.Log("OnReceivedMessage:pauseBGMPlayer: " + message.path);
            SoundConfig.Instance.SynchronizeSettings();
            if (!string.IsNullOrEmpty(SoundManager.Instance.LastPlayedBackNameOfBGM))
            {
                SoundManager.Instance.PauseBGM(SoundManager.Instance.LastPlayedBackNameOfBGM);
            }
        }
        else if (string.Equals(message.path, "trasitionscene"))
        {

            UniWebViewPlugin.HideLoadingIndicator();

            // "scene_name" is required. Without it, only the loading indicator is hidden.
            var sceneName = message.args.ContainsKey("scene_name") ? message.args["scene_name"] : null;
            if (sceneName == null)
            {
                Debug.LogError("scene_name is required parameter");
                return;
            }

            // Stores every message argument under "ReceivedParameter" so the next scene can read
            // them.
            SingletonMonoBehaviour<PersistentDataManager>.Instance.CreateData<Dictionary<string, string>>("ReceivedParameter", message.args);
            Destroy(webview);

            var isNotEnum = true;
            // A name matching a GlobalDefine.ESceneNames member loads as a built-in scene. Any
            // other name loads from an asset bundle along with "common_materials".
            foreach (GlobalDefine.ESceneNames name in Enum.GetValues(typeof(GlobalDefine.ESceneNames)))
            {
                if (sceneName == name.ToString()) 
                {
                    isNotEnum = false;
                    Application.LoadLevel(sceneName);
                    break;
                }
            }
        	if (isNotEnum)
        	{
            	AssetLoader.Instance.LoadBundleScene(sceneName, new string[] { "common_materials" });
        	}
        }
        else if (string.Equals(message.path, "updateresources"))
        {
        	Destroy(this);
        	Application.LoadLevel(GlobalDefine.ESceneNames.Login.ToString());
        }
        else if (string.Equals(message.path, "clearcachedata"))
        {
            clearCacheData();
        }
        else if (string.Equals(message.path, "synchronizesoundconfig"))
        {
            SoundConfig.Instance.SynchronizeSettings();
        }
        else if (string.Equals(message.path, "vibrate"))
        {
            Handheld.Vibrate();
        }
        else if (string.Equals(message.path, "readprefs"))
        {
            // "keys" is comma-separated. Each key is read from "webview." plus the key, and a
            // missing pref yields an empty string. Repeated keys collapse into one entry.
            if ( message.args.Keys.Count == 0 || !message.args.ContainsKey("keys") ) return;
            var keys = message.args["keys"].Split(',');
            if (keys.Length == 0) return;
            var pairs = new Dictionary<string, string>();
            foreach (var key in keys)
            {
                var prefKey = "webview." + key;
                string value = PlayerPrefs.HasKey(prefKey) ? PlayerPrefs.GetString(prefKey) : string.Empty;
                if (pairs.ContainsKey(key)) pairs[key] = value;
                else pairs.Add(key, value);
            }
            if (pairs.Count == 0) return;
            var paramObj = new JSONObject();
            foreach (var pair in pairs)
            {
                // Values are unicode-escaped before going into the JSON object. For keys "a,b",
                // the page receives a 'readprefs' event carrying {a, b}.
                paramObj.Add(pair.Key, new JSONValue(StringUtil.UnicodeEscape(pair.Value)));
            }
            // The "window.jQuery &&" guard skips the trigger when the page has no jQuery.
            _webView.EvaluatingJavaScript(string.Format("window.jQuery && jQuery(document).trigger('readprefs', {0});", paramObj.ToString()));
        }
        else if (string.Equals(message.path, "writeprefs"))
        {
            bool isSuccess = false;
            var args = message.args;
            if (args.Count == 0)
            {
                isSuccess = false;
            }
            else
            {
                // Every argument is stored as a string under the "webview." prefix. An empty
                // argument set reports false.
                foreach (var pair in args)
                {
                    PlayerPrefs.SetString("webview." + pair.Key, pair.Value);
                }
                isSuccess = true;
            }
            // Doubled braces are format escapes, so the page gets { 'result': true } or {
            // 'result': false }.
            _webView.EvaluatingJavaScript(string.Format("window.jQuery && jQuery(document).trigger('writeprefs', {{ 'result': {0} }});", isSuccess.ToString().ToLower()));
        }
    	else if (GlobalDefine.UrlSchemesToOpen.Contains(message.scheme))
    	{
            UniWebViewPlugin.HideLoadingIndicator();
            Application.OpenURL(message.rawMessage);
    	}
    }

    /// <summary>
    /// Web ページの読み込みが終了した場合に呼ばれるコールバックメソッドの実装
    /// 
    /// メソッドをコールバックメソッドにするには、 UniWebview.OnLoadComplete に
    /// 関数を登録する
    /// 
    /// </summary>
    /// <param name="_webView">_web view.</param>
    /// <param name="success">If set to <c>true</c> success.</param>
    /// <param name="errorMessage">Error message.</param>
    void UniWebview_OnLoadComplete(UniWebView _webView, bool success, string errorMessage)
    {

    }

    
    /// <summary>
    /// WebView が閉じられる場合に呼ばれるコールバックメソッドの実装
    /// 
    /// メソッドをコールバックメソッドにするには、 UniWebview.OnWebViewShouldClose
    /// に関数を登録する
    /// 
    /// </summary>
    /// <param name="_webView">web view.</param>
    bool UniWebview_OnWebViewShouldClose(UniWebView _webView)
    {
        // Agrees to close only this controller's own view, and clears the reference so it is not
        // used afterwards.
        if (_webView == webview)
        {
            webview = null;
            return true;
        }
        return false;
    }
    

    /// <summary>
    /// EvaluateScript 関数の結果を取得する場合に呼ばれるコールバックメソッド
    /// の実装
    /// 
    /// メソッドをコールバックメソッドにするには、 
    /// UniWebview.OnEvalJavaScriptFinished
    /// に関数を登録する
    /// 
    /// </summary>
    /// <param name="_webView">web view.</param>
    /// <param name="result">Result.</param>
    void UniWebview_OnEvalJavaScriptFinished(UniWebView _webView, string result)
    {
        Debug.Log("js result: " + result);
    }


    /// <summary>
    /// Zero insets keep the view full-screen in every orientation.
    /// </summary>
    private UniWebViewEdgeInsets InitWebviewInsets()
    {return new UniWebViewEdgeInsets(0, 0, 0, 0);}

    UniWebViewEdgeInsets UniWebview_InsetsForScreenOreitation (UniWebView _webView, UniWebViewOrientation orientation)
    {
        return InitWebviewInsets();
    }

    void UniWebview_OnSendFoxLTV(UniWebView _webView, string message)
    {
        // Expects exactly "sku,price", for example "item01,120". Any other part count is ignored.
        // The price goes through double.Parse, which throws on non-numeric text.
        var vals = message.Split(',');
        if (vals.Length != 2) return;
        var sku = vals[0];
        var price = vals[1];
        FoxPlugin.addParameter("_sku", sku);
        FoxPlugin.addParameter("_price", price);
        FoxPlugin.sendLtv(GlobalDefine.LtvConvID, UniWebViewPlugin.GetUUIDForFox(DaldatraIdentifierManager.Instance().GetUUID()));
        FoxPlugin.sendEventPurchase("purchase", null, null, null, sku, null, double.Parse(price), 1, null);
    }

    void UniWebview_OnSendCroProPurchase(UniWebView _webView, string message)
    {
        // The whole message is parsed as an amount reported in JPY.
        var val = double.Parse(message);
        CroPro.SendPurchase(val, "JPY");
    }

    /// <summary>
    /// Gets the session identifier from login manager, and give it to uniwebview.
    /// </summary>
    void Uniwebview_SynchronizeSessionId()
    {
        UniWebViewPlugin.SetSessionId(LoginManager.Instance().GetSessionId());
    }

    // -----------以下、Private関数-----------
    
    #region Private Method
    
    private string CreateOutputParmas(UniWebViewMessage message)
    {
        // Joins arguments as "k[v], k[v]". The counter check drops the separator after the last
        // entry, so {a:1, b:2} gives "a[1], b[2]".
        string output = string.Empty;
        int i = 0;
        
        foreach (KeyValuePair<string, string> item in message.args)
        {
            if (i == message.args.Count - 1)
            {
                output += item.Key + "[" + item.Value + "]";
            }
            else
            {
                output += item.Key + "[" + item.Value + "], ";
            }
            i++;
        }
        
        return output;
    }

    private void playMovie(Dictionary<string, string> args)
    {
        var filePathKey = "path";
        var fileNameKey = "file";
        // Path and file default to empty strings when absent. An empty resolved path stops here
        // before any object is created.
        string moviePath = SimpleMoviePlayer.GetMoviePath(args.ContainsKey(filePathKey) ? args[filePathKey] : string.Empty, args.ContainsKey(fileNameKey) ? args[fileNameKey] : string.Empty);
        if (string.IsNullOrEmpty(moviePath)) return;
        moviePath = SimpleMoviePlayer.ToAdjustMuteMoviePath(moviePath);
        
        GameObject moviePlayerObject = new GameObject("MoviePlayer - " + args["file"]);
        // The player object survives scene loads so playback is not cut off.
        DontDestroyOnLoad(moviePlayerObject);
        var moviePlayer = moviePlayerObject.AddComponent<SimpleMoviePlayer>();
        moviePlayer.movieName = moviePath;
        moviePlayer.controlMode = FullScreenMovieControlMode.Hidden;
        // On finish, this order reverses the hiding below, optionally loads redirect_path with
        // leading slashes trimmed, and destroys the player.
        moviePlayer.onFinish = () =>
        {
            gameObject.SetActive(true);
            webview.gameObject.SetActive(true);
            webview.Show();
    		if (args.ContainsKey("redirect_path")) webview.Load(GlobalDefine.CreateConnectionUrl(args["redirect_path"].TrimStart('/')));
            Destroy(moviePlayerObject);
        };
        moviePlayer.Play();

        // The view and this object are hidden only after playback starts.
        webview.Hide();
        webview.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
    
    #endregion

    private void clearCacheData ()
    {
        // The saved timestamp and the resources are removed before the alert, so quitting from the
        // alert leaves them cleared.
        SingletonMonoBehaviour<LoginDataStore>.Instance.ClearSavedResourcesTimestamp();
        ResourceManageOperator.RemoveAllResources();
        Debug.Log("remove cache");
        SingletonMonoBehaviour<NativeDialogManager>.Instance.CreateAlert("キャッシュ削除完了", "キャッシュファイルを\n削除しました。\nアプリを再起動してください。", "アプリ終了", actionForClearCacheData);
    }
}
}
