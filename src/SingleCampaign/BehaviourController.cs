/*
 * Runs one multiplayer campaign battle scene. Start fetches the battle state over REST (main_view)
 * and stores the models in UsoloDataStore. It then opens a socket client whose room is keyed by
 * the battle data id. Server facts for joins, initialization, attacks, waves, chat and
 * shared-storage changes then update the store and the view managers. A tick timer drives SP
 * regeneration and auto skills, and on the master client it also drives enemy and CPU-player
 * attack requests. battleStageStatus moves InInitialize → InBattle → BattleFinish → InInitialize
 * once per wave and gates which requests may be sent. Pause, disconnect and forced reload all
 * close the socket and request main_view again, which rebuilds the connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Gemini;
using UnityEngine;
using Aries.Common;
using Boomlagoon.JSON;
using SingleCampaign.Structure;

namespace SingleCampaign
{
    /// <summary>
    /// Main controller for the single campaign
    /// </summary>
    public class BehaviourController : MonoBehaviour
    {
        /// <summary>
        /// Constant value representing namespace when connecting with WebSocket
        /// </summary>
        public const string SOCKET_CLIENT_NAMESPACE = "/march";
        /// <summary>
        /// Reference second for forcefully updating screen
        /// </summary>
        public const float AUTO_RELOAD_SECOND = 15;
        /// <summary>
        /// Event issued when the enemy target counts are changed
        /// The handler does not have an argument, the data can be obtained from TargetEnemyInfo
        /// </summary>
        public event System.Action OnChangedEnemyTargetCounts;
        /// <summary>
        /// Issued only when the battle is forcibly reloaded. It is never called during normal play
        /// </summary>
        public event System.Action OnForceReload;

        /// <summary>
        /// Value indicating battle stage status
        /// </summary>
        public enum EStageStatus
        {
            /// <summary>
            /// Initialization timing
            /// </summary>
            InInitialize,
            /// <summary>
            /// In battle
            /// </summary>
            InBattle,
            /// <summary>
            /// End timing
            /// </summary>
            BattleFinish
        }
        /// <summary>
        /// Scene references assigned from outside. Battle facts, timer ticks and error handlers
        /// call into these without null checks, so they must be set before Start runs.
        /// </summary>
        public ViewManager UsoloViewManager;
        public SamkinAttackManager SamkinAttackManager;
		public ChatViewManager ChatViewManager;
        /// <summary>
        /// Start overwrites this with a freshly added EventTimer component, so any value assigned
        /// in the Inspector is discarded.
        /// </summary>
        public EventTimer timer;

        /// <summary>
        /// If this is unassigned when Start finds transition parameters, it is looked up by the
        /// object name "loading_tips_text".
        /// </summary>
        public LoadingTipsText TipText;

        /// <summary>
        /// The client currently bound to SOCKET_CLIENT_NAMESPACE. onReceived_MainViewAction
        /// replaces it, and close sets it to null.
        /// </summary>
        private SocketClient socketClient;
        /// <summary>
        /// Records which client instance already carries the battle-fact listeners. A new
        /// socketClient gets them on its first self initialize_fact.
        /// </summary>
        private SocketClient listeningSocketClient;
		/// <summary>
		/// Created in Start and shared by both SendAsynchronousRestApi overloads.
		/// </summary>
		private WWWClient restClient;

        /// <summary>
        /// Set once a main_view result has been applied. Start sends a new main_view request only
        /// while this is false.
        /// </summary>
        private bool mainViewCompleted = false;
        /// <summary>
        /// Set by the LoadAndCacheBundles callback. initializeFact polls it before touching the UI.
        /// </summary>
        private bool isLoadedAssetBundlesOnMemory = false;
        /// <summary>
        /// Gates the attack, finalize and initialize-wave emits. See EmitFinalizeWave and
        /// EmitInitializeWave for the transitions.
        /// </summary>
        private EStageStatus battleStageStatus = EStageStatus.InInitialize;
        /// <summary>
        /// Lets OnDestroy skip closing the socket and releasing bundles while the application is
        /// quitting.
        /// </summary>
        private bool isApplicationQuit = false;
        /// <summary>
        /// Start sets this true and only a self initialize_fact clears it. The delayed reload in
        /// OnTrigger_Disconnect checks it to decide whether recovery already happened.
        /// </summary>
        private bool isDisconnected = false;
        /// <summary>
        /// Start sets this false and updateLimitTime sets it true once server time passes the
        /// battle limit; nothing else in this class clears it.
        /// </summary>
        private bool isReachedToTimeLimit = false;
        /// <summary>
        /// The multi-touch setting captured in Start, restored in OnDestroy.
        /// </summary>
        private bool defaultMultiTouchValue = false;
        /// <summary>
        /// Blocks continue prompts and forced reloads. When the app resumes, it sends the player to
        /// the result page instead of reloading.
        /// </summary>
        private bool isResigned = false;
        /// <summary>
        /// Set from outside. initializeFact only reads it to decide whether to refresh the exp and
        /// money displays.
        /// </summary>
        private bool isInBattle = false;
        /// <summary>
        /// Set when another member's initialize_fact arrives during a Samkin attack, in which case
        /// that member's view update is skipped.
        /// </summary>
        private bool isNewMember = false;

		/// <summary>
		/// Stays -1 until a main_view arrives. ForceReload treats -1 as "no battle known" and
		/// escapes to the top page.
		/// </summary>
		private int ongoingBattleDataId;
		/// <summary>
		/// Id of the wave this client is playing. Attack facts for any other wave trigger a forced
		/// reload, and the master client sends this id in finalize_wave.
		/// </summary>
		private int ongoingWaveDataId;

        public bool IsInBattle {
            get { return isInBattle; }
            set { isInBattle = value; }
        }

        public bool IsNewMember {
            get { return isNewMember; }
            set { isNewMember = value; }
        }

        public bool IsReachedToTimeLimit {
            get { return isReachedToTimeLimit; }
        }

        /// <summary>
        /// The main_view request started on resume or by forceReload, kept so a later pause or
        /// reload can stop it first.
        /// </summary>
        private Coroutine retryCoroutine;
        /// <summary>
        /// The watchBattleStart timeout. A self initialize_fact or a new main_view stops it.
        /// </summary>
        private Coroutine watchCoroutine;
        
        /// <summary>
        /// Dictionary to store the parameters received when transitioning to the game scene
        /// Due to various WebSocket and server circumstances it will happen many times, but
        /// reference of client memory will become impossible unless it disappears each time of screen operation with parameters at transition.
        /// So put it in the control of Controller and make it possible to refer it many times.
        /// </summary>
        private Dictionary<string, string> transitionReceivedParameter;

        /// <summary>
        /// Bundles cached in Start and disposed by releaseBundles. Both loops use this same list,
        /// so loading and releasing stay paired.
        /// </summary>
        private string[] singlecampaign_asset_list = new string[] 
        {
            "singlecampaign_overlay_animations",
            "singlecampaign_samkin_attack_effect",
            "singlecampaign_samkin_attack_start_avatar_air",
            "singlecampaign_obtain_effect",
            "singlecampaign_big_effects",
            "singlecampaign_image_pack",
            "singlecampaign_info_panel",
        };

        /// <summary>
        /// Writes the local TargetEnemyInfo, serialized with ToString, into the room's shared
        /// storage under "enemy_target", using the battle data id as the room id. Other clients
        /// receive it in OnTrigger_ChangeStorageInRoom_EnemyTarget. MainViewInfo, TargetEnemyInfo
        /// and socketClient are used unchecked and must all exist.
        /// </summary>
        void sendSynchronizeEnemyTargetData ()
        {
            socketClient.SetSharedStorage(
                UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id.ToString(),
                "enemy_target",
                UsoloDataStore.Instance.GetModel<TargetEnemyInfo>().ToString());
        }

        /// <summary>
        /// Publishes {"is_during": bool} under "during_samkin_attack". In this class it is called
        /// only on the master client, from the Samkin attack completion and abort handlers and from
        /// EmitSamkinAttackFire. Receivers hide the block popup when the value is false.
        /// </summary>
        void sendSynchronizeDuringSamkinAttack (bool isDuring)
        {
            var obj = new JSONObject();
            obj.Add("is_during", new JSONValue(isDuring));
            socketClient.SetSharedStorage(
                UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id.ToString(),
                "during_samkin_attack",
                obj.ToString());
        }

        /// <summary>
        /// Only the master client publishes obtained items. The write is silently dropped when the
        /// items, the battle, a non-zero battle id or the socket is missing.
        /// </summary>
        void sendSynchronizeObtainedItems (ObtainedItems obtainedItems)
        {
            if (!MasterClientObserver.Instance.IsMasterClient) {
                return;
            }
            if (obtainedItems == null) {
                return;
            }
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null || mainViewInfo.battle == null || mainViewInfo.battle.usolo_battle_data_id == 0) {
                return;
            }
            if (socketClient == null) {
                return;
            }
            socketClient.SetSharedStorage(mainViewInfo.battle.usolo_battle_data_id.ToString(), "obtained_items", obtainedItems.ToString());
        }

        /// <summary>
        /// Callback handed to ActiveEnemiesInfo.WorkEmemies from the tick handler. Example: battle
        /// 5 with enemies 11 and 12 gives
        /// "usolo_api/enemy_attack_fact?usolo_battle_data_id=5&amp;usolo_battle_enemy_data_id[]=11&amp;usolo_battle_enemy_data_id[]=12".
        /// An empty array, or any stage other than InBattle, sends nothing.
        /// </summary>
        void emitEnemyAttackFact (EnemyInfo[] targetEnemies)
        {
            if (targetEnemies.Length <= 0) {
                return;
            }
            if (battleStageStatus != EStageStatus.InBattle) {
                return;
            }
            var enemyParameters = new List<string>();
            foreach (var enemy in targetEnemies) {
                enemyParameters.Add("usolo_battle_enemy_data_id[]=" + enemy.usolo_battle_enemy_data_id);
            }
            var url = string.Format("usolo_api/enemy_attack_fact?usolo_battle_data_id={0}&{1}",
                UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id,
                string.Join("&", enemyParameters.ToArray()));
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
        }

        /// <summary>
        /// Same pattern as emitEnemyAttackFact, for the CPU-controlled members passed by
        /// WorkAutoPlayers. Each member id becomes a repeated usolo_battle_user_data_id[] parameter
        /// on friends_cpu_attack_fact.
        /// </summary>
        void emitAutoPlayerAttackFact (MemberInfo[] targetMembers)
        {
            if (targetMembers.Length <= 0) {
                return;
            }
            if (battleStageStatus != EStageStatus.InBattle) {
                return;
            }
            var memberParameters = new List<string>();
            foreach (var member in targetMembers) {
                memberParameters.Add("usolo_battle_user_data_id[]=" + member.usolo_battle_user_data_id);
            }
            var url = string.Format("usolo_api/friends_cpu_attack_fact?usolo_battle_data_id={0}&{1}",
                UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id,
                string.Join("&", memberParameters.ToArray()));
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
        }

        /// <summary>
        /// Keeps the existing ActiveMembersInfo object when there is one and only swaps its uuid
        /// list, so other state on it is preserved. The master client is then taken from the same
        /// join message.
        /// </summary>
        void updateJoinMembersInfo (RoomJoinInfo joinInfo)
        {
            if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>() != null) {
                UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().active_member_uuids = joinInfo.active_member_uuids;
            } else {
                UsoloDataStore.Instance.SetModel<ActiveMembersInfo>(new ActiveMembersInfo(joinInfo.active_member_uuids));
            }
            MasterClientObserver.Instance.ChangeMasterClient(joinInfo.master_client_uuid);
        }

        /// <summary>
        /// Runs on every tick. It needs CurrentBattleInfo plus both initialize models, which exist
        /// only after server time has been synchronized. Example: limit − start = 300 s and limit −
        /// now = 90 s gives UpdateTimer(300 s, 90 s). Once the remaining time is negative, failure
        /// is applied only when no Samkin attack is running and the stage is not finished.
        /// Otherwise the flag stays set and the check repeats on the next tick.
        /// </summary>
        void updateLimitTime ()
        {
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (battle == null) {
                return;
            }
            if (UsoloDataStore.Instance.GetModel<InitializeFactInfo>() == null || UsoloDataStore.Instance.GetModel<InitializeTimeInfo>() == null) {
                return;
            }
            TimeSpan totalTime = battle.limit_time - battle.start_time;
            TimeSpan remainingTime = battle.limit_time - timer.GetServerCurrentTime();
            if (remainingTime.TotalSeconds < 0) {
                isReachedToTimeLimit = true;
                if (!SamkinAttackManager.IsAttackOngoing && !UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage) {
                    UsoloViewManager.QuestFailureApply();
                    timer.StopTickTimer();
                }
            } else {
                UsoloViewManager.UpdateTimer(totalTime, remainingTime);
            }
        }

        /// <summary>
        /// Clears every model in UsoloDataStore before closing the socket. Callers that still need
        /// MainViewInfo must read it first, as ReconnectPopup_OnReconnect and OnApplicationPause
        /// do.
        /// </summary>
        void close ()
        {
            UsoloDataStore.Instance.Clear();
            if (socketClient != null) {
                socketClient.Close();
                socketClient = null;
            }
            SocketManager.Instance.ReleaseSocketClient(SOCKET_CLIENT_NAMESPACE);
        }

        void releaseBundles ()
        {
            foreach (var bundleName in singlecampaign_asset_list) {
                AssetLoader.Instance.DisposeLoadedAsset(bundleName);
            }
        }

        /// <summary>
        /// Socket clients use this as their unique user id, so it reads MainViewInfo unchecked and
        /// must not run before main_view is stored.
        /// </summary>
        string reflectorUniqueUserIdCreateFunc ()
        {
            return UsoloDataStore.Instance.GetModel<MainViewInfo>().user.uuid;
        }

        /// <summary>
        /// Resets the per-scene initialize counters before Start and before any initialize_fact can
        /// increment them.
        /// </summary>
        void Awake ()
        {
            UsoloDataStore.Instance.InitializeBattleCount = 0;
            UsoloDataStore.Instance.ClearInitializeWaveCount();
        }

        /// <summary>
        /// Prepares device, sound and state, creates the timer, subscribes to managers and starts
        /// caching bundles. It then either reuses a MainViewInfo already in the store or requests
        /// main_view with the persisted transition parameters.
        /// </summary>
        void Start ()
        {
			
			Screen.fullScreen = true;
			Application.targetFrameRate = 30;
            defaultMultiTouchValue = Input.multiTouchEnabled;
            Input.multiTouchEnabled = false;
            SoundManager.Instance.Enabled = true;
            isReachedToTimeLimit = false;
            // Treated as disconnected until the first self initialize_fact confirms the room is
            // live.
            isDisconnected = true;
            isApplicationQuit = false;
            mainViewCompleted = false;
            isResigned = false;
            ongoingBattleDataId = -1;
            ongoingWaveDataId = -1;

            battleStageStatus = EStageStatus.InInitialize;
            // The timer is created here, before any handler that stops or starts it can run.
            timer = gameObject.AddComponent<EventTimer>();
            timer.OnTick += EventTimer_OnTick;
            restClient = new WWWClient();
            MasterClientObserver.Instance.OnChangedMasterClientToSelf += OnChangedMasterClientToSelf;
            
            SamkinAttackManager.OnCompleted += SamkinAttackManager_OnCompleted;
            SamkinAttackManager.OnAbort += SamkinAttackManager_OnAbort;

            isLoadedAssetBundlesOnMemory = false;
            
            StampManager.Instance.Controller = this;
            
            DisconnectPopupManager.Instance.OnReconnect += ReconnectPopup_OnReconnect;

            AssetLoader.Instance.DisposeLoadedAsset(Application.loadedLevelName.ToLower());
            // Bundles load asynchronously. The flag lets initializeFact wait, and stamps are only
            // set once their assets are present.
            AssetLoader.Instance.LoadAndCacheBundles(singlecampaign_asset_list , 
                (obj) => {
                    isLoadedAssetBundlesOnMemory = true;
                    StampManager.Instance.SetStamps();
                }
            );

            var data = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            // A MainViewInfo already in the store skips the REST round trip and goes straight to
            // opening the socket.
            if (data != null) {
                onReceived_MainViewAction();
                return;
            }

            // When an error occurs in child controller and returns with transition, mainViewCompleted will be turned back to false.
            // And, we are not guaranteed to have old MainViewInfo tentatively in UsoloDataStore. (In case it is included, it may be, but it is possible that it is likely to be an improper progress)
            // For that kind of reasons, we look at !mainViewCompleted here.
            if (!mainViewCompleted) {
                // Example: parameters {usolo_battle_data_id=5, tips=..., scene_name=...} produce
                // "usolo_api/main_view?usolo_battle_data_id=5". With no persisted parameters the
                // query string is empty.
                var receivedParameterListForRequest = new List<string>();
                var receivedParameters = PersistentDataManager.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
                if (receivedParameters != null) {
                    foreach (var pair in receivedParameters) {
                        Debug.Log(string.Concat("pair " , pair.Key , " / ", pair.Value));
                        // If tips parameter is optionally passed, display it after the display of loading indicator is completed
                        if (pair.Key == "scene_name" || pair.Key == "tips") {
                            continue;
                        }
                        receivedParameterListForRequest.Add(pair.Key + "=" + pair.Value);
                    }
                }
                var url = "usolo_api/main_view?" + string.Join("&", receivedParameterListForRequest.ToArray());
                // Display tips text when the loading indicator is visible
                if (receivedParameters != null) {
                    if (TipText == null) {
                        TipText = GameObject.Find("loading_tips_text").GetComponent<LoadingTipsText>();
                    }
                    if (receivedParameters.ContainsKey("tips")) {
                        Debug.Log("tipsある");
                        Debug.Log(receivedParameters["tips"]);
                        TipText.SetTips(receivedParameters["tips"]);
                    } else {
                        Debug.Log("tipsない");
                        TipText.SetTips(string.Empty);
                    }
                    // The parameters are kept on the controller and removed from persistent
                    // storage. ReconnectPopup_OnReconnect can recreate them for the next scene
                    // load.
                    transitionReceivedParameter = receivedParameters;
                    PersistentDataManager.Instance.Destroy("ReceivedParameter");
                }
                Debug.Log("mainViewRequestUrl ... /" + url);
				// OnReceived_MainView stores the models and then opens the socket through
				// onReceived_MainViewAction.
				StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), OnReceived_MainView));
            }
        }

        void Update ()
        {
        }

        void OnApplicationQuit()
        {
            isApplicationQuit = true;
        }

        /// <summary>
        /// Input and sound settings are restored even when quitting. The socket and bundles are
        /// released only on a normal scene teardown.
        /// </summary>
        void OnDestroy ()
        {
            Input.multiTouchEnabled = defaultMultiTouchValue;
            SoundManager.Instance.Enabled = true;

            StopAllCoroutines();
			if (isApplicationQuit) {
				return;
			}
            close();
            releaseBundles();
        }

        /// <summary>
        /// The method that is called when moving to another application during the game and when returning from it
        /// </summary>
        /// <param name="pauseStatus">True when moving to another application, false when returning to the game</param>
        void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("OnApplicationPause: " + pauseStatus);
            if (pauseStatus) {
                // Because I do not want to transition to the initialization phase immediately after returning to the app
                if (retryCoroutine != null) {
                    StopCoroutine(retryCoroutine);
                    retryCoroutine = null;
                }
				var info = UsoloDataStore.Instance.GetModel<MainViewInfo>();
				int? usoloBattleDataId = null;
				if (info != null) {
					usoloBattleDataId = info.battle.usolo_battle_data_id;
				} else if (PlayerPrefs.HasKey("usolo_battle_data_id")) {
					usoloBattleDataId = PlayerPrefs.GetInt("usolo_battle_data_id");
				} else {
                    Debug.LogError("MainViewInfo Model is null");
					emergencyEscape();
					return;
				}
				// Saved before close, because close clears the store and resume has only
				// PlayerPrefs to go on.
				PlayerPrefs.SetInt("usolo_battle_data_id", (int)usoloBattleDataId);

				int? usoloBattleUserId = null;
				if (info != null) {
					usoloBattleUserId = info.user.usolo_battle_user_data_id;
				} else if (PlayerPrefs.HasKey("usolo_battle_user_data_id")) {
					usoloBattleUserId = PlayerPrefs.GetInt("usolo_battle_user_data_id");
				}
				if (usoloBattleUserId != null) {
					PlayerPrefs.SetInt("usolo_battle_user_data_id", (int)usoloBattleUserId);
				}

                // The suspend popup stays up until a self initialize_fact hides it after
                // reconnecting.
                close();
                timer.StopTickTimer();
                StopAllCoroutines();
                SuspendPopupManager.Instance.Show();
            } else {
                if (!PlayerPrefs.HasKey("usolo_battle_data_id")) {
					emergencyEscape();
                    return;
                }
                // A resigned player goes to the result page as a loss (result=2), using the user
                // id saved at pause time.
                if (isResigned && PlayerPrefs.HasKey("usolo_battle_user_data_id")) {
                    TransitionResultWebPage(PlayerPrefs.GetInt("usolo_battle_user_data_id"), false);
                    return;
                }
                var url = GlobalDefine.CreateConnectionUrl("usolo_api/main_view?usolo_battle_data_id=" + PlayerPrefs.GetInt("usolo_battle_data_id").ToString());
                // Kept in retryCoroutine so another pause or a forceReload can cancel this
                // request.
                retryCoroutine = StartCoroutine(SendAsynchronousRestApi(url, OnReceived_MainView));
            }
        }

        /// <summary>
        /// Handler for the socket's "connect" event. It joins the room named by the battle data id,
        /// and the server answers with OnRoomJoinMe.
        /// </summary>
        void OnTrigger_ReadyNetwork(string response)
        {
            socketClient.Join(UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id.ToString());
        }

        /// <summary>
        /// Handler of event sent from network management object when communication with reflector server is cut
        /// </summary>
        /// <param name="response">always null</param>
        void OnTrigger_Disconnect(string response)
        {
            DisconnectPopupManager.Instance.Show();
            timer.StopTickTimer();
            isDisconnected = true;

            CoroutineUtil.InvokeWaitDelay(this, AUTO_RELOAD_SECOND, () => {
                if (!isDisconnected) {
                    return;
                }
				var info = UsoloDataStore.Instance.GetModel<MainViewInfo>();
				if (info == null) {
					emergencyEscape();
					return;
				}
				var url = "usolo_api/main_view?usolo_battle_data_id=" + info.battle.usolo_battle_data_id;
                StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), OnReceived_MainView));
            });
        }

        /// <summary>
        /// Handles the server's response to a wave finalization. When a wave model is held, the
        /// message is ignored unless it matches ongoingWaveDataId and that wave is already marked
        /// finished. It then clears enemies, merges member, battle and effect results, and moves
        /// the wave's acquirable drops into the battle totals. If the stage is not finished, it
        /// starts the next wave.
        /// </summary>
        void OnTrigger_FinalizeWave (string uuid, JSONObject response)
        {
            if (response == null) {
                return;
            }
            var data = new FinalizeWaveInfo(response);
            if (data == null) {
                return;
            }

            CurrentWaveInfo currentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
            if (currentWaveInfo != null) {
                // If the wave ID is different from the holding WaveInfo, it will not update BattleInfo
                    if (ongoingWaveDataId != currentWaveInfo.usolo_battle_wave_data_id) {
                    return;
                }
                if (ongoingWaveDataId == currentWaveInfo.usolo_battle_wave_data_id && !currentWaveInfo.is_finish_wave) {
                    return;
                }
            }

            // Captured once and used for both the enemy cleanup and the final decision to request
            // the next wave.
            CurrentBattleInfo currentBattleInfo = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();

            // If the stage has already been cleared and finalize_wave is sent, an error will not occur.
            if (currentBattleInfo != null && !currentBattleInfo.is_finish_stage) {
                UsoloViewManager.CleanEnemies();
                UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().ClearEnemy();
            }

			if (data.members != null && data.members.Length > 0) {
                UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(data.members);
			}

            if (data.battle != null) {
                UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().Merge(data.battle);
                UsoloViewManager.UpdateMoney();
                UsoloViewManager.UpdateExp();
            }

            // End-of-wave effects can change member HP, so member status is refreshed after they
            // are applied.
            if (data.effects != null && data.effects.Length > 0) {
                UsoloViewManager.ApplyEndRearWaveEffect(new List<EffectInfo>(data.effects));
                // For the skill that cures the party after the final damage subsided
                UsoloViewManager.UpdateMemberStatus();
            }

            // Calculate the get object, add to Stage information, and View update
            if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>() != null &&
                UsoloDataStore.Instance.GetModel<CurrentBattleInfo>() != null &&
                UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts != null &&
               UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts.Count != 0) {
                // The wave's drop counts are added to the battle totals and then cleared. A second
                // finalize for the same wave therefore adds nothing more.
                UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().AddObtainedDropObjectCounts(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts);
                UsoloViewManager.NotifyChangeDropObjectCounts();
                UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts.Clear();
            }

            if (currentBattleInfo != null && !currentBattleInfo.is_finish_stage) {
                // EmitInitializeWave acts only in BattleFinish, which EmitFinalizeWave set on this
                // client.
                EmitInitializeWave();
            }
        }

        /// <summary>
        /// Another client changed the room's "enemy_target" storage. The value arrives with escaped
        /// quotes, which are turned back into plain quotes before parsing. If it does not parse,
        /// the existing (or a new empty) TargetEnemyInfo is stored unchanged. Listeners of
        /// OnChangedEnemyTargetCounts are notified in both cases.
        /// </summary>
        void OnTrigger_ChangeStorageInRoom_EnemyTarget (string uuid, JSONObject response)
        {
            Debug.Log("OnTrigger_ChangeStorageInRoom [response] : " + response.ToString());
            var value = string.Empty;
            if (!string.IsNullOrEmpty(response.GetString("value"))) {
                value = response.GetString("value")
                    .Replace("\\\"", "\"")
                    .Replace("\\\"", "\"");
            }
            var obj = JSONObject.Parse(value);
            var targetEnemyInfo = UsoloDataStore.Instance.GetModel<TargetEnemyInfo>();
            if (targetEnemyInfo == null) {
                targetEnemyInfo = new TargetEnemyInfo();
            }
            if (obj != null) {
                targetEnemyInfo.Update(obj);
            }
            UsoloDataStore.Instance.SetModel<TargetEnemyInfo>(targetEnemyInfo);
            onChangedEnemyTargetCounts();
        }

        /// <summary>
        /// A value of true means a Samkin attack is in progress and is ignored. False or a missing
        /// flag hides the block popup if it is showing.
        /// </summary>
        void OnTrigger_ChangeStorageInRoom_DuringSamkinAttack (string uuid, JSONObject response)
        {
            Debug.Log("OnTrigger_ChangeStorageInRoom [response] : " + response.ToString());
            var value = string.Empty;
            if (!string.IsNullOrEmpty(response.GetString("value"))) {
                value = response.GetString("value")
                    .Replace("\\\"", "\"")
                    .Replace("\\\"", "\"");
            }
            var obj = JSONObject.Parse(value);
            bool isDuring = false;
            if (obj.ContainsKey("is_during")) {
                isDuring = obj.GetBoolean("is_during");
            }
            // If you receive it during the breakthrough, it does not perform any processing.
            if (isDuring) {
                return;
            } else {
                if (UsoloViewManager.SABlockPopUp.activeSelf) {
                    Debug.Log("__________ロックタイム中断");
                    UsoloViewManager.SABlockPopUp.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The envelope's value is unescaped twice before parsing, and only a parsed object updates
        /// the drop counts shown in the view.
        /// </summary>
        void OnTrigger_ChangeStorageInRoom_ObtainedItems (string uuid, JSONObject response)
        {
            if (response == null) {
                return;
            }
            var roomSharedStorageEnvelope = new RoomSharedStorageEnvelope(response);
            if (string.IsNullOrEmpty(roomSharedStorageEnvelope.value)) {
                return;
            }
            var jsonObject = JSONObject.Parse(StringUtil.UnescapeJson(StringUtil.UnescapeJson(roomSharedStorageEnvelope.value)));
            if (jsonObject == null) {
                return;
            }
            UsoloViewManager.UpdateDropObjectCounts(new ObtainedItems(jsonObject));
        }

        /// <summary>
        /// Event transmitted from reflector server
        /// JSON that came to "response:chat_fact" when posting of chat is from user
        /// </summary>
        /// <param name="fromUuid">uuid of Json transmitter</param>
        /// <param name="response">Chat message object that came in JSONObject</param>
        void OnTrigger_PostChatMessage(string fromUuid, JSONObject response)
        {
            var membersInfo = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            var self = membersInfo.me;
            foreach (var responseData in response) {
                var usoloDataId = responseData.Key;
                var memberChatPair = responseData.Value.Obj;
                var message = WWW.UnEscapeURL(memberChatPair.GetString("message"));
                var bUsoloDataId = -1.0d;
                if (usoloDataId == null || message == null || !double.TryParse(usoloDataId, out bUsoloDataId)) {
                    Debug.LogError("invalid chat post response: " + response.ToString());
                    continue;
                }
                if (membersInfo.HasMember(bUsoloDataId)) {
                    var targetMember = membersInfo.full_players[bUsoloDataId];
                    ChatViewManager.ApplyPostedMessage(targetMember, message);
                    if (memberChatPair.GetBoolean("is_record_log")) {
                        UsoloViewManager.SendChatMessage(message, targetMember);
                    }
                }
            }
        }

        /// <summary>
        /// Event transmitted from reflector server when attacked by enemy
        /// Update UI etc. based on JSON that came to reflector server "response:enemy_attack_fact"
        /// </summary>
        /// <param name="fromUuid">uuid of user who sent JSON</param>
        /// <param name="response">JSONObject holding result of attacking from enemy</param>
		void OnTrigger_EnemyAttackFact (string fromUuid, JSONObject response)
        {
            // HP and gauge of every player are copied before any fact is applied, so
            // decorationByPlayerStatsTransition can compare before and after.
            var currentPlayersStates = new Dictionary<double, MemberInfo>();
            foreach (var i in UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players.Values) {
                var state = new MemberInfo((JSONObject)null);
                state.hp = i.hp;
                state.uattack_gage = i.uattack_gage;
                currentPlayersStates.Add(i.usolo_battle_user_data_id, state);
            }

            var abnormallyExitOcurred = false;
            AttackFactContainer.EachParseAttackContainer(response,
                (enemyFact) => {
                    // Facts that arrive outside InBattle are not applied. This is the only case
                    // where the callback returns false.
                    if (battleStageStatus != EStageStatus.InBattle) {
                        return false;
                    }
                // Skipping of reserved payload that occurs when Controller restart is not called due to transition etc.
                    if (!UsoloDataStore.Instance.GetModel<UsoloSequenceRevisionChecker>().IsValidSequence(enemyFact.id)) {
                        return true;
                    }

                    // A fact for a different wave means this client is out of step. The flag makes
                    // the controller reload the battle once the loop ends.
                    if (ongoingWaveDataId != enemyFact.wave.usolo_battle_wave_data_id) {
                        abnormallyExitOcurred = true;
                        return true;
                    }
                    // The sequence id advances only for facts that pass both checks, so skipped
                    // facts do not move it.
                    UsoloDataStore.Instance.GetModel<UsoloSequenceRevisionChecker>().UpdateSequenceId(enemyFact.id);

                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(enemyFact.members);
                    UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().UpdateEnemiesInfo(enemyFact.enemies);
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().current_combo = enemyFact.combo;

                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().buff_damage = enemyFact.buff_damage;
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().UpdateIsFinishStage(enemyFact.is_finish_stage);
                    UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().UpdateIsFinishWave(enemyFact.is_finish_wave);
                    UsoloViewManager.EnemyAttackApply(enemyFact);
                    UsoloViewManager.UpdateMemberStatus();
                    AbnormalStatusManager.Instance.UpdateSkillFactInfo(enemyFact);
                // Once the wave or stage is finished, the timer stops so no further enemy or auto
                // attacks are sent.
                if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave
                    || UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage) {
                        timer.StopTickTimer();
                        return true;
                    }

                // On a normal (non-rare) wave, losing all own HP asks the server for continue
                // info, unless a continue dialog is already open or the player has resigned.
                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.hp <= 0
                    && !UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_rare
                    && !UsoloViewManager.IsShowingContinueDialog()
                    && !isResigned) {
                    EmitContinueInfo();
                    timer.StopTickTimer();
                }
                return true;
            },
            (missJsonObj) => {
                    var enemy = new EnemyInfo(missJsonObj);
                    UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().UpdateEnemiesInfo(new EnemyInfo[] { enemy });
                    UsoloViewManager.EnemyMissApply(enemy.usolo_battle_enemy_data_id);
            });

            if (abnormallyExitOcurred) {
                ForceReload(ongoingBattleDataId);
                return;
            }

            decorationByPlayerStatsTransition(currentPlayersStates);
            // On rare waves a dead player is respawned locally instead of being offered a
            // continue. When everyone is dead, the master client drops the wave's pending drops
            // and finalizes the wave.
            if (MasterClientObserver.Instance.IsMasterClient
             && UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.hp <= 0
             && UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_rare) {
                UsoloViewManager.ApplyRareDeadRespawn();
                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().IsDeadAll()) {
                    if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts != null) {
                        UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts.Clear();
                    }
                    timer.StopTickTimer();
                    EmitFinalizeWave();
                }
            }
        }

        /// <summary>
        /// Event sent from server when skill: UseSkillsInfo is transmitted by own user or other players
        /// Update UI etc. based on JSON that came to "response:skill_attack_fact" of reflector server
        /// </summary>
        /// <param name="fromUuid">uuid of the user who used the skill</param>
        /// <param name="response">JSONobject holding the result of the skill being used</param>
        void OnTrigger_SkillAttackFact(string fromUuid, JSONObject response)
        {
            var currentPlayersStates = new Dictionary<double, MemberInfo>();
            foreach (var i in UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players.Values) {
                var state = new MemberInfo((JSONObject)null);
                state.hp = i.hp;
                state.uattack_gage = i.uattack_gage;
                currentPlayersStates.Add(i.usolo_battle_user_data_id, state);
            }

            var abnormallyExitOcurred = false;
            AttackFactContainer.EachParseAttackContainer(response,
                (attackFact) => {
                    // Skipping of reserved payload that occurs when Controller restart is not called due to transition etc.
                    if (!UsoloDataStore.Instance.GetModel<UsoloSequenceRevisionChecker>().IsValidSequence(attackFact.id)) {
                        return true;
                    }

                    if (ongoingWaveDataId != attackFact.wave.usolo_battle_wave_data_id) {
                        abnormallyExitOcurred = true;
                        return true;
                    }
                    if (attackFact.use_skill != null && attackFact.use_skill.usolo_battle_user_data_id != 0) {
                        var obj = new JSONObject();
                        obj.Add("usolo_battle_user_data_id", new JSONValue(attackFact.use_skill.usolo_battle_user_data_id));
                        obj.Add("uattack_gage", new JSONValue(attackFact.use_skill.uattack_gage));
                        MemberInfo skillInitiatedMember = new MemberInfo(obj);
                        if (attackFact.members == null || attackFact.members.Length == 0) {
                            // Basically not the case, just in case
                            attackFact.members = new MemberInfo[] { skillInitiatedMember };
                        } else {
                            // It is assumed that it is included
                            var searchedIndex = Array.FindIndex(attackFact.members, 
                                (member) => {
                                    return member.usolo_battle_user_data_id == skillInitiatedMember.usolo_battle_user_data_id;
                                });
                            if (searchedIndex != -1) {
                                attackFact.members[searchedIndex].uattack_gage = skillInitiatedMember.uattack_gage;
                            } else {
                                // Not expected to happen, since the member should be included
                                var fromList = new List<MemberInfo>(attackFact.members);
                                fromList.Add(skillInitiatedMember);
                                attackFact.members = fromList.ToArray();
                            }
                        }
                    }
                    // The sequence id is recorded only after the wave check passes, as in the
                    // enemy path.
                    UsoloDataStore.Instance.GetModel<UsoloSequenceRevisionChecker>().UpdateSequenceId(attackFact.id);
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(attackFact.members);
                    UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().UpdateEnemiesInfo(attackFact.enemies);
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().current_combo = attackFact.combo;
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().buff_damage = attackFact.buff_damage;
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().UpdateIsFinishStage(attackFact.is_finish_stage);
                    UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().UpdateIsFinishWave(attackFact.is_finish_wave);
                    // The per-user status refresh covers only the member who used the skill.
                    if (attackFact.use_skill != null && attackFact.use_skill.usolo_battle_user_data_id != 0) {
                        UsoloViewManager.UpdateMemberStatus(attackFact.use_skill.usolo_battle_user_data_id);
                    }
                    Debug.Log("attackFact uskill_mst_id: " + attackFact.uskill_mst_id);
                    UsoloViewManager.AttackApply(fromUuid, attackFact);
                    AbnormalStatusManager.Instance.UpdateSkillFactInfo(attackFact);
                if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave
                    || UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage) {
                        timer.StopTickTimer();
                        return true;
                    }

                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.hp <= 0
                    && !UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_rare
                    && !UsoloViewManager.IsShowingContinueDialog()
                    && !isResigned) {
                    EmitContinueInfo();
                    timer.StopTickTimer();
                }
                return true;
            },
            (missJson) => {
                    var memberInfo = new MemberInfo(missJson);
                    var missInfo = new MissAttackInfo(missJson);
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(new MemberInfo[] { memberInfo });
                    string cause = missInfo.cause;
                    UsoloViewManager.MissAttackApply(memberInfo.usolo_battle_user_data_id, cause);
                    UsoloViewManager.UpdateMemberStatus();
                });

            if (abnormallyExitOcurred) {
                ForceReload(ongoingBattleDataId);
                return;
            }

            decorationByPlayerStatsTransition(currentPlayersStates);
            if (MasterClientObserver.Instance.IsMasterClient
             && UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.hp <= 0
             && UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_rare) {
                UsoloViewManager.ApplyRareDeadRespawn();
                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().IsDeadAll()) {
                    if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts != null) {
                        UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableDropObjectCounts.Clear();
                    }
                    timer.StopTickTimer();
                    EmitFinalizeWave();
                }
            }
        }

        /// <summary>
        /// Event sent from server when participating in breakthrough
        /// Listen to reflector server "response:samkin_attack_join"
        /// </summary>
        /// <param name="response">JSONobject holding the result that you participated in the breakthrough</param>
        void OnTrigger_SamkinAttackJoin(string fromUuid, JSONObject response)
        {
            SamkinAttackManager.Join(new SamkinAttackJoinInfo(response));
        }

        /// <summary>
        /// Event that receives all breakthrough damage generated Factor fact by players who participated in breakthrough
        /// Listen to reflector server "response:samkin_attack_fire"
        /// </summary>
        /// <param name="response">JSONObject that holds result of damage during breakthrough</param>
        void OnTrigger_SamkinAttackFire(string fromUuid, JSONObject response)
        {
            SamkinAttackManager.Fire(new SamkinAttackFireInfo(response));
        }

        /// <summary>
        /// Event sent from server
        /// Receive NextWaveFact of regular_rare round transition after clear
        /// Listen to reflector server "response:initialize_wave_fact"
        /// </summary>
        /// <param name="response">JSONObject holding the next wave's information</param>
        void OnTrigger_InitializeWaveFact(string fromUuid, JSONObject response)
        {
            var data = new InitializeWaveInfo(response);

            var hasBoss = false;
            foreach (var wave in data.enemies) {
                if (wave.is_boss) {
                    hasBoss = true;
                    break;
                }
            }
            float waitTime = hasBoss ? 5.0f : 3.0f;
            CoroutineUtil.InvokeWaitDelay( this , waitTime, () => {
                battleStageStatus = EStageStatus.InBattle;
            });
            UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(data.members);
            UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().Merge(data.battle);

            UsoloDataStore.Instance.SetModel<ActiveEnemiesInfo>(new ActiveEnemiesInfo(data.enemies));
            UsoloDataStore.Instance.SetModel<CurrentWaveInfo>(new CurrentWaveInfo(data.wave, false, data.enemies));
            
            UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().UpdateAcquirableVirtualMoneyMax(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableVirtualMoneyMax);
            UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().UpdateAcquirableExpMax(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableExpMax);
            
            // Number of times waveFact received per terminal
            UsoloDataStore.Instance.InclimentInitializeWaveCount(data.wave.usolo_battle_wave_data_id);

            ongoingWaveDataId = data.wave.usolo_battle_wave_data_id;
            
            if (SamkinAttackManager.IsAttackOngoing) {
                SamkinAttackManager.Abort();
            }

            UsoloViewManager.InitializeNewWave();
            timer.StartTickTimer();
        }

        /// <summary>
        /// Event sent from the server when the own user first sees the screen (FromNetwork user first sees the screen)
        /// Listen to reflector server "response:initialize_fact"
        /// </summary>
        /// <param name="response">JSONObject holding InitializeFactInfo required for Battle</param>
		void OnTrigger_InitializeFact (string fromUuid, JSONObject response)
		{
            StartCoroutine(initializeFact(fromUuid, response));
		}

        /// <summary>
        /// Handles both this player's own initialization and another member's arrival. Enemies,
        /// members and the InitializeFactInfo are always replaced. For a self message it also syncs
        /// server time and, the first time while InInitialize, builds the views, starts the timer,
        /// adds the battle listeners and schedules InBattle. For another member it only updates
        /// that member's view.
        /// </summary>
        IEnumerator initializeFact (string fromUuid, JSONObject response)
        {
            // Wait until the asset load is complete and the status can be reflected in the UI
            while (!isLoadedAssetBundlesOnMemory) {
                yield return null;
            }

            Debug.Log("OnTrigger_InitializeFact: " + fromUuid);

            InitializeFactInfo initializeFact = new InitializeFactInfo(response);
            var activeEnemies = new ActiveEnemiesInfo(initializeFact.enemies);
            var activeMembers = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            // The master client may not receive join_result, so the members may not exist yet.
            if (activeMembers == null) {
                Debug.LogError("join_resultを受け取らないまま、iniliaze_factが呼び出されているかも？");
                activeMembers = new ActiveMembersInfo(new string[] {});
            }
            // The existing members object is emptied and refilled, rather than replaced, so
            // subscriptions on it survive.
            activeMembers.ClearActiveMembers();
            activeMembers.UpdateMembersInfo(initializeFact.members);
            // Guaranteed existence <= content fetch
            UsoloDataStore.Instance.SetModel<ActiveMembersInfo>(activeMembers);
            UsoloDataStore.Instance.SetModel<InitializeFactInfo>(initializeFact);
            UsoloDataStore.Instance.SetModel<ActiveEnemiesInfo>(activeEnemies);
			
			Debug.Log("active me " + UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.name);

			// A message counts as self only when its sender uuid equals the stored user's uuid.
			// Without MainViewInfo it never counts as self.
			bool isSelfInitialization = UsoloDataStore.Instance.GetModel<MainViewInfo>() != null ? fromUuid == UsoloDataStore.Instance.GetModel<MainViewInfo>().user.uuid : false;
			
			var storedCurrentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
			bool isFinishWaveToModify = storedCurrentWaveInfo != null ? storedCurrentWaveInfo.is_finish_wave : false;
			// The new participant has is_finish_wave set to true and is undefined so...
			// when receiving main_view, the display will disappear and it will not be displayed.
			if (isSelfInitialization || storedCurrentWaveInfo == null) {
				UsoloDataStore.Instance.SetModel<CurrentWaveInfo>(new CurrentWaveInfo(initializeFact.wave, isFinishWaveToModify, initializeFact.enemies));
				ongoingWaveDataId = initializeFact.wave.usolo_battle_wave_data_id;
			}

            // Requires the CurrentBattleInfo created by OnReceived_MainView.
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            battle.Merge(initializeFact.battle);
            battle.UpdateAcquirableVirtualMoneyMax(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableVirtualMoneyMax);
            battle.UpdateAcquirableExpMax(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().AcquirableExpMax);
            Debug.Log("fromUuid : " + fromUuid);
            if (isSelfInitialization) {
                // The battle has started, so the watchBattleStart timeout is no longer needed.
                if (watchCoroutine != null) {
                    StopCoroutine(watchCoroutine);
                    watchCoroutine = null;
                }

                UsoloDataStore.Instance.InitializeBattleCount += 1;
                
                // Number of times InitializeFact received per terminal
				UsoloDataStore.Instance.InclimentInitializeWaveCount(initializeFact.wave.usolo_battle_wave_data_id);

				// Server time is stored and synced before the early exit below, so every self
				// initialize_fact corrects the clock.
				UsoloDataStore.Instance.SetModel<InitializeTimeInfo>(new InitializeTimeInfo(initializeFact.current_time));
				timer.SynchronizeServerTime();
				
				// After server time is synced, a repeated initialize_fact for self during battle
				// does not re-run the view setup.
				if (battleStageStatus != EStageStatus.InInitialize) {
					yield break;
				}
				// A fresh checker starts sequence validation over for this battle session.
				UsoloDataStore.Instance.SetModel<UsoloSequenceRevisionChecker>(new UsoloSequenceRevisionChecker());
                AbnormalStatusManager.CreateInstance(this.gameObject);

				UsoloViewManager.CleanMembers();
                // After the views are built, a dead player on a non-rare wave is asked to
                // continue. Otherwise the opening auto chat message 1 is posted.
                UsoloViewManager.Initialize(() => {
                    if (activeMembers.me.hp <= 0
                        && !UsoloViewManager.IsShowingContinueDialog()
                        && !isResigned
                        && !UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_rare) {
                        EmitContinueInfo();
                    } else {
                        // When there are targets to continue, lock time (opening voice) is not performed
                        UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(1);
                    }
                });
                if (isInBattle) {
                    GameObject.Find("UIManager").GetComponent<MainUI>().ReloadedExp();
                    GameObject.Find("UIManager").GetComponent<MainUI>().ReloadedMoney();
                }

				timer.StartTickTimer();

				SamkinAttackManager.Initialize();

                // Clearing this cancels the pending reload started by OnTrigger_Disconnect. Both
                // recovery popups are then hidden.
                isDisconnected = false;
                if (DisconnectPopupManager.Instance.IsActive()) {
                    DisconnectPopupManager.Instance.Hide();
                }
                if (SuspendPopupManager.Instance.IsActive()) {
                    SuspendPopupManager.Instance.Hide();
                }

                // The response listeners are registered once per socket client, on its first
                // self-initialization after the timer and views exist, so battle facts arriving
                // earlier are not handled; the chat timing is subscribed once per members model.
                if (listeningSocketClient != socketClient) {
                    listeningSocketClient = socketClient;
                    socketClient.AddEventListener("response:skill_attack_fact", OnTrigger_SkillAttackFact);
                    socketClient.AddEventListener("response:enemy_attack_fact", OnTrigger_EnemyAttackFact);
                    socketClient.AddEventListener("response:samkin_attack_join", OnTrigger_SamkinAttackJoin);
                    socketClient.AddEventListener("response:samkin_attack_fire", OnTrigger_SamkinAttackFire);
                    socketClient.AddEventListener("response:chat_fact", OnTrigger_PostChatMessage);
                    socketClient.AddEventListener("response:finalize_wave", OnTrigger_FinalizeWave);
                    socketClient.AddEventListener("response:initialize_wave_fact", OnTrigger_InitializeWaveFact);
                    socketClient.AddEventListener("response:continue_info", OnTrigger_ContinueInfo);
                    socketClient.AddEventListener("response:respawn_user", OnTrigger_RespawnUser);
                    socketClient.AddEventListener("response:resign_user", OnTrigger_ResignUser);
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().OnPostChatMessageTiming -= EmitMessageChat;
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().OnPostChatMessageTiming += EmitMessageChat;
                }

                // The delay before InBattle matches OnTrigger_InitializeWaveFact: 5 s with a boss,
                // 3 s without. If the quest start animation has already finished, InBattle is set
                // at once.
                bool hasBoss = false;
                foreach (var enemy in initializeFact.enemies) {
                    if (enemy.is_boss) {
                        hasBoss = true;
                        break;
                    }
                }
                float waitTime = hasBoss ? 5.0f : 3.0f;
                if (!UsoloViewManager.IsFinishedQuestStartAnim) {
                    CoroutineUtil.InvokeWaitDelay(this, waitTime, () => {
                        battleStageStatus = EStageStatus.InBattle;
                    });
                } else {
                    battleStageStatus = EStageStatus.InBattle;
                }
            } else {
                // While a Samkin attack runs, the new member is only flagged. The view update, the
                // join chat and the abnormal-status update are all skipped.
                if (SamkinAttackManager.IsAttackOngoing) {
                    isNewMember = true;
                    yield break;
                }
                Debug.Log("join new member : " + initializeFact.new_member.uuid);
                UsoloViewManager.UpdateMember(initializeFact.new_member.uuid);
                // Posts auto chat message 2 for the joining member's id.
                UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(2, new double[] { initializeFact.new_member.usolo_battle_user_data_id });
            }
            AbnormalStatusManager.Instance.UpdateInitializeFactInfo(initializeFact);
        }

        /// <summary>
        /// Another member joined the room. Only the member uuid list and the master client are
        /// updated.
        /// </summary>
        void OnTrigger_RoomJoinMember (string arg1, JSONObject arg2)
        {
            Debug.Log("JoinMember: " + arg2.ToString());
            var joinInfo = new RoomJoinInfo(arg2);
            updateJoinMembersInfo(joinInfo);
        }

        /// <summary>
        /// This client joined the room. The stage goes back to InInitialize and the server is asked
        /// for initialize_fact, which arrives as response:initialize_fact. The current enemy_target
        /// storage is also requested so targets are known from the start.
        /// </summary>
        void OnTrigger_RoomJoinMe (string arg1, JSONObject arg2)
        {
            Debug.Log("JoinMe: " + arg2.ToString());
            var joinInfo = new RoomJoinInfo(arg2);
            updateJoinMembersInfo(joinInfo);
            battleStageStatus = EStageStatus.InInitialize;
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer("usolo_api/initialize_fact?usolo_battle_data_id=" + UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id.ToString()), string.Empty);
            var roomId = UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id.ToString();
            socketClient.GetSharedStorage(roomId, "enemy_target");
        }

        void OnTrigger_DumpMessage (string dumpMessage)
        {
            Debug.Log("[dump_message] " + dumpMessage);
        }

        /// <summary>
        /// The master client is updated first. A known disconnected member's enemy target is
        /// removed and the member is marked disconnected. The target list is then republished and
        /// listeners are notified.
        /// </summary>
        void OnTrigger_OnDisconnectMember (string fromUuid, JSONObject data)
        {
            var disconnectInfo = new DisconnectMemberInfo(data);
            MasterClientObserver.Instance.ChangeMasterClient(disconnectInfo.master_client_uuid);
            Debug.Log("切断したのは" + disconnectInfo.uuid);
            var membersInfo = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (membersInfo.HasMember(disconnectInfo.uuid)) {
                var member = membersInfo.FindByUUID(disconnectInfo.uuid);
                UsoloDataStore.Instance.GetModel<TargetEnemyInfo>().Remove(member.usolo_battle_user_data_id);
                membersInfo.DisconnectApply(disconnectInfo.uuid);
            }
            sendSynchronizeEnemyTargetData();
            onChangedEnemyTargetCounts();
        }

        /// <summary>
        /// Shows the continue dialog built from the server's continue_info, which EmitContinueInfo
        /// requested.
        /// </summary>
        void OnTrigger_ContinueInfo (string fromUuid, JSONObject data)
        {
            var continueInfo = new ContinueInfo(data);
            UsoloViewManager.ShowContinueDialog(continueInfo);
        }

        /// <summary>
        /// Applies the respawned members. If this player is among them, the timer restarts and the
        /// skill buttons and Samkin controls are unlocked.
        /// </summary>
        void OnTrigger_RespawnUser (string fromUuid, JSONObject data)
        {
            var respawnInfo = new RespawnUserInfo(data);
            UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().UpdateMembersInfo(respawnInfo.respawn_user);
            UsoloViewManager.RespawnApply(respawnInfo.respawn_user);
            foreach (var member in respawnInfo.respawn_user) {
                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == member.usolo_battle_user_data_id) {
                    timer.StartTickTimer();
                    UsoloViewManager.ReleaseBlockAllSkillBtn();
                    SamkinAttackManager.IsControllable = true;
                }
            }
        }

        /// <summary>
        /// Each entry under "array" is a resigned member, whose HP is set to 0. If it is this
        /// player, the timer stops and quest failure is shown. Empty entries are logged and
        /// skipped.
        /// </summary>
        void OnTrigger_ResignUser (string fromUuid, JSONObject data)
        {
            var resignedUsers = data.GetArray("array");
            foreach (var value in resignedUsers) {
                var obj = value.Obj;
                if (obj == null) {
                    Debug.LogError("空のJSONが含まれています: " + data.ToString());
                    continue;
                }
                var member = new MemberInfo(obj);
                if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().HasMember(member.usolo_battle_user_data_id)) {
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[member.usolo_battle_user_data_id].hp = 0;
                    UsoloViewManager.UpdateMemberStatus();
                }
                if (member.usolo_battle_user_data_id == UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id) {
                    timer.StopTickTimer();
                    UsoloViewManager.QuestFailureApply();
                }
            }
        }

        /// <summary>
        /// E_HTTP_REDIRECT opens the webview at the URL carried in user_message. HTTP 422 is only
        /// logged. Other errors show the server's user_message when present. While the loading
        /// screen is up, a native alert leads back to the top page; otherwise an in-game error
        /// popup is shown.
        /// </summary>
        void OnTrigger_CauseError (JSONObject errorObject)
        {
            var error = new ReflectorCauseError(errorObject);
            if (error.error_message != null && error.error_message == "E_HTTP_REDIRECT") {
                var redirectUrl = string.Empty;
                if (error.user_message != null) {
                    redirectUrl = error.user_message;
                }
                WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl(redirectUrl));
                Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
                return;
            }
            var message = "エラーが発生しました。";
            if (error.http_status_code == "422") {
                Debug.Log("cause error[silent]: " + errorObject.ToString());
                return;
            }
            Debug.LogError("cause error: " + errorObject.ToString());
            if (!string.IsNullOrEmpty(error.user_message)) {
                message = error.user_message;
            }
            if (UsoloViewManager.IsShowLoadingWrapper) {
                NativeDialogManager.Instance.CreateAlert("通信エラー", message, "進撃TOPに戻る", () => {
                    emergencyEscape();
                });
                Debug.Log("catch error");
            } else {
                ErrorPopupManager.Instance.ShowErrorMessage(message);
            }
        }

        /// <summary>
        /// Completion clears the member effect list. On the master client it also publishes that no
        /// Samkin attack is in progress.
        /// </summary>
        void SamkinAttackManager_OnCompleted (SamkinAttackManager manager)
        {
            UsoloViewManager.DeleteActiveMembersEffectList();
            if (MasterClientObserver.Instance.IsMasterClient) {
                sendSynchronizeDuringSamkinAttack(false);
            }
        }

        /// <summary>
        /// An abort only publishes the not-in-progress flag, and only on the master client.
        /// </summary>
        void SamkinAttackManager_OnAbort (SamkinAttackManager manager)
        {
            if (MasterClientObserver.Instance.IsMasterClient) {
                sendSynchronizeDuringSamkinAttack(false);
            }
        }

        /// <summary>
        /// Builds the battle models from the REST response, records the battle id, and deletes the
        /// battle id saved at pause so a later resume does not reuse it. It then opens the socket.
        /// </summary>
        void OnReceived_MainView (JSONObject response, WWW wwwData)
        {
            var mainViewInfo = new MainViewInfo(response);
            UsoloDataStore.Instance.SetModel<MainViewInfo>(mainViewInfo);
            UsoloDataStore.Instance.SetModel<CurrentMyUserInfo>(new CurrentMyUserInfo(mainViewInfo.user));
            UsoloDataStore.Instance.SetModel<CurrentBattleInfo>(new CurrentBattleInfo(mainViewInfo.battle, false, mainViewInfo.DropObjectCounts));
            ongoingBattleDataId = mainViewInfo.battle.usolo_battle_data_id;
            if (PlayerPrefs.HasKey("usolo_battle_data_id")) {
                PlayerPrefs.DeleteKey("usolo_battle_data_id");
            }
            onReceived_MainViewAction();
        }

        /// <summary>
        /// Creates the room connection with the server's timeout, sets up the background and drop
        /// display, and replaces any previous socket client. It then registers the connection-level
        /// handlers and opens the socket. Battle-fact listeners are added later by the first self
        /// initialize_fact, because listeningSocketClient will not match the new client. A positive
        /// watch_wait_seconds starts the timeout check.
        /// </summary>
        void onReceived_MainViewAction ()
        {
            mainViewCompleted = true;
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            SocketManager.Instance.CreateConnection(mainViewInfo.battle.usolo_battle_data_id.ToString(), TimeSpan.FromSeconds(mainViewInfo.battle.ws_connection_timeout));
            UsoloViewManager.BackgroundSet(mainViewInfo.battle.background);
            UsoloViewManager.UpdateDropObjectCounts(UsoloViewManager.NotifyChangeDropObjectCounts());
            // The old client is closed and released first, so GetSocketClient returns a new
            // instance rather than one still wired to old handlers.
            if (socketClient != null) {
                socketClient.Close();
                socketClient = null;
                SocketManager.Instance.ReleaseSocketClient(SOCKET_CLIENT_NAMESPACE);
            }
            socketClient = SocketManager.Instance.GetSocketClient(SOCKET_CLIENT_NAMESPACE);
            socketClient.GetUniqueUserIdFunc = reflectorUniqueUserIdCreateFunc;
            socketClient.OnDumpMessage += OnTrigger_DumpMessage;
            socketClient.OnRoomJoinMe += OnTrigger_RoomJoinMe;
            socketClient.OnRoomJoinMember += OnTrigger_RoomJoinMember;
            socketClient.OnDisconnectMember += OnTrigger_OnDisconnectMember;
            socketClient.OnCauseError += OnTrigger_CauseError;
            socketClient.OnCauseError += SamkinAttackManager.OnTrigger_CauseError;
            socketClient.AddEventListener("disconnect", OnTrigger_Disconnect);
            socketClient.AddEventListener("connect", OnTrigger_ReadyNetwork);
            socketClient.AddEventListener("response:initialize_fact", OnTrigger_InitializeFact);
            socketClient.AddStorageChangeEventListener("enemy_target", OnTrigger_ChangeStorageInRoom_EnemyTarget);
            socketClient.AddStorageChangeEventListener("during_samkin_attack", OnTrigger_ChangeStorageInRoom_DuringSamkinAttack);
            socketClient.AddStorageChangeEventListener("obtained_items", OnTrigger_ChangeStorageInRoom_ObtainedItems);
            socketClient.Open();
            if (watchCoroutine != null) {
                StopCoroutine(watchCoroutine);
                watchCoroutine = null;
            }
            if (mainViewInfo.battle != null) {
                Debug.Log("### watch_wait_seconds = " + mainViewInfo.battle.watch_wait_seconds + " ###");
                Debug.Log("### watch_failure_transition_url = " + mainViewInfo.battle.watch_failure_transition_url + " ###");
            }
            // With zero or negative watch_wait_seconds no timeout is watched.
            if (mainViewInfo.battle != null && mainViewInfo.battle.watch_wait_seconds > 0) {
                watchCoroutine = StartCoroutine(watchBattleStart(mainViewInfo.battle));
            }
        }

        /// <summary>
        /// Waits watch_wait_seconds. If the battle is still in InInitialize by then, the player can
        /// retry with ForceReload or cancel to the failure URL. The URL is stripped of JSON meta
        /// characters, and an empty result makes TransitionFailureWebPage do nothing.
        /// </summary>
        IEnumerator watchBattleStart (BattleInfo battleInfo)
        {
            Debug.Log("watchBattleStart !! 監視スタート !!");
            float waitSeconds = (float)battleInfo.watch_wait_seconds;
            yield return new WaitForSeconds(waitSeconds);
            Debug.Log("watchBattleStart !! 監視から" + waitSeconds + "秒 !!");
            if (battleStageStatus == EStageStatus.InInitialize) {
                NativeDialogManager.Instance.CreateAlert("通信エラー", "通信エラーによって進撃を開始できませんでした。", "再接続", "キャンセル", (isRetry) => {
                    if (isRetry) {
                        ForceReload();
                    } else {
                        var url = StringUtil.StripJsonMetaChars(battleInfo.watch_failure_transition_url);
                        TransitionFailureWebPage(url);
                    }
                });
            }
        }

        void OnChangedMasterClientToSelf ()
        {
        }

        /// <summary>
        /// Shows the error alert and keeps the calling coroutine suspended until the user answers.
        /// The answer is passed to the retry or escape callback.
        /// </summary>
        IEnumerator OnErrorReceivedRestApi (string apiUrl, string debugMsg, ErrorCommandInfo info)
        {
            Debug.LogError("[" + apiUrl + "] received error response: " + debugMsg);
            bool isDone = false;
            NativeDialogManager.Instance.CreateAlert(info.MessageTitle, info.MessageDescription, info.PositiveButtonLabel, info.NegativeButtonLabel, (isRetry) => {
                info.OnAlertCallbackWithIsPositive(isRetry);
                isDone = true;
            });
            while (!isDone) {
                yield return null;
            }
        }

        /// <summary>
        /// Runs on every tick in a fixed order. First the time limit, SP regeneration and abnormal
        /// states; the rest waits for the quest start animation. Then the tick count increments and
        /// nothing more runs during a Samkin attack. Auto mode may fire a skill, and finally the
        /// master client drives enemies and CPU players unless the wave or stage is finished.
        /// </summary>
        void EventTimer_OnTick ()
        {
            updateLimitTime();
            var players = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (players != null && players.me != null) {
                int spRegain = (int)players.me.sp_regain;
                if (AbnormalStatusManager.Instance.GetStateAction<SpSpeedStateAction>() != null
                    && AbnormalStatusManager.Instance.GetStateAction<SpSpeedStateAction>().HasMyStateAction(players.me.usolo_battle_user_data_id)) {
                    spRegain = (int)AbnormalStatusManager.Instance.GetStateAction<SpSpeedStateAction>().GetProcessedMySpRegain(players.me);
                }
                // SP is capped at max_sp and the view updates only on change. Example: sp 40,
                // regain 15, max 50 gives min(55, 50) = 50 and an update. At 50 the result is
                // still 50, so nothing happens.
                if (players.me.sp != Mathf.Min(players.me.sp + spRegain, players.me.max_sp)) {
                    players.me.sp = Mathf.Min(players.me.sp + spRegain, players.me.max_sp);
                    UsoloDataStore.Instance.SetModel<ActiveMembersInfo>(players);
                    UsoloViewManager.UpdateSpGage();
                }
            } else {
                Debug.Log("なにかがnull(players): " + players);
                Debug.Log("なにかがnull(players.me): " + (players != null ? players.me : null));
            }
            AbnormalStatusManager.Instance.EventTimer_OnTick();
            if (!UsoloViewManager.IsFinishedQuestStartAnim) {
                return;
            }
            timer.InclementTickCount();
            if (SamkinAttackManager.IsAttackOngoing) {
                return;
            }

            // Auto mode fires every auto_action_interval ticks. Example: an interval of 3 fires on
            // ticks 3, 6, 9. One usable skill is picked at random from the active buttons.
            if (players != null && players.me != null
                && UsoloDataStore.Instance.AutoModeIsTurnedOn
                && battleStageStatus == EStageStatus.InBattle
                && timer.TickCount % players.me.auto_action_interval == 0) {
                var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
                if (mainViewInfo != null && mainViewInfo.user.skills != null && mainViewInfo.user.skills.Length > 0) {
                    var activeSkillIndexes = new List<int>();
                    for (int i = 0; i < UsoloViewManager.SkillBtns.Length; i++) {
                        var skillParam = UsoloViewManager.SkillBtns[i].GetComponent<SkillParam>();
                        if (skillParam == null) {
                            continue;
                        }
                        if (skillParam.SkillID > 0 && skillParam.IsSkillActive()) {
                            activeSkillIndexes.Add(i);
                        }
                    }
                    if (activeSkillIndexes.Count > 0) {
                        int selectedIndex = UnityEngine.Random.Range(0, activeSkillIndexes.Count);
                        UsoloViewManager.SkillBtns[activeSkillIndexes[selectedIndex]].GetComponent<SkillParam>().SkillActivate();
                    }
                }
            }

            // Enemy and CPU-player actions are generated only by the master client, so each is
            // sent once per room.
            if (!MasterClientObserver.Instance.IsMasterClient) {
                return;
            }
            // A missing battle or wave model does not block work; only a finished stage or wave
            // does.
            bool isWorkable = true;
            var currentBattleInfo = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (currentBattleInfo != null) {
                isWorkable = isWorkable && !currentBattleInfo.is_finish_stage;
            }
            var currentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
            if (currentWaveInfo != null) {
                isWorkable = isWorkable && !currentWaveInfo.is_finish_wave;
            }
            var activeEnemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if (activeEnemies != null) {
                if (isWorkable) {
                    activeEnemies.WorkEmemies(timer.TickCount, emitEnemyAttackFact);
                }
            }
            if (players != null) {
                if (isWorkable) {
                    players.WorkAutoPlayers(timer.TickCount, emitAutoPlayerAttackFact);
                }
            }
        }

        /// <summary>
        /// Raw-response variant used where the body is not a JSON object. Failures are checked in
        /// this order: connection error, then empty body; both show the retry alert. A redirect
        /// stops silently. Retrying starts a new coroutine with the same arguments, and the
        /// negative button leaves for the top page.
        /// </summary>
        IEnumerator SendAsynchronousRestApi (string api, System.Action<WWW> OnAction)
        {
            var requestContainer = restClient.CreateContainer(api, false);
            yield return StartCoroutine(requestContainer.WaitForResponse());
            var wwwData = requestContainer.GetWWW();
            var errCmd = new ErrorCommandInfo();
            errCmd.NegativeButtonLabel = "進撃TOPに戻る";
            errCmd.OnAlertCallbackWithIsPositive = (isRetry) => {
                if (isRetry) {
                    StartCoroutine(SendAsynchronousRestApi(api, OnAction));
                } else {
                    emergencyEscape();
                }
            };
            if (!wwwData.isDone || wwwData.error != null) {
                yield return StartCoroutine(OnErrorReceivedRestApi(api, "connection error", errCmd));
                yield break;
            }
            var response = wwwData.text;
            if (string.IsNullOrEmpty(response)) {
                Debug.LogError(response);
                yield return StartCoroutine(OnErrorReceivedRestApi(api, "responseがnullです", errCmd));
                yield break;
            }
            if (requestContainer.IsRedirected) {
                Debug.Log("Occurred Redirect: " + api);
                yield break;
            }
            OnAction(wwwData);
        }

        /// <summary>
        /// JSON variant with the same checks as the raw overload, plus parsing. When the body does
        /// not parse and the content type contains text/html, the page is shown in the webview. Any
        /// other parse failure shows the retry alert.
        /// </summary>
        IEnumerator SendAsynchronousRestApi (string api, System.Action<JSONObject, WWW> OnAction)
        {
            var requestContainer = restClient.CreateContainer(api, false);
            yield return StartCoroutine(requestContainer.WaitForResponse());
            var wwwData = requestContainer.GetWWW();
            var errCmd = new ErrorCommandInfo();
            errCmd.NegativeButtonLabel = "進撃TOPに戻る";
            errCmd.OnAlertCallbackWithIsPositive = (isRetry) => {
                if (isRetry) {
                    StartCoroutine(SendAsynchronousRestApi(api, OnAction));
                } else {
                    emergencyEscape();
                }
            };
            if (!wwwData.isDone || wwwData.error != null) {
                yield return StartCoroutine(OnErrorReceivedRestApi(api, "connection error", errCmd));
                yield break;
            }
            var response = wwwData.text;
            if (string.IsNullOrEmpty(response)) {
                Debug.LogError(response);
                yield return StartCoroutine(OnErrorReceivedRestApi(api, "responseがnullです", errCmd));
                yield break;
            }
            if (requestContainer.IsRedirected) {
                Debug.Log("Occurred Redirect: " + api);
                yield break;
            }
            var responseJson = JSONObject.Parse(response);
            if (responseJson == null) {
                if (wwwData.responseHeaders.ContainsKey("CONTENT-TYPE") && wwwData.responseHeaders["CONTENT-TYPE"].ToLower().IndexOf("text/html") != -1) {
                    WebviewController.SetVisitSceduleHtml(new WebviewVisitSceduleHtml(wwwData.text, wwwData.url));
                    Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
                } else {
                    Debug.LogError(response);
                    yield return StartCoroutine(OnErrorReceivedRestApi(api, "responseをparseできませんでした", errCmd));
                }
                yield break;
            }
            OnAction(responseJson, wwwData);
        }

        /// <summary>
        /// The event is raised only when it has subscribers and a TargetEnemyInfo exists, since
        /// handlers read that model.
        /// </summary>
        void onChangedEnemyTargetCounts ()
        {
            if (OnChangedEnemyTargetCounts == null) {
                return;
            }
            if (UsoloDataStore.Instance.GetModel<TargetEnemyInfo>() == null) {
                return;
            }
            OnChangedEnemyTargetCounts();
        }

        /// <summary>
        /// Compares each player's snapshot with current state and posts at most one auto chat per
        /// member. Dropping to 0 HP gives message 6. Falling below 20% of max_hp gives 5.
        /// Otherwise, the gauge reaching 100 gives 4. Example with max_hp 1000 (threshold 200): HP
        /// 250→150 posts 5, 150→100 posts nothing, 50→0 posts 6. Members not in the snapshot are
        /// skipped.
        /// </summary>
        void decorationByPlayerStatsTransition (Dictionary<double, MemberInfo> oldStatus)
        {
            foreach (var member in UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players.Values) {
                if (!oldStatus.ContainsKey(member.usolo_battle_user_data_id)) {
                    continue;
                }
                var oldMember = oldStatus[member.usolo_battle_user_data_id];
                if (oldMember.hp > 0 && member.hp <= 0) {
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(6, new double[] { member.usolo_battle_user_data_id });
                } else {
                    double dangerHp = member.max_hp * 0.2;
                    if (oldMember.hp >= dangerHp && member.hp < dangerHp) {
                        UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(5, new double[] { member.usolo_battle_user_data_id });
                    } else if (oldMember.uattack_gage < 100 && member.uattack_gage >= 100) {
                        UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(4, new double[] { member.usolo_battle_user_data_id });
                    }
                }
            }
        }

        /// <summary>
        /// isResigned is set right after the request is sent. That blocks continue prompts and
        /// reloads from then on, whatever the server answers.
        /// </summary>
        public void EmitResignFact ()
        {
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(string.Format("usolo_api/resign_fact?usolo_battle_data_id={0}", UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id)), string.Empty);
            isResigned = true;
        }

        /// <summary>
        /// Sends one logged chat entry keyed by this player's battle user data id, URL-escaped to
        /// match the decoding in OnTrigger_PostChatMessage. Nothing is sent before the own member
        /// is known.
        /// </summary>
        public void EmitChatMessagePost (string msg)
        {
            if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me == null) {
                return;
            }
            var obj = new JSONObject();
            var chat = new JSONObject();
            chat.Add("message", new JSONValue(WWW.EscapeURL(msg)));
            chat.Add("is_record_log", new JSONValue(true));
            obj.Add(UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id.ToString(), new JSONValue(chat));
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer("usolo_api/chat_fact"), obj.ToString());
        }

        /// <summary>
        /// Subscribed to ActiveMembersInfo.OnPostChatMessageTiming. Auto messages sent this way are
        /// not recorded in the log.
        /// </summary>
        public void EmitMessageChat (PostMessageCommandInfo[] msgCmds)
        {
            EmitMessageChat(msgCmds, false);
        }

        /// <summary>
        /// Each command becomes an entry keyed by its target member's id. Several commands go out
        /// in one chat_fact.
        /// </summary>
        public void EmitMessageChat (PostMessageCommandInfo[] msgCmds, bool isRecordLog)
        {
            var obj = new JSONObject();
            foreach (var msgCmd in msgCmds) {
                var chat = new JSONObject();
                chat.Add("message", new JSONValue(WWW.EscapeURL(msgCmd.message)));
                chat.Add("is_record_log", new JSONValue(isRecordLog));
                obj.Add(msgCmd.targetMember.usolo_battle_user_data_id.ToString(), new JSONValue(chat));
            }
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer("usolo_api/chat_fact"), obj.ToString());
        }

        /// <summary>
        /// Sends the skill in the given slot only if skills and members are loaded, the slot is in
        /// range, and own SP covers the skill's cost. The slot is stored on the view manager before
        /// sending.
        /// </summary>
        public void EmitSkillAttackFact (int slotNumber = 0)
        {
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null || mainViewInfo.user == null || mainViewInfo.user.skills == null || mainViewInfo.user.skills.Length <= 0
                || UsoloDataStore.Instance.GetModel<ActiveMembersInfo>() == null) {
                return;
            }
            if (slotNumber < 0 || slotNumber >= mainViewInfo.user.skills.Length) {
                return;
            }
            var skill = mainViewInfo.user.skills[slotNumber];
            if (skill.sp > UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.sp) {
                return;
            }
            UsoloViewManager.CurrentSkillSlotNum = slotNumber;
            EmitSkillAttackFact((double)mainViewInfo.battle.usolo_battle_data_id, (double)skill.usolo_battle_skill_data_id);
        }

        /// <summary>
        /// Optional targets are appended. Example: battle 5, skill 9, own enemy target 11 and
        /// friend 7 gives
        /// "...usolo_battle_data_id=5&amp;usolo_battle_skill_data_id=9&amp;target_usolo_battle_enemy_data_id=11&amp;target_usolo_battle_user_data_id=7".
        /// </summary>
        public void EmitSkillAttackFact (double usolo_battle_data_id, double usolo_battle_skill_datta_id)
        {
            var url = string.Format("usolo_api/skill_attack_fact?usolo_battle_data_id={0}&usolo_battle_skill_data_id={1}", usolo_battle_data_id, usolo_battle_skill_datta_id);
            var targetEnemyInfo = UsoloDataStore.Instance.GetModel<TargetEnemyInfo>();
            if (targetEnemyInfo != null) {
                double? myTarget = targetEnemyInfo.GetMyTarget();
                if (myTarget.HasValue) {
                    url = url + "&target_usolo_battle_enemy_data_id=" + targetEnemyInfo.GetMyTarget().ToString();
                }
            }
            var targetFriendInfo = UsoloDataStore.Instance.GetModel<TargetFriendInfo>();
            if (targetFriendInfo != null) {
                url = url + "&target_usolo_battle_user_data_id=" + targetFriendInfo.my_target_friend_id.ToString();
            }
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
        }

        /// <summary>
        /// Requests joining a Samkin attack with the card in the given slot. A finished or missing
        /// wave, or no MainViewInfo, aborts the attack locally instead.
        /// </summary>
        public void EmitSamkinAttackJoin (int slotNumber)
        {
            var me = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me;
            if (me == null || me.uattack_cards == null || me.uattack_cards.Length == 0 || me.uattack_cards[slotNumber] == null) {
                return;
            }
            var currentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
            if (currentWaveInfo == null || currentWaveInfo.is_finish_wave) {
                SamkinAttackManager.Abort();
                return;
            }
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                SamkinAttackManager.Abort();
                return;
            }
            var url = string.Format("usolo_api/samkin_attack_join?usolo_battle_data_id={0}&usolo_battle_uattack_card_data_id={1}",
                mainViewInfo.battle.usolo_battle_data_id,
                me.uattack_cards[slotNumber].usolo_battle_uattack_card_data_id);
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
        }

        /// <summary>
        /// Only the master client enrolls CPU members. Abort checks come before the id check, so an
        /// empty id list with an active wave sends nothing and aborts nothing.
        /// </summary>
        public void EmitSamkinAttackCpuJoin (int[] cpuMemberIds)
        {
            if (!MasterClientObserver.Instance.IsMasterClient) {
                return;
            }
            var currentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
            if (currentWaveInfo == null || currentWaveInfo.is_finish_wave) {
                SamkinAttackManager.Abort();
                return;
            }
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                SamkinAttackManager.Abort();
                return;
            }
            if (cpuMemberIds == null || cpuMemberIds.Length == 0) {
                return;
            }
            var memberParameters = new List<string>();
            foreach (var cpuMemberId in cpuMemberIds) {
                memberParameters.Add(string.Format("usolo_battle_user_data_id[]={0}", cpuMemberId));
            }
            var url = string.Format("usolo_api/samkin_attack_cpu_join?usolo_battle_data_id={0}&{1}",
                mainViewInfo.battle.usolo_battle_data_id,
                string.Join("&", memberParameters.ToArray()));
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
        }

        /// <summary>
        /// The master client alone triggers the fire and also publishes that an attack is in
        /// progress. Without MainViewInfo the attack is aborted on any client.
        /// </summary>
        public void EmitSamkinAttackFire ()
        {
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                SamkinAttackManager.Abort();
                return;
            }
            if (MasterClientObserver.Instance.IsMasterClient) {
                socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(string.Format("usolo_api/samkin_attack_fire?usolo_battle_data_id={0}", mainViewInfo.battle.usolo_battle_data_id)), string.Empty);
                sendSynchronizeDuringSamkinAttack(true);
            }
        }

        /// <summary>
        /// The answer arrives as response:continue_info and opens the continue dialog.
        /// </summary>
        public void EmitContinueInfo ()
        {
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(string.Format("usolo_api/continue_info?usolo_battle_data_id={0}", UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id)), string.Empty);
        }

        /// <summary>
        /// Confirms a continue for this battle. The server's respawn is handled by
        /// OnTrigger_RespawnUser.
        /// </summary>
        public void EmitContinueFact ()
        {
            if (UsoloDataStore.Instance.GetModel<MainViewInfo>() == null) {
                Debug.LogError("MainViewInfo is null by EmitContinueFact()");
                return;
            }
            socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(string.Format("usolo_api/continue_fact?usolo_battle_data_id={0}", UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id)), string.Empty);
        }

        /// <summary>
        /// Acts once per wave. The InBattle check and the switch to BattleFinish run on every
        /// client, but only the master client sends finalize_wave with ongoingWaveDataId.
        /// </summary>
        public void EmitFinalizeWave ()
        {
            if (battleStageStatus != EStageStatus.InBattle) {
                return;
            }
            battleStageStatus = EStageStatus.BattleFinish;
            if (MasterClientObserver.Instance.IsMasterClient) {
                var url = string.Format("usolo_api/finalize_wave?usolo_battle_data_id={0}&usolo_battle_wave_data_id={1}",
                    UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id,
                    ongoingWaveDataId);
                socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
            }
        }

        /// <summary>
        /// Moves BattleFinish to InInitialize, and the master client asks for the next wave. Every
        /// client then receives initialize_wave_fact, which schedules the return to InBattle.
        /// </summary>
        public void EmitInitializeWave ()
        {
            if (battleStageStatus != EStageStatus.BattleFinish) {
                return;
            }
            battleStageStatus = EStageStatus.InInitialize;
            if (MasterClientObserver.Instance.IsMasterClient) {
                var url = "usolo_api/initialize_wave_fact?usolo_battle_data_id=" + UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id;
                socketClient.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer(url), string.Empty);
            }
        }

        /// <summary>
        /// Records this player's chosen enemy in the target model, then publishes the whole model
        /// to the room. Without a model it logs an error and does nothing.
        /// </summary>
        public void SendSynchronizeEnemyTargetData (double enemyBattleDataId)
        {
            var targetEnemyInfo = UsoloDataStore.Instance.GetModel<TargetEnemyInfo>();
            if (targetEnemyInfo == null) {
                Debug.LogError("not initialized Structure.EnemyTargetInfo model.");
                return;
            }
            targetEnemyInfo.Set(UsoloDataStore.Instance.GetModel<MainViewInfo>().user.usolo_battle_user_data_id, enemyBattleDataId);
            UsoloDataStore.Instance.SetModel<TargetEnemyInfo>(targetEnemyInfo);
            sendSynchronizeEnemyTargetData();
        }

        public void SendSynchronizeEnemyTargetData ()
        {
            sendSynchronizeEnemyTargetData();
        }

        public void SendSynchronizeObtainedItems (ObtainedItems obtainedItems)
        {
            sendSynchronizeObtainedItems(obtainedItems);
        }

        /// <summary>
        /// The friend target is kept only locally and is read when EmitSkillAttackFact builds its
        /// URL.
        /// </summary>
        public void SaveFriendTargetData (double friendUsoloDataId)
        {
            var targetFriendInfo = new TargetFriendInfo();
            targetFriendInfo.my_target_friend_id = friendUsoloDataId;
            UsoloDataStore.Instance.SetModel<TargetFriendInfo>(targetFriendInfo);
        }

        /// <summary>
        /// Fetches details for the skill in the given slot and hands the parsed result to the
        /// callback. MainViewInfo and the slot must be valid, because neither is checked.
        /// </summary>
        public void SendAsynchronusSkillInfo (int slotNum, System.Action<SkillDataInfo> OnReceivedInfo)
        {
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            double usoloBattleDataId = mainViewInfo.battle.usolo_battle_data_id;
            double usoloBattleSkillDataId = mainViewInfo.user.skills[slotNum].usolo_battle_skill_data_id;
            var url = string.Format("usolo_api/skill_info?usolo_battle_data_id={0}&usolo_battle_skill_data_id={1}", usoloBattleDataId, usoloBattleSkillDataId);
            StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), (arg1, arg2) => {
                var skillDataInfo = new SkillDataInfo(arg1);
                OnReceivedInfo(skillDataInfo);
            }));
        }

        /// <summary>
        /// Fetches card details for the given slot. The callback is not invoked when the response
        /// has no "uattack_card" object.
        /// </summary>
        public void SendAsynchronusUAttackInfo (int slotNum, System.Action<UAttackDataInfo> OnReceivedInfo)
        {
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            if (mainViewInfo == null) {
                return;
            }
            var me = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me;
            if (me == null || me.uattack_cards == null || me.uattack_cards.Length == 0 || me.uattack_cards[slotNum] == null) {
                return;
            }
            int usoloBattleDataId = mainViewInfo.battle.usolo_battle_data_id;
            int uattackCardDataId = me.uattack_cards[slotNum].usolo_battle_uattack_card_data_id;
            var url = string.Format("usolo_api/uattack_info?usolo_battle_data_id={0}&usolo_battle_uattack_card_data_id={1}", usoloBattleDataId, uattackCardDataId);
            StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), (arg1, arg2) => {
                var uattackCard = arg1.GetObject("uattack_card");
                if (uattackCard != null) {
                    var uattackDataInfo = new UAttackDataInfo(uattackCard);
                    OnReceivedInfo(uattackDataInfo);
                }
            }));
        }

        /// <summary>
        /// Stores MemberDetailInfo from the response before calling onReceived, so the callback can
        /// read it from the store.
        /// </summary>
        public void SendAsynchonusMemberInfo (System.Action onReceived)
        {
            var url = string.Format("usolo_api/member_info?usolo_battle_data_id={0}", UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id);
            StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), (arg1, arg2) => {
                Debug.Log(arg1.ToString());
                UsoloDataStore.Instance.SetModel<MemberDetailInfo>(new MemberDetailInfo(arg1));
                onReceived();
            }));
        }

        public void TransitionResultWebPage (bool battleIsOverInVictory)
        {
            TransitionResultWebPage(UsoloDataStore.Instance.GetModel<MainViewInfo>().user.usolo_battle_user_data_id, battleIsOverInVictory);
        }

        /// <summary>
        /// Cancels chat, then builds the result URL with result=1 for victory and result=2
        /// otherwise. The socket and bundles are released before the webview scene loads.
        /// </summary>
        public void TransitionResultWebPage (int usoloBattleUserDataId, bool battleIsOverInVictory)
        {
            ChatViewManager.Cancel();
            var urlBuilder = new System.Text.StringBuilder(GlobalDefine.CreateConnectionUrl("usolo/result"));
            urlBuilder.Append("?usolo_battle_user_data_id=" + usoloBattleUserDataId.ToString());
            urlBuilder.Append(battleIsOverInVictory ? "&result=1" : "&result=2");
            WebviewController.SetVisitSceduleUrl(urlBuilder.ToString());
            close();
            releaseBundles();
            Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
        }

        /// <summary>
        /// An empty URL leaves the scene as it is. Otherwise the socket and bundles are released
        /// and the webview opens the URL.
        /// </summary>
        public void TransitionFailureWebPage (string url)
        {
            if (string.IsNullOrEmpty(url)) {
                return;
            }
            WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl(url));
            close();
            releaseBundles();
            Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
        }

        /// <summary>
        /// MainViewInfo is read before close clears the store, and this object is destroyed. The
        /// battle scene is then reloaded with persisted parameters: the original transition
        /// parameters when kept, otherwise just the battle id. If neither is available, the player
        /// goes to the top page.
        /// </summary>
        public void ReconnectPopup_OnReconnect ()
        {
            var mainViewInfo = UsoloDataStore.Instance.GetModel<MainViewInfo>();
            close();
            Destroy(gameObject);
            if (transitionReceivedParameter != null) {
                PersistentDataManager.Instance.CreateData<Dictionary<string, string>>("ReceivedParameter", transitionReceivedParameter);
                AssetLoader.Instance.LoadBundleScene(GlobalDefine.EAssetBundleSceneNames.SingleCampaign.ToString(), new string[] { "common_materials" });
                return;
            }
            if (mainViewInfo != null) {
                var parameters = new Dictionary<string, string>();
                parameters.Add("usolo_battle_data_id", mainViewInfo.battle.usolo_battle_data_id.ToString());
                PersistentDataManager.Instance.CreateData<Dictionary<string, string>>("ReceivedParameter", parameters);
                AssetLoader.Instance.LoadBundleScene(GlobalDefine.EAssetBundleSceneNames.SingleCampaign.ToString(), new string[] { "common_materials" });
                return;
            }
            Debug.LogError("ReConnect, not received mainViewInfo.");
            emergencyEscape();
        }

        /// <summary>
        /// A zero id means "the current battle" and is resolved from MainViewInfo. Resigned players
        /// only see an error. Every coroutine on this component is stopped before main_view is
        /// requested again, and the timer stays stopped with the suspend popup shown until the
        /// response. If a Samkin attack is active when the response arrives, the timer just resumes
        /// and nothing is rebuilt. Otherwise the connection is closed and the new main_view is
        /// applied.
        /// </summary>
        void forceReload (int usolo_battle_data_id)
        {
            if (usolo_battle_data_id == 0) {
                if (UsoloDataStore.Instance.GetModel<MainViewInfo>() == null || UsoloDataStore.Instance.GetModel<MainViewInfo>().battle == null) {
                    return;
                }
                usolo_battle_data_id = UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.usolo_battle_data_id;
            }
            if (isResigned) {
                ErrorPopupManager.Instance.ShowErrorMessage("降参後は更新できません。");
                return;
            }
            if (retryCoroutine != null) {
                StopCoroutine(retryCoroutine);
                retryCoroutine = null;
            }
            if (OnForceReload != null) {
                OnForceReload();
            }
            StopAllCoroutines();
            var url = "usolo_api/main_view?usolo_battle_data_id=" + usolo_battle_data_id;
            retryCoroutine = StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl(url), (json, www) => {
                var mainViewInfo = new MainViewInfo(json);
                if (UsoloViewManager.SABlockPopUp.activeSelf || SamkinAttackManager.IsAttackOngoing) {
                    Debug.Log("全力開放中");
                    timer.StartTickTimer();
                    SuspendPopupManager.Instance.Hide();
                    return;
                }
                // A lock_sec of zero while the Samkin attack background is still visible aborts
                // the attack before the rebuild.
                if (mainViewInfo.battle.lock_sec == 0 && GetComponent<SamkinAttackViewManager>().backgroundContainer.activeSelf) {
                    SamkinAttackManager.Abort();
                }
                close();
                OnReceived_MainView(json, www);
            }));
            timer.StopTickTimer();
            SuspendPopupManager.Instance.Show();
        }

        /// <summary>
        /// Reloads the battle held in MainViewInfo.
        /// </summary>
        public void ForceReload ()
        {
            forceReload(0);
        }

        /// <summary>
        /// -1 is the value of ongoingBattleDataId before any main_view, so there is no battle to
        /// reload and the player goes to the top page.
        /// </summary>
        public void ForceReload (int usolo_battle_data_id)
        {
            if (usolo_battle_data_id == -1) {
                emergencyEscape();
                return;
            }
            forceReload(usolo_battle_data_id);
        }

        public void SetIsResigned (bool flg)
        {
            isResigned = flg;
        }

        /// <summary>
        /// Uses the raw-response overload because the stamp list body is a JSON array, not an
        /// object. Null, error and parse failures are logged, and onReceived is not called.
        /// </summary>
        public void SendAsynchonusStampList (System.Action<JSONArray> onReceived)
        {
            StartCoroutine(SendAsynchronousRestApi(GlobalDefine.CreateConnectionUrl("stamp_api/stamp_list"), (arg2) => {
                if (arg2 == null) {
                    Debug.LogError("stamp_api/stamp_list is null");
                    return;
                }
                if (arg2.error != null) {
                    Debug.LogError("stamp_api/stamp_list error: " + arg2.error);
                    return;
                }
                var stamps = JSONArray.Parse(arg2.text);
                if (stamps == null) {
                    Debug.LogError("stamp_api/stamp_list parse error: " + arg2.text);
                    return;
                }
                onReceived(stamps);
            }));
        }

        /// <summary>
        /// Leaves for the top page in the webview. Unloading the scene runs OnDestroy, which closes
        /// the socket and releases bundles unless the application is quitting.
        /// </summary>
        void emergencyEscape ()
        {
            WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("usolo/"));
            Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
        }
    }
}
