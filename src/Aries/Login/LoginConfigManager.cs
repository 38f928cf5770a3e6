/*
 * Holds the one process-wide login configuration; GetConfig returns null until SetConfig has been
 * called.
 */
using UnityEngine;
using Aries.Login;

namespace Aries.Login
{
    public class LoginConfigManager
    {
        private static ILoginConfig config;

        public static void SetConfig(ILoginConfig _config)
        {
            config = _config;
        }

        public static ILoginConfig GetConfig()
        {
            return config;
        }
    }
}
