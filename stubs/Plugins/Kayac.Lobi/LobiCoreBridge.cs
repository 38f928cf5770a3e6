// Stand-in of the Lobi chat SDK, not the SDK: a call logs itself and does nothing else.
using UnityEngine;

namespace Kayac.Lobi.SDK
{
    public static class LobiCoreBridge
    {
        public static void PrepareExternalId(string encryptedExternalId, string iv, string accountBaseName)
        {
            Debug.Log("[Lobi] PrepareExternalId(" + encryptedExternalId + ", " + iv + ", " + accountBaseName + ")");
        }
    }
}
