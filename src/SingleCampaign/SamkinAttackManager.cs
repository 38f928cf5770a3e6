/*
 * Tracks one attack round on the client. Join stores the join info, opens the round on its first
 * call and records the members. Update then drives perform each frame: it raises OnRaise while the
 * chance is open, and it moves the round to ready once the join deadline is reached on the current
 * clock. Fire stores the fire result and aborts if it names a different wave. Abort and Complete
 * write the finish flags back to the battle and wave models. Two watchdogs abort the round when no
 * fire arrives in time, and the state flags can be mirrored to a separate
 * ISamkinAttackStateDetector.
 */
using Boomlagoon.JSON;
using SingleCampaign.Structure;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace SingleCampaign {
	public class SamkinAttackManager : MonoBehaviour, ISamkinAttackStateDetector
	{
		public const int GAUGE_MAX = 100;

		public const float TIME_LIMIT_AWAING_READY = 5f;
		public const float TIME_LIMIT_AWAING_FIRE = 10f;

		// 状態管理クラス
		private ISamkinAttackStateDetector stateDetector;

		private SamkinAttackJoinInfo	joinInfo;				/* 表示情報 */
		private SamkinAttackFireInfo	fireInfo;				/* 実行情報 */

		// 当選状況
		private bool chanceToAttack;
		/// <summary>
		/// Wave id recorded by the first Join of a round; -1 after Reset.
		/// </summary>
		private int aimedWaveDataId;

		/// <summary>
		/// Set to Now by the first Join; DateTime.MaxValue switches the start watchdog off, as
		/// after Reset or SendFireRequest.
		/// </summary>
		private System.DateTime elapsedTimeFromStart;
		/// <summary>
		/// Set to Now when perform reaches ready; DateTime.MaxValue switches the ready watchdog
		/// off, as after Reset or Fire.
		/// </summary>
		private System.DateTime elapsedTimeFromReady;

		//見せ方
		private List<JoinedMemberInfo> joinedMembers;
		/// <summary>
		/// Ids already in joinedMembers, so a member repeated across join infos is added once.
		/// </summary>
		private List<int> joinedMemberIds;

		// 状態管理
		private bool	isControllable;
		private bool	isAttackOngoing;

		public BehaviourController controller;
		public ViewManager view;

		public event Action<SamkinAttackManager>
			OnInitialize
			, OnReset
			, OnCharge
			, OnStart
			, OnJoin
			, OnRaise
			, OnReady
			, OnFire
			, OnAbort
			, OnCompleted
			;

		/// <summary>
		/// Reads the player's gauge from the data store and returns 0 when the model or its me
		/// entry is missing; assigning goes through Charge.
		/// </summary>
		public float Gauge {
			get {
				ActiveMembersInfo opponents = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
				if ( opponents == null ) return 0;
				MemberInfo owner = opponents.me;
				if ( owner == null ) return 0;
				return (float)owner.uattack_gage;
			}
			set {
				Charge( value );
			}
		}

		// 状態管理クラス
		public ISamkinAttackStateDetector StateDetector {
			get { return stateDetector; }
			set { this.stateDetector = value; }
		}

		public SamkinAttackJoinInfo JoinInfo {
			get { return joinInfo; }
		}
		public SamkinAttackFireInfo FireInfo {
			get { return fireInfo; }
		}

		public bool	InChanceToAttack {
			get { return chanceToAttack; }
		}
		public int AimedWaveDataId {
			get { return aimedWaveDataId; }
		}

        public List<JoinedMemberInfo> JoinedMembers {
			get { return joinedMembers; }
		}

		// 状態フラグ管理
		public bool	IsControllable {
			get {
				bool	isStateDetector =( this.stateDetector == this );
				// With a separate detector, that detector's value wins and is cached in the local
				// field.
				return ( isStateDetector )? this.isControllable : (this.isControllable = this.stateDetector.IsControllable);
			}
			set {
				this.isControllable = value;
				if ( this.stateDetector != this ) this.stateDetector.IsControllable = value;
			}
		}
		public bool IsAttackOngoing {
			get {
				// With a separate detector this is true if either side says so, and afterReload
				// waits on this combined value.
				return ( this.stateDetector != this )?
					( this.isAttackOngoing || this.stateDetector.IsAttackOngoing ) : this.isAttackOngoing;
			}
			set {
				this.isAttackOngoing = value;
				if ( this.stateDetector != this ) this.stateDetector.IsAttackOngoing = value;
			}
		}

		public DateTime TimeLimit {
			get {
				// The join deadline, or MinValue before any join info exists.
				return ( this.joinInfo == null )? DateTime.MinValue : this.joinInfo.deadline;
			}
		}

		public DateTime TimeLimitDuringStart {
			get {
				// Adding (deadline - start + 5 s) to the start gives deadline + 5 s, e.g. start
				// 12:00:00 and deadline 12:00:20 give 12:00:25. perform reads this only when the
				// start time isn't MaxValue.
				return this.elapsedTimeFromStart.Add ( TimeSpan.FromSeconds ( (this.TimeLimit.Subtract(this.elapsedTimeFromStart).TotalSeconds + 5) ) );
			}
		}

		public DateTime TimeLimitDuringReady {
			get {
				//定時報告の時間 + 10sec をする
				return this.elapsedTimeFromReady.Add ( TimeSpan.FromSeconds ( 10 ) );
			}
		}

		public bool IsReady {
			get {
				// True once a chance is open and the deadline has been reached, e.g. deadline
				// 12:00:20 and Now 12:00:21.
				return this.chanceToAttack && this.TimeLimit <= this.Now;
			}
		}

		private DateTime Now {	//serverからの時刻取得がNullの場合はClientPCの時刻を正として対応する
			get {
				if ( UsoloDataStore.Instance.GetModel<InitializeTimeInfo>() == null ) return DateTime.Now;
				return controller.timer.GetServerCurrentTime();
			}
		}

		public int CurrentBattleDataId {
			get {
				return this.getCurrentBattleDataId();
			}
		}
		public int CurrentWaveDataId {
			get {
				return this.getCurrentWaveDataId();
			}
		}
		/// <summary>
		/// Both id getters return -1 when their model isn't loaded.
		/// </summary>
		private int getCurrentBattleDataId () {
			CurrentBattleInfo	model = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
			if( model == null ) return -1;
			return model.usolo_battle_data_id;
		}
		private int getCurrentWaveDataId () {
			CurrentWaveInfo	model = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
			if( model == null ) return -1;
			return model.usolo_battle_wave_data_id;
		}

		//追加された時だけ
		private void updateJoinedMembers ( SamkinAttackJoinInfo joinInfo ) {
			if ( joinInfo == null || joinInfo.members == null || joinInfo.members.Length == 0 ) return;
			foreach ( JoinedMemberInfo item in joinInfo.members ) {
                if ( !joinedMemberIds.Contains(item.usolo_battle_user_data_id) ) {
                        this.joinedMembers.Add(item);
                        this.joinedMemberIds.Add(item.usolo_battle_user_data_id);
                }
			}
		}

		/// <summary>
		/// Clearing chanceToAttack on ready makes OnReady fire only once and stops later OnRaise
		/// calls for this round.
		/// </summary>
		void perform () {
			if ( chanceToAttack ) {
				if ( OnRaise != null ) this.OnRaise( this );

				//Readyに遷移するかどうか
				if ( this.IsReady ) {
					this.chanceToAttack = false;

					this.elapsedTimeFromReady = this.Now;
					if ( this.OnReady != null ) this.OnReady( this );
				}
			}

			//判定
			if ( this.elapsedTimeFromStart != DateTime.MaxValue && this.TimeLimitDuringStart < this.Now ) {
				// Start watchdog: it trips only when no SendFireRequest has switched it off by
				// deadline + 5 s.
				this.Abort();
			}
			if ( this.elapsedTimeFromReady != DateTime.MaxValue && this.TimeLimitDuringReady < this.Now ) {
				// Ready watchdog: Fire switches it off, so it trips only when no fire arrives
				// within 10 s of ready.
				this.Abort();
			}

		}

		//-------------------------------------------------
		public void Initialize () {
			if ( OnInitialize != null ) OnInitialize( this );
		}
		/// <summary>
		/// Called from Start. The lists are created once and then cleared, so a list taken from
		/// JoinedMembers is emptied in place rather than replaced.
		/// </summary>
		public void Reset () {
			this.joinInfo = null;
			this.fireInfo = null;

			this.chanceToAttack = false;
			this.aimedWaveDataId = -1;
			this.elapsedTimeFromStart = DateTime.MaxValue;
			this.elapsedTimeFromReady = DateTime.MaxValue;

			this.joinedMembers = this.joinedMembers ?? new List<JoinedMemberInfo>();
			this.joinedMemberIds = this.joinedMemberIds ?? new List<int>();

			this.isControllable = true;
			this.isAttackOngoing = false;

			this.joinedMembers.Clear();
			this.joinedMemberIds.Clear();

			if ( OnReset != null ) OnReset( this );
		}

		public void Charge ( float gauge ) {
			ActiveMembersInfo opponents = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
			if ( opponents != null && opponents.me != null ) {
				// Caps the value at 100 but leaves negatives as they are; OnCharge is raised even
				// when no player model exists.
				opponents.me.uattack_gage = Mathf.Min( gauge, 100 );
			}

			if ( OnCharge != null ) OnCharge( this );
		}
		
		//SAMKIN アタックの発動開始
		public void SendJoinRequest ( int slotNumber ) {
			//経過チェック
			if ( this.joinInfo != null && this.TimeLimit <= this.Now ) return;

			// A request is dropped once a known deadline has passed; before any join info exists
			// it always goes through.
			if ( controller != null ) controller.EmitSamkinAttackJoin( slotNumber );
		}
		public void SendCpuJoinRequest ( int[] cpuMemberIds ) {
			if ( controller != null ) controller.EmitSamkinAttackCpuJoin( cpuMemberIds );	//START
		}

		public void SendFireRequest () {
			// Switches off the start watchdog while the fire reply is pending; the ready watchdog
			// still applies.
			this.elapsedTimeFromStart = DateTime.MaxValue;

			if ( controller != null ) controller.EmitSamkinAttackFire();	//END
		}

		//-------------------------------------------------
		public void Join ( SamkinAttackJoinInfo joinInfo ) {
			// Sets the detector's flag as well when one is assigned.
			this.IsAttackOngoing = true;
			this.joinInfo = joinInfo;

			this.updateJoinedMembers( joinInfo );	//会員情報をここでセット
			// Only the first join of a round records the wave and start time and raises OnStart;
			// later joins just replace joinInfo and add new members, and every join raises OnJoin.
			if ( !this.chanceToAttack ) {
				this.chanceToAttack = true;
				this.aimedWaveDataId = this.CurrentWaveDataId;
				this.elapsedTimeFromStart = this.Now;
				if ( OnStart != null ) this.OnStart( this );
			}
			if ( OnJoin != null ) this.OnJoin( this );
		}

		//定時報告
		public void Fire ( SamkinAttackFireInfo fireInfo ) {
			// The chance and the ready watchdog are closed before the id check, so even a fire
			// ignored for join id 0 stops them.
			this.chanceToAttack = false;
			this.elapsedTimeFromReady = DateTime.MaxValue;
			if ( this.joinInfo != null && this.joinInfo.id == 0 ) return;

			this.fireInfo = fireInfo;
			// Expects the revision checker and current wave models to exist; a fire for another
			// wave aborts instead of raising OnFire.
			UsoloDataStore.Instance.GetModel<UsoloSequenceRevisionChecker>().UpdateSequenceId( fireInfo.id );
			if ( UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().usolo_battle_wave_data_id != fireInfo.wave.usolo_battle_wave_data_id ) {
				Abort();
				return;
			}
			if ( OnFire != null ) this.OnFire( this );
		}

		/// <summary>
		/// Abort and Complete share the same write-back: with fire info they push the finish-stage
		/// and finish-wave flags into the current models. If either model is missing they force a
		/// reload after raising their event, using -1 as the battle id when the battle model is
		/// gone.
		/// </summary>
		public void Abort () {
			this.IsAttackOngoing = false;
			bool isReloading = false;
			if ( fireInfo != null ) {
				CurrentBattleInfo	curBtl = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
				if ( curBtl != null ) {
					curBtl.UpdateIsFinishStage( fireInfo.is_finish_stage);
				}
				else {
					isReloading = true;
				}
				CurrentWaveInfo	curWv = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
				if ( curWv != null ) {
					curWv.UpdateIsFinishWave( fireInfo.is_finish_wave );
				}
				else {
					isReloading = true;
				}
			}
			if ( OnAbort != null ) OnAbort( this );
			if ( isReloading ) controller.ForceReload( this.CurrentBattleDataId );
		}
		public void Complete () {
			this.IsAttackOngoing = false;
			bool isReloading = false;
			if ( fireInfo != null ) {
				CurrentBattleInfo	curBtl = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
				if ( curBtl != null ) {
					curBtl.UpdateIsFinishStage( fireInfo.is_finish_stage );
				}
				else {
					isReloading = true;
				}
				CurrentWaveInfo	curWv = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
				if ( curWv != null ) {
					curWv.UpdateIsFinishWave( fireInfo.is_finish_wave );
				}
				else {
					isReloading = true;
				}
			}
			if ( OnCompleted != null ) OnCompleted( this );
			if ( isReloading ) controller.ForceReload( this.CurrentBattleDataId );

			// A new member gets one more reload, but only after IsAttackOngoing turns false, which
			// may wait on the assigned state detector.
			if ( controller.IsNewMember ) {
			    controller.IsNewMember = false;
				this.StartCoroutine( this.afterReload() );
			}
		}

		/// <summary>
		/// Yields one frame at a time until no attack is ongoing, then reloads without a battle id.
		/// </summary>
		private IEnumerator afterReload () {
			while ( IsAttackOngoing ) {
				yield return null;
			}
			controller.ForceReload();
		}
        
		public void OnTrigger_CauseError(JSONObject errorObject)
		{
			// An error aborts only during an ongoing attack once the controller reports the time
			// limit reached; errorObject itself isn't read.
			if ( this.IsAttackOngoing && controller.IsReachedToTimeLimit ) {
				Abort();
			}
		}

		//-------------------------------------------------
		void Awake () {
			// Defaults the detector to this object, so the flag properties use only their local
			// fields until another detector is assigned.
			stateDetector = this;
		}

		void Start () {
			this.Reset();
		}

		void Update () {
			this.perform();
		}

		//-------------------------------------------------
	}
}
