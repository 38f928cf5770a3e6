/*
 * Singleton that stores the URL string given to TriggerOpenURL in LaunchSceheme, and restarts the
 * Login scene when a user is already logged in.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Aries.Common;
using Gemini;

namespace Gemini
{
	public class LaunchSchemeReceiver : SingletonMonoBehaviour<LaunchSchemeReceiver>
	{
		public string LaunchSceheme = null;
		void Start()
		{
			
		}

		// Update is called once per frame
		void Update()
		{

		}
		
		/// <summary>
		/// WWWの呼び出しはコルーチンでないと実行できないため、初期化メソッドを作ります
		/// </summary>
		public void Initialize()
		{
			Debug.Log("LaunchSchemeReceiver起動");
		}

		/// <summary>
		/// 起動時に呼ばれるURLをシーンに渡す
		/// </summary>
		public void TriggerOpenURL(string message)
		{
			//UnityにSchemeを送る。
			Debug.Log("TriggerOpenURL: "+message);
			LaunchSceheme=message;
			// Before login the URL simply waits in the field; after login, reloading Login reruns
			// the start-up flow while the URL is still set.
			if(LoginDataStore.Instance.IsLogined){
				Application.LoadLevel(GlobalDefine.ESceneNames.Login.ToString());
			}
		}
	}
}
