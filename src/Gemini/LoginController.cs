using UnityEngine;
using Aries.NativeInterfaces;
using Gemini;
using Aries.Login;

/* ログイン情報設定クラス */

namespace Gemini
{
	/// <summary>
	/// Start-up scene flow: configures services, logs in, downloads resources if needed, optionally
	/// plays the opening movie, then loads the web view scene.
	/// </summary>
	public class LoginController : MonoBehaviour
	{
		public ResourceUIController resourceUIController;
		
		private ResourceManageOperator resourceManageOperator;
		private RootChecker rootChecker;

		void Awake()
		{
			LaunchSchemeReceiver.Instance.Initialize();
			SoundManager.Instance.SetupAudioListener();

			// Called in Awake so the configuration below is set before Start runs.
			UnityEngine.Profiler.enabled = false;
		}

		void Start()
		{
			UnityEngine.Application.targetFrameRate = 60;
			MemoryWarningObserver.Instance.StartObserve();

			Aries.Http.APIConfigManager.SetConfig(new GeminiAPIConfig());
			Aries.NativeInterfaces.DaldatraIdentifierConfigManager.SetConfig(new DaldatraIdConfig());
			Aries.Login.LoginConfigManager.SetConfig(new LoginConfig());
			Aries.FileManager.FileManagerConfigManager.SetConfig(new FileManagerConfig());

			NativeConfigureManager.SetApiServerUrl(GlobalDefine.GetApiServerUrl());

			// The root check answers asynchronously through a native callback to this object's
			// name, so the name must stay "RootChecker".
			rootChecker = new GameObject("RootChecker").AddComponent<RootChecker>();
			rootChecker.CheckIsRootUser();
			// The name matters: ResourceUIController finds this operator by name, so it must exist
			// before ResourceManagerInit is called.
			resourceManageOperator = new GameObject("ResourceManageOperator").AddComponent<ResourceManageOperator>();
			resourceManageOperator.transform.parent = gameObject.transform;
			resourceManageOperator.AddOnFinishAction(ResourceManager_OnFinish);
			resourceUIController.ResourceManagerInit();

			// Login is requested only after every config above is registered, since the request
			// uses the API crypt key.
			RequestLoginRegister();
			HistoryManager.Instance.PushUnitySceneHistory(Application.loadedLevelName);
		}

		private void LoginSuccessCallback(GeminiLoginResponse obj)
		{
			if (obj.succeeded)
			{	
				// ログインデータ格納
				LoginManager.Instance().SetSessionId(obj.sessionId);
				NativeConfigureManager.SetUuid(DaldatraIdentifierManager.Instance().GetUUID());
				NativeConfigureManager.StartPaymentObserve();
				var hockeyApp = Aries.CrashReport.HockeyApp.Instance(GlobalDefine.HockeyAppID, DaldatraIdentifierManager.Instance().GetUUID());
				hockeyApp.StartCrashManager();

				LoginDataStore.Instance.SetupLoginData(obj.responseString);
				UniWebViewPlugin.InitPlugin(GlobalDefine.GetApiServerUrl(),
				                            GlobalDefine.GetApiServerUrl(),
				                            GlobalDefine.GetApiServerDomain(),
				                            GlobalDefine.IsDebugMode(),
				                            !LoginDataStore.Instance.IsHardwareAcceleration,
				                            DaldatraIdentifierManager.Instance().GetUUID(),
				                            LoginDataStore.Instance.NotificationInfoes,
				                            GlobalDefine.IsAuSmartPass);
				if (!GlobalDefine.IsAuSmartPass)
				{
					FoxPlugin.sendConversion("default", UniWebViewPlugin.GetUUIDForFox(DaldatraIdentifierManager.Instance().GetUUID()));
					FoxPlugin.sendStartSession();
				}
				CroPro.SendEvent();
				CroPro.SendConfig(LoginDataStore.Instance.Uid);
				
				#if UNITY_IOS || (UNITY_ANDROID && !UNITY_EDITOR)
				LobiService.Instance.Setup();
				#endif
				SoundConfig.Instance.SynchronizeSettings();

				if (LoginDataStore.Instance.InitalizeChatSdkInfo != null)
				{
					LobiService.Instance.PrepareExId(LoginDataStore.Instance.InitalizeChatSdkInfo);
				}
				
				// When no update is needed the finish handlers run directly, so the flow always
				// ends in ResourceManager_OnFinish.
				if (LoginDataStore.Instance.IsNeedUpdateResources())
				{
					resourceUIController.StartResourceUI();
					resourceManageOperator.SetResourceList(LoginDataStore.Instance.ResourceInfoes);
					resourceManageOperator.StartDownloadProceccess();
				}
				else
				{
					resourceManageOperator.CallFinishHandlers();
				}
			}
		}	
		
		private void LoginErrorCallback(LoginConnectionError obj)
		{
			// Every login failure offers a dialog whose retry restarts the whole login request.
			NativeDialogManager.Instance.CreateDefaultNetworkConnectionErrorDialog(true, () => RequestLoginRegister());
		}

		void Update()
		{
			if(UnityEngine.Input.GetKeyDown(KeyCode.Escape))
			{
				HistoryManager.Instance.HistoryBack();
			}
		}

		private void ResourceManager_OnFinish()
		{
			SoundManager.Instance.RegisterCatalog(LoginDataStore.Instance.ResourceInfoes);
			SoundMapper.Reset();
			SoundAttribute.Reset();
			// The timestamp is saved only after a completed download, before the movie plays.
			if (!LoginDataStore.Instance.IsNeedUpdateResources())
			{
				transitionWebviewScene();
			}
			else
			{
				LoginDataStore.Instance.UpdateSavedResourcesTimestamp();
				var opMovieObj = new GameObject("OpeningMoviePlayer");
				GameObject.DontDestroyOnLoad(opMovieObj);
				var moviePlayer = opMovieObj.AddComponent<SimpleMoviePlayer>();
				// An empty path means no playable movie, so the scene changes at once.
				var moviePath = SimpleMoviePlayer.GetMoviePath(string.Empty, "op.mp4");
				moviePath = SimpleMoviePlayer.ToAdjustMuteMoviePath(moviePath);
				// oggファイルが無い場合は次のシーンに移行する
				if (string.IsNullOrEmpty(moviePath))
				{
					transitionWebviewScene();
					return;
				}

				moviePlayer.movieName = moviePath;
				moviePlayer.onFinish = () => {
					transitionWebviewScene();
				};
				moviePlayer.Play();
			}
		}

		private void RequestLoginRegister()
		{
			LoginManager.Instance().RequestLoginRegister(
				() => LoginAPI.CreateConnection<LoginRequest, GeminiLoginResponse>(
					GlobalDefine.CreateConnectionUrl("login/register"),
					LoginRequest.CreateDefaultLoginRequest("login/register", Aries.Http.APIConfigManager.GetConfig().GetCryptKey()),
					LoginSuccessCallback,
					LoginErrorCallback),
				LoginErrorCallback);
		}
		
		void transitionWebviewScene()
		{
			Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString());
		}
		public void WebviewButton_OnClicked()
		{
			Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString());
		}
		
		public void SoloButton_OnClicked()
		{
			Application.LoadLevel (GlobalDefine.ESceneNames.SOLO.ToString() );
		}

		public void GvgButton_OnClicked()
		{
			Application.LoadLevel (GlobalDefine.ESceneNames.GVG.ToString() );
		}

	}
}
