using UnityEngine;
using Kayac.Lobi.SDK;
using Gemini.Structure;
using Boomlagoon.JSON;

namespace Gemini
{
	public class LobiService
	{
	    private const string LOBI_CLIENT_ID_DEVELOPMENT = "YOUR_LOBI_CLIENT_ID_DEVELOPMENT";
	    private const string LOBI_CLIENT_ID_PROFUCTION = "YOUR_LOBI_CLIENT_ID_PRODUCTION";

	    public const string LOBI_DEFAULT_NAME = "サムキン";
		
		private static LobiService instance;
		
		public LobiService ()
		{
		}
		
		public static LobiService Instance {
			get {
				if (instance == null) {
					instance = new LobiService();
				}
				return instance;
			}
		}
		
		public static string GetLobiClientId (bool isDebug) 
		{
			if (isDebug) {
				return LOBI_CLIENT_ID_DEVELOPMENT;
			} else {
				return LOBI_CLIENT_ID_PROFUCTION;
			}
		}
		#if UNITY_IOS || (UNITY_ANDROID && !UNITY_EDITOR)

		public void Setup() {
			Setup(LobiService.GetLobiClientId(false), LobiService.LOBI_DEFAULT_NAME);
		}
		 
        private void Setup(string clientId, string accountBaseName)
        {
			#if UNITY_ANDROID && !UNITY_EDITOR
            AndroidJavaClass lobi = new AndroidJavaClass("jp.co.daldatra.android.lobi.LobiExpandPlugin");
            lobi.CallStatic("Setup",clientId,accountBaseName);
			#endif
        }
		#endif
		
		public void PrepareExId (InitializeChatSdk initChatSdkInfo)
		{
			LobiCoreBridge.PrepareExternalId(initChatSdkInfo.ENCRYPTED_EXTERNAL_ID, initChatSdkInfo.IV,
			                                 initChatSdkInfo.USER_NAME != null ? initChatSdkInfo.USER_NAME : LobiService.LOBI_DEFAULT_NAME);
		}
	}
}
