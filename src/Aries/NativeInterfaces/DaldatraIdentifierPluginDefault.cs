/*
 * Completes a fetch immediately with the configured editor debug UUID and TTID, joined by a comma
 * into the format that OnSuccessFetchUUID splits. Init does nothing.
 */
using UnityEngine;

namespace Aries.NativeInterfaces
{
    public class DaldatraIdentifierPluginDefault
    {
        private DaldatraIdentifierManager callbackManager;

        public void Init()
        {
            // NOP
        }

        public void FetchUUID(DaldatraIdentifierManager targetGameObject)
        {
            var config = DaldatraIdentifierConfigManager.GetConfig();

            // set default callbackGameObject
            this.callbackManager = targetGameObject;

            // If either debug value contains a comma, the manager's split shifts the parts, so
            // ttid receives the wrong text.
            this.callbackManager.OnSuccessFetchUUID(config.GetEditorDebugUUID() + "," + config.GetEditorDebugTTID());
            Debug.Log("Daldatra ID Manager FetchUUID ... ");
        }
    }
}
