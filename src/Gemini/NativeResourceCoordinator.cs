/*
 * Offers one static setup entry point that takes a JSON string, a connection URL and a local cache
 * directory path.
 */
using UnityEngine;


namespace Gemini
{
    public class NativeResourceCoordinator
    {
        // jsonString, connectionUrl, cacheDirPath はUnity→Nativeに渡す値
        public static void SetupMap(string jsonString, string connectionUrl, string localCacheDirPath)
        {
        }
    }
}
