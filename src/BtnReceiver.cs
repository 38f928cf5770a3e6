/*
 * Runs the battle screen's NGUI controls. Start finds scene objects, builds CommandBtn groups and
 * hooks most buttons' onClick to handlers in this class. Each handler plays a sound and passes the
 * action to the JsonHolder Connector, or to SoloConnector on the solo paths, which are chosen by
 * whether a SoloIdentifier object exists. Public setters let other code push in HP, SP, score,
 * combo, art badge and popup state. StartTimer begins a once-per-second tick that redraws the
 * battle clock and the player's art timer from Connector.ContextData. Skill and art popups turn
 * the background buttons off when they open and back on when they close, so those calls come in
 * pairs.
 */
using UnityEngine;
using System;
using System.Collections;
using Gemini;

using System.Collections.Generic;
using Boomlagoon.JSON;

/// <summary>
/// Makes sure a DialogMediator sits on the same GameObject, so the GetComponent in Awake finds it
/// and ErrorPopUpOpen has a mediator to show dialogs through.
/// </summary>
[RequireComponent(typeof(DialogMediator))]
public class BtnReceiver : MonoBehaviour
{
	public GameObject RearSiegeBtns;
	/// <summary>
	/// FrontBtns is the command set for position 1 and RearBtns for position 2. UIPositionSet
	/// switches one of them on, and the HP recovery display methods hide and restore the one that
	/// matches the isVanguard flag.
	/// </summary>
	public GameObject FrontBtns;
	public GameObject RearBtns;
	public GameObject VanIcon;
	public GameObject BackIcon;

	/// <summary>
	/// CardRefill and CardRefillHalf both call cardReget, which locks both of them together for one
	/// second.
	/// </summary>
	public GameObject CardRefill;

	public GameObject SkillListClose;
	public GameObject ArtListClose;
	public GameObject PositionIcon;
	public GameObject CastleHealthWrapper;
	public GameObject DeadUIWrapper;
	public GameObject HpRefill;
	public GameObject HpRefillDead;

	/// <summary>
	/// The names Card1 to Card5 are looked up as strings by cardDelegate's EventDelegate.Parameter,
	/// so renaming these fields breaks the card tap handlers without a compile error.
	/// </summary>
	public GameObject  Card1;
	public GameObject  Card2;
	public GameObject  Card3;
	public GameObject  Card4;
	public GameObject  Card5;
	public GameObject SampleObj;
	public GameObject ArtTitleEnable;
	public GameObject ArtTitleNow;
	public GameObject ArtLeadtimeText;
	public GameObject ArtLimittimeText;

	public GameObject ErrorPopup;

	/// <summary>
	/// Each of the three art button sets (front, rear, rear siege) has a can, pre and now badge.
	/// ArtBtnEnable, ArtBtnPre and ArtBtnEnableNow each show exactly one badge per set, and
	/// ArtBtnDisable hides all nine.
	/// </summary>
	public GameObject FrontArtCanBadge;
	public GameObject FrontArtPreBadge;
	public GameObject FrontArtNowBadge;
	public GameObject RearArtCanBadge;
	public GameObject RearArtPreBadge;
	public GameObject RearArtNowBadge;
	public GameObject RearSiegeArtCanBadge;
	public GameObject RearSiegeArtPreBadge;
	public GameObject RearSiegeArtNowBadge;

	/// <summary>
	/// EnemyArtOnShow and EnemyArtReadyShow keep these two badges mutually exclusive. Tapping
	/// either one opens the enemy art popup through ArtsDischarging or ArtsCharging.
	/// </summary>
	public GameObject EnemyArtOn;
	public GameObject EnemyArtReady;

	public GameObject ChatPanel;
	public GameObject LogPanel;
	public GameObject DeckChangeObject;
	public GameObject PartyGuildNameObject;
	public GameObject EnemyGuildNameObject;
	/// <summary>
	/// Overlay shown behind the skill and art popups. ButtonOffInSkill and ButtonOffInArt turn it
	/// on and restart its TweenAlpha from the beginning, and the matching On methods turn it off.
	/// </summary>
	public GameObject GreyOutObject;
	public GameObject GreyOutBackObject;
	/// <summary>
	/// Static copy of GreyOutBackObject, assigned in Awake, so code without a reference to this
	/// component can still reach the overlay. The last BtnReceiver to wake overwrites it.
	/// </summary>
	public static GameObject GreyOutBackObjectGlobal;
	public GameObject ArtDesRangeObject;
	public GameObject ArtDesRange2Object;
	public GameObject ArtInitiatorObject;
	public GameObject ArtTimeObject;

	/// <summary>
	/// NormalModeStatusSet uses the difference between these two cameras' positions to carry a
	/// world position from the character scene into the UI layer.
	/// </summary>
	public GameObject UICameraObject;
	public GameObject MainCameraObject;

	public GameObject CardRefillHalf;
	public GameObject DeckChangeRefillHalf;
	public GameObject CurrentDeckIcon;
	public GameObject DeckChangeSelectMenuObj;
	public GameObject DeckChangeConfirmObj;
	public GameObject DeckChangePreText;
	public GameObject DeckChangeSPText;

	public GameObject[] ChangeableDeckBtns;
	public UILabel[] ChangeableDeckLabels;
	public UILabel BeforeDeckName;
	public UILabel AfterDeckName;
	public UILabel DeckChangeSPLabel;
	public UILabel DeckChangeSPMaxLabel;
	public UIProgressBar DeckChangeSPGauge;

	public UIButton RearAttackBtn;
	public UIButton RearSkillBtn;

	public UIButton RearSiegeSkillBtn;

	public UIButton RearAttackSiegeBtn;

	public UIButton FrontDeckChangeBtn;
	public UIButton RearDeckChangeBtn;
	public UIButton SkillStartBtn;
	public UIButton ArtStartBtn;

	public UIButton FrontAttackBtn;
	public UIButton FrontSkillBtn;
	public UIButton FrontArtsBtn;

	public UIButton ArtsBtn;
	public UIButton RearSiegeArtsBtn;

	public UIButton SkillListCloseBtn;
	public UIButton ArtListCloseBtn;

	public UIButton ArtListLeftBtn;
	public UIButton ArtListRightBtn;

	public UIButton HPRefillBtn;
	public UIButton HPrefillDeadBtn;
	public UIButton EnemyArtOnBtn;
	public UIButton EnemyArtReadyBtn;

	public UIButton OmikujiOnBtn;
	public UIButton StatusTouchScreen;

	public UIButton ChatBtn;
	public UIButton LogBtn;
	public UIButton ReloadBtn;
	public UIButton ErrorClose;
	public UIButton CannonBtn;
	public UIButton NotifyBtn;
	public UIButton DeckChangeCloseBtn;
	public UIButton DeckChangeReloadBtn;
	public UIButton DeckChangeStartBtn;

	/// <summary>
	/// Fetched in eventSet. The skill and art ButtonOff/On methods toggle them, so eventSet has to
	/// have run before any popup opens.
	/// </summary>
	private UIButton PartyGuildNameBtn;
	private UIButton EnemyGuildNameBtn;

	/// <summary>
	/// Set by BtnBind. RearSkillPush reads its Animator, so BtnBind must run first.
	/// </summary>
	GameObject playerCharacter;
	JSONObject siegeData;
	JSONObject statusData;

	public UILabel FrontAttackBtnDescription;
	public UILabel FrontAttackBtnSublabel;
	public UILabel RearAttackBtnSubLabel;
	public UILabel RearAttackBtnDesciption;

	public UILabel RearSiegeAttackDescription;
	public UILabel RearSiegeAttackSubLabel;
	public UILabel FrontSkillBtnDescription;
	public UILabel RearSkillBtnDescription;

	public UILabel RearSiegeSkillDescription;
	public UILabel RearSiegeSkillSubLabel;

	public UILabel SkillStartBtnDescription;
	public UILabel FrontArtBtnDescription;
	public UILabel RearArtBtnDescription;

	public UILabel RearSiegeArtBtnDescription;
	public UILabel ArtStartBtnDescription;

	/// <summary>
	/// The countdown label under ArtTimerLeft, found in Start. artTimerManager writes its text and
	/// recolours its gradient when the art moves between preparing and active.
	/// </summary>
	GameObject ArtTimeLabel;

	/// <summary>
	/// Each CommandBtn bundles one UIButton with its description label and, for the attack and
	/// siege skill groups, a sublabel. btnInitialize creates them, and eventSet hooks up their Btn.
	/// </summary>
	CommandBtn FrontAttackBtnGroup;
	CommandBtn RearAttackBtnGroup;


	CommandBtn RearSiegeAttackBtnGroup;

	CommandBtn FrontSkillBtnGroup;
	CommandBtn RearSkillBtnGroup;


	CommandBtn RearSiegeSkillBtnGroup;

	CommandBtn FrontArtBtnGroup;
	CommandBtn RearArtBtnGroup;


	CommandBtn RearSiegeArtBtnGroup;

	CommandBtn SkillStartBtnGroup;
	CommandBtn ArtStartBtnGroup;

	//Outer Parts.
	public JsonHolder Connector;

	/// <summary>
	/// Used instead of Connector on the solo paths in FrontAttackPush and SkillStart, and as the
	/// fallback in cardReget when the Connector call throws.
	/// </summary>
	public SoloJsonHolder SoloConnector;
	/// <summary>
	/// Start rebuilds this array from Card1 to Card5. CardBtns then holds each card's card_core
	/// button in the same order, so index i in both arrays refers to the same card.
	/// </summary>
	public GameObject[] CardDelegateParam;
	UIButton[] CardBtns;

	/// <summary>
	/// Stays null until the first ArtsButtonsGenerate, which is why ButtonOnInArt and
	/// ButtonOffInArt check for null before looping.
	/// </summary>
	UIButton[] ArtBtns;

	public UIWidget MiddleBtns;
	public GameObject RootPanel;
	public GameObject CList;
	public SkillParamHolder SkillParam;
	public ArtParamHolder ArtParam;
	public GameObject PopUp;
	public GameObject SkillPopUp;
	GameObject StatusScreen;
	GameObject rightStatus;
	public GameObject LeftStatus;
	public UIButton SkillClose;
	public UIButton ArtClose;
	public UIButton HomeButton;
	public GameObject CutinCore;
	public GameObject _arts_list_wrapper;
	public GameObject ArtPopUp;
	public GameObject art_btn_prefab;
	public GameObject ArtListButtons;
	public GameObject ArtTimerLeft;
	public GameObject ArtTimerRight;
	public GameObject ArtActivateLabel;
	public GameObject ArtLimitLabel;
	public GameObject ScoreEffect;

	UIProgressBar scoreGauge;

	UILabel allyGuildName;
	UILabel enemyGuildName;
	UILabel ownScore;
	UILabel enemyScore;
	UILabel message_text;
	UILabel battleTimeCount;
	UILabel HPnumerator;
	UILabel SPnumerator;
	UILabel leftComboCount;
	UILabel rightComboCount;
	UILabel errorText;

	public UIWidget MessagePopup;

	/// <summary>
	/// art_prepare is true until ArtsPush builds the art list for the first time. After that the
	/// list is reused for the life of this component, and only the pager is rebuilt on each open.
	/// </summary>
	bool art_prepare;
	/// <summary>
	/// Set from outside through IsArtNow. ArtsPush reads it to decide between showing the running
	/// art's details and opening the art list.
	/// </summary>
	bool isArtNow = false;
	/// <summary>
	/// Holds the attribute of the skill most recently started through SkillStart. It starts at 1.
	/// </summary>
	public int SkillAttr = 1;
	/// <summary>
	/// Makes ArtBtnDisable idempotent. Each enable or pre method clears it, so the next disable
	/// call runs again.
	/// </summary>
	bool isArtBtnDisabled = false;

	public GameObject artPager0;
	public GameObject artPager1;
	public GameObject artPager2;
	public GameObject artPager3;
	public GameObject artPager4;

	/// <summary>
	/// current_arts_page is 1-based and is the art list page on screen. arts_page_number is the
	/// page count, the art count divided by 4 and rounded up.
	/// </summary>
	int current_arts_page;
	int arts_page_number;
	float art_started_time;
	/// <summary>
	/// Set by ArtStart to whole seconds since the Unix epoch, taken from Timecop.UtcNow.
	/// </summary>
	float art_btn_pressed_time;
	/// <summary>
	/// Filled from the persisted ReceivedParameter entry in Start. Start compares it with "3" and
	/// "6" to hide the SP recover and omikuji buttons.
	/// </summary>
	public string battleStatus;

	/// <summary>
	/// SetCombo compares the incoming count against these per-side strings before it rewrites a
	/// label.
	/// </summary>
	string leftCombo;
	string rightCombo;

	/// <summary>
	/// rhs_art is assigned by setRightArtsTimer when its flag is true.
	/// </summary>
	JSONObject lhs_art;
	JSONObject rhs_art;

	Vector3 top_left;
	Vector3 top_right;
	Vector3 bottom_left;
	Vector3 bottom_right;

	public Main main_instance;
	/// <summary>
	/// Non-null only when a SoloIdentifier object exists at Start. FrontAttackPush and SkillStart
	/// use it to pick SoloConnector over Connector.
	/// </summary>
	GameObject SoloFlag;
	GameObject comboChance;
	Dictionary<string, string> receivedParameter;

	int selectDeckID;
	/// <summary>
	/// starttime and deck_change are millisecond epoch timestamps. preTimer and deckChangeTimer
	/// divide them by 1000 before comparing with the current epoch second.
	/// </summary>
	public long starttime;
	public long deck_change;
	IDisposable deckChangeSP;
	/// <summary>
	/// battleTimer recomputes this each tick from preTimer. It is false only while the start is
	/// between 11 and 180 seconds away.
	/// </summary>
	public bool IsBattleTime;
	/// <summary>
	/// The Unix epoch in UTC. Subtracting it from Timecop.UtcNow gives whole seconds, which can be
	/// compared with the server's millisecond times after dividing those by 1000.
	/// </summary>
	DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	List<int> deck_data_id = new List<int>();

	/// <summary>
	/// How many seconds btnDisable keeps the attack and skill start buttons locked, 3 by default.
	/// The WaitingTime property below reads and writes it.
	/// </summary>
	private float waitingTime = 3.0f;

	//DialogMediator
	private DialogMediator dialogMediator;
	public float WaitingTime {
		get {
			return waitingTime;
		}
		set {
			waitingTime = value;
		}
	}
	SetSiegeData setSiegeData;

	/// <summary>
	/// Holds the enemy art label text set by ArtsDischarging or ArtsCharging. While it is empty,
	/// ArtBtnEnableNow and ArtBtnPre write their own default label instead, and ArtPopUpClose
	/// empties it again.
	/// </summary>
	string artLabel;

	/// <summary>
	/// Wires up the screen once. Order matters: CardBtns is filled before eventSet passes
	/// CardBtns[0..4] to cardDelegate, and btnInitialize creates the CommandBtn groups before
	/// eventSet reads their Btn fields.
	/// </summary>
	void Start ()
	{
		ajastForAspectRatio();
		SoloFlag = GameObject.Find("SoloIdentifier");
		main_instance = FindObjectOfType<Main>();
		art_prepare = true;
		current_arts_page = 1;

		lhs_art = null;
		rhs_art = null;

		// Attack handlers read SiegeParam.SiegeMode from this component, so a Castle_mode object
		// must exist in the scene.
		setSiegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();

		Connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
		SoloConnector = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();
		// Fixes the card order to Card1..Card5. The loop below takes each card's card_core child
		// button, and a card without that child makes FindChild fail.
		CardDelegateParam = new GameObject[5]{ Card1, Card2, Card3, Card4, Card5 };
		CardBtns = new UIButton[CardDelegateParam.Length];

		for (int i = 0; i < CardDelegateParam.Length; i++) {
			CardBtns [i] = CardDelegateParam [i].transform.FindChild ("card_core").gameObject.GetComponent<UIButton> ();
		}

		PopUp = GameObject.Find ("popup");
		SkillPopUp = PopUp.transform.FindChild ("skill_des_popup").gameObject;
		ArtPopUp = PopUp.transform.FindChild ("art_des_popup").gameObject;
		StatusScreen = GameObject.Find("status_screen");
		LeftStatus = StatusScreen.transform.FindChild ("left_status").gameObject;
		rightStatus = StatusScreen.transform.FindChild("right_status").gameObject;
		// Both description popups start hidden. CardSelector, ArtSelector and the art detail
		// methods open them later.
		SkillPopUp.SetActive (false);
		ArtPopUp.SetActive (false);
		btnInitialize ();
		eventSet ();

		allyGuildName = GameObject.Find("name_text").GetComponent<UILabel>();
		enemyGuildName = GameObject.Find("enemy_name_text").GetComponent<UILabel>();
		ownScore = GameObject.Find("own_score").GetComponent<UILabel>();
		enemyScore = GameObject.Find("enemy_score").GetComponent<UILabel>();
		battleTimeCount = GameObject.Find("battle_timer").GetComponent<UILabel>();

		scoreGauge = GameObject.Find("own_bukou").GetComponent<UIProgressBar>();

		// All three art timer labels hang under ArtTimerLeft. The activate and limit captions
		// start hidden, and artTimerManager switches on the one that fits the current phase.
		ArtActivateLabel = ArtTimerLeft.transform.FindChild("art_label_left_2").gameObject;
		ArtLimitLabel = ArtTimerLeft.transform.FindChild("art_label_left_3").gameObject;
		ArtTimeLabel = ArtTimerLeft.transform.FindChild("art_label_left").gameObject;
		ArtActivateLabel.SetActive(false);
		ArtLimitLabel.SetActive(false);

		HPnumerator = GameObject.Find("hp_numerator").GetComponent<UILabel>();
		SPnumerator = GameObject.Find("sp_numerator").GetComponent<UILabel>();

		leftComboCount = GameObject.Find("combo_left_count").GetComponent<UILabel>();
		rightComboCount = GameObject.Find("combo_right_count").GetComponent<UILabel>();

		comboChance = GameObject.Find("combo_chance_badge");

		errorText = ErrorPopup.transform.FindChild("error_text").GetComponent<UILabel>();

		// Reads the parameter dictionary kept by the PersistentDataManager singleton. If the entry
		// or its battle_status key is missing, battleStatus keeps whatever value it already had.
		receivedParameter = Aries.Common.SingletonMonoBehaviour<Gemini.PersistentDataManager>.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
		if (receivedParameter != null && receivedParameter.ContainsKey("battle_status"))
		{
			battleStatus = receivedParameter["battle_status"];
		}

		if (battleStatus == "3")
		{
			GameObject.Find("pvp_sp_recover").SetActive(false);
		}

		if (battleStatus == "6")
		{
			GameObject.Find("omikuji_pop_btn").SetActive(false);
		}

		// Removes the stored entry after reading it, so these parameters are used by this screen
		// only once.
		if (receivedParameter != null)
		{
			Aries.Common.SingletonMonoBehaviour<Gemini.PersistentDataManager>.Instance.Destroy("ReceivedParameter");
		}
	}

	/// <summary>
	/// Chooses the UIRoot fit axis from the screen's height-to-width ratio. For example, 1024 by
	/// 768 gives 768/1024 = 0.75, below 1.6, so fitHeight is true. 640 by 1136 gives 1.775, so
	/// fitHeight is false.
	/// </summary>
	private void ajastForAspectRatio()
	{
		int width = Screen.width;
		int height = Screen.height;
		float aspectRatio;
		UIRoot UIroot = GameObject.Find("UI Root").GetComponent<UIRoot>();
		aspectRatio = (float)height/(float)width;
		if(aspectRatio < 1.6f)
		{
			UIroot.fitHeight = true;
		}else{
			UIroot.fitHeight = false;
		}
	}

	/// <summary>
	/// The five skill and art groups pass null for the sublabel. Only the three attack groups and
	/// the siege skill group get a sublabel.
	/// </summary>
	void btnInitialize()
	{
		FrontAttackBtnGroup = new CommandBtn();
		FrontAttackBtnGroup.CreateBtnSet(FrontAttackBtn, FrontAttackBtnDescription, FrontAttackBtnSublabel);

		RearAttackBtnGroup = new CommandBtn();
		RearAttackBtnGroup.CreateBtnSet(RearAttackBtn, RearAttackBtnDesciption, RearAttackBtnSubLabel);

		RearSiegeAttackBtnGroup = new CommandBtn();
		RearSiegeAttackBtnGroup.CreateBtnSet(RearAttackSiegeBtn, RearSiegeAttackDescription, RearSiegeAttackSubLabel);

		FrontSkillBtnGroup = new CommandBtn();
		FrontSkillBtnGroup.CreateBtnSet(FrontSkillBtn, FrontSkillBtnDescription, null);

		RearSkillBtnGroup = new CommandBtn();
		RearSkillBtnGroup.CreateBtnSet(RearSkillBtn, RearSkillBtnDescription, null);

		RearSiegeSkillBtnGroup = new CommandBtn();
		RearSiegeSkillBtnGroup.CreateBtnSet(RearSiegeSkillBtn,RearSiegeSkillDescription, RearSiegeSkillSubLabel);

		SkillStartBtnGroup = new CommandBtn();
		SkillStartBtnGroup.CreateBtnSet(SkillStartBtn, SkillStartBtnDescription, null);

		FrontArtBtnGroup = new CommandBtn();
		FrontArtBtnGroup.CreateBtnSet(FrontArtsBtn, FrontArtBtnDescription, null);

		RearArtBtnGroup = new CommandBtn();
		RearArtBtnGroup.CreateBtnSet(ArtsBtn, RearArtBtnDescription, null);

		RearSiegeArtBtnGroup = new CommandBtn();
		RearSiegeArtBtnGroup.CreateBtnSet(RearSiegeArtsBtn, RearSiegeArtBtnDescription, null);

		ArtStartBtnGroup = new CommandBtn();
		ArtStartBtnGroup.CreateBtnSet(ArtStartBtn, ArtStartBtnDescription, null);
	}

	/// <summary>
	/// The rear attack and rear siege attack buttons share RearAttackPush, and the three skill
	/// buttons share SkillBtnPush. What happens depends on SiegeMode or popup state, not on which
	/// button was tapped.
	/// </summary>
	void eventSet()
	{

		PartyGuildNameBtn = PartyGuildNameObject.GetComponent<UIButton>();
		EnemyGuildNameBtn = EnemyGuildNameObject.GetComponent<UIButton>();
		cardDelegate(Card1,CardBtns[0], 0);
		cardDelegate(Card2,CardBtns[1], 1);
		cardDelegate(Card3,CardBtns[2], 2);
		cardDelegate(Card4,CardBtns[3], 3);
		cardDelegate(Card5,CardBtns[4], 4);
		// The guild name buttons open a guild page through Main, passing "lhs" for the ally side
		// and "rhs" for the enemy side.
		EventDelegate.Add(PartyGuildNameBtn.onClick, new EventDelegate.Callback(LhsGuildPush));
		EventDelegate.Add(EnemyGuildNameBtn.onClick, new EventDelegate.Callback(RhsGuildPush));
		EventDelegate.Add(RearAttackBtnGroup.Btn.onClick, new EventDelegate.Callback(RearAttackPush));
		EventDelegate.Add(RearSiegeAttackBtnGroup.Btn.onClick, new EventDelegate.Callback(RearAttackPush));
		EventDelegate.Add(RearSkillBtnGroup.Btn.onClick, new EventDelegate.Callback(SkillBtnPush));
		EventDelegate.Add(RearSiegeSkillBtnGroup.Btn.onClick, new EventDelegate.Callback(SkillBtnPush));
		EventDelegate.Add(RearArtBtnGroup.Btn.onClick, new EventDelegate.Callback(ArtsPush));
		EventDelegate.Add(ArtStartBtnGroup.Btn.onClick, new EventDelegate.Callback(ArtStart));
		EventDelegate.Add(SkillClose.onClick, new EventDelegate.Callback(SkillPopUpClosePush));
		EventDelegate.Add(ArtClose.onClick, new EventDelegate.Callback(ArtPopUpClosePush));
		EventDelegate.Add (HomeButton.onClick, new EventDelegate.Callback (HomeButtonPush));
		EventDelegate.Add(SkillStartBtnGroup.Btn.onClick, new EventDelegate.Callback(SkillStart));

		EventDelegate.Add(ArtListLeftBtn.onClick, new EventDelegate.Callback(ArtLeft));
		EventDelegate.Add(ArtListRightBtn.onClick, new EventDelegate.Callback(ArtRight));
		EventDelegate.Add(RearSiegeArtBtnGroup.Btn.onClick, new EventDelegate.Callback(ArtsPush));

		EventDelegate.Add(FrontAttackBtnGroup.Btn.onClick, new EventDelegate.Callback(FrontAttackPush));
		EventDelegate.Add(FrontSkillBtnGroup.Btn.onClick, new EventDelegate.Callback(SkillBtnPush));
		EventDelegate.Add(FrontArtBtnGroup.Btn.onClick, new EventDelegate.Callback(ArtsPush));

		EventDelegate.Add(SkillListCloseBtn.onClick, new EventDelegate.Callback(SkillListClosePush));
		EventDelegate.Add(ArtListCloseBtn.onClick, new EventDelegate.Callback(ArtListClosePush));

		// HP recovery for a living player and for a dead one are separate server calls, so they
		// use separate buttons.
		EventDelegate.Add(HPRefillBtn.onClick, new EventDelegate.Callback(ownRecover));
		EventDelegate.Add(HPrefillDeadBtn.onClick, new EventDelegate.Callback(deadRecover));

		EventDelegate.Add(EnemyArtOnBtn.onClick, new EventDelegate.Callback(ArtsDischarging));
		EventDelegate.Add(EnemyArtReadyBtn.onClick, new EventDelegate.Callback(ArtsCharging));

		EventDelegate.Add(CardRefill.GetComponent<UIButton>().onClick, new EventDelegate.Callback(cardReget));
		EventDelegate.Add(CardRefillHalf.GetComponent<UIButton>().onClick, new EventDelegate.Callback(cardReget));

		// Three buttons open the deck change flow, and all of them go through the SP check in
		// DeckChangePush.
		EventDelegate.Add(FrontDeckChangeBtn.onClick, new EventDelegate.Callback(DeckChangePush));
		EventDelegate.Add(RearDeckChangeBtn.onClick, new EventDelegate.Callback(DeckChangePush));
		EventDelegate.Add(DeckChangeRefillHalf.GetComponent<UIButton>().onClick, new EventDelegate.Callback(DeckChangePush));
		for(int i=0; i< ChangeableDeckBtns.Length; i++){
		}
		EventDelegate.Add(DeckChangeStartBtn.onClick, new EventDelegate.Callback(DeckChangeStart));

		EventDelegate.Add(OmikujiOnBtn.onClick, new EventDelegate.Callback(omikujiOn));
		EventDelegate.Add(ChatBtn.onClick, new EventDelegate.Callback(chatOn));
		EventDelegate.Add(LogBtn.onClick, new EventDelegate.Callback(logOn));
		EventDelegate.Add(StatusTouchScreen.onClick, new EventDelegate.Callback(switchStatusScreen));
		EventDelegate.Add(ErrorClose.onClick, new EventDelegate.Callback(errorClose));
		EventDelegate.Add(CannonBtn.onClick, new EventDelegate.Callback(cannonPush));
		EventDelegate.Add(NotifyBtn.onClick, new EventDelegate.Callback(notifyToMember));

		EventDelegate.Add(ReloadBtn.onClick, new EventDelegate.Callback(setReload));

	}

	void Update ()
	{
	}

	/// <summary>
	/// Unity runs Awake before Start, so dialogMediator and GreyOutBackObjectGlobal are ready
	/// before any handler that Start hooks up can fire.
	/// </summary>
	void Awake()
	{
		GreyOutBackObjectGlobal = GreyOutBackObject;
		dialogMediator = gameObject.GetComponent<DialogMediator>();
		artLabel = string.Empty;
	}

	public bool IsArtNow{
		get{ return isArtNow; }
		set{ this.isArtNow = value; }
	}

	/// <summary>
	/// ArtTimerOff and ArtTimerOn change the left art timer only when its active state actually
	/// differs.
	/// </summary>
	public void ArtTimerOff()
	{
		if (ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (false);
		}
	}

	public void ArtTimerOn()
	{
		if (!ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (true);
		}
	}

	/// <summary>
	/// A true flag stores the given art object and leaves the right timer as it is. A false flag
	/// hides the right timer and leaves rhs_art unchanged.
	/// </summary>
	public void setRightArtsTimer(bool flag, JSONObject art_obj)
	{
		if (flag) {
			rhs_art = art_obj;
		} else {
			ArtTimerRight.SetActive (false);
		}
	}

	/// <summary>
	/// Last member count written by SetBattleMemberCount. It starts at 0, so a first call with 0
	/// writes nothing.
	/// </summary>
	int now_member;
	
	
	/// <summary>
	/// Writes the maximum member count. A one-digit count moves the caption to (17,-13): 8 becomes
	/// "8", length 1, so it moves, while 12 leaves the caption where it is. Nothing moves it back
	/// for two digits.
	/// </summary>
	public void SetMaxMember(int member)
	{
		UILabel battleMember = GameObject.Find("member_deno").GetComponent<UILabel>();
		GameObject memberLabel = GameObject.Find("count_member_label");
		battleMember.text = member.ToString();
		if(member.ToString().Length < 2)
		{
			memberLabel.transform.localPosition = new Vector3(17.0f,-13.0f,0.0f);
		}
	}
	
	/// <summary>
	/// Looks up the numerator label only when the count changes, so calling this every tick costs
	/// little.
	/// </summary>
	public void SetBattleMemberCount(int member)
	{
		if(now_member != member) {
			now_member = member;
			UILabel battleMember = GameObject.Find("member_nume").GetComponent<UILabel>();
			battleMember.text = now_member.ToString();
		}
	}

	public void SetChatLabel(string msg)
	{
		UILabel battleMember = GameObject.Find("express_label").GetComponent<UILabel>();
		battleMember.text = msg;
	}

	/// <summary>
	/// Reads status.player.hp_max from the Connector data and prints it as a number string.
	/// SetMaxSP does the same with sp_max.
	/// </summary>
	public void SetMaxHP()
	{
		UILabel battleMember = GameObject.Find("hp_denominator").GetComponent<UILabel>();
		battleMember.text = Connector.ContextData.GetObject("status").GetObject("player").GetNumber("hp_max").ToString();
	}
	
	public void SetMaxSP()
	{
		UILabel battleMember = GameObject.Find("sp_denominator").GetComponent<UILabel>();
		battleMember.text = Connector.ContextData.GetObject("status").GetObject("player").GetNumber("sp_max").ToString();
	}

	//******************************************Combo回数表示機能**********************************
	public void SetCombo(string count, string side)
	{
		UILabel combo;
		string combo_count;
		if (side == "lhs")
		{
			combo = leftComboCount;
			combo_count = leftCombo;
		}
		else
		{
			combo = rightComboCount;
			combo_count = rightCombo;
		}

		if(combo_count == count)
		{
			return;
		}
		else
		{
			combo_count = count;
			combo.text = combo_count.ToString();
		}
	}
	
	/// <summary>
	/// Changes the badge only on a real transition: true shows it if it is hidden, false hides it
	/// if it is shown.
	/// </summary>
	public void ComboChanceSet(bool is_chance)
	{
		if(is_chance && !comboChance.activeSelf)
		{
			comboChance.SetActive(true);
		}else if(!is_chance && comboChance.activeSelf)
		{
			comboChance.SetActive(false);
		}
	}
	//***********************************************************************************

	public void AllEnemyArtBadgeHide()
	{
		EnemyArtOn.SetActive(false);
		EnemyArtReady.SetActive(false);
	}
	
	public void EnemyArtReadyShow()
	{
		EnemyArtOn.SetActive(false);
		EnemyArtReady.SetActive(true);
	}
	
	public void EnemyArtOnShow()
	{
		EnemyArtOn.SetActive(true);
		EnemyArtReady.SetActive(false);
	}

	/// <summary>
	/// hp is the filled fraction and sets the gauge's x scale over 0.5 s, so 0.5 shows half a bar.
	/// hp_nume is the number printed beside the gauge.
	/// </summary>
	public void SetHP(float hp, int hp_nume)
	{
		iTween.ScaleTo(GameObject.Find("hp_gauge") , new Vector3(hp, 1, 1), 0.5f);
		HPnumerator.text = hp_nume.ToString();
	}

	public void SetSP(float sp, int sp_nume)
	{
		iTween.ScaleTo(GameObject.Find("sp_gauge"), new Vector3(sp, 1, 1), 0.5f);
		SPnumerator.text = sp_nume.ToString();
	}

	/// <summary>
	/// score is the ally fraction from 0 to 1. The effect marker slides to 640 times score in local
	/// x, so 0.25 puts it at 160, and the ally bar's x scale tweens to that same fraction.
	/// </summary>
	public void SetScore(float score, int own_score, int enemy_score)
	{
		float position = 640.0f * score;
		iTween.MoveTo(ScoreEffect, iTween.Hash(
			"position", new Vector3(position, 0.0f, 0.0f),
			"islocal",true,
			"time", 0.5f
			));
		iTween.ScaleTo(GameObject.Find("own_bukou_sprite"), new Vector3(score,1,1), 0.5f);
		this.ownScore.text = own_score.ToString();
		this.enemyScore.text = enemy_score.ToString();
	}

	/// <summary>
	/// Position 1 turns on the front set and its icon, and position 2 the rear set. Any other value
	/// does nothing, and neither branch turns the other set off.
	/// </summary>
	public void UIPositionSet(int position)
	{
		if(position == 1)
		{
			Debug.Log("front_1");
			FrontBtns.SetActive(true);
			VanIcon.SetActive(true);
		}
		if(position == 2)
		{
			Debug.Log("rear_1");
			RearBtns.SetActive(true);
			BackIcon.SetActive(true);
		}
	}

	public void GuildNameSet(string ally, string enemy)
	{
		allyGuildName.text = ally;
		enemyGuildName.text = enemy;
	}

	/// <summary>
	/// Locks both refill buttons, starts the one-second restore, and then asks the server for new
	/// cards.
	/// </summary>
	void cardReget()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		CardRefill.GetComponent<UIButton>().enabled = false;
		CardRefillHalf.GetComponent<UIButton>().enabled = false;
		StartCoroutine(restoreCardReget());
		// Any exception from the network Connector makes the same request go through SoloConnector
		// instead.
		try {
			Connector.CardRefillCall ();
		}
		catch
		{
			SoloConnector.CardRefillCall();
		}
	}

	/// <summary>
	/// Turns both refill buttons back on one second after cardReget locked them.
	/// </summary>
	IEnumerator restoreCardReget()
	{
		yield return new WaitForSeconds(1f);
		CardRefill.GetComponent<UIButton>().enabled = true;
		CardRefillHalf.GetComponent<UIButton>().enabled = true;
	}

	/// <summary>
	/// ownRecover and deadRecover only forward the tap to the Connector's HP recovery calls.
	/// </summary>
	void ownRecover()
	{
		Connector.HPrecoverReceiver();
	}

	void deadRecover()
	{
		Connector.HPDeadRecoverReceiver();
	}

	/// <summary>
	/// Opens the art popup in read-only mode for the enemy's active art. It returns early when rhs
	/// or rhs.art is missing. The name moves to x -70 and the title background widens to 180 to fit
	/// the label, and ArtPopUpClose later restores -150 and 100.
	/// </summary>
	void ArtsDischarging()
	{
		JSONObject rhs_json = Connector.ContextData.GetObject("rhs");
		if (rhs_json == null) return;
		JSONObject art_json = rhs_json.GetObject("art");
		if(art_json == null) return;
		string artImg = art_json.GetString("art_img");
		string artName = art_json.GetString("art_name");
		string artDes = art_json.GetString("art_effect");
		string artDesRange = art_json.GetString("art_range");
		ArtTitleEnable.SetActive(false);
		ArtTitleNow.SetActive(true);
		ArtDesRangeObject.gameObject.SetActive(true);
		ArtDesRange2Object.gameObject.SetActive(false);
		ArtInitiatorObject.gameObject.SetActive(false);
		ArtTimeObject.gameObject.SetActive(false);
		ArtStartBtn.gameObject.SetActive(false);
		ArtPopUp.SetActive(true);
		ButtonOffInArt();
		GameObject art_icon_set = GameObject.Find("art_icon");
		Connector.GetArtIcon(art_icon_set, artImg);

		Vector3 art_name_pos = GameObject.Find("art_des_name_text").GetComponent<Transform>().localPosition;
		GameObject.Find("art_des_name_text").GetComponent<Transform>().localPosition = new Vector3(-70f, art_name_pos.y, art_name_pos.z);
		GameObject.Find("art_title_bg_now_activate/bg_sindex").GetComponent<UISprite>().width = 180;
		// Stores the same text in artLabel, so later ArtBtnEnableNow or ArtBtnPre calls keep
		// showing it until ArtPopUpClose clears it.
		GameObject.Find("art_title_bg_now_activate/sindex_Label").GetComponent<UILabel>().text = artLabel = "敵奥義発動中";

		GameObject.Find("art_des_name_text").gameObject.GetComponent<UILabel>().text = artName;
		GameObject.Find("art_des_text").gameObject.GetComponent<UILabel>().text = artDes;
		GameObject.Find("art_des_range_text").gameObject.GetComponent<UILabel>().text = artDesRange;
	}

	/// <summary>
	/// Same layout as ArtsDischarging, reached from the enemy ready badge. Only the label text
	/// stored in artLabel differs.
	/// </summary>
	void ArtsCharging()
	{
		JSONObject rhs_json = Connector.ContextData.GetObject("rhs");
		if (rhs_json == null) return;
		JSONObject art_json = rhs_json.GetObject("art");
		if(art_json == null) return;
		string artImg = art_json.GetString("art_img");
		string artName = art_json.GetString("art_name");
		string artDes = art_json.GetString("art_effect");
		string artDesRange = art_json.GetString("art_range");
		ArtTitleEnable.SetActive(false);
		ArtTitleNow.SetActive(true);
		ArtDesRangeObject.gameObject.SetActive(true);
		ArtDesRange2Object.gameObject.SetActive(false);
		ArtInitiatorObject.gameObject.SetActive(false);
		ArtTimeObject.gameObject.SetActive(false);
		ArtStartBtn.gameObject.SetActive(false);
		ArtPopUp.SetActive(true);
		ButtonOffInArt();
		GameObject art_icon_set = GameObject.Find("art_icon");
		Connector.GetArtIcon(art_icon_set, artImg);

		Vector3 art_name_pos = GameObject.Find("art_des_name_text").GetComponent<Transform>().localPosition;
		GameObject.Find("art_des_name_text").GetComponent<Transform>().localPosition = new Vector3(-70f, art_name_pos.y, art_name_pos.z);
		GameObject.Find("art_title_bg_now_activate/bg_sindex").GetComponent<UISprite>().width = 180;
		GameObject.Find("art_title_bg_now_activate/sindex_Label").GetComponent<UILabel>().text = artLabel = "敵奥義準備中";
		GameObject.Find("art_des_name_text").gameObject.GetComponent<UILabel>().text = artName;
		GameObject.Find("art_des_text").gameObject.GetComponent<UILabel>().text = artDes;
		GameObject.Find("art_des_range_text").gameObject.GetComponent<UILabel>().text = artDesRange;
	}


	/// <summary>
	/// Registers ArtSelector by its method name as a string, so renaming ArtSelector breaks art
	/// taps without a compile error. The art button object is passed as the handler's single
	/// parameter.
	/// </summary>
	void artDelegate(GameObject artButtonObj, UIButton btn, int index)
	{
		EventDelegate delegateBtn = new EventDelegate(this, "ArtSelector");
		EventDelegate.Parameter param;
		param = new EventDelegate.Parameter(artButtonObj, "ArtParam");
		delegateBtn.parameters.SetValue(param, 0);
		EventDelegate.Add(btn.onClick, delegateBtn);
	}

	/// <summary>
	/// Binds CardSelector by name, with a parameter that reads this component's field named Card1
	/// to Card5 for index 0 to 4. The handler receives that card GameObject.
	/// </summary>
	void cardDelegate(GameObject card, UIButton btn, int index)
	{
		EventDelegate delegateBtn = new EventDelegate(this, "CardSelector");
		EventDelegate.Parameter param;
		param = new EventDelegate.Parameter(this, "Card" + (index+1));
		delegateBtn.parameters.SetValue(param, 0);
		EventDelegate.Add(btn.onClick, delegateBtn);
		// Clears the hover sprite so the card image does not switch on hover.
		btn.hoverSprite = null;
	}

	/// <summary>
	/// Treats an alpha of exactly 0.001 as hidden and brings it back to 1. Any other alpha,
	/// including the starting 1, is set to 0.001.
	/// </summary>
	void switchStatusScreen()
	{
		if (StatusScreen.GetComponent<UIWidget>().alpha == 0.001f) 
		{
			StatusScreen.GetComponent<UIWidget>().alpha = 1f;
		}
		else
		{
			StatusScreen.GetComponent<UIWidget>().alpha = 0.001f;
		}
	}
	
	public void RightStatusHide(){
		rightStatus.SetActive(false);
	}
	
	public void RightStatusShow(){
		rightStatus.SetActive(true);
	}

	/// <summary>
	/// Expects a card_frame sibling, with an icon child, under the button's parent. cardEnable sets
	/// the button and both sprites to normal, and cardDisable greys both sprites.
	/// </summary>
	public void cardEnable(GameObject card)
	{
		card.GetComponent<UIButton>().isEnabled = true;
		card.transform.parent.FindChild("card_frame").GetComponent<UISprite>().color = Color.white;
		card.transform.parent.FindChild("card_frame").FindChild("icon").GetComponent<UISprite>().color = Color.white;
	}

	public void cardDisable(GameObject card)
	{
		card.GetComponent<UIButton>().isEnabled = false;
		card.transform.parent.FindChild("card_frame").GetComponent<UISprite>().color = new Color(0.196078431f, 0.196078431f, 0.196078431f, 1f);
		card.transform.parent.FindChild("card_frame").FindChild("icon").GetComponent<UISprite>().color = new Color(0.196078431f, 0.196078431f, 0.196078431f, 1f);
	}

	/// <summary>
	/// Locks the three attack groups and the skill start group, then starts btnEnable to unlock
	/// them after waitingTime seconds. Each call starts its own coroutine.
	/// </summary>
	void btnDisable()
	{
		FrontAttackBtnGroup.BtnDisable();
		RearAttackBtnGroup.BtnDisable();
		RearSiegeAttackBtnGroup.BtnDisable();

		SkillStartBtnGroup.BtnDisable(true);
		StartCoroutine(btnEnable());
	}

	/// <summary>
	/// Has an effect only when run through StartCoroutine. It waits waitingTime seconds and then
	/// re-enables the groups that btnDisable locked.
	/// </summary>
	IEnumerator btnEnable()
	{
		yield return new WaitForSeconds(waitingTime);
		FrontAttackBtnGroup.BtnEnable();
		RearAttackBtnGroup.BtnEnable();
		RearSiegeAttackBtnGroup.BtnEnable();
		SkillStartBtnGroup.BtnEnable(true);
	}

	void LhsGuildPush()
	{
		main_instance.JumpToGuildPage("lhs");
	}

	void RhsGuildPush()
	{
		main_instance.JumpToGuildPage("rhs");
	}

	/// <summary>
	/// SiegeMode 1 sends "attack" and SiegeMode 2 sends "siege_attack", and each of those then
	/// locks the buttons. Any other mode only logs and sends nothing.
	/// </summary>
	public void RearAttackPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		Debug.Log("push");
		Debug.Log(setSiegeData.SiegeParam.SiegeMode);


		if(setSiegeData.SiegeParam.SiegeMode == 1)
		{
			Connector.AttackActionReceiver("attack");
			btnDisable();
		}else if(setSiegeData.SiegeParam.SiegeMode == 2){
			Debug.Log("siege_attack");
			Connector.AttackActionReceiver("siege_attack");
			btnDisable();
		}else{
			Debug.Log("not_attack");
		}

	}
	
	/// <summary>
	/// Uses the same SiegeMode choice as RearAttackPush on the network path. In solo mode it always
	/// sends "attack" through SoloConnector, with no button lock.
	/// </summary>
	public void FrontAttackPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		if(SoloFlag == null){
			if(setSiegeData.SiegeParam.SiegeMode == 1)
			{
				Connector.AttackActionReceiver("attack");
				btnDisable();
			}else if(setSiegeData.SiegeParam.SiegeMode == 2){
				Debug.Log("siege_attack");
				Connector.AttackActionReceiver("siege_attack");
				btnDisable();
			}else{
				Debug.Log("not_attack");
			}
		}else{
			SoloConnector.AttackActionReceiver("attack");
		}
	}

	/// <summary>
	/// The deck change popup needs at least 40 SP. With Sp at 39 an error dialog opens instead, and
	/// no server call is made.
	/// </summary>
	public void DeckChangePush()
	{
		if (main_instance.Sp >= 40)
		{
			Connector.DeckChangePopupReceiver();
		}
		else
		{
			ErrorPopUpOpen("SPが不足しています。<SP回復>からSPを回復してください。");
		}
	}

	/// <summary>
	/// Relies on BtnBind having set playerCharacter before this runs.
	/// </summary>
	public void RearSkillPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		Debug.Log("push");
		Animator anim = playerCharacter.GetComponent<Animator>();
	}

	/// <summary>
	/// Opens the skill card list. The middle buttons' TweenAlpha is disabled first, then played
	/// forward from its current value, so a tween already running does not jump.
	/// </summary>
	public void SkillBtnPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		TweenAlpha tween = MiddleBtns.GetComponent<TweenAlpha>();
		PositionIcon.SetActive(false);
		SkillListClose.SetActive(true);
		OpenCardList();
		tween.enabled = false;
		tween.Play(true);
		tween.SetStartToCurrentValue();
	}

	public void SkillListClosePush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		SkillListCloseExe();
	}

	/// <summary>
	/// Closes the card list and sets the middle buttons' alpha back to 1. The HP recovery display
	/// methods also call this to clear the screen.
	/// </summary>
	public void SkillListCloseExe()
	{
		UIWidget tween = MiddleBtns.GetComponent<UIWidget>();
		PositionIcon.SetActive(true);
		SkillListClose.SetActive(false);
		CList.SetActive(false);
		tween.alpha = 1;
	}

	public void ArtListClosePush(){
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		ArtListCloseExe();
	}
	/// <summary>
	/// Hides the art list, its page buttons and its close button, and restores the middle buttons'
	/// alpha to 1.
	/// </summary>
	public void ArtListCloseExe(){
		ArtListButtons.SetActive(false);
		UIWidget tween = MiddleBtns.GetComponent<UIWidget>();
		PositionIcon.SetActive(true);
		ArtListClose.SetActive(false);
		_arts_list_wrapper.SetActive(false);
		tween.alpha = 1;
	}

	public void OpenCardList()
	{
		CList.SetActive(true);
	}

	public void CloseCardList()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
	}

	/// <summary>
	/// While an art is running, the tap shows that art's details instead of the list. Otherwise it
	/// fades out the middle buttons, builds the list on the first open only, and rebuilds the pager
	/// for arts_page_number pages.
	/// </summary>
	public void ArtsPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		UIWidget tween = MiddleBtns.GetComponent<UIWidget>();
		if(isArtNow) {
			ArtActivating();
		} else {
			tween.alpha = 0;
			ArtListButtons.SetActive(true);
			if(art_prepare) {
				ArtsButtonsGenerate();
				art_prepare = false;
			}
			pagerGenerate(arts_page_number);
			PositionIcon.SetActive(false);
			ArtListClose.SetActive(true);
			OpenArtList();
		}

	}

	public void OpenArtList() {
		_arts_list_wrapper.SetActive(true);
	}

	/// <summary>
	/// Player numbers below 6 find the character by the path lhs_{player_num}/{uid}. For example 2
	/// and 12345 give "lhs_2/12345". Larger numbers use the back_obj child of lhs_back_obj.
	/// </summary>
	public void BtnBind(int player_num, double uid)
	{
		if (player_num < 6)
		{
			playerCharacter = GameObject.Find("lhs_" + player_num.ToString() + "/" + uid.ToString());
		}
		else
		{
			playerCharacter = GameObject.Find("lhs_back_obj").transform.FindChild("back_obj").transform.gameObject;
		}
	}

	/// <summary>
	/// Ignores cards with no master id and cards whose frame has no sprite name. Otherwise it
	/// copies the card's data into SkillParam, which SkillStart reads later, and opens the skill
	/// popup.
	/// </summary>
	void CardSelector(GameObject card)
	{
		CardParam cParam = card.GetComponent<CardParam> ();
		if (cParam.CardMstId == null) {
						return;
				}
		if (string.IsNullOrEmpty(card.GetComponent<Transform>().FindChild("card_frame").gameObject.GetComponent<UISprite>().spriteName)) {
						return;
				}
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		SkillPopUp.SetActive(true);
		ButtonOffInSkill ();
		GameObject SkillIcon = GameObject.Find("skill_icon");
		SkillParam.SkillMstId = cParam.CardMstId;
		SkillParam.SkillDataId = cParam.CardDataId;
		SkillParam.Attribute = cParam.Attribute;
		SkillParam.SkillCategory = (int)cParam.SkillData.GetNumber("skill_category");
		SkillParam.SkillName = cParam.SkillData.GetString("skill_name");
		SkillParam.SkillNote = StringUtil.StripJsonMetaChars(cParam.SkillData.GetString("skill_note"));
		SkillParam.SkillImg = (int)cParam.SkillData.GetNumber("skill_img");
		SkillParam.SkillRange = cParam.SkillData.GetString("skill_type_label");
		SkillParam.SkillCost = cParam.CardCost;
		GameObject.Find("skill_des_text").gameObject.GetComponent<UILabel>().text = SkillParam.SkillNote;
		GameObject.Find("skill_title_bar_text").GetComponent<UILabel>().text = SkillParam.SkillName;
		GameObject.Find("skill_range_text").GetComponent<UILabel>().text = SkillParam.SkillRange;
		Connector.GetSkillIcon (SkillIcon, SkillParam.SkillImg.ToString ());
		Debug.Log(SkillParam.SkillName);
	}

	/// <summary>
	/// Pairs with ButtonOffInSkill. It turns back on the same header, guild and card buttons and
	/// hides the grey-out overlay.
	/// </summary>
	public void ButtonOnInSkill ()
	{
		HomeButton.enabled = true;
		ChatBtn.enabled = true;
		LogBtn.enabled = true;
		OmikujiOnBtn.enabled = true;
		NotifyBtn.enabled = true;
		ReloadBtn.enabled = true;
		SkillListCloseBtn.enabled = true;
		PartyGuildNameBtn.enabled = true;
		EnemyGuildNameBtn.enabled = true;
		for (int i=0; i<CardBtns.Length; i++) {
			CardBtns[i].enabled = true;
				}
		GreyOutObject.SetActive (false);
		}

	/// <summary>
	/// Disables the UIButton components rather than setting isEnabled, so the buttons stop reacting
	/// but keep their normal look.
	/// </summary>
	public void ButtonOffInSkill ()
	{
		HomeButton.enabled = false;
		ChatBtn.enabled = false;
		LogBtn.enabled = false;
		OmikujiOnBtn.enabled = false;
		NotifyBtn.enabled = false;
		ReloadBtn.enabled = false;
		SkillListCloseBtn.enabled = false;
		PartyGuildNameBtn.enabled = false;
		EnemyGuildNameBtn.enabled = false;
		for (int i=0; i<CardBtns.Length; i++) {
			CardBtns [i].enabled = false;
				}
		GreyOutObject.SetActive (true);
		TweenAlpha tween = GreyOutObject.GetComponent<TweenAlpha>();
		tween.enabled = true;
		tween.ResetToBeginning ();
		}

	/// <summary>
	/// Switches the popup title to the selectable state before the null-name check, so a nameless
	/// art button still changes the titles and then returns. The art's id and name go into ArtParam
	/// for ArtStart.
	/// </summary>
	void ArtSelector(GameObject artButton)
	{
		ArtParam aParam = artButton.GetComponent<ArtParam>();
		ArtTitleEnable.SetActive(true);
		ArtTitleNow.SetActive(false);
		if (aParam.ArtName == null) {
			Debug.Log("Art name is null");
			return;
		}
		Debug.Log("Art selector");
		ArtParam.ArtMstId = aParam.ArtMstId;
		ArtParam.ArtName = aParam.ArtName;
		ArtStartBtn.gameObject.SetActive(true);
		ArtPopUp.SetActive(true);
		ButtonOffInArt();
		GameObject art_icon_set = GameObject.Find("art_icon");
		GameObject.Find("art_des_name_text").gameObject.GetComponent<UILabel>().text = aParam.ArtName;
		GameObject.Find("art_des_text").gameObject.GetComponent<UILabel>().text = aParam.ArtDescription;
		ArtDesRangeObject.gameObject.SetActive(true);
		ArtTimeObject.gameObject.SetActive(true);
		ArtDesRange2Object.gameObject.SetActive(false);
		ArtInitiatorObject.gameObject.SetActive(false);
		GameObject.Find("art_des_range_text").gameObject.GetComponent<UILabel>().text = aParam.ArtRange;
		// Lead time arrives in milliseconds and is cut to whole seconds. For example, 90000
		// becomes 90 and prints as "1:30".
		GameObject.Find("art_des_lead_time_text").gameObject.GetComponent<UILabel>().text = formatTime(aParam.ArtLeadTime/1000);

		Connector.GetArtIcon (art_icon_set, aParam.ArtImg);
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
	}

	/// <summary>
	/// Pairs with ButtonOffInArt and also turns back on the art page arrows and every generated art
	/// button.
	/// </summary>
	public void ButtonOnInArt ()
	{
		HomeButton.enabled = true;
		ChatBtn.enabled = true;
		LogBtn.enabled = true;
		OmikujiOnBtn.enabled = true;
		NotifyBtn.enabled = true;
		ReloadBtn.enabled = true;
		SkillListCloseBtn.enabled = true;
		PartyGuildNameBtn.enabled = true;
		EnemyGuildNameBtn.enabled = true;
		ArtListLeftBtn.enabled = true;
		ArtListRightBtn.enabled = true;
		if (ArtBtns != null) {
				for (int i=0; i<ArtBtns.Length; i++) {
					ArtBtns[i].enabled = true;
					}
			}
		GreyOutObject.SetActive (false);
		}

	public void ButtonOffInArt ()
	{
		HomeButton.enabled = false;
		ChatBtn.enabled = false;
		LogBtn.enabled = false;
		OmikujiOnBtn.enabled = false;
		NotifyBtn.enabled = false;
		ReloadBtn.enabled = false;
		SkillListCloseBtn.enabled = false;
		PartyGuildNameBtn.enabled = false;
		EnemyGuildNameBtn.enabled = false;
		ArtListLeftBtn.enabled = false;
		ArtListRightBtn.enabled = false;

		if (ArtBtns != null) {
				for (int i=0; i<ArtBtns.Length; i++) {
					ArtBtns[i].enabled = false;
					}
			}
		GreyOutObject.SetActive (true);
		TweenAlpha tween = GreyOutObject.GetComponent<TweenAlpha>();
		tween.enabled = true;
		tween.ResetToBeginning ();
	}

	/// <summary>
	/// Sets the mypage URL for the webview and then loads the Webview scene, which leaves the
	/// battle.
	/// </summary>
	void HomeButtonPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("mypage"));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}

	/// <summary>
	/// Fills the art popup from lhs.art in the Connector data for the player's running art. It
	/// swaps the range row for range2 and the initiator row, hides the start button and disables
	/// the background buttons.
	/// </summary>
	void ArtActivating ()
	{
		JSONObject lhs_json = Connector.ContextData.GetObject("lhs");
		JSONObject art_json = lhs_json.GetObject("art");
		GameObject art_icon_set;
		long activate_time = (long)art_json.GetNumber("activate_time");
		long limit_time = (long)art_json.GetNumber("limit_time");
		DateTime epochNow = Timecop.UtcNow;
		// Current whole seconds since the Unix epoch, which is the scale of the server's
		// millisecond times divided by 1000.
		long epoch_now = (long)(epochNow - epochStart).TotalSeconds;

		ArtTitleEnable.SetActive(false);
		ArtTitleNow.SetActive(true);
		long timer = ((long)activate_time/1000) - epoch_now;
		if(timer < 0){
			timer = ((long)limit_time/1000) - epoch_now;
		}
		ArtStartBtn.gameObject.SetActive(false);
		ArtPopUp.SetActive(true);
		ButtonOffInArt();
		art_icon_set = GameObject.Find("art_icon");
		
		Debug.Log(activate_time);
		GameObject.Find("art_des_name_text").gameObject.GetComponent<UILabel>().text = art_json.GetString("art_name");
		GameObject.Find("art_des_text").gameObject.GetComponent<UILabel>().text = art_json.GetString("art_effect");
		ArtDesRangeObject.gameObject.SetActive(false);
		ArtTimeObject.gameObject.SetActive(false);
		ArtDesRange2Object.gameObject.SetActive(true);
		ArtInitiatorObject.gameObject.SetActive(true);

		GameObject.Find("art_des_range_text2").gameObject.GetComponent<UILabel>().text = art_json.GetString("art_range");
		GameObject.Find("art_initiator_name").gameObject.GetComponent<UILabel>().text = art_json.GetString("initiator_name");
		Connector.GetArtIcon (art_icon_set, art_json.GetString("art_img"));
		
	}

	/// <summary>
	/// Locks all three art groups and hides all nine badges. Further calls return at once until an
	/// enable or pre method clears the flag.
	/// </summary>
	public void ArtBtnDisable()
	{
		if (isArtBtnDisabled) {
			return;
		}
		FrontArtBtnGroup.BtnDisable (true);
		RearArtBtnGroup.BtnDisable (true);
		RearSiegeArtBtnGroup.BtnDisable (true);
		FrontArtNowBadge.SetActive (false);
		FrontArtCanBadge.SetActive (false);
		FrontArtPreBadge.SetActive (false);
		RearArtNowBadge.SetActive (false);
		RearArtCanBadge.SetActive (false);
		RearArtPreBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive(false);
		RearSiegeArtCanBadge.SetActive(false);
		RearSiegeArtPreBadge.SetActive(false);
		isArtBtnDisabled = true;
	}
	
	/// <summary>
	/// Shows the now badge on every art set and hides the start button. The running label shows
	/// artLabel when an enemy art popup has set it, and a fixed default otherwise.
	/// </summary>
	public void ArtBtnEnableNow()
	{
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);
		FrontArtNowBadge.SetActive (true);
		FrontArtCanBadge.SetActive (false);
		FrontArtPreBadge.SetActive (false);
		RearArtNowBadge.SetActive (true);
		RearArtCanBadge.SetActive (false);
		RearArtPreBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive(true);
		RearSiegeArtCanBadge.SetActive(false);
		RearSiegeArtPreBadge.SetActive(false);
		ArtStartBtnGroup.BtnHide();
		isArtBtnDisabled = false;

		GameObject sindex = GameObject.Find("art_title_bg_now_activate/sindex_Label");

		if(sindex != null)
		{
			if (artLabel.Equals(string.Empty))
			{
				sindex.GetComponent<UILabel>().text = "発動中";
			}
			else
			{
				sindex.GetComponent<UILabel>().text = artLabel;
			}

		}
	}
	
	/// <summary>
	/// The art can be used: it shows the can badges and the start button.
	/// </summary>
	public void ArtBtnEnable()
	{
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);
		FrontArtNowBadge.SetActive (false);
		FrontArtPreBadge.SetActive (false);
		FrontArtCanBadge.SetActive (true);
		RearArtNowBadge.SetActive (false);
		RearArtPreBadge.SetActive (false);
		RearArtCanBadge.SetActive (true);
		RearSiegeArtNowBadge.SetActive(false);
		RearSiegeArtCanBadge.SetActive(true);
		RearSiegeArtPreBadge.SetActive(false);

		ArtStartBtnGroup.BtnShow();
		
		isArtBtnDisabled = false;

	}

	/// <summary>
	/// The art is being prepared: it shows the pre badges and the running title, and hides the
	/// start button. The label logic is the same as in ArtBtnEnableNow, with its own default text.
	/// </summary>
	public void ArtBtnPre()
	{
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);
		FrontArtNowBadge.SetActive (false);
		FrontArtPreBadge.SetActive (true);
		FrontArtCanBadge.SetActive (false);
		RearArtNowBadge.SetActive (false);
		RearArtPreBadge.SetActive (true);
		RearArtCanBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive(false);
		RearSiegeArtCanBadge.SetActive(false);
		RearSiegeArtPreBadge.SetActive(true);

		ArtTitleEnable.SetActive(false);
		ArtTitleNow.SetActive(true);

		ArtStartBtnGroup.BtnHide();
		
		isArtBtnDisabled = false;

		GameObject sindex = GameObject.Find("art_title_bg_now_activate/sindex_Label");
		
		if(sindex != null)
		{
			if (artLabel.Equals(string.Empty))
			{
				sindex.GetComponent<UILabel>().text = "準備中";
			}
			else
			{
				sindex.GetComponent<UILabel>().text = artLabel;
			}
		}
	}

	public void SkillPopUpClosePush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		SkillPopUpClose ();
	}

	/// <summary>
	/// Hides the skill popup and turns the background buttons back on.
	/// </summary>
	public void SkillPopUpClose()
	{
		SkillPopUp.SetActive(false);
		ButtonOnInSkill ();
	}

	public void ArtPopUpClosePush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		ArtPopUpClose();
	}
	
	/// <summary>
	/// Undoes the layout changes made by ArtsDischarging and ArtsCharging (name x back to -150,
	/// background width back to 100) and empties artLabel. Each object is looked up with a null
	/// check, so this is safe to call when the popup was never opened.
	/// </summary>
	public void ArtPopUpClose()
	{
		GameObject artNameObj = GameObject.Find("art_des_name_text");
		if (artNameObj != null)
		{
			Vector3 artName = artNameObj.GetComponent<Transform>().localPosition;
			artNameObj.GetComponent<Transform>().localPosition = new Vector3(-150f, artName.y, artName.z);
		}
		GameObject sindexBg = GameObject.Find("art_title_bg_now_activate/bg_sindex");
		if (sindexBg != null)
		{
			sindexBg.GetComponent<UISprite>().width = 100;
		}
		GameObject sindexLabel = GameObject.Find("art_title_bg_now_activate/sindex_Label");
		if (sindexLabel != null)
		{
			sindexLabel.GetComponent<UILabel>().text = artLabel = string.Empty;
		}
		ArtPopUp.SetActive(false);
		ButtonOnInArt ();
	}	

	/// <summary>
	/// Page p sits at local x = -640 times (p-1). From page 2 the target is 640 + (1-2)*640 = 0,
	/// which is page 1. From page 1 it wraps to the last page: with 3 pages that is -640*2 = -1280,
	/// and y and z reset to 0.
	/// </summary>
	public void ArtLeft()
	{
		Vector3 pos = new Vector3(640.0f, 0.0f, 0.0f);
		pos.x = pos.x + (1-current_arts_page)*640;
		Vector3 lpos = _arts_list_wrapper.transform.localPosition;
		pos.y = lpos.y;
		pos.z = _arts_list_wrapper.transform.localPosition.z;
		Debug.Log("Right art button pressed");
		current_arts_page--;
		if (current_arts_page < 1) {
			current_arts_page = arts_page_number;
			pos.x = -640*(arts_page_number-1);

			pos.y = 0.0f;
			pos.z = 0.0f;

		}
		  artPagerBlink(current_arts_page);
		iTween.MoveTo(_arts_list_wrapper, iTween.Hash(
			"position", pos,
			"islocal", true,
			"time", 1
			));
	}

	/// <summary>
	/// Mirrors ArtLeft. From page 1 the target is -640 + 0 = -640, which is page 2. Stepping past
	/// the last page wraps to page 1 at x 0.
	/// </summary>
	public void ArtRight()
	{
		Vector3 pos = new Vector3(-640.0f, 0.0f, 0.0f);
		pos.x = pos.x + (1-current_arts_page)*640;
		Vector3 lpos = _arts_list_wrapper.transform.localPosition;
		pos.y = lpos.y;
		pos.z = _arts_list_wrapper.transform.localPosition.z;
		Debug.Log("Left art button pressed");
		current_arts_page++;
		if(current_arts_page > arts_page_number){
			current_arts_page = 1;
			pos.x = 0.0f;
			
			pos.y = 0.0f;
			pos.z = 0.0f;
		}
		artPagerBlink(current_arts_page);
		iTween.MoveTo(_arts_list_wrapper, iTween.Hash(
			"position", pos,
			"islocal", true,
			"time", 1
			));
	}

	/// <summary>
	/// current_num is 1-based and the pager objects are 0-based. Page 3 lights art_pager_2 after
	/// all arts_page_number pagers are set to off.
	/// </summary>
	void artPagerBlink(int current_num)
	{
		GameObject pagerWrapper = GameObject.Find("art_pager_wrapper");
		for (int j = 0; j < arts_page_number; j++)
		{
			pagerWrapper.transform.FindChild("art_pager_" + j.ToString()).transform.Find("pager_on_" + j.ToString()).gameObject.SetActive(false);
			pagerWrapper.transform.FindChild("art_pager_" + j.ToString()).transform.Find("pager_off_" + j.ToString()).gameObject.SetActive(true);
		}
		pagerWrapper.transform.FindChild("art_pager_" + ( current_num - 1 ).ToString()).transform.Find("pager_on_" + ( current_num - 1 ).ToString()).gameObject.SetActive(true);
		pagerWrapper.transform.FindChild("art_pager_" + ( current_num - 1 ).ToString()).transform.Find("pager_off_" + ( current_num - 1 ).ToString()).gameObject.SetActive(false);
	}

	/// <summary>
	/// Uses the card data that CardSelector copied into SkillParam. It sends the skill, plays the
	/// cutin, closes the popup and locks the command buttons. Both paths then deduct the card cost
	/// from Main's SP.
	/// </summary>
	public void SkillStart()
	{
		UnityEngine.UI.Text cutin_text = GameObject.Find("cutin_name_text").GetComponent<UnityEngine.UI.Text>();

		int attr = SkillParam.Attribute;
		int cost = SkillParam.SkillCost;
		SkillAttr = attr;
		cutin_text.text = SkillParam.SkillName;
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		if (SoloFlag == null) {
			Connector.SkillActionReceiver(SkillParam.SkillDataId);
			Connector.GetSkillCutin (CutinCore, SkillParam.SkillMstId);
			SkillPopUp.SetActive (false);
			ButtonOnInSkill ();
			btnDisable ();
		} else {
			SoloConnector.SkillActionReceiver (SkillParam.SkillDataId);
			SoloConnector.GetSkillCutin (CutinCore, SkillParam.SkillMstId);
			SkillPopUp.SetActive (false);
			ButtonOnInSkill ();
			btnDisable ();
		}
		main_instance.SPCutBack(cost);
	}

	/// <summary>
	/// Sends the art chosen in ArtSelector through the network Connector only, then closes the
	/// popup and turns the background buttons back on.
	/// </summary>
	public void ArtStart()
	{
		Debug.Log(ArtParam.ArtMstId);
		Connector.ArtActionReceiver(ArtParam.ArtMstId);
		art_btn_pressed_time = (int)(Timecop.UtcNow - epochStart).TotalSeconds;
		ArtPopUp.SetActive(false);
		ButtonOnInArt ();
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
	}

	/// <summary>
	/// Lays out four art buttons per 640-wide page in a 2 by 2 grid. With 6 arts there are 2 pages,
	/// and art 5 takes slot 5%4 = 1, (175,-200), shifted to (815,-200).
	/// </summary>
	public void ArtsButtonsGenerate()
	{

		Vector3 s = new Vector3(-175f, -200f, 0f);
		Vector3 fs = new Vector3(175f, -200f, 0f);
		Vector3 ts = new Vector3(-175f, -280f, 0f);
		Vector3 fts = new Vector3(175f, -280f, 0f);
		Vector3 pos = new Vector3(-175f, -200f, 0f);



		Debug.Log("Arts_length");

		Debug.Log(main_instance.artsData.Count);
		// Dividing by 4.0f keeps the fraction, so 5 arts give 1.25, which rounds up to 2 pages.
		arts_page_number = UnityEngine.Mathf.CeilToInt(main_instance.artsData.Count / 4.0f);
		Debug.Log(arts_page_number);

		ArtBtns = new UIButton[main_instance.artsData.Count];
		
				for (int i=0; i < main_instance.artsData.Count; i++) {
			switch(i % 4){
			case 0:
				pos = s;
				break;
			case 1:
				pos = fs;
				break;
			case 2:
				pos = ts;
				break;
			case 3:
				pos = fts;
				break;
			default:
				pos = s;
				break;
			}
			pos.x = pos.x + (i / 4) * 640f;

					ArtData aData = main_instance.artsData [i];
					GameObject artbtn = Instantiate( art_btn_prefab ) as GameObject;
					artbtn.transform.parent = _arts_list_wrapper.transform;
					artbtn.transform.localScale = new Vector3(1f,1f,1f);
					artbtn.transform.localPosition = pos;
					ArtParam aParam = artbtn.GetComponent<ArtParam>();
					aParam.ArtName = aData.ArtName;
					aParam.ArtMstId = aData.ArtId;
					aParam.ArtDescription = aData.ArtEffect;
					aParam.ArtRange = aData.ArtRange;
					aParam.ArtImg = aData.ArtImg;
					aParam.ArtLeadTime = (int)aData.LeadTime;
					aParam.ArtDuration = (int)aData.Duration;
					UILabel artName = artbtn.transform.FindChild("art_name_text").gameObject.GetComponent<UILabel>();
					// ArtBtns[i] keeps the same order as main_instance.artsData, so the buttons
					// match the art list.
					ArtBtns [i] = artbtn.transform.FindChild ("art_core").gameObject.GetComponent<UIButton> ();

					artName.text = aParam.ArtName;
					artDelegate(artbtn, ArtBtns[i], i);


				}
	}

	/// <summary>
	/// Expects five pager slots, art_pager_0 to art_pager_4. It hides the slots above the page
	/// count counting down from 4: for 2 pages that is slots 4, 3 and 2. It then moves the wrapper
	/// so the visible dots are centred and lights the first dot.
	/// </summary>
	void pagerGenerate(int number)
	{
		int show = number; //読み込みページ総数
		int hide = 5 - show; //読み込んでないページ総数
		GameObject pagerParent = GameObject.Find("art_pager_wrapper");
		for (int i = 0; i < hide; i++) {
			pagerParent.transform.FindChild ("art_pager_" + (4 - i).ToString ()).gameObject.SetActive (false);
		}

		for (int i = 0; i < show; i++) {
			//active off
			pagerParent.transform.FindChild ("art_pager_" + i.ToString()).transform.Find("pager_on_" + i.ToString()).gameObject.SetActive (false);
			//inactive on
			pagerParent.transform.FindChild ("art_pager_" + i.ToString()).transform.Find("pager_off_" + i.ToString()).gameObject.SetActive (true);
		}
		Debug.Log(number);
		switch(show)
		{
		case 1:
			pagerParent.transform.localPosition = new Vector3(93.0f, -398.0f, 0.0f);
			break;
		case 2:
			pagerParent.transform.localPosition = new Vector3(79.0f, -398.0f, 0.0f);
			break;
		case 3:
			pagerParent.transform.localPosition = new Vector3(63.0f, -398.0f, 0.0f);
			break;
		case 4:
			pagerParent.transform.localPosition = new Vector3(47.0f, -398.0f, 0.0f);
			break;
		case 5:
			pagerParent.transform.localPosition = new Vector3(30.0f, -398.0f, 0.0f);
			break;
		}

		artPager0.transform.Find("pager_on_0").gameObject.SetActive (true);
		artPager0.transform.Find("pager_off_0").gameObject.SetActive (false);
	}

	/// <summary>
	/// Shows a message, switches Main's mode and repositions the status labels for both sides.
	/// MessageClose hides it two seconds later.
	/// </summary>
	public void MessageOpen(string message)
	{
		message_text = GameObject.Find("message_popup").transform.FindChild("message_label").transform.gameObject.GetComponent<UILabel>();
		message_text.text = message;
		MessagePopup.alpha = 1f;
		main_instance.ModeChange();
		NormalModeStatusSet (main_instance.lhsList, main_instance.rhsList);
		StartCoroutine(MessageClose());
	}

	/// <summary>
	/// After two seconds it clears Main's IsAnimation flag and hides the message.
	/// </summary>
	IEnumerator MessageClose()
	{
		yield return new WaitForSeconds(2);
		main_instance.IsAnimation = false;
		MessagePopup.alpha = 0f;
	}

	/// <summary>
	/// Starts a one-second repeat, first firing after one second. Each call adds another repeat.
	/// </summary>
	public void StartTimer()
	{
		InvokeRepeating("allTimerManager", 1.0f, 1.0f);
	}

	void allTimerManager()
	{
		battleTimer();
		artTimerManager();
	}
	
	/// <summary>
	/// Reads lhs.art each tick. An empty art object hides the timer and its captions. Otherwise the
	/// phase comes from comparing the activate and limit times, in seconds, with the current time.
	/// </summary>
	void artTimerManager()
	{
		JSONObject lhs_json = Connector.ContextData.GetObject("lhs");
		JSONObject art_json = lhs_json.GetObject("art");

		// An empty values dictionary means no art is in progress for this side.
		if( ((ICollection<KeyValuePair<string, JSONValue>>)art_json.values).Count == 0){
			if (ArtTimerLeft.activeSelf) {
				ArtTimerLeft.SetActive(false);
				ArtActivateLabel.SetActive(false);
				ArtLimitLabel.SetActive(false);
			}
			return;
		}
		if (!ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (true);
				}
		DateTime epochNow = Timecop.UtcNow;
		long epoch_now = (long)(epochNow - epochStart).TotalSeconds;
		long activate_time =  (long)art_json.GetNumber("activate_time")/1000;
		long limit_time =  (long)art_json.GetNumber("limit_time")/1000;
		// Both times still ahead means the art is being prepared. The red gradient is applied only
		// on the tick when the activate caption turns on, so it is not reset every second.
		if (activate_time - epoch_now > 0 && limit_time - epoch_now > 0) {
						activateText ();
						if (!ArtActivateLabel.activeSelf) {
								ArtActivateLabel.SetActive (true);
								ArtTimeLabel.GetComponent<UILabel> ().gradientTop = new Color (1f, 0f, 0f);
								ArtTimeLabel.GetComponent<UILabel> ().gradientBottom = new Color (0.705f, 0f, 0f);
								ArtTimeLabel.GetComponent<UILabel> ().effectColor = new Color (1f, 1f, 1f, 1f);
						}
						if (ArtLimitLabel.activeSelf) {
								ArtLimitLabel.SetActive (false);
						}
						ArtBtnPre ();

						activateTimeCount (activate_time - epoch_now);
				} else if (activate_time - epoch_now < 0 && limit_time - epoch_now > 0) {
		
						limitText ();
						if (ArtActivateLabel.activeSelf) {
								ArtActivateLabel.SetActive (false);
						}
						if (!ArtLimitLabel.activeSelf) {
								Debug.Log ("change_color");
								ArtLimitLabel.SetActive (true);
								ArtTimeLabel.GetComponent<UILabel> ().gradientTop = new Color (1f, 0.96f, 0.552f);
								ArtTimeLabel.GetComponent<UILabel> ().gradientBottom = new Color (1f, 0.68f, 0f);
								ArtTimeLabel.GetComponent<UILabel> ().effectColor = new Color (0f, 0f, 0f, 1f);
						}
						ArtBtnEnableNow ();
						limitTimeCount (limit_time - epoch_now);
				}
	}
	
	void activateText()
	{
		ArtLeadtimeText.SetActive(true);
		ArtLimittimeText.SetActive(false);
	}
	
	void limitText()
	{
		ArtLeadtimeText.SetActive(false);
		ArtLimittimeText.SetActive(true);
	}

	void activateTimeCount(long time)
	{

		UILabel label = ArtTimeLabel.GetComponent<UILabel>();

		label.text = formatTime((int)time);
	}
	
	void limitTimeCount(long time)
	{
		UILabel label = ArtTimeLabel.GetComponent<UILabel>();
		
		label.text = formatTime((int)time);
	}

	/// <summary>
	/// time_limit is in milliseconds. With a limit 125 seconds after now, 125 is shown as "2:05".
	/// Past the limit the value is clamped to 0. The return value is the seconds left.
	/// </summary>
	public long battleTimer()
	{
		long time_now;
		long battle_limit_time = (long)Connector.ContextData.GetObject("general").GetNumber("time_limit");
		long battle_shown_time;
		DateTime epochNow = Timecop.UtcNow;
		time_now = (long)(epochNow - epochStart).TotalSeconds;
		
		battle_shown_time = ( battle_limit_time / 1000 ) - time_now < 0 ? 
			0 : battle_limit_time / 1000 - time_now;
		string timer = formatTime((int)battle_shown_time);

		battleTimeCount.text = timer;

		// With the start 60 seconds away, preTimer gives 60, so IsBattleTime is false. With 5
		// seconds left, or after the start (0), it is true.
		if (preTimer() > 10 && preTimer() <= 180) {
						IsBattleTime = false;
				} else {
						IsBattleTime = true;
				}

		return battle_shown_time;
	}

	/// <summary>
	/// Seconds until starttime, clamped to 0 once the start has passed.
	/// </summary>
	public long preTimer()
	{
		long time_pre, time_now;
		DateTime epochNow = Timecop.UtcNow;
		time_now = (long)(epochNow - epochStart).TotalSeconds;
		time_pre = (long)starttime / 1000 - time_now < 0 ? 
			0 : (long)starttime / 1000 - time_now;
		string timer = formatTime((int)time_pre);

		return time_pre;

	}

	/// <summary>
	/// Seconds until deck_change, clamped to 0 in the same way as preTimer.
	/// </summary>
	public long deckChangeTimer()
	{
		long time_dec, time_now;
		DateTime epochNow = Timecop.UtcNow;
		time_now = (long)(epochNow - epochStart).TotalSeconds;
		time_dec = (long)deck_change / 1000 - time_now < 0 ? 
			0 : (long)deck_change / 1000 - time_now;
		string timer = formatTime((int)time_dec);
		
		return time_dec;
		
	}

	/// <summary>
	/// Splits whole seconds into minutes and two-digit seconds. For example, 125 gives 2 minutes
	/// and 5 seconds, printed as "2:05".
	/// </summary>
	private string formatTime(int seconds)
	{
		int min = (int)Mathf.Floor(seconds / 60);
		int sec = (int)Mathf.Floor(seconds % 60);

		string clock = string.Format("{0:0}:{1:00}", min, sec);
		return clock;
	}

	/// <summary>
	/// Shows or hides the castle health wrapper to match the flag.
	/// </summary>
	public void CastleHealthSet(bool is_active) 
	{
		if(is_active){
			CastleHealthWrapper.SetActive(true);
		}else if(!is_active){
			CastleHealthWrapper.SetActive(false);
		}
	}

	/// <summary>
	/// Shows or hides the dead-state UI to match the flag.
	/// </summary>
	public void DeadStatusSet(bool is_active)
	{
		if(is_active){
			DeadUIWrapper.SetActive(true);
		}else if(!is_active){
			DeadUIWrapper.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the HP recovery panel and closes every skill and art popup and list, which also runs
	/// the ButtonOn methods. It then hides the command set for the player's side.
	/// </summary>
	public void DispHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(true);
		SkillListCloseExe();
		SkillPopUpClose();
		ArtPopUpClose();
		ArtListCloseExe();
		if (isVanguard)
		{
			FrontBtns.SetActive(false);
		}
		else
		{
			RearBtns.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the recovery panel and brings back the command set for the given side.
	/// </summary>
	public void HideHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		if (isVanguard)
		{
			Debug.Log("front_2");
			FrontBtns.SetActive(true);
		}
		else
		{
			Debug.Log("rear_22");
			RearBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Like DispHpRecover, but swaps the normal recovery panel for the dead one.
	/// </summary>
	public void DispDeadHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(true);
		SkillListCloseExe();
		SkillPopUpClose();
		ArtPopUpClose();
		ArtListCloseExe();
		if (isVanguard)
		{
			FrontBtns.SetActive(false);
		}
		else
		{
			RearBtns.SetActive(false);
		}
	}

	/// <summary>
	/// Hides both recovery panels and restores the command set for the given side.
	/// </summary>
	public void HideDeadHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(false);
		if (isVanguard)
		{
			Debug.Log("front_3");
			FrontBtns.SetActive(true);
		}
		else
		{
			Debug.Log("rear_3");
			RearBtns.SetActive(true);
		}
	}
	
	/// <summary>
	/// Puts the five ally status labels at fixed positions for dead mode.
	/// </summary>
	public void DeadModeStatusSet()
	{
		LeftStatus.transform.FindChild("lhs_1_status").transform.localPosition = new Vector3(222f,-29f,0f);
		LeftStatus.transform.FindChild("lhs_2_status").transform.localPosition = new Vector3(171f,-149f,0f);
		LeftStatus.transform.FindChild("lhs_3_status").transform.localPosition = new Vector3(-169f,-101f,0f);
		LeftStatus.transform.FindChild("lhs_4_status").transform.localPosition = new Vector3(-59f,-24f,0f);
		LeftStatus.transform.FindChild("lhs_5_status").transform.localPosition = new Vector3(29f,57f,0f);
	}

	/// <summary>
	/// Places each status label above its character's Job child. Only members whose first child has
	/// an HP child are moved. Index 1 is raised by 0.10, index 2 by 0.14 and all others by 0.12.
	/// </summary>
	public void NormalModeStatusSet(GameObject[] lObjects, GameObject[] rObjects)
	{
		float name_offset = 0;
		for(int i = 0; i < lObjects.Length; i++)
		{
			if(lObjects[i].transform.childCount > 0 && lObjects[i].transform.GetChild(0).FindChild("HP"))
			{
				Transform status_group = LeftStatus.transform.FindChild("lhs_" + (i + 1) + "_status");
				if (i == 1) {
					name_offset = 0.10f;
				} else if (i == 2) {
					name_offset = 0.14f;
				} else {
					name_offset = 0.12f;
				}
				// Takes the height from the Job position plus the offset and keeps the label's own
				// x. It then adds the difference between the UI camera and the main camera to move
				// from the scene's space into the UI's space.
				status_group.position = Vector3.up * (lObjects[i].transform.GetChild(0).FindChild("Job").position.y + name_offset) + Vector3.right * status_group.position.x + UICameraObject.transform.position - MainCameraObject.transform.position;
				// Sets world z to 0 and keeps the x and y just computed.
				status_group.position = Vector3.right * status_group.position.x + Vector3.up * status_group.position.y;
			}
		}
		
		for(int i = 0; i < rObjects.Length; i++)
		{
			if(rObjects[i].transform.childCount > 0 && rObjects[i].transform.GetChild(0).FindChild("HP"))
			{
				Transform status_group = rightStatus.transform.FindChild("rhs_" + (i + 1) + "_status");
				if (i == 1) {
					name_offset = 0.10f;
				} else if (i == 2) {
					name_offset = 0.14f;
				} else {
					name_offset = 0.12f;
				}
				status_group.position = Vector3.up * (rObjects[i].transform.GetChild(0).FindChild("Job").position.y + name_offset) + Vector3.right * status_group.position.x + UICameraObject.transform.position - MainCameraObject.transform.position;
				status_group.position = Vector3.right * status_group.position.x + Vector3.up * status_group.position.y;
			}
		}
	}
	
	/// <summary>
	/// A pvp battle with exactly 3 members on a side uses a different layout for that side. Any
	/// other count, including the default 5, uses the standard layout.
	/// </summary>
	public void NormalModeStatusSet(int lhsNum = 5, int rhsNum = 5)
	{
		if (Connector.Battle_type == "pvp" && lhsNum == 3)
		{
			LeftStatus.transform.FindChild("lhs_1_status").transform.localPosition = new Vector3(-146f,37f,0f);
			LeftStatus.transform.FindChild("lhs_2_status").transform.localPosition = new Vector3(-146f,-186f,0f);
			LeftStatus.transform.FindChild("lhs_3_status").transform.localPosition = new Vector3(-259f,-63f,0f);
			LeftStatus.transform.FindChild("lhs_4_status").transform.localPosition = new Vector3(-257f,-129f,0f);
			LeftStatus.transform.FindChild("lhs_5_status").transform.localPosition = new Vector3(-259f,-21f,0f);
		}
		else
		{
			LeftStatus.transform.FindChild("lhs_1_status").transform.localPosition = new Vector3(-129f,-63f,0f);
			LeftStatus.transform.FindChild("lhs_2_status").transform.localPosition = new Vector3(-146f,-186f,0f);
			LeftStatus.transform.FindChild("lhs_3_status").transform.localPosition = new Vector3(-146f,37f,0f);
			LeftStatus.transform.FindChild("lhs_4_status").transform.localPosition = new Vector3(-257f,-129f,0f);
			LeftStatus.transform.FindChild("lhs_5_status").transform.localPosition = new Vector3(-259f,-21f,0f);
		}

		if (Connector.Battle_type == "pvp" && rhsNum == 3)
		{
			rightStatus.transform.FindChild("rhs_1_status").transform.localPosition = new Vector3(-238f,-3f,0f);
			rightStatus.transform.FindChild("rhs_2_status").transform.localPosition = new Vector3(-197f,-240f,0f);
			rightStatus.transform.FindChild("rhs_3_status").transform.localPosition = new Vector3(-136f,-109f,0f);
			rightStatus.transform.FindChild("rhs_4_status").transform.localPosition = new Vector3(-134f,-156f,0f);
			rightStatus.transform.FindChild("rhs_5_status").transform.localPosition = new Vector3(-136f,-69f,0f);
		}
		else
		{
			rightStatus.transform.FindChild("rhs_1_status").transform.localPosition = new Vector3(-254f,-109f,0f);
			rightStatus.transform.FindChild("rhs_2_status").transform.localPosition = new Vector3(-197f,-240f,0f);
			rightStatus.transform.FindChild("rhs_3_status").transform.localPosition = new Vector3(-238f,-3f,0f);
			rightStatus.transform.FindChild("rhs_4_status").transform.localPosition = new Vector3(-134f,-156f,0f);
			rightStatus.transform.FindChild("rhs_5_status").transform.localPosition = new Vector3(-136f,-69f,0f);
		}
	}

	/// <summary>
	/// The notify button is shown or hidden as a whole object. notifyToMember hides it right after
	/// use.
	/// </summary>
	public void EnableNotifyButton(){
		NotifyBtn.gameObject.SetActive(true);
	}

	public void DisableNotifyButton(){
		NotifyBtn.gameObject.SetActive(false);
	}

	public void DeckChangeStart()
	{
	}

	/// <summary>
	/// Requires an OmikujiManager on this same GameObject.
	/// </summary>
	void omikujiOn()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		gameObject.GetComponent<OmikujiManager>().OmikujiEnable();
	}

	void chatOn()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		ChatPanel.SetActive(true);
	}

	void logOn()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		LogPanel.SetActive(true);
	}

	/// <summary>
	/// Locks the reload button, asks the Connector to reload, and turns the button back on after
	/// Connector.updateDelay seconds.
	/// </summary>
	void setReload()
	{
		ReloadBtn.isEnabled = false;
		btnEnable();
		Connector.ForceReload();
		StartCoroutine(canReload());
	}

	IEnumerator canReload()
	{
		yield return new WaitForSeconds(Connector.updateDelay);
		ReloadBtn.isEnabled = true;
	}	

	

	/// <summary>
	/// Hides the error popup directly, without going through DialogMediator.
	/// </summary>
	void errorClose()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		ErrorPopup.SetActive(false);
	}
	
	/// <summary>
	/// Gives DialogMediator an open action that fills and shows the error popup and a close action
	/// that hides it. The true flag and the 3.0f value are passed to ShowDialog as they are.
	/// </summary>
	public void ErrorPopUpOpen(string error)
	{
		dialogMediator.ShowDialog("error", () =>
		                          {
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
			errorText.text = error;
			ErrorPopup.SetActive(true);
		}, () =>
		                          {
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
			ErrorPopup.SetActive(false);
		}, 
		true,
		3.0f);
	}

	void cannonPush()
	{
		Connector.CannonReceiver();
	}

	/// <summary>
	/// Hides the notify button before sending, so it cannot be sent again until EnableNotifyButton
	/// shows it.
	/// </summary>
	void notifyToMember()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		DisableNotifyButton();
		Connector.NotifyToMemberReceiver();
	}
}
