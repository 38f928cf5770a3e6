/*
 * Runs the battle screen's HUD. On Start it fits both canvases to the screen's aspect ratio, finds
 * scene objects by name, wraps each command button and its labels in a CommandBtnObj, and then
 * wires each button's click to AttackActions, SkillAction, ArtAction, the JsonHolder connector or
 * a local handler. Other code pushes state in through the public setters for score, HP, SP, combo,
 * member counts, guild names and line position. These setters switch panels on and off and tween
 * the gauges. StartTimer starts a one-second tick that redraws the battle countdown and drives the
 * art timers. Errors, messages, reloads and recovery requests go out through DialogMediator or the
 * connector.
 */
using System;
using UnityEngine;
using System.Collections;
using TrueSync;
using UnityEngine.Events;
using UnityEngine.UI;
using Gemini;

/// <summary>
/// The DialogMediator this attribute guarantees is fetched in Awake, and ErrorPopUpOpen shows its
/// dialog through it.
/// </summary>
[RequireComponent(typeof(DialogMediator))]
public class UIBtnObjects : MonoBehaviour {
	public GameObject RearSiegeBtns;
	public GameObject FrontBtns;
	public GameObject RearBtns;
	public GameObject VanIcon;
	public GameObject BackIcon;
	public GameObject CardRefill;
	public GameObject SkillListClose;
	public GameObject ArtListClose;
	public GameObject CastleHealthWrapper;
	public GameObject DeadUIWrapper;
	public GameObject HpRefill;
	public GameObject HpRefillDead;
	public GameObject FrontArtCanBadge;
	public GameObject FrontArtPreBadge;
	public GameObject FrontArtNowBadge;
	public GameObject RearArtCanBadge;
	public GameObject RearArtPreBadge;
	public GameObject RearArtNowBadge;
	public GameObject RearSiegeArtCanBadge;
	public GameObject RearSiegeArtPreBadge;
	public GameObject RearSiegeArtNowBadge;
	public GameObject EnemyArtOn,EnemyArtReady;
	public GameObject ChatPanel;
	public GameObject LogPanel;
	public GameObject PartyGuildNameObject;
	public GameObject EnemyGuildNameObject;
	public GameObject GreyOutObject;
	public GameObject UICameraObject;
	public GameObject MainCameraObject;
	public GameObject CardRefillHalf;
	public GameObject MiddleBtns;
	public GameObject CList;
	public GameObject OverUICanvas;
	/// <summary>
	/// Start replaces whatever the inspector held here with Card1 to Card5, in that order.
	/// </summary>
	public GameObject[] CardDelegateParam;
	public GameObject Card1,Card2,Card3,Card4,Card5;
	public Image[] CardCovers;
	public GameObject ScoreEffect;
	private GameObject comboChance;
	private Text battleTimeCount;
	private Text HPnumerator;
	private Text SPnumerator;
	public Button FrontAttackBtn;
	/// <summary>
	/// This group field and every other CommandBtnObj group field get a new instance in btnSet,
	/// built from the matching Button and Text fields. setEventDelegate then reads each group's
	/// Btn.
	/// </summary>
	public CommandBtnObj FrontAttackBtnGroup;
	public Text FrontAttackBtnDescription;
	public Text FrontAttackBtnSublabel;
	public Button FrontSkillBtn;
	public Text FrontSkillBtnDescription;
	public CommandBtnObj FrontSkillBtnGroup;
	public Button RearAttackBtn;
	public Text RearAttackBtnDesciption;
	public Text RearAttackBtnSubLabel;
	public CommandBtnObj RearAttackBtnGroup;
	public Button RearAttackSiegeBtn;
	public Text RearSiegeAttackDescription;
	public Text RearSiegeAttackSubLabel;
	public CommandBtnObj RearSiegeAttackBtnGroup;
	public Button RearSkillBtn;
	public Text RearSkillBtnDescription;
	public CommandBtnObj RearSkillBtnGroup;
	public Button RearSiegeSkillBtn;
	public Text RearSiegeSkillBtnDescription;
	public CommandBtnObj RearSiegeSkillBtnGroup;
	public Button SkillListCloseBtn;
	public Button SkillStart;
	public Text SkillStartDescription;
	public CommandBtnObj SkillStartBtnGroup;
	public Button SkillClose;
	public Button FrontArtBtn;
	public Text FrontArtBtnDescription;
	public CommandBtnObj FrontArtBtnGroup;
	public Button RearArtBtn;
	public Text RearArtBtnDescription;
	public CommandBtnObj RearArtBtnGroup;
	public Button RearArtSiegeBtn;
	public Text RearArtSiegeBtnDescription;
	public CommandBtnObj RearArtSiegeBtnGroup;
	public Button ArtStartBtn;
	public Text ArtStartBtnDescription;
	public CommandBtnObj ArtStartBtnGroup;
	public Button ArtListLeftBtn;
	public Button ArtListRightBtn;
	public Button ArtListCloseBtn;
	public Button FrontDeckChangeBtn;
	public CommandBtnObj FrontDeckChangeBtnGroup;
	public Text FrontDeckChangeBtnDescription;
	public Button RearDeckChangeBtn;
	public CommandBtnObj RearDeckChangeBtnGroup;
	public Text RearDeckChangeBtnDescription;
	public Button MiniDeckChangeBtn;
	public CommandBtnObj MiniDeckChangeBtnGroup;
	public Text MiniDeckChangeBtnDescription;

	public SetSiegeData G_SetSiegeData;
	private GameObject playerCharacter; 	/// player's character. on back line, it will be "back_obj"
	public Button HomeButton;
	public Button ChatBtn;
	public Button LogBtn;
	public Button OmikujiOnBtn;
	public Button NotifyBtn;
	public Button ReloadBtnOld;
	public Button ReloadBtn;
	public Button PartyGuildNameBtn;
	public Button EnemyGuildNameBtn;
	public Button ArtClose;
	public AttackActions AttackManager;
	public SkillAction skillManager;
	public ArtAction ArtManager;
	public DeckChange DeckChangeManager;
	public Main MainInstance;
	private JsonHolder connector;
	/// <summary>
	/// Holds milliseconds since the Unix epoch. preTimer divides it by 1000 and compares it with
	/// the current epoch second.
	/// </summary>
	public long starttime;
	/// <summary>
	/// battleTimer rewrites this on every tick. It is false only while preTimer reports more than
	/// 10 and at most 180 seconds left.
	/// </summary>
	public bool IsBattleTime;
	public bool IsArtBtnDisabled;
	private Text ownScore;
	private Text enemyScore;
	private Text allyGuildName;
	private Text enemyGuildName;
	/// <summary>
	/// Holds the last member count written to the MemberNume label. It starts at 0, so a first call
	/// with 0 leaves the label untouched.
	/// </summary>
	private int now_member;
	public Button EnemyArtOnBtn;
	public Button EnemyArtReadyBtn;
	/// <summary>
	/// The number of seconds BtnEnable waits before it turns the attack and skill-start buttons
	/// back on. It is exposed through WaitingTime.
	/// </summary>
	private float waitingTime = 3f;
	/// <summary>
	/// The Unix epoch in UTC. Each timer subtracts it from Timecop.UtcNow to get whole epoch
	/// seconds.
	/// </summary>
	public DateTime EpochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private Text leftComboCount;
	private Text rightComboCount;
	private string leftCombo;
	private string rightCombo;
	public Material BtnSilver;
	public Material BtnGrayout;
	/// <summary>
	/// Private copies that btnSet reads from the UIBtnObjects component on UI_root_Canvas. Every
	/// CommandBtnObj gets the same pair.
	/// </summary>
	private Material btnSilver;
	private Material btnGrayout;
	private GameObject StatusScreen,rightStatus;
	public GameObject LeftStatus;
	public Button StatusTouchScreen;
	public Button ErrorClose;
	public GameObject ErrorPopup;
	private Text errorText;

	private DialogMediator dialogMediator;

	public GameObject MessagePopup;
	private Text messageText;

	public Button HPRefillBtn;
	public Button HPRefillDeadBtn;

	public Button ChangeVanguardBtn;
	public GameObject ChangeVanguardPanel;

	public Button LogAndChatBtn;
	public Button OmikujiBtn;

	/// <summary>
	/// A deck-change deadline in milliseconds since the epoch. deckChangeTimer divides it by 1000,
	/// the same way preTimer treats starttime.
	/// </summary>
	public long Deck_change;

	public Button CannonBtn;
	public Button ChatTab;
	public Button LogTab;
	public GameObject UtilArea;

	public GameObject BottomArea;

	public GameObject SkillPop;
	public GameObject ArtPop;

	/// Start
	private void Start () {
		ajastForAspectRatio();
		connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
		MainInstance = GameObject.Find("GameManager").GetComponent<Main>();
		AttackManager = GetComponent<AttackActions>();
		skillManager = GetComponent<SkillAction>();
		ArtManager = GetComponent<ArtAction>();
		DeckChangeManager = GetComponent<DeckChange>();
		G_SetSiegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();

		battleTimeCount = GameObject.Find("BattleTimer").GetComponent<Text>();
		CardDelegateParam = new GameObject[]{Card1, Card2, Card3, Card4, Card5};
		ownScore = GameObject.Find("OwnScore").GetComponent<Text>();
		enemyScore = GameObject.Find("EnemyScore").GetComponent<Text>();
		StatusScreen = GameObject.Find("StatusScreenWrapper");
		LeftStatus = StatusScreen.transform.FindChild("LeftStatus").gameObject;
		rightStatus = StatusScreen.transform.FindChild("RightStatus").gameObject;
		allyGuildName = GameObject.Find("PartyNameText").GetComponent<Text>();
		enemyGuildName = GameObject.Find("EnemyNameText").GetComponent<Text>();
		HPnumerator = GameObject.Find("HpNumerator").GetComponent<Text>();
		SPnumerator = GameObject.Find("SpNumerator").GetComponent<Text>();
		AttackManager.Initialize();
		leftComboCount = GameObject.Find("ComboLeftCount").GetComponent<Text>();
		rightComboCount = GameObject.Find("ComboRightCount").GetComponent<Text>();
		comboChance = GameObject.Find("ComboChanceBadge");
		errorText = ErrorPopup.transform.FindChild("ErrorText").GetComponent<Text>();
		btnSet();
		setEventDelegate();
	}

	void Update () {
	}

	/// <summary>
	/// Runs before Start, so ErrorPopUpOpen has its mediator even when it is called before this
	/// component's Start.
	/// </summary>
	void Awake () {
		dialogMediator = gameObject.GetComponent<DialogMediator>();
	}

	//解像度に合わせたCanvasの拡大設定 matchwithorheightは小ディスプレイには動的に対応しない模様
	private void ajastForAspectRatio () {
		int w = Screen.width;
		int h = Screen.height;

		float ratio;
		
		CanvasScaler cs = GameObject.Find("UI_root_Canvas").GetComponent<CanvasScaler>();
		CanvasScaler ocs = GameObject.Find("OverUICanvas").GetComponent<CanvasScaler>();

		// Height over width picks the scaler weight for both canvases. For example, 768x1024 gives
		// 1.333 and takes the first band. 640x960 gives 1.5 and takes the second band, which also
		// moves the black side bars to plus or minus 547. 1334x750 gives 0.56 and gets 1.
		ratio = (float)h / (float)w;

		if (ratio > 1.3f && ratio < 1.4f) {
			cs.matchWidthOrHeight = 0.79f;
			ocs.matchWidthOrHeight = 0.74f;
		} else if (ratio >= 1.5f && ratio < 1.6f) {
			cs.matchWidthOrHeight = 0.39f;
			ocs.matchWidthOrHeight = 0.35f;

			RectTransform blackLeft = GameObject.Find("Black_Bg_Left").GetComponent<RectTransform>();
			RectTransform blackRight = GameObject.Find("Black_Bg_Right").GetComponent<RectTransform>();

			blackLeft.localPosition = new Vector3(547f,0,0);
			blackRight.localPosition = new Vector3(-547f,0,0);
		} else if (ratio < 1.6f) {
			cs.matchWidthOrHeight = 1f;
			ocs.matchWidthOrHeight = 1f;
		} else {
			cs.matchWidthOrHeight = 0f;
			ocs.matchWidthOrHeight = 0f;
		}
	}

	public float WaitingTime{
		get{
			return waitingTime;
		}
		set{
			waitingTime = value;
		}
	}

	/// <summary>
	/// The three attack groups route to two AttackActions handlers, and the front and rear skill
	/// and art groups share a single handler each. The pushed button itself is not passed on. Those
	/// managers must therefore tell front from rear from their own state.
	/// </summary>
	private void setEventDelegate () {
		FrontAttackBtnGroup.Btn.onClick.AddListener(AttackManager.FrontAttackPush);
		RearAttackBtnGroup.Btn.onClick.AddListener(AttackManager.RearAttackPush);
		RearSiegeAttackBtnGroup.Btn.onClick.AddListener(AttackManager.RearAttackPush);

		FrontSkillBtnGroup.Btn.onClick.AddListener(skillManager.SkillBtnPush);
		RearSkillBtnGroup.Btn.onClick.AddListener(skillManager.SkillBtnPush);
		SkillListCloseBtn.onClick.AddListener(skillManager.SkillListClosePush);

		// Each card's click target is its CardListener child button. The delegate captures the
		// card GameObject, so CardSelector receives the card, not the listener.
		Card1.transform.FindChild("CardListener").gameObject.GetComponent<Button>().onClick.AddListener(delegate {skillManager.CardSelector(Card1);});
		Card2.transform.FindChild("CardListener").gameObject.GetComponent<Button>().onClick.AddListener(delegate {skillManager.CardSelector(Card2);});
		Card3.transform.FindChild("CardListener").gameObject.GetComponent<Button>().onClick.AddListener(delegate {skillManager.CardSelector(Card3);});
		Card4.transform.FindChild("CardListener").gameObject.GetComponent<Button>().onClick.AddListener(delegate {skillManager.CardSelector(Card4);});
		Card5.transform.FindChild("CardListener").gameObject.GetComponent<Button>().onClick.AddListener(delegate {skillManager.CardSelector(Card5);});

		SkillStartBtnGroup.Btn.onClick.AddListener(skillManager.SkillStart);

		CardRefill.GetComponent<Button>().onClick.AddListener(skillManager.CardReget);
		CardRefillHalf.GetComponent<Button>().onClick.AddListener(skillManager.CardReget);
		SkillClose.onClick.AddListener(skillManager.SkillPopUpClosePush);
		ArtClose.onClick.AddListener(ArtManager.ArtPopUpClosePush);
		ArtListLeftBtn.onClick.AddListener(ArtManager.ArtLeft);
		ArtListRightBtn.onClick.AddListener(ArtManager.ArtRight);
		FrontArtBtnGroup.Btn.onClick.AddListener(ArtManager.ArtsPush);
		RearArtBtnGroup.Btn.onClick.AddListener(ArtManager.ArtsPush);
		RearArtSiegeBtnGroup.Btn.onClick.AddListener(ArtManager.ArtsPush);
		ArtStartBtnGroup.Btn.onClick.AddListener(ArtManager.ArtStart);

		FrontDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);
		RearDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);
		MiniDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);

		// These fields are overwritten with the Button on each guild name object before their
		// listeners are added.
		PartyGuildNameBtn = PartyGuildNameObject.GetComponent<Button>();
		EnemyGuildNameBtn = EnemyGuildNameObject.GetComponent<Button>();
		PartyGuildNameBtn.onClick.AddListener(LhsGuildPush);
		EnemyGuildNameBtn.onClick.AddListener(RhsGuildPush);

		HomeButton.onClick.AddListener(HomeButtonPush);
		ChatBtn.onClick.AddListener(chatOn);
		LogBtn.onClick.AddListener(logOn);
		OmikujiOnBtn.onClick.AddListener(omikujiOn);
		StatusTouchScreen.onClick.AddListener(switchStatusScreen);
		RearSiegeSkillBtn.onClick.AddListener(skillManager.SkillBtnPush);
		NotifyBtn.onClick.AddListener(notifyToMember);
		ErrorClose.onClick.AddListener(errorClose);
		ReloadBtn.onClick.AddListener(setReload);
		ReloadBtnOld.onClick.AddListener(setReload);
		HPRefillBtn.onClick.AddListener(ownRecover);
		HPRefillDeadBtn.onClick.AddListener(deadRecover);
		ChangeVanguardBtn.onClick.AddListener(changeVnaguardPanelOpen);
		LogAndChatBtn.onClick.AddListener(chatOn);
		OmikujiBtn.onClick.AddListener(omikujiOn);
		CannonBtn.onClick.AddListener(cannonPush);
		LogTab.onClick.AddListener(logOn);
		ChatTab.onClick.AddListener(chatOn);
	}

	private void test () {
		Debug.Log("test");
	}

	/// <summary>
	/// Each CommandBtnObj is given its button, description, an optional sublabel (null for
	/// everything except the attack groups) and the shared silver and grayout materials.
	/// </summary>
	private void btnSet () {
		btnSilver = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>().BtnSilver;
		btnGrayout = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>().BtnGrayout;
		FrontAttackBtnGroup = new CommandBtnObj();
		FrontAttackBtnGroup.CreateBtnSet(FrontAttackBtn, FrontAttackBtnDescription, FrontAttackBtnSublabel, btnSilver, btnGrayout);
		RearAttackBtnGroup = new CommandBtnObj();
		RearAttackBtnGroup.CreateBtnSet(RearAttackBtn, RearAttackBtnDesciption, RearAttackBtnSubLabel, btnSilver, btnGrayout);
		RearSiegeAttackBtnGroup = new CommandBtnObj();
		RearSiegeAttackBtnGroup.CreateBtnSet(RearAttackSiegeBtn, RearSiegeAttackDescription, RearSiegeAttackSubLabel, btnSilver, btnGrayout);
		FrontSkillBtnGroup = new CommandBtnObj();
		FrontSkillBtnGroup.CreateBtnSet(FrontSkillBtn, FrontSkillBtnDescription, null, btnSilver, btnGrayout);
		RearSkillBtnGroup = new CommandBtnObj();
		RearSkillBtnGroup.CreateBtnSet(RearSkillBtn, RearSkillBtnDescription, null, btnSilver, btnGrayout);
		RearSiegeSkillBtnGroup = new CommandBtnObj();
		RearSiegeSkillBtnGroup.CreateBtnSet(RearSiegeSkillBtn, RearSiegeSkillBtnDescription, null, btnSilver, btnGrayout);
		SkillStartBtnGroup = new CommandBtnObj();
		SkillStartBtnGroup.CreateBtnSet(SkillStart, SkillStartDescription, null, btnSilver, btnGrayout);
		FrontArtBtnGroup = new CommandBtnObj();
		FrontArtBtnGroup.CreateBtnSet(FrontArtBtn, FrontArtBtnDescription, null, btnSilver, btnGrayout);
		RearArtBtnGroup = new CommandBtnObj();
		RearArtBtnGroup.CreateBtnSet(RearArtBtn, RearArtBtnDescription, null, btnSilver, btnGrayout);
		RearArtSiegeBtnGroup = new CommandBtnObj();
		RearArtSiegeBtnGroup.CreateBtnSet(RearArtSiegeBtn, RearArtSiegeBtnDescription, null, btnSilver, btnGrayout);
		ArtStartBtnGroup = new CommandBtnObj();
		ArtStartBtnGroup.CreateBtnSet(ArtStartBtn, ArtStartBtnDescription, null, btnSilver, btnGrayout);
		// ArtListCloseBtn is wired here, not in setEventDelegate, so it depends on ArtManager
		// already being set.
		ArtListCloseBtn.onClick.AddListener(ArtManager.ArtListClosePush);
		FrontDeckChangeBtnGroup = new CommandBtnObj();
		FrontDeckChangeBtnGroup.CreateBtnSet(FrontDeckChangeBtn, FrontDeckChangeBtnDescription, null, btnSilver, btnGrayout);
		RearDeckChangeBtnGroup = new CommandBtnObj();
		RearDeckChangeBtnGroup.CreateBtnSet(RearDeckChangeBtn, RearDeckChangeBtnDescription, null, btnSilver, btnGrayout);
		MiniDeckChangeBtnGroup = new CommandBtnObj();
		MiniDeckChangeBtnGroup.CreateBtnSet(MiniDeckChangeBtn, MiniDeckChangeBtnDescription, null, btnSilver, btnGrayout);
	}

	public void GuildNameSet (string ally, string enemy) {
		allyGuildName.text = ally;
		enemyGuildName.text = enemy;
	}

	private void LhsGuildPush () {
		MainInstance.JumpToGuildPage ("lhs");
	}

	private void RhsGuildPush () {
		MainInstance.JumpToGuildPage ("rhs");
	}

	/// <summary>
	/// Writes the maximum member count. When the count has a single digit, such as 8, it moves
	/// CountMemberLabel to local x 20. Nothing moves it back for two-digit values.
	/// </summary>
	public void SetMaxMember (int member) {
		Text maxMemberLabelTag = GameObject.Find ("MemberDeno").GetComponent<Text> ();
		GameObject countMenberLabel = GameObject.Find ("CountMemberLabel");

		maxMemberLabelTag.text = member.ToString ();
		if (member.ToString ().Length < 2) {
			countMenberLabel.transform.localPosition = new Vector3(20, 0, 0);
		}
	}

	/// <summary>
	/// Writes the label only when the count changes, which avoids a GameObject.Find on every call
	/// with the same value.
	/// </summary>
	public void SetBattleMemberCount (int member) {
		if (now_member != member) {
			now_member = member;
			GameObject.Find ("MemberNume").GetComponent<Text> ().text = now_member.ToString ();
		}
	}

	public void SetChatLabel (string msg) {
		GameObject.Find("ExpressLabel").GetComponent<Text>().text = msg;
	}

	/// <summary>
	/// The score is a fraction that moves ScoreEffect to local x = 640 times score and scales
	/// OwnBukouSprite on x. For example, 0.25 moves it to x 160 with a quarter-width bar, both
	/// tweened over 0.5 s. The N0 format adds the current culture's thousands grouping.
	/// </summary>
	public void SetScore (float score, long own_score, long enemy_score) {
		float mapped_position = 640*score;
		iTween.MoveTo(ScoreEffect,iTween.Hash("position",new Vector3(mapped_position,0,0),"islocal",true,"time",0.5f));
		iTween.ScaleTo(GameObject.Find("OwnBukouSprite"),new Vector3(score,1,1),0.5f);
		ownScore.text = own_score.ToString("N0");
		enemyScore.text = enemy_score.ToString("N0");
	} 

	public void AllEnemyArtBadgeHide () {
		EnemyArtOn.SetActive(false);
		EnemyArtReady.SetActive(false);
	}

	public void EnemyArtReadyShow () {
		EnemyArtOn.SetActive(false);
		EnemyArtReady.SetActive(true);
	}

	public void EnemyArtOnShow () {
		EnemyArtOn.SetActive(true);
		EnemyArtReady.SetActive(false);
	}

	/// <summary>
	/// A side of "lhs" selects the left counter, and any other value selects the right. The call
	/// returns early when count equals the string held for that side. Otherwise it writes count to
	/// the label.
	/// </summary>
	public void SetCombo (string count, string side) {
		Text tag;
		string tmp;
		if (side == "lhs") {
			tag = leftComboCount;
			tmp = leftCombo;
		} else {
			tag = rightComboCount;
			tmp = rightCombo;
		}
		if (tmp == count) {
			return;
		}
		tmp = count;
		tag.text = tmp.ToString();
	}

	/// <summary>
	/// Passing true shows the utility area and hides the bottom area. Passing false does the
	/// reverse, so exactly one of the two is active afterwards.
	/// </summary>
	public void BottomAreaChange(bool isBtnTrue){
		if(isBtnTrue == true){
			BottomArea.SetActive (false);
			UtilArea.SetActive (true);
		}
		else{
			BottomArea.SetActive (true);
			UtilArea.SetActive (false);
		}
	}

	/// <summary>
	/// Calls SetActive only when the badge's state differs from the request, so repeating a call
	/// has no effect.
	/// </summary>
	public void ComboChanceSet (bool is_chance) {
		if (is_chance && comboChance.activeSelf == false) {
			comboChance.SetActive(true);
		} else if (!is_chance && comboChance.activeSelf == true) {
			comboChance.SetActive(false);
		}
	}

	/// <summary>
	/// Position 1 shows the vanguard buttons and icon and hides both rear sets. Position 2 shows
	/// the rear buttons and icon but leaves RearSiegeBtns as it is. Any other value changes
	/// nothing, including PlayerIsVangurad.
	/// </summary>
	public void UIPositionSet (int position) {
		if (position == 1) {
		Debug.Log("front_1");
			MainInstance.PlayerIsVangurad = true;
			RearBtns.SetActive(false);
			RearSiegeBtns.SetActive(false);
			BackIcon.SetActive(false);
			FrontBtns.SetActive(true);
			VanIcon.SetActive(true);
		}

		if (position == 2) {
		Debug.Log("rear_1");
			MainInstance.PlayerIsVangurad = false;
			FrontBtns.SetActive(false);
			VanIcon.SetActive(false);
			RearBtns.SetActive(true);
			BackIcon.SetActive(true);
		}
	}

	/// <summary>
	/// Hides every line-specific button set and icon. The next UIPositionSet call then shows one
	/// line.
	/// </summary>
	public void SetDefaultValue () {
		FrontBtns.SetActive(false);
		RearBtns.SetActive(false);
		RearSiegeBtns.SetActive(false);
		VanIcon.SetActive(false);
		BackIcon.SetActive(false);
	}

	/// <summary>
	/// Locks the three attack groups and the skill-start group, then schedules BtnEnable. Each call
	/// starts its own coroutine, so overlapping calls unlock when the earliest wait ends.
	/// </summary>
	public void BtnDisable () {
		FrontAttackBtnGroup.BtnDisable();
		RearAttackBtnGroup.BtnDisable();
		RearSiegeAttackBtnGroup.BtnDisable();
		SkillStartBtnGroup.BtnDisable(true);
		StartCoroutine(BtnEnable());
	}

	/// <summary>
	/// Waits waitingTime seconds (3 by default), then unlocks the same four groups that BtnDisable
	/// locked. It does this whether or not they are still locked.
	/// </summary>
	public IEnumerator BtnEnable(){
		yield return new WaitForSeconds(waitingTime);
		FrontAttackBtnGroup.BtnEnable();
		RearAttackBtnGroup.BtnEnable();
		RearSiegeAttackBtnGroup.BtnEnable();
		SkillStartBtnGroup.BtnEnable(true);
	}

	/// <summary>
	/// Reads status.player.hp_max from the connector's context data and writes it with thousands
	/// grouping. SetMaxSP reads sp_max and writes it without grouping.
	/// </summary>
	public void SetMaxHP () {
		GameObject.Find("HpDenominator").GetComponent<Text>().text = connector.ContextData.GetObject("status").GetObject("player").GetNumber("hp_max").ToString("N0");
	}

	public void SetMaxSP () {
		GameObject.Find("SpDenominator").GetComponent<Text>().text = connector.ContextData.GetObject("status").GetObject("player").GetNumber("sp_max").ToString();
	}

	/// <summary>
	/// hp is the gauge fraction used as the HpGauge x scale, tweened over 0.5 s. hp_nume is the
	/// number shown.
	/// </summary>
	public void SetHP (float hp, int hp_nume) {
		iTween.ScaleTo(GameObject.Find("HpGauge"),new Vector3(hp,1,1),0.5f);
		HPnumerator.text = hp_nume.ToString("N0");
	}

	public void SetSP (float sp, int sp_nume) {
		iTween.ScaleTo(GameObject.Find("SpGauge"),new Vector3(sp,1,1),0.5f);
		SPnumerator.text = sp_nume.ToString();
	}

	public void CastleHealthSet (bool is_active) {
		if (is_active) {
			CastleHealthWrapper.SetActive(true);
		} else if (!is_active){
			CastleHealthWrapper.SetActive(false);
		}
	}

	public void DeadStatusSet (bool is_active) {
		if (is_active) {
			DeadUIWrapper.SetActive(true);
		} else if (!is_active){
			DeadUIWrapper.SetActive(false);
		}
	}

	/// <summary>
	/// Opens the HP refill panel. It first closes the skill list, the skill popup, the art popup
	/// and the art list, so no command UI stays open under the panel. It then hides the current
	/// line's buttons.
	/// </summary>
	public void DispHpRecover (bool isVanguard) {
		HpRefill.SetActive(true);
		skillManager.SkillListCloseExe();
		skillManager.SkillPopUpClose();
		ArtManager.ArtPopUpClose();
		ArtManager.ArtListCloseExe();
		if (isVanguard) {
			FrontBtns.SetActive(false);
		} else {
			RearBtns.SetActive(false);
		}
	}

	public void HideHpRecover (bool isVanguard) {
		HpRefill.SetActive(false);
		if (isVanguard) {
			Debug.Log("front_2");
			FrontBtns.SetActive(true);
		} else {
			Debug.Log("rear_22");
			RearBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Like DispHpRecover, but it swaps the normal refill panel for the dead-state one.
	/// HideDeadHpRecover hides both panels and restores the line's buttons.
	/// </summary>
	public void DispDeadHpRecover (bool isVanguard) {
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(true);
		skillManager.SkillListCloseExe();
		skillManager.SkillPopUpClose();
		ArtManager.ArtPopUpClose();
		ArtManager.ArtListCloseExe();
		if (isVanguard) {
			FrontBtns.SetActive(false);
		} else {
			RearBtns.SetActive(false);
		}
	}

	public void HideDeadHpRecover (bool isVanguard) {
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(false);
		if (isVanguard) {
			Debug.Log("front_3");
			FrontBtns.SetActive(true);
		} else {
			Debug.Log("rear_3");
			RearBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Turns seconds into m:ss. For example, 125 gives 2 minutes and 5 seconds, shown as "2:05".
	/// Minutes are not capped, so 3700 gives "61:40".
	/// </summary>
	public string FormatTime (int seconds) {
        int minutes = (int)Mathf.Floor(seconds / 60);
        int seconds_ = (int)Mathf.Floor(seconds % 60);
		string display = string.Format("{0:0}:{1:00}", minutes, seconds_);
		return display;
	}

	/// <summary>
	/// Calls allTimerManager by its name, first after 1 s and then every second. Renaming that
	/// method would stop the tick without a compile error.
	/// </summary>
	public void StartTimer () {
		InvokeRepeating("allTimerManager", 1f, 1f);
	}

	private void allTimerManager () {
		battleTimer();
		ArtManager.ArtTimerManager();
	}

    /// <summary>
    /// time_limit is in milliseconds. For example, an end of 1,000,090,000 ms is 1,000,090 s. At
    /// epoch second 1,000,000 the display is 90, shown as "1:30". Once the deadline has passed, the
    /// countdown stays at 0 instead of going negative.
    /// </summary>
    public long battleTimer () {
		long endEpoch = (long)connector.ContextData.GetObject("general").GetNumber("time_limit");
        long nowEpoch, display;
        DateTime nowUtc = Timecop.UtcNow;
        nowEpoch = (long)(nowUtc - EpochStart).TotalSeconds;
		display = (endEpoch/1000 - nowEpoch) < 0 ? 0 : endEpoch/1000 - nowEpoch;
		string convert = FormatTime((int)display);
		battleTimeCount.text = convert;
		// During the pre-start window of 11 to 180 seconds, the battle is treated as not running.
		// Outside that window, including once preTimer reaches 0, it counts as battle time.
		if (preTimer() > 10 && preTimer() <= 180) {
			IsBattleTime = false;
		} else {
			IsBattleTime = true;
		}
		return display;
    }

    /// <summary>
    /// Returns the seconds left until Deck_change, clamped at 0. Unlike battleTimer, it writes no
    /// label.
    /// </summary>
    public long deckChangeTimer () {
        long nowEpoch, display;
        DateTime nowUtc = Timecop.UtcNow;
        nowEpoch = (long)(nowUtc - EpochStart).TotalSeconds;
		display = (Deck_change/1000 - nowEpoch) < 0 ? 0 : Deck_change/1000 - nowEpoch;
		string convert = FormatTime((int)display);
		return display;
    }

    /// <summary>
    /// Returns the seconds left until starttime, clamped at 0. battleTimer uses it to decide
    /// IsBattleTime.
    /// </summary>
    public long preTimer () {
        long nowEpoch, display;
        DateTime nowUtc = Timecop.UtcNow;
        nowEpoch = (long)(nowUtc - EpochStart).TotalSeconds;
		display = (starttime/1000 - nowEpoch) < 0 ? 0 : starttime/1000 - nowEpoch;
		string convert = FormatTime((int)display);
		return display;
    }

	/// <summary>
	/// Player numbers below 6 look up the object at the path "lhs_&lt;num&gt;/&lt;uid&gt;". The uid
	/// is a double, so its string form builds the name. Any other number binds the back_obj child
	/// of lhs_back_obj.
	/// </summary>
	public void BtnBind (int player_num, double uid) {
		//char id getting
		if (player_num < 6) {
			playerCharacter = GameObject.Find("lhs_" + player_num + "/" + uid);
		} else {
			playerCharacter = GameObject.Find ("lhs_back_obj").transform.FindChild ("back_obj").transform.gameObject;
		}
	}

	/// <summary>
	/// Plays the tap sound, points the webview at the mypage URL and then loads the Webview scene,
	/// which leaves the battle scene.
	/// </summary>
	private void HomeButtonPush () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("mypage"));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}

	private void chatOn () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		ChatPanel.SetActive (true);
		LogPanel.SetActive (false);
	}

	private void logOn () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		LogPanel.SetActive (true);
		ChatPanel.SetActive (false);
	}

	private void omikujiOn () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		gameObject.GetComponent<OmikujiManager>().OmikujiEnable();
	}

	private void switchStatusScreen () {
		if (!StatusScreen.activeSelf) {
			StatusScreen.SetActive(true);
		} else {
			StatusScreen.SetActive(false);
		}
	}

	/// <summary>
	/// A deck change needs at least 40 SP. With less, the error dialog tells the player their SP is
	/// short and points them to the SP recovery option.
	/// </summary>
	private void deckChangePush () {
		if (40 <= MainInstance.Sp) {
			connector.DeckChangePopupReceiver();
		} else {
			ErrorPopUpOpen("SPが不足しています。<SP回復>からSPを回復してください。");
		}
	}

	public void RightStatusHide () {
		rightStatus.SetActive(false);
	}

	public void RightStatusShow () {
		rightStatus.SetActive(true);
	}

	/// <summary>
	/// The dead-mode layout moves only the five left status panels. NormalModeStatusSet puts both
	/// sides back at fixed positions.
	/// </summary>
	public void DeadModeStatusSet () {
		LeftStatus.transform.FindChild("Lhs1Status").transform.localPosition = new Vector3(590f, -29f, 0f);
		LeftStatus.transform.FindChild("Lhs2Status").transform.localPosition = new Vector3(525f, -149f, 0f);
		LeftStatus.transform.FindChild("Lhs3Status").transform.localPosition = new Vector3(170f, -101f, 0f);
		LeftStatus.transform.FindChild("Lhs4Status").transform.localPosition = new Vector3(280f, -24f, 0f);
		LeftStatus.transform.FindChild("Lhs5Status").transform.localPosition = new Vector3(395f, 57f, 0f);
	}

	public void NormalModeStatusSet (int lhsNum = 5, int rhsNum = 5) {
		LeftStatus.transform.FindChild("Lhs1Status").transform.localPosition = new Vector3(260f, -70f, 0f);
		LeftStatus.transform.FindChild("Lhs2Status").transform.localPosition = new Vector3(220f, -186f, 0f);
		LeftStatus.transform.FindChild("Lhs3Status").transform.localPosition = new Vector3(200f, 37f, 0f);
		LeftStatus.transform.FindChild("Lhs4Status").transform.localPosition = new Vector3(120f, -125f, 0f);
		LeftStatus.transform.FindChild("Lhs5Status").transform.localPosition = new Vector3(110f, -17f, 0f);

		rightStatus.transform.FindChild("Rhs1Status").transform.localPosition = new Vector3(115f, -70f, 0f);
		rightStatus.transform.FindChild("Rhs2Status").transform.localPosition = new Vector3(185f, -186f, 0f);
		rightStatus.transform.FindChild("Rhs3Status").transform.localPosition = new Vector3(195f, 37f, 0f);
		rightStatus.transform.FindChild("Rhs4Status").transform.localPosition = new Vector3(260f, -125f, 0f);
		rightStatus.transform.FindChild("Rhs5Status").transform.localPosition = new Vector3(280f, -17f, 0f);

	}

	public void EnableNotifyButton () {
		NotifyBtn.gameObject.SetActive(true);
	}

	public void DisableNotifyButton () {
		NotifyBtn.gameObject.SetActive(false);
	}

	/// <summary>
	/// The notify button hides itself before the request goes out, so it cannot be sent twice until
	/// EnableNotifyButton is called.
	/// </summary>
	private void notifyToMember () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		DisableNotifyButton();
		connector.NotifyToMemberReceiver();
	}

	private void errorClose () {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01"));
		ErrorPopup.SetActive(false);
	}

	/// <summary>
	/// The mediator gets an open delegate and a close delegate. The open delegate strips JSON meta
	/// characters and converts HTML in the error text before showing ErrorPopup. The close delegate
	/// hides it, each with its own sound.
	/// </summary>
	public void ErrorPopUpOpen (string error) {
		dialogMediator.ShowDialog("error", 
		delegate {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04")); errorText.text = error.StripJsonMetaChars().HtmlToNative(); ErrorPopup.SetActive(true);
		}, delegate {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_POPUP_01")); ErrorPopup.SetActive(false);
		}, true,3f);
	}

	/// <summary>
	/// Finds MessageText on every call, shows the popup and calls ModeChange. MessageClose then
	/// hides the popup 2 s later and clears IsAnimation.
	/// </summary>
	public void MessageOpen (string message) {
		messageText = MessagePopup.transform.FindChild("MessageText").gameObject.GetComponent<Text>();
		messageText.text = message;
		MessagePopup.SetActive(true);
		MainInstance.ModeChange();
		StartCoroutine(MessageClose());
	}
	public void PositionChangeMessage (string message)
	{
		MessageOpen (message);
		SkillPop.SetActive (false);
		ArtPop.SetActive (false);
		GreyOutObject.SetActive (false);
	}

	/// <summary>
	/// Each MessageOpen starts its own coroutine, so an earlier one can hide a newer message before
	/// its full 2 s have passed.
	/// </summary>
	private IEnumerator MessageClose () {
		yield return new WaitForSeconds(2f);
		MainInstance.IsAnimation = false;
		MessagePopup.SetActive(false);
	}

	/// <summary>
	/// Disables the reload button and starts BtnEnable, which unlocks the attack groups after
	/// waitingTime. It then asks the connector for a forced reload. The reload button itself only
	/// comes back after the connector's updateDelay.
	/// </summary>
	private void setReload () {
		ReloadBtn.interactable = false;
		StartCoroutine(BtnEnable());
		connector.ForceReload();
		StartCoroutine(canReload());
	}

	private IEnumerator canReload () {
		yield return new WaitForSeconds(connector.updateDelay);
		ReloadBtn.interactable = true;
	}

	private void ownRecover (){
		connector.HPrecoverReceiver();
	}

	private void deadRecover () {
		connector.HPDeadRecoverReceiver();
	}

	/// <summary>
	/// Shows the panel first, then has the ChangeVanguard component on this object pull its list.
	/// </summary>
	private void changeVnaguardPanelOpen () {
		ChangeVanguardPanel.SetActive(true);
		GetComponent<ChangeVanguard>().PullList();
	}

	private void cannonPush () {
		connector.CannonReceiver();
	}
}
