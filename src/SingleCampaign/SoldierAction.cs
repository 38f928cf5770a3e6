/*
 * Drives one party member's battle widget: HP and power gauges, the lock-on cursor, damage and
 * recovery numbers, buff icons with expiry timers, and status-effect visuals with their sounds.
 * Awake looks up the scene managers, and Initialize must then run with job, HP and power already
 * set, because it draws the gauges and registers the instance as a listener on each abnormal-state
 * action. Those state actions call back into OnPossession, OnRelease, OnPoisonDamage and OnHealHP,
 * which mostly mark effects as pending in the played flags. PlayDamage, PlayBuff, PlayDebuff and
 * PlayAbnormalEffectRecover then show what is pending, and the member flagged IsFinal runs the
 * caller's continuation once its animation has finished.
 */
using Gemini;
using SingleCampaign.Structure;
using System;
using System.Collections;
using System.Collections.Generic;
using UiEffect;
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{

	/// <summary>
	/// Implements the healing, abnormal-state and poison listener interfaces so the
	/// AbnormalStatusManager's state actions can call back into it. Each instance is keyed by
	/// BattleDataId, which indexes full_players in the shared ActiveMembersInfo model.
	/// </summary>
	public class SoldierAction : MonoBehaviour, IHealingStateAction, IAbnormalStateEventListener, IPoisonStateEventListener
	{
		/// <summary>
		/// Seconds after Initialize before IsFirstStatusChanged is forced to true. Until then, the
		/// first OnPossession plays its effect at once instead of waiting for a Play call.
		/// </summary>
		private const float FIRST_TIME = 5f;

		private BehaviourController behaviour;
		/// <summary>
		/// Looked up in Awake. The Power setter and the gauge speed handlers call it, so Power must
		/// not be set before Awake has run.
		/// </summary>
		private SamkinAttackViewManager samkinAttackView;

		public GameObject Enemy;

		public Button Btn;
		public GameObject Job;
		public Text HPNumerator;
		public Text HPDeno;
		public GameObject HPGuegeScale;
		public GameObject HPSecond;
		public GameObject PowGuegeScale;
		public GradientColor PowGuegeImage;
		public Button LockBtn;
		public Animator LockonAnimator;
		public Animator ActionAnimator;
		public Text Name;

		/// <summary>
		/// Key into full_players and the healing listener registration. ActiveMembers_OnDisconnect
		/// and the local-player checks compare it with usolo_battle_user_data_id values.
		/// </summary>
		public int BattleDataId;

		public GameObject LockOnCursor;

		public Text CpuLabel;

		/// <summary>
		/// Backing fields for the properties below. Only power has a side effect when set, and
		/// OnPoisonDamage writes hp directly without going through the property.
		/// </summary>
		private double jobId;
		private double maxHP;
		private double hp;
		private double maxSP;
		private double sp;
		private double power;
		/// <summary>
		/// Bound to BehaviourController.SaveFriendTargetData in Awake; LockOn passes BattleDataId
		/// to it.
		/// </summary>
		private Action<double> synchronizeFriendTargetAction = null;

		/// <summary>
		/// Local position the Job child is snapped back to at the start of PlayDamage.
		/// WrapperDefaultPosition is the world position used by MoveToDefaultPosition. Both are set
		/// in Initialize.
		/// </summary>
		public Vector3 DefaultPosition;
		public Vector3 WrapperDefaultPosition;

		public ViewManager Manager;
		public MainUI UIManager;

		public Image RoleIcon;

		public bool IsSlow;

		public bool IsFast;

		/// <summary>
		/// When true, this member invokes the continuation passed to PlayDamage, PlayBuff,
		/// PlayDebuff, PlayRecover or PlayAbnormalEffectRecover once its current animation length
		/// has elapsed. Members without the flag skip the continuation.
		/// </summary>
		public bool IsFinal;

		public GameObject AttackBuffIcon;
		public GameObject AttackDeBuffIcon;
		public GameObject DefenseBuffIcon;
		public GameObject DefenseDeBuffIcon;

		/// <summary>
		/// Running wait coroutines that hide the matching buff or debuff icon when its duration
		/// runs out. They are kept in fields so statusChange and statusChangeStart can stop a timer
		/// before replacing it.
		/// </summary>
		private IEnumerator attackBuffTimer;
		private IEnumerator attackDebuffTimer;
		private IEnumerator defBuffTimer;
		private IEnumerator defDebuffTimer;
		public GameObject DamageValueWrapper;
		public Animator DamageAnim;
		public Text DamageNum;
		public GameObject RecoverValueWrapper;
		public Animator RecoverAnim;
		public Text RecoverNum;

		public GameObject JoinTextAnim;

		public double AtkBuffValue;
		public double AtkDebuffValue;
		public double DefBuffValue;
		public double DefDebuffValue;

		/// <summary>
		/// Instance created by SetAura; SetAura destroys the previous one before making a new one.
		/// </summary>
		private GameObject Aura;

		/// <summary>
		/// Sprite tints for EnterHighlighting and LeaveHighlighting. The dim tint scales each
		/// colour channel by 0.3.
		/// </summary>
		private Color highlightColor = Color.white;
		private Color lowlightColor = new Color(0.3f, 0.3f, 0.3f);

		/// <summary>
		/// Left and right gradient pairs for the power gauge in the normal, full and buff states.
		/// updatePowGaugeBar and the gauge speed-up handlers choose among them.
		/// </summary>
		private Color powGuegeColorNormalLeft = new Color(1f, 0.7294118f, 0f);
		private Color powGuegeColorNormalRight = new Color(1f, 0.9882353f, 0f);
		private Color powGuegeColorFillLeft = new Color(0.8509804f, 0f, 0f);
		private Color powGuegeColorFillRight = new Color(1f, 0f, 0f);
		private Color powGuageColorBuffLeft = new Color(1f, 0.28235295f, 0f);
		private Color powGuageColorBuffRight = new Color(1f, 0.49411765f, 0f);

		/// <summary>
		/// HP gauge gradient pairs. onPoison swaps in the poison pair, and releasePoison and
		/// releaseHealing restore the normal pair.
		/// </summary>
		private Color hpGuageLeftColor = new Color(0f, 0.4392157f, 0.9843137f);
		private Color hpGuageRightColor = new Color(9f / 255f, 239f / 255f, 1f);

		private Color hpGuagePoisonColorLeft = new Color(120f / 255f, 0f, 1f);
		private Color hpGuagePoisonColorRight = new Color(175f/ 255f, 0f, 213f/ 255f);

		/// <summary>
		/// Member names are used through ToString as animator bool parameter names, so a rename
		/// must match the animator controller.
		/// </summary>
		public enum AnimParam
		{
			IsDead,
			IsFast,
			IsSlow
		}

		/// <summary>
		/// When set, PlayDamage invokes its continuation immediately and plays nothing.
		/// </summary>
		public bool IsAnimating;

		public GameObject AttackIngition;

		/// <summary>
		/// While the gauge is below full, isSABuff makes updatePowGaugeBar use the buff colours.
		/// Both flags are set and cleared by the gauge speed handlers.
		/// </summary>
		bool isSABuff = false;
		bool isSADebuff = false;

		/// <summary>
		/// Set to true after FIRST_TIME seconds, or by the first OnPossession. While it is false,
		/// OnPossession plays pending effects at once.
		/// </summary>
		public bool IsFirstStatusChanged = false;

		public GameObject ConfuseEffect;
		public GameObject PoisonEffect;
		public GameObject HealingEffect;
		public GameObject BlindEffect;
		public GameObject SpeedUpEffect;
		public GameObject SpeedDownEffect;
		public GameObject SPSpeedUpEffect;
		public GameObject SPSpeedDownEffect;
		public GameObject SAGuageEffect;
		public GameObject DamageUpEffect;
		public GameObject DamageCutEffect;
		public GameObject ParalysisEffect;

		/// <summary>
		/// Onset flags: false means an effect has been recorded but not yet shown. The select
		/// methods call the matching on method for each false flag, and that method sets it back to
		/// true. If the effect object is missing, the method returns early and the flag stays
		/// false.
		/// </summary>
		bool playedPoison = true;
		bool playedConfuse = true;
		bool playedHealing = true;
		bool playedBlind = true;
		bool playedSpeedUp = true;
		bool playedSpeedDown = true;
		bool playedParalysis = true;
		bool playedSPSpeedUp = true;
		bool playedSPSpeedDown = true;
		bool playedPowGaugeSpeedUp = true;
		bool playedPowGaugeSpeedDown = true;
		bool playedDamageUp = true;
		bool playedDamageCut = true;

		/// <summary>
		/// Cure flags work the same way for deferred removals. OnRelease clears one when a state
		/// ends without a timeout, and selectReleaseNegativeEffect plays and resets it.
		/// allEffectFlagreset does not touch these flags.
		/// </summary>
		bool playedCurePoison = true;
		bool playedCureConfuse = true;
		bool playedCureSpeedDown = true;
		bool playedCureParalysis = true;
		bool playedCurePowGaugeSpeedDown = true;
		bool playedCureSPSpeedDown = true;
		bool playedCureBlind = true;

		public double JobId
		{
			set { this.jobId = value; }
			get { return this.jobId; }
		}

		public double MaxHP
		{
			set { this.maxHP = value; }
			get { return this.maxHP; }
		}

		public double Hp
		{
			set { this.hp = value; }
			get { return this.hp; }
		}

		public double MaxSP
		{
			set { this.maxSP = value; }
			get { return this.maxSP; }
		}

		public double Sp
		{
			set { this.sp = value; }
			get { return this.sp; }
		}

		/// <summary>
		/// The setter redraws the gauge colours and notifies samkinAttackView only when the value
		/// actually changes, so assigning the same value again does nothing. The gauge width itself
		/// is set in FirstStatusSet.
		/// </summary>
		public double Power
		{
			set
			{
				if (power != value) {
					power = value;
					updatePowGaugeBar();
					samkinAttackView.NotifyModifiedMemberGauge(this);
				}
			}

			get { return power; }
		}


		/// <summary>
		/// Wires the lock button to LockOn, which relies on the managers found in Awake.
		/// </summary>
		void Start()
		{
			LockBtn.onClick.AddListener(this.LockOn);
		}

		// Use this for initialization
		void Awake()
		{
			// Managers are found by object name. GameManager holds the ViewManager,
			// BehaviourController and SamkinAttackViewManager, and UIManager holds MainUI.
			Manager = GameObject.Find("GameManager").GetComponent<ViewManager>();
			behaviour = GameObject.Find("GameManager").GetComponent<BehaviourController>();
			UIManager = GameObject.Find("UIManager").GetComponent<MainUI>();
			samkinAttackView = GameObject.Find("GameManager").GetComponent<SamkinAttackViewManager>();
			// The delegate is bound once to the controller found above, so every later LockOn
			// reports to that instance.
			synchronizeFriendTargetAction = behaviour.SaveFriendTargetData;
		}
        

		// Update is called once per frame
		void Update()
		{

		}


		/// <summary>
		/// Must be called after jobId, hp, maxHP and power are set, since it draws the gauges from
		/// them. The healing listener is registered under BattleDataId, while the other listeners
		/// use the id carried in data.
		/// </summary>
		public void Initialize(List<SoldierRect> rect, MemberInfo data)
		{

			AbnormalStatusManager.Instance.GetStateAction<HealingStateAction>().AddMemberHealEventListener(BattleDataId, this);

			DefaultPosition = new Vector3(0.179f, -0.333f, 0);
			WrapperDefaultPosition = new Vector3(-5f, 133, 0);

			// jobId is passed as its default string form, so 12 becomes "12", together with the
			// rect list to the PlayerLoad on Job.
			Job.GetComponent<PlayerLoad>().Initialize(jobId.ToString(), true, rect);

			FirstStatusSet();
			roleIconSet();

			// ローカル変数captureなlambdaを避けて新オブジェクトを生成する回数を減らす
			ApplyCpuLabel();
			// Re-evaluates the CPU label whenever a member disconnects; the handler filters by
			// BattleDataId.
			UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().OnDisconnectMember += this.ActiveMembers_OnDisconnect;

			// Each state action receives this instance as its listener for the member. The poison
			// registration uses the poison-specific listener interface that OnPoisonDamage belongs
			// to.
			AbnormalStatusManager.Instance.GetStateAction<ConfusionStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<ParalysisStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<PoisonStateAction>()
				.AddMemberPoisonEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<BlindnessStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<SpSpeedStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<UAttackGuageStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<DamageQuantityUpStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);
			AbnormalStatusManager.Instance.GetStateAction<DamageQuantityCutStateAction>()
				.AddMemberEventListener(data.usolo_battle_user_data_id, this);

			// Once FIRST_TIME seconds pass, later OnPossession calls only queue effects for the
			// next Play call.
			StartCoroutine(waitAnimation(FIRST_TIME, () =>
			{
				this.IsFirstStatusChanged = true;
			}));
		}


		/// <summary>
		/// Puts the Job sprite on the Lhs_UI sorting layer for two seconds, then sets it to lhs,
		/// whatever layer it had before.
		/// </summary>
		public void ChangeTheSortingLayer()
		{
			Job.GetComponent<SpriteRenderer>().sortingLayerName = "Lhs_UI";
			StartCoroutine(waitAnimation(2, () =>
			{
				Job.GetComponent<SpriteRenderer>().sortingLayerName = "lhs";
			}));
		}

		/// <summary>
		/// Builds the sprite name from the role id and level. Level 1 uses the bare name, so role 3
		/// gives type_icon_3, while level 2 gives type_icon_3_2.
		/// </summary>
		private void roleIconSet()
		{
            MemberInfo dat = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[BattleDataId];
            int roletype = dat.role_mst_id;
            int rolelv = dat.role_level;
            
            if(rolelv == 1){
                RoleIcon.sprite = Manager.GetIncludedSceneSpriteByName("type_icon_" + roletype.ToString("0"));
            }else{
                RoleIcon.sprite = Manager.GetIncludedSceneSpriteByName("type_icon_" + roletype.ToString("0") + "_" + rolelv.ToString("0"));
            }
            
		}

		/// <summary>
		/// Redraws the power and HP gauges from the cached fields and picks the idle or low-HP
		/// animation. It is rerun after every poison or heal tick.
		/// </summary>
		public void FirstStatusSet()
		{
			double winHP = maxHP - hp;
			//プレイヤー１の左下テキスト
			HPDeno.text = "";

			//HPの残量
			float time = 1f;
			// The scale shrinks as power grows: power 30 gives an x scale of 0.7, and power 100
			// gives 0.
			PowGuegeScale.transform.localScale = new Vector3((float)(1 - (power / 100d)), 1, 1);
			// A member with no HP is flagged dead on the animator and shown knocked out.
			if (hp <= 0)
			{
				ActionAnimator.SetBool(AnimParam.IsDead.ToString(), true);
				ActionAnimator.Play("knock_out");
			}
			// The front bar's current width shows whether HP fell. If it did, the front bar snaps
			// to the new ratio and the red trailing bar shrinks over one second. Otherwise the
			// green trailing bar grows first, and the front bar follows after the same second.
			if (HPGuegeScale.transform.localScale.x > (float)(hp / maxHP))
			{   //HPが減るターンの時

				HPSecond.GetComponent<Image>().color = new Color(205f / 255f, 0, 0);
				HPGuegeScale.transform.localScale = new Vector3((float)(hp / maxHP), 1, 1);
				iTween.ScaleTo(HPSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", time));
			}
			else
			{   //HPが回復するターンの時
				HPSecond.GetComponent<Image>().color = new Color(88f / 255f, 242f / 255f, 0);
				iTween.ScaleTo(HPSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", time));

				StartCoroutine(waitAnimation(time, () =>
				{
					HPGuegeScale.transform.localScale = new Vector3((float)(hp / maxHP), 1, 1);
				}));
			}
			// A ratio strictly between 0 and 0.2 plays the alert; 150 of 1000 HP gives 0.15, for
			// example. A ratio of 0, or anything at or above 0.2, falls to the normal animation.
			if ((float)(hp / maxHP) < 0.2f && (float)(hp / maxHP) > 0)
			{
				ActionAnimator.Play("SC_life_alert");
			}
			else
			{
				ActionAnimator.Play("etc_normal");
			}
		}

		private void gotoEnemy()
		{
			// Moves the Job child onto the world position of the Enemy's TargetSight child, so
			// Enemy must be assigned.
			GameObject EnemyTarget = Enemy.transform.FindChild("TargetSight").gameObject;
			this.transform.FindChild("Job").transform.position = new Vector3(EnemyTarget.transform.position.x, EnemyTarget.transform.position.y, EnemyTarget.transform.position.z);
		}

		public void EndFirstAction()
		{

		}

		//ターゲットをロックオンする関数
		public void LockOn()
		{
			//行動できる状態でなかったらリターン
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>() == null
					|| !UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().HasMember(BattleDataId))
			{
				return;
			}

			// A member whose hp in the shared model is zero or below cannot be targeted. This
			// check reads the model, not the local hp field.
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[BattleDataId].hp <= 0)
			{
				return;
			}

			// Turns off ally lock-ons through the ViewManager before showing this member's cursor
			// and reporting its id through synchronizeFriendTargetAction.
			Manager.AllAllyLockOff();

			LockOnCursor.SetActive(true);
			LockonAnimator.Play("GvcBossTargeScale");

			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_TargetCursorForFriendly"));

			synchronizeFriendTargetAction(this.BattleDataId);
		}

		/// <summary>
		/// Plays the hit reaction using the shared member model. The continuation runs at once when
		/// IsAnimating is set. When the model or member is missing, only the IsFinal member runs
		/// it, immediately. Otherwise only the IsFinal member runs it, after the current
		/// animation's length.
		/// </summary>
		public void PlayDamage(Action action)
		{
			if (IsAnimating)
			{
				action();
				return;
			}

			// Resets the Job child to DefaultPosition, for example after gotoEnemy has moved it.
			this.transform.FindChild("Job").transform.localPosition = DefaultPosition;

			ActiveMembersInfo aInfo = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
			if (aInfo == null)
			{
				if (IsFinal)
				{
					action();
				}
				return;
			}

			MemberInfo dat = aInfo.GetMemberInfoById(BattleDataId);
            if (dat == null)
			{
				if (IsFinal)
				{
					action();
				}
				return;
			}

			if (dat.hp > 0)
			{
				ActionAnimator.SetBool(AnimParam.IsDead.ToString(), false); // 蘇生用。何回呼んでも、正常値のため問題なし
			}
			else
			{
				// On death the cursor is hidden. For the local player's own character, whose
				// object name equals me.uuid, every skill button is set waiting and blocked, and
				// the reload button is disabled.
				ActionAnimator.SetBool(AnimParam.IsDead.ToString(), true);
                LockOnCursor.SetActive(false);

				if (this.name == UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.uuid) // 自分のキャラクター本人のみ
				{
					for (int i = 0; i < Manager.SkillBtns.Length; i++)
					{
						SkillParam skillParam = Manager.SkillBtns[i].GetComponent<SkillParam>();
						skillParam.IsWaiting = true;
						skillParam.SelfBlockBtnOn_NoCallback();
					}

					behaviour.UsoloViewManager.DisableReloadButton();
				}
			}

			// Shows any negative effects queued by OnPossession since the last Play call.
			selectNegativeEffect();

			ActionAnimator.Play("SC_knock_back");
			ActionAnimator.Play("DamageEffect");

			DamageValueWrapper.SetActive(true);
			DamageAnim.Play("DamageValueEffect_Default");
			// Wraps the damage text already set by the caller in a white colour tag; the wrapper
			// hides again after 1.5 seconds.
			DamageNum.text = "<color=#FFFFFF>" + DamageNum.text + "</color>";
			StartCoroutine(waitAnimation(1.5f, () =>
			{
				DamageValueWrapper.SetActive(false);
			}));

			if (IsFinal)
			{
				StartCoroutine(waitAnimation(ActionAnimator, action));
			}
		}

		public void PlayAttackEffect(string code)
		{
			// Plays the animator state named SkillEffect_ followed by the code, so code 01 gives
			// SkillEffect_01.
			ActionAnimator.Play("SkillEffect_" + code);
		}

		/// <summary>
		/// Refreshes the buff icons first, then plays the atk, def or generic buff animation. Only
		/// the generic case shows queued positive effects.
		/// </summary>
		public void PlayBuff(Action action, string _type)
		{
			statusChange();
			if (_type == "atk")
			{
				ActionAnimator.Play("SC_job_atk_buff");
			}
			else if (_type == "def")
			{
				ActionAnimator.Play("SC_job_def_buff");
			}
			else
			{
				ActionAnimator.Play("SC_job_buff");
				selectPositiveEffect();
			}

			if (IsFinal)
			{
				StartCoroutine(waitAnimation(ActionAnimator, action));
			}
		}

		/// <summary>
		/// Refreshes the buff icons first, then plays the atk, def or generic debuff animation.
		/// Only the generic case shows queued negative effects.
		/// </summary>
		public void PlayDebuff(Action action, string _type)
		{
			statusChange();
			if (_type == "atk")
			{
				ActionAnimator.Play("SC_job_atk_debuff");
			}
			else if (_type == "def")
			{
				ActionAnimator.Play("SC_job_def_debuff");
			}
			else
			{
				ActionAnimator.Play("SC_job_debuff");
				selectNegativeEffect();
			}

			if (IsFinal)
			{
				StartCoroutine(waitAnimation(ActionAnimator, action));
			}
		}

		/// <summary>
		/// The recovery number is shown for 1.5 seconds unless its text is empty or exactly "0".
		/// RecoverAnim plays in every case.
		/// </summary>
		public void PlayRecover(Action action)
		{
			ActionAnimator.Play("SC_job_recover");

			if (IsFinal)
			{
				StartCoroutine(waitAnimation(ActionAnimator, action));
			}

			if (!string.IsNullOrEmpty(RecoverNum.text) && !RecoverNum.text.Equals("0"))
			{
				RecoverValueWrapper.SetActive(true);
				StartCoroutine(waitAnimation(1.5f, () =>
				{
					RecoverValueWrapper.SetActive(false);
				}));
			}

			RecoverAnim.Play("DamageValueEffect_Default");
		}

		/// <summary>
		/// Plays the deferred removals recorded by OnRelease for states that ended without a
		/// timeout.
		/// </summary>
		public void PlayAbnormalEffectRecover(Action action)
		{
			ActionAnimator.Play("SC_job_effect_recover");
			this.selectReleaseNegativeEffect();

			if (this.IsFinal)
			{
				StartCoroutine(waitAnimation(ActionAnimator, action));
			}
		}

		/// <summary>
		/// The CPU label is visible exactly when IsActive reports this member as not active. The
		/// label object is optional.
		/// </summary>
		public void ApplyCpuLabel()
		{
			bool isHuman = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().IsActive(BattleDataId);

			if (CpuLabel != null && CpuLabel.gameObject != null)
			{

				CpuLabel.gameObject.SetActive(!isHuman);
			}
		}

		/// <summary>
		/// Waits to the end of the frame so the state started by the preceding Play call is the
		/// current one. It then waits that state's length on layer 0 before running the action.
		/// </summary>
		private IEnumerator waitAnimation(Animator anim, Action action)
		{
			yield return new WaitForEndOfFrame();
			yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
			Debug.Log("enemy: and animation");
			action();
		}

		/// <summary>
		/// Runs the action after a fixed delay. statusChangeStart also stores the returned
		/// enumerator so the wait can be stopped.
		/// </summary>
		private IEnumerator waitAnimation(float time, Action action)
		{
			yield return new WaitForSeconds(time);
			action();
		}

		/// <summary>
		/// Power is mapped to 0..1 of 100 and clamped, and a full gauge takes priority over the
		/// buff colours. So 100 or 150 gives the full colours, 60 with isSABuff gives the buff
		/// colours, and 60 without it gives the normal ones. Refresh applies the new colours.
		/// </summary>
		private void updatePowGaugeBar()
		{
			float normalized = Mathf.Clamp01((float)power / 100f);
			if (normalized >= 1)
			{
				PowGuegeImage.colorLeft = powGuegeColorFillLeft;
				PowGuegeImage.colorRight = powGuegeColorFillRight;
			}
			else if (isSABuff)
			{
				PowGuegeImage.colorLeft = powGuageColorBuffLeft;
				PowGuegeImage.colorRight = powGuageColorBuffRight;
			}
			else
			{
				PowGuegeImage.colorLeft = powGuegeColorNormalLeft;
				PowGuegeImage.colorRight = powGuegeColorNormalRight;
			}
			PowGuegeImage.Refresh();
		}

		private void statusChange()
		{
			// Reads this member's statuses from the shared model. A null member, null array or
			// empty array leaves the icons as they are.
			MemberInfo member = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[BattleDataId];
			if (member == null || member.statuses == null)
			{
				return;
			}

			if (member.statuses.Length == 0)
			{
				return;
			}

			for (int i = 0; i < member.statuses.Length; i++)
			{
				StatusInfo info = member.statuses[i];

				// Each direction cancels its opposite: a buff code stops the matching debuff timer
				// and hides its icon, and a debuff code does the same to the buff.
				if (info.status_effect == 50) //transAtkdifence_up
				{
					if (attackDebuffTimer != null)
					{
						StopCoroutine(attackDebuffTimer);
						attackDebuffTimer = null;
					}
					stopTimer(AttackDeBuffIcon);

					// The value is compared in whole hundredths: 0.25 gives 25 and starts the
					// icon, while 0.005 gives 0 and starts nothing.
					if (Math.Floor(info.value * 100) > 0)
					{
						attackBuffStart(info);
					}
				}
				else if (info.status_effect == 51) //transAtkdifence_down
				{
					if (attackBuffTimer != null)
					{
						StopCoroutine(attackBuffTimer);
						attackBuffTimer = null;
					}
					stopTimer(AttackBuffIcon);

					if (Math.Floor(info.value * 100) > 0)
					{
						attackDebuffStart(info);
					}
				}
				else if (info.status_effect == 60) //transDefdifence_up
				{
					if (defDebuffTimer != null)
					{
						StopCoroutine(defDebuffTimer);
						defDebuffTimer = null;
					}
					stopTimer(DefenseDeBuffIcon);

					if (Math.Floor(info.value * 100) > 0)
					{
						defenseBuffStart(info);
					}
				}
				else if (info.status_effect == 62) //transDefdifence_down
				{
					if (defBuffTimer != null)
					{
						StopCoroutine(defBuffTimer);
						defBuffTimer = null;
					}
					stopTimer(DefenseBuffIcon);

					if (Math.Floor(info.value * 100) > 0)
					{
						defenseDebuffStart(info);
					}
				}
			}
		}

		/// <summary>
		/// Only hides the icon; callers stop the coroutine themselves.
		/// </summary>
		private void stopTimer(GameObject icon)
		{
			icon.SetActive(false);
		}

		private void attackBuffStart(StatusInfo info)
		{
			buffStart(AttackBuffIcon, info, "attackBuffTimer");
		}

		private void attackDebuffStart(StatusInfo info)
		{
			debuffStart(AttackDeBuffIcon, info, "attackDebuffTimer");
		}

		private void defenseBuffStart(StatusInfo info)
		{
			buffStart(DefenseBuffIcon, info, "defBuffTimer");
		}

		private void defenseDebuffStart(StatusInfo info)
		{
			debuffStart(DefenseDeBuffIcon, info, "defDebuffTimer");
		}

		/// <summary>
		/// Picks the icon sprite by level from the ImagePack on a prefab in the
		/// singlecampaign_image_pack bundle. Level n uses Images[n-1], so with three images levels
		/// 1 to 3 are valid. Level 0 hides the icon, and negative or too-high levels log an error
		/// and hide it.
		/// </summary>
		private void setupStatusIcon(string prefabName, GameObject targetObject, StatusInfo info)
		{
			GameObject iconPrefab = AssetLoader.Instance.GetLoadedAssetBundle(
				  "singlecampaign_image_pack").LoadAsset<GameObject>(prefabName);
			ImagePack imagePack = iconPrefab.GetComponent<ImagePack>();

			if (imagePack == null)
			{
				Debug.LogError("asset bundle load error: " + prefabName);
				return;
			}

			if (info.level > imagePack.Images.Length || info.level < 0)
			{
				Debug.LogError("out of range info.level is " + info.level);
				targetObject.SetActive(false);
				return;
			}

			if (info.level <= 0)
			{
				targetObject.SetActive(false);
				return;
			}
			else
			{
				targetObject.SetActive(true);
			}

			Image image = targetObject.GetComponent<Image>();

			if (image == null)
			{
				Debug.LogError(targetObject.name + " has not Image Component");
				return;
			}
			image.sprite = imagePack.Images[info.level - 1];
			// Hides the value child so only the level sprite shows.
			targetObject.transform.FindChild("value").gameObject.SetActive(false);
		}

		/// <summary>
		/// Starts the expiry timer before choosing the sprite, so a level-0 status hidden by
		/// setupStatusIcon still has a timer running. Codes other than 50 and 60 leave the sprite
		/// unchanged.
		/// </summary>
		private void buffStart(GameObject icon, StatusInfo info, string timer)
		{
			statusChangeStart(icon, info, timer);
			Debug.Log("(buffStart) info.status_effect ... " + info.status_effect);
			if (info.status_effect == 50)
			{
				setupStatusIcon("attack_buff_icon", icon, info);
			}
			else if (info.status_effect == 60)
			{
				setupStatusIcon("defence_buff_icon", icon, info);
			}
		}

		/// <summary>
		/// Same order as buffStart, for codes 51 and 62; any other code leaves the sprite
		/// unchanged.
		/// </summary>
		private void debuffStart(GameObject icon, StatusInfo info, string timer)
		{
			statusChangeStart(icon, info, timer);
			Debug.Log("(debuffStart) info.status_effect ... " + info.status_effect);
			if (info.status_effect == 51)
			{
				setupStatusIcon("attack_debuff_icon", icon, info);
			}
			else if (info.status_effect == 62)
			{
				setupStatusIcon("defence_debuff_icon", icon, info);
			}
		}

		//each
		private void statusChangeStart(GameObject icon, StatusInfo info, string _timer)
		{
			// Converts the status end time into seconds from the current server time, so an end
			// 12.5 seconds ahead gives 12.5. The timer name selects which field holds the
			// coroutine, and any name that matches none of the first three falls to the defense
			// debuff slot.
			BehaviourController behaviour = GameObject.Find("GameManager").GetComponent<BehaviourController>();
			double sec = timeCalc(behaviour.timer.GetServerCurrentTime(), info.duration_date);

			// Hides the icon when the wait ends.
			Action action = () =>
			{
				icon.SetActive(false);
				_timer = null;
			};

			icon.SetActive(true);

			if (_timer == "attackBuffTimer")
			{
				// A running timer for the same slot is stopped first, so a refreshed status
				// restarts its countdown instead of leaving two waits running.
				if (attackBuffTimer != null)
				{
					StopCoroutine(attackBuffTimer);
					attackBuffTimer = null;
				}
				attackBuffTimer = waitAnimation((float)sec, action);
				StartCoroutine(attackBuffTimer);
			}
			else if (_timer == "attackDebuffTimer")
			{
				if (attackDebuffTimer != null)
				{
					StopCoroutine(attackDebuffTimer);
					attackDebuffTimer = null;
				}
				attackDebuffTimer = waitAnimation((float)sec, action);
				StartCoroutine(attackDebuffTimer);
			}
			else if (_timer == "defBuffTimer")
			{
				if (defBuffTimer != null)
				{
					StopCoroutine(defBuffTimer);
					defBuffTimer = null;
				}
				defBuffTimer = waitAnimation((float)sec, action);
				StartCoroutine(defBuffTimer);
			}
			else //defDebuffTimer
			{
				if (defDebuffTimer != null)
				{
					StopCoroutine(defDebuffTimer);
					defDebuffTimer = null;
				}
				defDebuffTimer = waitAnimation((float)sec, action);
				StartCoroutine(defDebuffTimer);
			}

		}

		private double timeCalc(DateTime now, DateTime duration)
		{
			// Returns the end time minus now in seconds, which is negative when the end time has
			// already passed.
			TimeSpan ts = duration - now;
			return ts.TotalSeconds;
		}

		private void ActiveMembers_OnDisconnect(MemberInfo disconnectUser)
		{
			// Only reacts when the disconnected member is this one.
			if (disconnectUser.usolo_battle_user_data_id == this.BattleDataId)
			{
				this.ApplyCpuLabel();
			}
		}

		public void PlayNextStepDash()
		{
			// Uses the local hp field, so a dead member does not play the wave-clear animation.
			if (hp <= 0)
			{
				return;
			}

			ActionAnimator.Play("SC_job_WaveClear");
		}

		/// <summary>
		/// Replaces any current aura with a new instance named after attr, so attr 3 loads
		/// SamkinAttackStartAvatarAirAnim_003. The instance is parented to this object at a fixed
		/// local offset and a very small scale.
		/// </summary>
		public void SetAura(int attr)
		{
			if (Aura != null)
			{
				DeleteAura();
			}

			string auraName = "SamkinAttackStartAvatarAirAnim_00" + attr.ToString();
			GameObject AuraPrefab = AssetLoader.Instance.GetAsset("singlecampaign_samkin_attack_start_avatar_air", auraName, true);
			GameObject tmp = Instantiate(AuraPrefab);

			Vector3 pos = new Vector3(0.162f, -0.364f, 0);
			Vector3 defaultScale = new Vector3(0.002f, 0.002f, 0.002f);

			tmp.transform.parent = this.gameObject.transform;
			tmp.transform.localPosition = pos;
			tmp.transform.localScale = defaultScale;

			Aura = tmp;

		}

		public void DeleteAura()
		{
			if (Aura == null) return;
			// Destroys the aura object; the field still refers to it, and Unity's null check
			// treats it as null once it is destroyed.
			Destroy(Aura);
		}

		public void MoveToDefaultPosition()
		{
			// Sets the world position of this object, not of the Job child.
			this.gameObject.transform.position = WrapperDefaultPosition;
		}

		public void PlayVictory()
		{
			ActionAnimator.Play("SC_job_victory");
		}

		public void EnterHighlighting()
		{
			// Restores the full-white tint on the Job sprite, and does nothing if the renderer
			// cannot be found.
			SpriteRenderer jobRenderer = NullSafeUtil.GetComponent<SpriteRenderer>(Job, true);
			if (jobRenderer == null)
			{
				return;
			}

			jobRenderer.color = highlightColor;
		}

		public void ApplyAttackIgnition()
		{
			// Shows the ignition object and hides it again after a delay of 1 through
			// CoroutineUtil. Each call schedules its own hide.
			AttackIngition.SetActive(true);

			CoroutineUtil.InvokeWaitDelay(this, 1, () =>
			{
				AttackIngition.SetActive(false);
			});
		}

		public void LeaveHighlighting()
		{
			// Darkens the Job sprite to the lowlight tint, and does nothing if the renderer cannot
			// be found.
			SpriteRenderer jobRenderer = NullSafeUtil.GetComponent<SpriteRenderer>(Job, true);
			if (jobRenderer == null)
			{
				return;
			}

			jobRenderer.color = lowlightColor;
		}
		/// <summary>
		/// Marks every onset effect as already played, discarding anything still queued; cure flags
		/// are kept.
		/// </summary>
		private void allEffectFlagreset()
		{
			playedPoison = true;
			playedConfuse = true;
			playedHealing = true;
			playedBlind = true;
			playedSpeedUp = true;
			playedSpeedDown = true;
			playedParalysis = true;
			playedSPSpeedUp = true;
			playedSPSpeedDown = true;
			playedPowGaugeSpeedUp = true;
			playedPowGaugeSpeedDown = true;
			playedDamageUp = true;
			playedDamageCut = true;
		}
		/// <summary>
		/// Plays each queued negative effect in a fixed order. Each on method clears its own flag,
		/// so a second call plays nothing new.
		/// </summary>
		private void selectNegativeEffect()
		{
			if (!playedConfuse)
			{
				onConfusion();
			}
			if (!playedParalysis)
			{
				onParalysis();
			}
			if (!playedBlind)
			{
				onBlind();
			}
			if (!playedPoison)
			{
				onPoison();
			}
			if (!playedPowGaugeSpeedDown)
			{
				onUAttackGuageSpeedDown();
			}
			if (!playedSPSpeedDown)
			{
				onSPSpeedDown();
			}
			if (!playedSpeedDown)
			{
				onSpeedDown();
			}

		}
		/// <summary>
		/// Plays each queued positive effect; a flag whose effect object is missing stays queued
		/// for the next call.
		/// </summary>
		private void selectPositiveEffect()
		{
			if (!playedHealing)
			{
				onHealing();
			}
			if (!playedSPSpeedUp)
			{
				onSPSpeedUp();
			}
			if (!playedSpeedUp)
			{
				onSpeedUp();
			}
			if (!playedPowGaugeSpeedUp)
			{
				onUAttackGuageSpeedUp();
			}
			if (!playedDamageUp)
			{
				onDamageUp();
			}
			if (!playedDamageCut)
			{
				onDamageCut();
			}
		}
		/// <summary>
		/// Plays each deferred removal recorded by OnRelease and resets its cure flag.
		/// </summary>
		private void selectReleaseNegativeEffect()
		{
			if (!playedCureConfuse)
			{
				releaseConfusion();
			}
			if (!playedCurePoison)
			{
				releasePoison();
			}
			if (!playedCureParalysis)
			{
				releaseParalysis();
			}
			if (!playedCureBlind)
			{
				releaseBlind();
			}
			if (!playedCureSpeedDown)
			{
				releaseSpeedDown();
			}
			if (!playedCureSPSpeedDown)
			{
				releaseSPSpeedDown();
			}
			if (!playedCurePowGaugeSpeedDown)
			{
				releaseUAttackGuageSpeedDown();
			}

		}

		/// <summary>
		/// Queues an effect for each known status code in st, then plays all queued effects at
		/// once. Unknown codes are ignored, and effects already queued stay queued because nothing
		/// is reset first.
		/// </summary>
		public void FirstStatusEffectSet(StatusInfo[] st)
		{
			for (int i = 0; i < st.Length; i++)
			{
				int SE = st[i].status_effect;
				if (SE == 1) //毒
				{
					playedPoison = false;
				}
				else if (SE == 4) //混乱
				{
					playedConfuse = false;
				}
				else if (SE == 2) //麻痺
				{
					playedParalysis = false;
				}
				else if (SE == 3) //暗闇
				{
					playedBlind = false;
				}
				else if (SE == 20) //行動速度up
				{
					playedSpeedUp = false;
				}
				else if (SE == 21) //行動速度down
				{
					playedSpeedDown = false;
				}
				else if (SE == 30) //SP速度up
				{
					playedSPSpeedUp = false;
				}
				else if (SE == 31) //SP速度down
				{
					playedSPSpeedDown = false;
				}
				else if (SE == 40) //全力ゲージup
				{
					playedPowGaugeSpeedUp = false;
				}
				else if (SE == 41) //全力ゲージdown
				{
					playedPowGaugeSpeedDown = false;
				}
				else if (SE == 5) //自動回復
				{
					playedHealing = false;
				}
				else if (SE == 7) //刀
				{
					playedDamageUp = false;
				}
				else if (SE == 6) //盾
				{
					playedDamageCut = false;
				}
			}
			selectNegativeEffect();
			selectPositiveEffect();
		}

		/// <summary>
		/// Called when a state takes hold. It first discards queued onset effects, then queues only
		/// the one for kickAction. The SP, action-speed, gauge and damage actions use
		/// latestStatus.status_effect to choose up or down. The effect plays at once only while
		/// IsFirstStatusChanged is false; otherwise it waits for a Play call or
		/// FirstStatusEffectSet.
		/// </summary>
		public void OnPossession(AbstractStateAction kickAction, StatusInfo latestStatus)
		{
			// リセット
			allEffectFlagreset();

			// Each check compares the exact runtime type, so a subclass of a state action matches
			// none of them.
			if (kickAction.GetType() == typeof(ConfusionStateAction))
			{
				Debug.Log("混乱した！" + BattleDataId);
				playedConfuse = false;
			}

			if (kickAction.GetType() == typeof(ParalysisStateAction))
			{
				Debug.Log("麻痺した！" + BattleDataId);
				playedParalysis = false;
			}

			if (kickAction.GetType() == typeof(PoisonStateAction))
			{
				Debug.Log("毒！" + BattleDataId);
				playedPoison = false;
			}

			if (kickAction.GetType() == typeof(HealingStateAction))
			{
				Debug.Log("自動回復！" + BattleDataId);
				playedHealing = false;
			}

			if (kickAction.GetType() == typeof(BlindnessStateAction))
			{
				Debug.Log("暗闇！" + BattleDataId);
				playedBlind = false;
			}

			if (kickAction.GetType() == typeof(SpSpeedStateAction))
			{
				Debug.Log("SP速度変更！" + BattleDataId);
				// Code 30 queues the speed-up and 31 the speed-down; any other code queues
				// nothing.
				if (latestStatus.status_effect == 30)
				{
					Debug.Log("UP!!!");
					playedSPSpeedUp = false;
				}
				else if (latestStatus.status_effect == 31)
				{
					Debug.Log("DOWN!!!");
					playedSPSpeedDown = false;
				}
			}

			if (kickAction.GetType() == typeof(ActionSpeedStateAction))
			{
				Debug.Log("行動速度変更！" + BattleDataId);
				if (latestStatus.status_effect == 20)
				{
					Debug.Log("UP!!!");
					playedSpeedUp = false;
				}
				else if (latestStatus.status_effect == 21)
				{
					Debug.Log("DOWN!!!");
					playedSpeedDown = false;
				}
			}

			if (kickAction.GetType() == typeof(UAttackGuageStateAction))
			{
				Debug.Log("全力解放ゲージ速度変更！" + BattleDataId);
				if (latestStatus.status_effect == 40)
				{
					Debug.Log("UP!!!");
					playedPowGaugeSpeedUp = false;
				}
				else if (latestStatus.status_effect == 41)
				{
					Debug.Log("DOWN!!!");
					playedPowGaugeSpeedDown = false;
				}
			}

			// Both damage-quantity actions handle codes 7 and 6 identically, so either action can
			// queue either effect.
			if (kickAction.GetType() == typeof(DamageQuantityUpStateAction))
			{
				Debug.Log("ダメージ値変更！（盾／刀）" + BattleDataId);
				if (latestStatus.status_effect == 7)
				{
					Debug.Log("刀!!!");
					playedDamageUp = false;
				}
				else if (latestStatus.status_effect == 6)
				{
					Debug.Log("盾!!!");
					playedDamageCut = false;
				}
			}

			if (kickAction.GetType() == typeof(DamageQuantityCutStateAction))
			{
				Debug.Log("ダメージ値変更！（盾／刀）" + BattleDataId);
				if (latestStatus.status_effect == 7)
				{
					Debug.Log("刀!!!");
					playedDamageUp = false;
				}
				else if (latestStatus.status_effect == 6)
				{
					Debug.Log("盾!!!");
					playedDamageCut = false;
				}
			}

			// 状態遷移開始を1回だけ呼ぶ
			if (!this.IsFirstStatusChanged)
			{
				this.IsFirstStatusChanged = true;
				selectNegativeEffect();
				selectPositiveEffect();
			}
		}

		/// <summary>
		/// Called when a state ends. With isTimeout set, the visual is removed at once; otherwise
		/// the matching cure flag is cleared and removal waits for PlayAbnormalEffectRecover.
		/// Healing, the up variants of SP, action speed and gauge, and both damage effects are
		/// removed at once either way.
		/// </summary>
		public void OnRelease(AbstractStateAction kickAction, StatusInfo latestStatus, bool isTimeout)
		{

			if (kickAction.GetType() == typeof(ConfusionStateAction))
			{
				Debug.Log("混乱がなおった！" + BattleDataId);
				// 入力中断系で消滅する場合は、タイムアウトしない設計
				if (isTimeout)
				{
					releaseConfusion();
				}
				else
				{
					playedCureConfuse = false;
				}
			}

			if (kickAction.GetType() == typeof(ParalysisStateAction))
			{
				Debug.Log("麻痺がなおった！" + BattleDataId);
				if (isTimeout)
				{
					releaseParalysis();
				}
				else
				{
					playedCureParalysis = false;
				}
			}

			if (kickAction.GetType() == typeof(PoisonStateAction))
			{
				Debug.Log("毒なおった！" + BattleDataId);
				if (isTimeout)
				{
					releasePoison();
				}
				else
				{
					playedCurePoison = false;
				}
			}

			if (kickAction.GetType() == typeof(HealingStateAction))
			{
				Debug.Log("自動回復が終わった！" + BattleDataId);
				releaseHealing(); // HealingStateActionはisTimeoutの値にかかわらず、無効化
			}

			if (kickAction.GetType() == typeof(BlindnessStateAction))
			{
				Debug.Log("暗闇が終わった！" + BattleDataId);
				if (isTimeout)
				{
					releaseBlind();
				}
				else
				{
					playedCureBlind = false;
				}
			}

			if (kickAction.GetType() == typeof(SpSpeedStateAction))
			{
				Debug.Log("SP速度変更なおった！" + BattleDataId);
				if (latestStatus.status_effect == 30)
				{
					Debug.Log("UP!!!");
					releaseSPSpeedUp(); // SPGuage系はisTimeoutの値にかかわらず、無効化
				}
				else if (latestStatus.status_effect == 31)
				{
					Debug.Log("DOWN!!!");
					if (isTimeout)
					{
						releaseSPSpeedDown();
					}
					else
					{
						playedCureSPSpeedDown = false;
					}
				}
			}

			if (kickAction.GetType() == typeof(ActionSpeedStateAction))
			{
				Debug.Log("行動速度変更なおった！" + BattleDataId);
				if (latestStatus.status_effect == 20)
				{
					Debug.Log("UP!!!");
					releaseSpeedUp(); // ActionGuage系はisTimeoutの値にかかわらず、無効化
				}
				else if (latestStatus.status_effect == 21)
				{
					Debug.Log("DOWN!!!");
					if (isTimeout)
					{
						releaseSpeedDown();
					}
					else
					{
						playedCureSpeedDown = false;
					}
				}
			}

			if (kickAction.GetType() == typeof(UAttackGuageStateAction))
			{
				Debug.Log("全力解放ゲージ速度変更なおった！" + BattleDataId);
				if (latestStatus.status_effect == 40)
				{
					Debug.Log("UP!!!");
					releaseUAttackGuageSpeedUp(); // UAttackGuage系はisTimeoutの値にかかわらず、無効化
				}
				else if (latestStatus.status_effect == 41)
				{
					Debug.Log("DOWN!!!");
					if (isTimeout)
					{
						releaseUAttackGuageSpeedDown();
					}
					else
					{
						playedCurePowGaugeSpeedDown = false;
					}
				}
			}

			if (kickAction.GetType() == typeof(DamageQuantityUpStateAction))
			{
				Debug.Log("ダメージ値変更終了！（盾／刀）" + BattleDataId);
				if (latestStatus.status_effect == 7)
				{
					Debug.Log("刀!!!");
					releaseDamageUp(); // DamageUp系はisTimeoutの値にかかわらず、無効化
				}
				else if (latestStatus.status_effect == 6)
				{
					Debug.Log("盾!!!");
					releaseDamageCut(); // DamageUp系はisTimeoutの値にかかわらず、無効化
				}
			}

			if (kickAction.GetType() == typeof(DamageQuantityCutStateAction))
			{
				Debug.Log("ダメージ値変更終了！（盾／刀）" + BattleDataId);
				if (latestStatus.status_effect == 7)
				{
					Debug.Log("刀!!!");
					releaseDamageUp(); // DamageUp系はisTimeoutの値にかかわらず、無効化
				}
				else if (latestStatus.status_effect == 6)
				{
					Debug.Log("盾!!!");
					releaseDamageCut(); // DamageUp系はisTimeoutの値にかかわらず、無効化
				}
			}
		}

		public void onConfusion()
		{
			// Public so it can also be triggered directly; plays the sound, shows the effect and
			// marks it played.
			if (ConfuseEffect == null) return;
			playedConfuse = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_004"));
			ConfuseEffect.SetActive(true);
		}

		public void releaseConfusion()
		{
			if (ConfuseEffect == null) return;
			playedCureConfuse = true;
			ConfuseEffect.SetActive(false);
		}

		/// <summary>
		/// Besides showing the effect object, tints the character sprite and swaps the HP gauge
		/// gradient to the poison colours. The child paths Job/JobPosition/Job and
		/// HP/GuegeArea/HPBar/BarBG/Image must exist.
		/// </summary>
		private void onPoison()
		{
			if (PoisonEffect == null) return;
			Debug.Log("毒実行" );
			playedPoison = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_001"));
			PoisonEffect.SetActive(true);

			var character =this.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job");
			character.GetComponent<SpriteRenderer>().color = new Color(154f/255f, 40f/255f, 195f/255f); // #9A28C3

			// HPゲージ
			var barbgTransform = this.transform.FindChild("HP").transform.FindChild("GuegeArea").transform.FindChild("HPBar").transform.FindChild("BarBG").transform;

			var hpGuageImageTransform = barbgTransform.transform.FindChild("Image");
			hpGuageImageTransform.GetComponent<GradientColor>().colorLeft = hpGuagePoisonColorLeft;
			hpGuageImageTransform.GetComponent<GradientColor>().colorRight = hpGuagePoisonColorRight;

			// The gradient component is toggled off and on after the colour change, as
			// releasePoison also does.
			hpGuageImageTransform.GetComponent<GradientColor>().enabled = false;
			hpGuageImageTransform.GetComponent<GradientColor>().enabled = true;
		}

		/// <summary>
		/// Stores the new HP truncated to an integer, so 123.7 becomes 123, then redraws the
		/// gauges. The other parameters are not used.
		/// </summary>
		public void OnPoisonDamage(PoisonStateAction actionTarget, double subtrahend, double oldhp, double nowhp)
		{
			Debug.Log("毒でHPが減少！" + nowhp );
			this.hp = (int)nowhp; // 毒は毎ターンHP減少のたびに次の状態へ
			this.FirstStatusSet();
		}

		private void releasePoison()
		{
			// Undoes onPoison: white character sprite and the normal HP gradient.
			if (PoisonEffect == null) return;
			playedCurePoison = true;
			PoisonEffect.SetActive(false);

			var character =this.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job");
			character.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f); // #FFFFFF

			// HPゲージ
			var barbgTransform = this.transform.FindChild("HP").transform.FindChild("GuegeArea").transform.FindChild("HPBar").transform.FindChild("BarBG").transform;

			var hpGuageImageTransform = barbgTransform.transform.FindChild("Image");
			hpGuageImageTransform.GetComponent<GradientColor>().colorLeft = hpGuageLeftColor;
			hpGuageImageTransform.GetComponent<GradientColor>().colorRight = hpGuageRightColor;

			hpGuageImageTransform.GetComponent<GradientColor>().enabled = false;
			hpGuageImageTransform.GetComponent<GradientColor>().enabled = true;
		}

		private void onHealing()
		{
			if (HealingEffect == null) return;
			playedHealing = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_005"));
			HealingEffect.SetActive(true);
		}

		private void releaseHealing()
		{
			// Hides the healing effect and resets the HP gradient colours. It does not toggle the
			// gradient component and clears no cure flag.
			if (HealingEffect == null) return;
			HealingEffect.SetActive(false);

			var barbgTransform = this.transform.FindChild("HP").transform.FindChild("GuegeArea").transform.FindChild("HPBar").transform.FindChild("BarBG").transform;

			var hpGuageImageTransform = barbgTransform.transform.FindChild("Image");
			hpGuageImageTransform.GetComponent<GradientColor>().colorLeft = hpGuageLeftColor;
			hpGuageImageTransform.GetComponent<GradientColor>().colorRight = hpGuageRightColor;
		}

		public void OnHealHP(HealingStateAction actionTarget, double subtrahend, double oldhp, double nowhp)
		{
			// Keeps the healed HP unrounded, unlike the poison path, and redraws the gauges.
			this.Hp = nowhp; // 自動回復は毎ターンHP回復のたびに次の状態へ
			this.FirstStatusSet();
			Debug.Log("回復した！");
		}

		private void onBlind()
		{
			if (BlindEffect == null) return;
			playedBlind = true;
			BlindEffect.SetActive(true);
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_003"));
			// For the local player's own member, also shows the full-screen blind overlay with a
			// priority sound.
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				Manager.BlindScreen.SetActive(true);
				SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_SC_OverlayStatusEffect_003_in"));
			}
		}

		private void releaseBlind()
		{
			if (BlindEffect == null) return;
			playedCureBlind = true;
			BlindEffect.SetActive(false);
			// For the local player, plays the overlay's out animation and deactivates the overlay
			// after that animation's length.
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				Manager.BlindScreen.GetComponent<Animator>().Play("OverlayStatusEffect_003_out");
				StartCoroutine(waitAnimation(Manager.BlindScreen.GetComponent<Animator>(), () =>
				{
					Manager.BlindScreen.SetActive(false);
				}));
			}
		}

		/// <summary>
		/// Sets IsFast and clears IsSlow, so the two animator flags do not both hold after an
		/// onset.
		/// </summary>
		private void onSpeedUp()
		{
			if (SpeedUpEffect == null) return;
			playedSpeedUp = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_020"));
			SpeedUpEffect.SetActive(true);
			ActionAnimator.Play("SC_job_SpeedUp");
			ActionAnimator.SetBool(AnimParam.IsSlow.ToString(), false);
			ActionAnimator.SetBool(AnimParam.IsFast.ToString(), true);
		}

		/// <summary>
		/// Clears only IsFast and returns to idle.
		/// </summary>
		private void releaseSpeedUp()
		{
			if (SpeedUpEffect == null) return;
			SpeedUpEffect.SetActive(false);
			ActionAnimator.Play("idle");
			ActionAnimator.SetBool(AnimParam.IsFast.ToString(), false);
		}

		private void onSpeedDown()
		{
			if (SpeedDownEffect == null) return;
			playedSpeedDown = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_021"));
			SpeedDownEffect.SetActive(true);
			ActionAnimator.Play("SC_job_SpeedDown");
			ActionAnimator.SetBool(AnimParam.IsFast.ToString(), false);
			ActionAnimator.SetBool(AnimParam.IsSlow.ToString(), true);
		}

		private void releaseSpeedDown()
		{
			if (SpeedDownEffect == null) return;
			playedCureSpeedDown = true;
			SpeedDownEffect.SetActive(false);
			ActionAnimator.Play("idle");
			ActionAnimator.SetBool(AnimParam.IsSlow.ToString(), false);
		}


		/// <summary>
		/// Removes any SP speed-down effect first, so only one direction shows.
		/// </summary>
		private void onSPSpeedUp()
		{
			if (SPSpeedUpEffect == null) return;
			playedSPSpeedUp = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_030"));
			releaseSPSpeedDown();
			SPSpeedUpEffect.SetActive(true);
		}

		private void releaseSPSpeedUp()
		{
			if (SPSpeedUpEffect == null) return;
			SPSpeedUpEffect.SetActive(false);
		}

		/// <summary>
		/// Removes any SP speed-up effect first, so only one direction shows.
		/// </summary>
		private void onSPSpeedDown()
		{
			if (SPSpeedDownEffect == null) return;
			playedSPSpeedDown = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_031"));
			releaseSPSpeedUp();
			SPSpeedDownEffect.SetActive(true);
		}

		private void releaseSPSpeedDown()
		{
			if (SPSpeedDownEffect == null) return;
			playedCureSPSpeedDown = true;
			SPSpeedDownEffect.SetActive(false);
		}

		/// <summary>
		/// Sets isSABuff so updatePowGaugeBar keeps the buff colours, applies them now, and for the
		/// local player switches the samkin gauge to buff mode.
		/// </summary>
		private void onUAttackGuageSpeedUp()
		{
			if (SAGuageEffect == null) return;
			playedPowGaugeSpeedUp = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_040"));
			isSABuff = true;
			SAGuageEffect.SetActive(true);

			PowGuegeImage.colorLeft = powGuageColorBuffLeft;
			PowGuegeImage.colorRight = powGuageColorBuffRight;

			SAGuageEffect.GetComponent<Animator>().Play("PowSpeedUp");

			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				this.samkinAttackView.ChangeSamkinGaugeMode("buff");
			}
		}

		/// <summary>
		/// Clears the buff and restores the normal colours even when the gauge is full. Hiding the
		/// shared SAGuageEffect object also hides a speed-down effect shown on it.
		/// </summary>
		private void releaseUAttackGuageSpeedUp()
		{
			if (SAGuageEffect == null) return;
			isSABuff = false;

			PowGuegeImage.colorLeft = powGuegeColorNormalLeft;
			PowGuegeImage.colorRight = powGuegeColorNormalRight;

			SAGuageEffect.SetActive(false);

			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				this.samkinAttackView.ChangeSamkinGaugeMode("normal");
			}
		}

		/// <summary>
		/// Shares SAGuageEffect with the speed-up and switches it to the PowSpeedDown animation;
		/// for the local player, the gauge mode becomes debuff.
		/// </summary>
		private void onUAttackGuageSpeedDown()
		{
			if (SAGuageEffect == null) return;
			playedPowGaugeSpeedDown = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_041"));
			isSADebuff = true;
			SAGuageEffect.SetActive(true);
			SAGuageEffect.GetComponent<Animator>().Play("PowSpeedDown");

			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				this.samkinAttackView.ChangeSamkinGaugeMode("debuff");
			}
		}

		/// <summary>
		/// For the local player, the gauge mode returns to normal even if a speed-up is active.
		/// </summary>
		private void releaseUAttackGuageSpeedDown()
		{
			if (SAGuageEffect == null) return;
			playedCurePowGaugeSpeedDown = true;
			isSADebuff = false;
			SAGuageEffect.SetActive(false);

			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				this.samkinAttackView.ChangeSamkinGaugeMode("normal");
			}
		}

		/// <summary>
		/// Plays the sound, shows the damage-up effect and marks it played.
		/// </summary>
		private void onDamageUp()
		{
			if (DamageUpEffect == null) return;
			playedDamageUp = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_007"));
			DamageUpEffect.SetActive(true);
		}

		private void releaseDamageUp()
		{
			if (DamageUpEffect == null) return;
			DamageUpEffect.SetActive(false);
		}

		/// <summary>
		/// Plays the sound, shows the damage-cut effect and marks it played.
		/// </summary>
		private void onDamageCut()
		{
			if (DamageCutEffect == null) return;
			playedDamageCut = true;
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_006"));
			DamageCutEffect.SetActive(true);
		}

		private void releaseDamageCut()
		{
			if (DamageCutEffect == null) return;
			DamageCutEffect.SetActive(false);
		}
		/// <summary>
		/// For the local player, also tells MainUI to enter paralysis.
		/// </summary>
		private void onParalysis()
		{
			if (ParalysisEffect == null) return;
			playedParalysis = true;
			ParalysisEffect.SetActive(true);
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_002"));
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				UIManager.OnParalysis();
			}
		}

		/// <summary>
		/// For the local player, also tells MainUI to leave paralysis.
		/// </summary>
		private void releaseParalysis()
		{
			if (ParalysisEffect == null) return;
			playedCureParalysis = true;
			ParalysisEffect.SetActive(false);
			if (UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id == BattleDataId)
			{
				UIManager.OffParalysis();
			}
		}

		/// <summary>
		/// Shows the join text for 2.6 seconds when the object name does not contain cpu and either
		/// more than 20 seconds have passed since battle start by server time, or the battle has
		/// been initialised more than once. A first initialisation 15 seconds in shows nothing.
		/// </summary>
		public void PlayJoinTextAnim()
		{
			DateTime BattleStartTime = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().start_time;
			DateTime BattleNow = this.behaviour.timer.GetServerCurrentTime();
			
			if ((BattleNow - BattleStartTime).TotalSeconds > 20 || UsoloDataStore.Instance.InitializeBattleCount > 1)
			{
                if(this.name.IndexOf("cpu") < 0){
				    JoinTextAnim.SetActive(true);
				    StartCoroutine(waitAnimation(2.6f, () =>
				    {
					    JoinTextAnim.SetActive(false);
				    }));
                }
			}
		}
	}
}
