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
            Title,
            Login,
            Webview,
            GVG,
            SOLO,
            Omikuji,
        }

        static string ServerUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? string.Empty;
                return url.EndsWith("/") ? url : url + "/";
            }
        }
    }
}
