// Stand-in of the web view's native plug-in, not the plug-in: a call logs itself. It keeps the
// session id for the pages it loads, and gives the sound settings the pages saved (PlayerPrefs
// "webview.<key>", on when unset).
using UnityEngine;

public static class UniWebViewPlugin
{
    internal static string SessionId { get; private set; }

    public static void InitPlugin(string apiUrl, string webUrl, string domain, bool isDebug, bool disableHardwareAcceleration, string uuid, string notifications, bool isAuSmartPass)
    {
        Debug.Log("[UniWebViewPlugin] InitPlugin(" + apiUrl + ", " + domain + ", debug " + isDebug + ", uuid " + uuid + ")");
    }

    public static string GetUUIDForFox(string uuid) { return uuid; }

    public static void SetSessionId(string sessionId)
    {
        Debug.Log("[UniWebViewPlugin] SetSessionId(" + sessionId + ")");
        SessionId = sessionId;
    }

    public static int GetSoundSettings(string key)
    {
        int value;
        return int.TryParse(PlayerPrefs.GetString("webview." + key, "1"), out value) ? value : 1;
    }

    public static void HideLoadingIndicator() { Debug.Log("[UniWebViewPlugin] HideLoadingIndicator()"); }
}
