/*
 * Holds the one process-wide API configuration and supplies a default implementation. GetConfig
 * returns null until SetConfig runs, and URLConnection reads the User-Agent through it for every
 * request.
 */
using Aries.Http;
using UnityEngine;

namespace Aries.Http
{
    public class APIConfigManager
    {
        private static IAPIConfig config;

        public static void SetConfig(IAPIConfig _config)
        {
            config = _config;
        }

        public static IAPIConfig GetConfig()
        {
            return config;
        }
    }

    public class APIDefaultConfig : IAPIConfig
    {
        public virtual string GetCryptKey()
        {
            return "YOUR_CRYPT_KEY__";
        }

        public virtual string GetUserAgent()
        {
            string platform = SystemInfo.operatingSystem;
            string deviceModel = SystemInfo.deviceModel;
            // With deviceModel D and operatingSystem S this yields "UnityRequest (D S)".
            return "UnityRequest" + " (" + deviceModel + " " + platform + ")";
        }
    }
}
