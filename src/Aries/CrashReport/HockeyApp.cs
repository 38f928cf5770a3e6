// Stand-in of the crash-report SDK binding, not the SDK: a call logs itself and does nothing else.
using UnityEngine;

namespace Aries.CrashReport
{
    public class HockeyApp
    {
        private string appId;
        private string uuid;

        public static HockeyApp Instance(string appId, string uuid)
        {
            return new HockeyApp { appId = appId, uuid = uuid };
        }

        public void StartCrashManager()
        {
            Debug.Log("[HockeyApp] StartCrashManager(" + appId + ", " + uuid + ")");
        }
    }
}
