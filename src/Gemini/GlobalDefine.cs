/*
 * Builds every server address from the GAME_SERVER_URL environment variable, which is read anew on
 * each call and given exactly one trailing slash, so callers join paths without a slash of their
 * own. It also holds scene name enums and fixed app settings.
 */
using System;

namespace Gemini
{
    /// <summary>
    /// Scene names and the game server's addresses; the server is the GAME_SERVER_URL setting.
    /// </summary>
    public static class GlobalDefine
    {
        public enum ESceneNames
        {
            Login,
            Webview,
            GVG,
            SOLO,
            Omikuji,
        }

        public enum EAssetBundleSceneNames
        {
            SingleCampaign,
        }

        public static readonly string HockeyAppID = "YOUR_HOCKEYAPP_ID";

        public static readonly bool IsAuSmartPass = false;

        public static readonly int LtvConvID = 0;

        /// <summary>
        /// Links of these schemes leave the web view for the app that opens them.
        /// </summary>
        public static readonly string[] UrlSchemesToOpen = { "market", "mailto", "tel" };

        static string ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? string.Empty;
                return url.EndsWith("/") ? url : url + "/";
            }
        }

        public static string GetApiServerUrl()
        {
            return ServerUrl.TrimEnd('/');
        }

        public static string GetApiServerDomain()
        {
            return new Uri(ServerUrl).Authority;
        }

        public static string CreateConnectionUrl(string path)
        {
            return ServerUrl + path;
        }

        public static string GetReflectorServerUrl(string roomId)
        {
            return ServerUrl + "socket.io/";
        }

        public static string CreateConnectionReflectorAppLoadBalancer(string path)
        {
            return ServerUrl + path;
        }

        public static string CreateResourceDownloadUrl(string source)
        {
            return ServerUrl + source.TrimStart('/');
        }

        public static bool IsDebugMode()
        {
            return UnityEngine.Debug.isDebugBuild;
        }
    }
}
