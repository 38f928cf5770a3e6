/*
 * Passes the debug-build flag and the configured preference key, URLs and app ID to a static Java
 * bridge class. It then asks that class to fetch the identifiers and answer by sending a message
 * to the manager's GameObject.
 */
using UnityEngine;

namespace Aries.NativeInterfaces
{
    public class DaldatraIdentifierPluginAndroid : MonoBehaviour
    {
        private static AndroidJavaClass brigdeClass = new AndroidJavaClass("jp.co.daldatra.android.aries.idManager.IdManagerUnityBrigde");

        public void Init()
        {
            var config = DaldatraIdentifierConfigManager.GetConfig();

            brigdeClass.CallStatic("initializeApplicationValues", Debug.isDebugBuild, config.GetAndroidPreferenceKey(), config.GetAndroidUUIDInitURL(), config.GetAndroidUUIDRequestURL(), config.GetAppID());

            Debug.Log("Initliazed DaldatraIdentifier");
        }

        public void FetchUUID(DaldatraIdentifierManager targetCallbackManager)
        {
            // run on android
            brigdeClass.CallStatic("fetchUuid", targetCallbackManager.name, "OnSuccessFetchUUID", "OnFailFetchUUID");
        }
    }
}
