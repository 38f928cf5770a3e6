// Stand-in of the UniWebView browser (the game's fork), not a browser: Load really GETs the page
// with the session cookie, raises OnLoadBegin and OnLoadComplete and prints the page's links. The
// host's `tap URL` delivers a link of a registered scheme as OnReceivedMessage and loads any other;
// EvaluatingJavaScript prints the script. The fork's native events arrive by `send`.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public enum UniWebViewOrientation { }

public struct UniWebViewEdgeInsets
{
    public int top;
    public int left;
    public int bottom;
    public int right;

    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight)
    {
        top = aTop;
        left = aLeft;
        bottom = aBottom;
        right = aRight;
    }
}

public struct UniWebViewMessage
{
    public string rawMessage;
    public string scheme;
    public string path;
    public Dictionary<string, string> args;

    public UniWebViewMessage(string rawMessage)
    {
        this.rawMessage = rawMessage;
        var schemeEnd = rawMessage.IndexOf("://", StringComparison.Ordinal);
        scheme = rawMessage.Substring(0, schemeEnd);
        var rest = rawMessage.Substring(schemeEnd + 3);
        var query = rest.IndexOf('?');
        path = WWW.UnEscapeURL((query < 0 ? rest : rest.Substring(0, query)).TrimEnd('/'));
        args = new Dictionary<string, string>();
        if (query < 0) return;
        foreach (var pair in rest.Substring(query + 1).Split('&'))
        {
            if (pair.Length == 0) continue;
            var eq = pair.IndexOf('=');
            var key = WWW.UnEscapeURL(eq < 0 ? pair : pair.Substring(0, eq));
            args[key] = eq < 0 ? "" : WWW.UnEscapeURL(pair.Substring(eq + 1));
        }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
    public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
    public delegate UniWebViewEdgeInsets InsetsForScreenOrientationDelegate(UniWebView webView, UniWebViewOrientation orientation);
    public delegate void NativeMessageDelegate(UniWebView webView, string message);

    public event LoadBeginDelegate OnLoadBegin;
    public event LoadCompleteDelegate OnLoadComplete;
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
    public event WebViewShouldCloseDelegate OnWebViewShouldClose;
    public event InsetsForScreenOrientationDelegate InsetsForScreenOreitation;
    public event NativeMessageDelegate OnSendFoxLTV;
    public event NativeMessageDelegate OnSendCroProPurchase;

    readonly List<string> schemes = new List<string> { "uniwebview" };
    bool shown = true;

    public string url { get; set; }
    public bool loadOnStart { get; set; }
    public bool autoShowWhenLoadComplete { get; set; }

    List<string> links = new List<string>();

    public void AddUrlScheme(string scheme)
    {
        if (!schemes.Contains(scheme)) schemes.Add(scheme);
    }

    void Start()
    {
        if (loadOnStart) Load(url);
    }

    public void Load(string aUrl) { StartCoroutine(load(aUrl)); }

    IEnumerator load(string aUrl)
    {
        if (OnLoadBegin != null) OnLoadBegin(this, aUrl);
        if (this == null) yield break;
        url = aUrl;
        var headers = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(UniWebViewPlugin.SessionId)) headers["Cookie"] = "PHPSESSID=" + UniWebViewPlugin.SessionId;
        var www = new WWW(aUrl, null, headers);
        yield return www;
        ShowPage(www.error == null ? www.text : "");
        Debug.Log("[webview] loaded " + aUrl + (www.error == null ? "" : " failed: " + www.error) + PageLinks());
        if (autoShowWhenLoadComplete) Show();
        if (OnLoadComplete != null) OnLoadComplete(this, www.error == null, www.error);
    }

    public void LoadHTMLString(string htmlString, string baseUrl)
    {
        url = baseUrl;
        ShowPage(htmlString);
        Debug.Log("[webview] shows html of " + baseUrl + PageLinks());
        if (autoShowWhenLoadComplete) Show();
        if (OnLoadComplete != null) OnLoadComplete(this, true, null);
    }

    void ShowPage(string html)
    {
        links = Regex.Matches(html, "href\\s*=\\s*[\"']([^\"']*)[\"']").Cast<Match>().Select(m => m.Groups[1].Value.Replace("&amp;", "&")).ToList();
    }

    string PageLinks() { return string.Concat(links.Select(link => "\n  link " + link)); }

    public void Stop() { Debug.Log("[webview] stop"); }

    public void Show()
    {
        shown = true;
        Debug.Log("[webview] show");
    }

    public void Hide()
    {
        shown = false;
        Debug.Log("[webview] hide");
    }

    public void EvaluatingJavaScript(string javaScript)
    {
        Debug.Log("[webview] js " + javaScript);
        if (OnEvalJavaScriptFinished != null) OnEvalJavaScriptFinished(this, "");
    }

    /// <summary>The page follows a link: a registered scheme reaches the scripts, another URL loads.</summary>
    public void Tap(string link)
    {
        var absolute = url != null && !link.Contains("://") ? new Uri(new Uri(url), link).ToString() : link;
        var scheme = absolute.Substring(0, Math.Max(0, absolute.IndexOf("://", StringComparison.Ordinal)));
        if (schemes.Contains(scheme))
        {
            if (OnReceivedMessage != null) OnReceivedMessage(this, new UniWebViewMessage(absolute));
        }
        else
        {
            Load(absolute);
        }
    }

    void SendFoxLTV(string message)
    {
        if (OnSendFoxLTV != null) OnSendFoxLTV(this, message);
    }

    void SendCroProPurchase(string message)
    {
        if (OnSendCroProPurchase != null) OnSendCroProPurchase(this, message);
    }

    protected override string StandInView() { return "web view " + url + (shown ? "" : " (hidden)"); }
}
