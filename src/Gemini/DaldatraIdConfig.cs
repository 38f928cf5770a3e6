/*
 * Supplies the identifier library's settings: an app ID, Android UUID init and request URLs built
 * from one base server address, a keychain access group chosen by package name, and editor debug
 * IDs that defer to the base class.
 */
using System;
using UnityEngine;
using Aries.NativeInterfaces;

namespace Gemini
{
	public class DaldatraIdConfig : AbstractDaldatraIdentifierDefaultConfig
	{
		private const string UuidServer = "http://uuid.example/";
		
		public override string GetAppID()
		{
			return "YOUR_APP_ID";
		}

        public override string GetAndroidUUIDInitURL()
        {
            return UuidServer + "init";
        }

        public override string GetAndroidUUIDRequestURL()
        {
            return UuidServer + "uuid";
        }

        public override string GetKeyChainAccessGroup()
        {
            var apkName = NativeUtilitiesPluginInterface.GetApplicationPackageName();
            // A package name ending in "kk" selects the first access group; every other name,
            // including an empty one, gets the second.
            if (apkName.EndsWith("kk")) 
            {
                return "TEAMID0001.com.example.share";
            }
            return "TEAMID0002.com.example.share";
        }

        public override string GetEditorDebugUUID()
        {
            return base.GetEditorDebugUUID();
        }

        public override string GetEditorDebugTTID()
        {
            return base.GetEditorDebugTTID();
        }
	}
}
