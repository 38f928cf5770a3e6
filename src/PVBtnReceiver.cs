/*
 * Drives the battle screen's buttons, popups, gauges and timers. Start finds scene objects by
 * name, builds the CommandBtn groups and then attaches every click handler. Those handlers send
 * player actions to the PVJsonHolder connector, or to SoloJsonHolder when a "SoloIdentifier"
 * object exists in the scene. Other code, mostly PVMain, pushes HP, SP, score, member and combo
 * values in through the public setters. The skill and art popups are modal: each opening calls a
 * ButtonOff method that disables the surrounding buttons and shows the grey-out, and each closing
 * calls the matching ButtonOn method. StartTimer starts a one-second tick that refreshes the
 * battle countdown and the player's art timer, which also switches the art buttons between their
 * preparing and active badges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Boomlagoon.JSON;
using Aries.Common;
using Gemini;

/// <summary>
/// ErrorPopUpOpen needs this component on the same object, and Awake caches it.
/// </summary>
[RequireComponent(typeof(DialogMediator))]
public class PVBtnReceiver : MonoBehaviour {

	/// <summary>
	/// Subtracting this Unix epoch from Timecop.UtcNow gives whole seconds. Those seconds are
	/// compared with server times, which arrive in milliseconds and are divided by 1000 first. For
	/// example, an activate_time of 1045000 ms becomes 1045 s.
	/// </summary>
	private System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);

    /// <summary>
    /// Set by BtnBind to the player's character object in the scene.
    /// </summary>
    GameObject playerCharacter;
    /// <summary>
    /// Cache of the "siege" object. The attack handlers read it again from ContextData on every
    /// press, so it always holds the latest siege_mode.
    /// </summary>
    JSONObject siegeData;
    JSONObject statusData;
    /// <summary>
    /// Starts at 1 and is replaced by the attribute of each skill that SkillStart accepts. It is
    /// public so other components can read it.
    /// </summary>
    public int SkillAttr = 1;
	public GameObject RearSiegeBtns;
	public GameObject  FrontBtns;
	public GameObject RearBtns;
	public GameObject VanIcon;
	public GameObject BackIcon;
	public GameObject CardRefill;
	public GameObject SkillListClose;
	public GameObject ArtListClose;
	public GameObject PositionIcon;
    public GameObject CastleHealthWrapper;
    public GameObject DeadUIWrapper;
	public GameObject HpRefill;
	public GameObject HpRefillDead;
	public GameObject ArtTitleEnable;
	public GameObject ArtTitleNow;
	public GameObject ArtLeadtimeText;
	public GameObject ArtLimittimeText;
	public GameObject FrontArtCanBadge;
	public GameObject FrontArtPreBadge;
	public GameObject FrontArtNowBadge;
	public GameObject RearArtCanBadge;
	public GameObject RearArtPreBadge;
	public GameObject RearArtNowBadge;
	public GameObject RearSiegeArtCanBadge;
	public GameObject RearSiegeArtPreBadge;
	public GameObject RearSiegeArtNowBadge;
	public GameObject EnemyArtOn;
	public GameObject EnemyArtReady;
	public GameObject ChatPanel;
	public GameObject LogPanel;
	public GameObject PartyGuildNameObject;
	public GameObject EnemyGuildNameObject;
	public GameObject GreyOutObject;
	public GameObject GreyOutBackObject;
	public GameObject ArtDesRangeObject;
	public GameObject ArtDesRange2Object;
	public GameObject ArtInitiatorObject;
	public GameObject ArtTimeObject;
	public GameObject UICameraObject;
	public GameObject MainCameraObject;

	/// <summary>
	/// Static copy of GreyOutBackObject, assigned in Awake so other scripts can reach it without a
	/// reference. If several instances exist, the last one to awake wins.
	/// </summary>
	public static GameObject GreyOutBackObjectGlobal;

	/// <summary>
	/// Start overwrites both connector fields with components found on "JsonDataHolder", so values
	/// set in the inspector are not kept.
	/// </summary>
	public PVJsonHolder Connector;
    public SoloJsonHolder SoloConnector;

	public UIButton RearAttackBtn;
	public UIButton RearSkillBtn;
	public UIButton RearSiegeSkillBtn;
	public UIButton RearAttackSiegeBtn;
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
	UIButton PartyGuildNameBtn;
	UIButton EnemyGuildNameBtn;

	public GameObject Card1;
	public GameObject Card2;
	public GameObject Card3;
	public GameObject Card4;
	public GameObject Card5;
	public GameObject SampleObj;
	public GameObject ErrorPopup;


	/// <summary>
	/// Rebuilt in Start as Card1..Card5. Index i here matches CardBtns[i] and CardCovers[i] in
	/// cardButtonOnAfterWaiting, so CardCovers needs exactly five entries in the same order.
	/// </summary>
	public GameObject[] CardDelegateParam;

	/// <summary>
	/// The UIButton on each card's "card_core" child, in Card1..Card5 order.
	/// </summary>
	private UIButton[] CardBtns;

	/// <summary>
	/// カード選択用のUIスプライトを格納する配列です。
	/// </summary>
	public UISprite[] CardCovers;

	/// <summary>
	/// カード選択用のスプライトを隠している最中なのかどうかを表すフラグです。
	/// </summary>
	public bool IsCoveringCard = false;

	/// <summary>
	/// 使用したスキルカードのデータIDを格納します。
	/// </summary>
	public string UsedCardDataId;

	/// <summary>
	/// カードのボタンをONにするコルーチンを保持します。
	/// </summary>
	private IEnumerator coroutinCardButtonOn;

	/// <summary>
	/// Stays null until ArtsButtonsGenerate builds the art list, which is why ButtonOnInArt and
	/// ButtonOffInArt check it for null.
	/// </summary>
	private UIButton[] ArtBtns;
	public UIWidget MiddleBtns;
	public GameObject RootPanel;
	public GameObject CList;
	public SkillParamHolder SkillParam;
	public ArtParamHolder ArtParam;
	public GameObject PopUp;
	public GameObject SkillPopUp;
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
	GameObject ArtTimeLabel;
	GameObject StatusScreen;
	GameObject rightStatus;
	public GameObject LeftStatus;
	public UIWidget MessagePopup;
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
	/// <summary>
	/// True from Start until the art list first opens, so the art buttons are created only once.
	/// </summary>
	bool art_prepare;
	bool isArtNow;
	bool isArtBtnDisabled;
	/// <summary>
	/// Page numbers are 1-based. arts_page_number is the number of arts divided by 4, rounded up.
	/// </summary>
	int current_arts_page;
	int arts_page_number;
	float art_started_time;
	/// <summary>
	/// Set by ArtStart to the press time in whole seconds since the epoch.
	/// </summary>
	float art_btn_pressed_time;
	/// <summary>
	/// Read by SetCombo to decide whether the left combo label needs rewriting.
	/// </summary>
	string leftCombo;
	string rightCombo;
	/// <summary>
	/// The last member count written to "member_nume". It starts at 0, so a first call of
	/// SetBattleMemberCount(0) leaves the label unchanged.
	/// </summary>
	int now_member;
	JSONObject lhs_art;
	/// <summary>
	/// Holds the enemy art object passed to setRightArtsTimer with flag true.
	/// </summary>
	JSONObject rhs_art;
	Vector3 top_left;
	Vector3 top_right;
	Vector3 bottom_left;
	Vector3 bottom_right;
	public PVMain main_instance;
	/// <summary>
	/// Null when the scene has no "SoloIdentifier" object. FrontAttackPush and SkillStart treat
	/// null as PVP mode and non-null as solo mode.
	/// </summary>
	GameObject SoloFlag;
	GameObject comboChance;
	/// <summary>
	/// Parameters handed over through PersistentDataManager. Start reads them once and then deletes
	/// the entry.
	/// </summary>
	Dictionary<string,string> receivedParameter;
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
	/// <summary>
	/// Copied from "battle_status". A value of "3" hides the SP recover object and "6" hides the
	/// omikuji button. Any other value, or null, hides neither.
	/// </summary>
	public string battleStatus;
	public GameObject artPager0;
	public GameObject artPager1;
	public GameObject artPager2;
	public GameObject artPager3;
	public GameObject artPager4;
	private DialogMediator dialogMediator;
	/// <summary>
	/// Title text last written by ArtsDischarging or ArtsCharging. While it is non-empty,
	/// ArtBtnEnableNow and ArtBtnPre show it instead of their default titles. ArtPopUpClose clears
	/// it.
	/// </summary>
	private string artLabel;

	/// <summary>
	/// カードの選択を待機する時間(単位：秒)。
	/// </summary>
	private float waitingTime = 3.0f;

	public float WaitingTime {
		get {
			return waitingTime;
		}
		set {
			waitingTime = value;
		}
	}

	// Use this for initialization
	void Start () {
		// Chooses the UIRoot scaling mode before any layout work is done.
		ajastForAspectRatio ();

		// GameObject.Find returns null when no such object exists, and that null is what marks PVP
		// mode.
		SoloFlag = GameObject.Find ("SoloIdentifier");

		art_prepare = true;
		current_arts_page = 1;
		lhs_art = null;
		rhs_art = null;

		// Both components are taken from the same "JsonDataHolder" object, and GetComponent yields
		// null for whichever one is absent. Handlers that call Connector without a mode check need
		// the PVJsonHolder to be present.
		Connector = GameObject.Find ("JsonDataHolder").GetComponent<PVJsonHolder> ();
		SoloConnector = GameObject.Find ("JsonDataHolder").GetComponent<SoloJsonHolder> ();

		// This order fixes the card index used by cardDelegate, CardBtns and the cover sprites.
		CardDelegateParam = new GameObject[] { Card1, Card2, Card3, Card4, Card5 };

		CardBtns = new UIButton[CardDelegateParam.Length];

		for (int i = 0; i < CardDelegateParam.Length; i++) {
			// Each card object must have a "card_core" child with a UIButton, or this throws and
			// the rest of Start does not run.
			CardBtns [i] = CardDelegateParam [i].transform.FindChild ("card_core").gameObject.GetComponent<UIButton> ();
		}

		// Found by name, replacing any inspector value. Both description popups start hidden until
		// a card or an art is chosen.
		PopUp = GameObject.Find ("popup");
		SkillPopUp = PopUp.transform.FindChild ("skill_des_popup").gameObject;
		ArtPopUp = PopUp.transform.FindChild ("art_des_popup").gameObject;

		StatusScreen = GameObject.Find ("status_screen");
		// Cached because DeadModeStatusSet and NormalModeStatusSet move its "lhs_N_status"
		// children.
		LeftStatus = StatusScreen.transform.FindChild ("left_status").gameObject;
		rightStatus = StatusScreen.transform.FindChild ("right_status").gameObject;

		SkillPopUp.SetActive (false);
		ArtPopUp.SetActive (false);

		// btnInitialize must run before eventSet, because eventSet reads each group's Btn.
		// eventSet also needs CardBtns, which is filled above.
		btnInitialize ();
		eventSet ();

		allyGuildName = GameObject.Find ("name_text").GetComponent<UILabel> ();
		enemyGuildName = GameObject.Find ("enemy_name_text").GetComponent<UILabel> ();

		ownScore = GameObject.Find ("own_score").GetComponent<UILabel> ();
		enemyScore = GameObject.Find ("enemy_score").GetComponent<UILabel> ();

		battleTimeCount = GameObject.Find ("battle_timer").GetComponent<UILabel> ();
		scoreGauge = GameObject.Find ("own_bukou").GetComponent<UIProgressBar> ();

		// Children of ArtTimerLeft. artTimerManager writes the countdown into ArtTimeLabel and
		// shows only one of the activate and limit labels at a time, so both start hidden.
		ArtActivateLabel = ArtTimerLeft.transform.FindChild ("art_label_left_2").gameObject;
		ArtLimitLabel = ArtTimerLeft.transform.FindChild ("art_label_left_3").gameObject;
		ArtTimeLabel = ArtTimerLeft.transform.FindChild ("art_label_left").gameObject;
		ArtActivateLabel.SetActive (false);
		ArtLimitLabel.SetActive (false);

		HPnumerator = GameObject.Find ("hp_numerator").GetComponent<UILabel> ();
		SPnumerator = GameObject.Find ("sp_numerator").GetComponent<UILabel> ();

		leftComboCount = GameObject.Find ("combo_left_count").GetComponent<UILabel> ();
		rightComboCount = GameObject.Find ("combo_right_count").GetComponent<UILabel> ();
		comboChance = GameObject.Find ("combo_chance_badge");

		errorText = ErrorPopup.transform.FindChild ("error_text").GetComponent<UILabel> ();

		// The lookup can return null, which is why both uses below check for it.
		receivedParameter = PersistentDataManager.Instance.FindData<Dictionary<string,string>>("ReceivedParameter");

		if (receivedParameter != null && receivedParameter.ContainsKey ("battle_status")) {
			battleStatus = receivedParameter ["battle_status"];
		}
		if (battleStatus == "3") {
			GameObject.Find ("pvp_sp_recover").SetActive (false);
		}
		if (battleStatus == "6") {
			GameObject.Find ("omikuji_pop_btn").SetActive (false);
		}
        
		// Deleting the entry after reading means these parameters are used by this scene only
		// once.
		if (receivedParameter != null) {
		 	PersistentDataManager.Instance.Destroy ("ReceivedParameter");
		}
	}

	/// <summary>
	/// Compares height divided by width with 960/600 = 1.6. A 1024x768 screen (width x height)
	/// gives 0.75, below 1.6, so UIRoot fits by height. A 1080x1920 portrait screen gives about
	/// 1.78, so fitHeight is turned off.
	/// </summary>
	void ajastForAspectRatio() {
		int width = Screen.width;
		int height = Screen.height;
		float rate;

		UIRoot parentUiroot = GameObject.Find ("UI Root").GetComponent<UIRoot> ();
		rate = ((float)height / (float)width);

		if (rate < (960f / 600f)) {
			parentUiroot.fitHeight = true;
		} else {
			parentUiroot.fitHeight = false;
		}
	}

	/// <summary>
	/// Each CommandBtn bundles a button with its description label and an optional sublabel. null
	/// is passed where a button has no sublabel.
	/// </summary>
	void btnInitialize() {
		FrontAttackBtnGroup = new CommandBtn ();
		FrontAttackBtnGroup.CreateBtnSet (FrontAttackBtn, FrontAttackBtnDescription, FrontAttackBtnSublabel);

		RearAttackBtnGroup = new CommandBtn ();
		RearAttackBtnGroup.CreateBtnSet (RearAttackBtn, RearAttackBtnDesciption, RearAttackBtnSubLabel);

		RearSiegeAttackBtnGroup = new CommandBtn ();
		RearSiegeAttackBtnGroup.CreateBtnSet (RearAttackSiegeBtn, RearSiegeAttackDescription, RearSiegeAttackSubLabel);

		FrontSkillBtnGroup = new CommandBtn ();
		FrontSkillBtnGroup.CreateBtnSet (FrontSkillBtn, FrontSkillBtnDescription, null);

		RearSkillBtnGroup = new CommandBtn ();
		RearSkillBtnGroup.CreateBtnSet (RearSkillBtn, RearSkillBtnDescription, null);

		RearSiegeSkillBtnGroup = new CommandBtn ();
		RearSiegeSkillBtnGroup.CreateBtnSet (RearSiegeSkillBtn, RearSiegeSkillDescription, RearSiegeSkillSubLabel);

		SkillStartBtnGroup = new CommandBtn ();
		SkillStartBtnGroup.CreateBtnSet (SkillStartBtn, SkillStartBtnDescription, null);

		FrontArtBtnGroup = new CommandBtn ();
		FrontArtBtnGroup.CreateBtnSet (FrontArtsBtn, FrontArtBtnDescription, null);

		RearArtBtnGroup = new CommandBtn ();
		RearArtBtnGroup.CreateBtnSet (ArtsBtn, RearArtBtnDescription, null);

		RearSiegeArtBtnGroup = new CommandBtn ();
		RearSiegeArtBtnGroup.CreateBtnSet (RearSiegeArtsBtn, RearSiegeArtBtnDescription, null);

		ArtStartBtnGroup = new CommandBtn ();
		ArtStartBtnGroup.CreateBtnSet (ArtStartBtn, ArtStartBtnDescription, null);
	}

	/// <summary>
	/// Several buttons share handlers here. Rear and rear-siege attack both use RearAttackPush, all
	/// three skill buttons use SkillBtnPush, and all three art buttons use ArtsPush.
	/// </summary>
	void eventSet() {

		PartyGuildNameBtn = PartyGuildNameObject.GetComponent<UIButton> ();
		EnemyGuildNameBtn = EnemyGuildNameObject.GetComponent<UIButton> ();

		// Card N is bound with index N-1, which cardDelegate turns back into the field name
		// "CardN".
		cardDelegate (Card1, CardBtns [0], 0);
		cardDelegate (Card2, CardBtns [1], 1);
		cardDelegate (Card3, CardBtns [2], 2);
		cardDelegate (Card4, CardBtns [3], 3);
		cardDelegate (Card5, CardBtns [4], 4);

		EventDelegate.Add (PartyGuildNameBtn.onClick, LhsGuildPush);
		EventDelegate.Add (EnemyGuildNameBtn.onClick, RhsGuildPush);

		EventDelegate.Add (RearAttackBtnGroup.Btn.onClick, RearAttackPush);
		EventDelegate.Add (RearSiegeAttackBtnGroup.Btn.onClick, RearAttackPush);
		EventDelegate.Add (RearSkillBtnGroup.Btn.onClick, SkillBtnPush);
		EventDelegate.Add (RearSiegeSkillBtnGroup.Btn.onClick, SkillBtnPush);
		EventDelegate.Add (RearArtBtnGroup.Btn.onClick, ArtsPush);
		EventDelegate.Add (ArtStartBtnGroup.Btn.onClick, ArtStart);
		EventDelegate.Add (SkillClose.onClick, SkillPopUpClosePush);
		EventDelegate.Add (ArtClose.onClick, ArtPopUpClosePush);
		EventDelegate.Add (HomeButton.onClick, HomeButtonPush);
		EventDelegate.Add (SkillStartBtnGroup.Btn.onClick, SkillStart);

		EventDelegate.Add (ArtListLeftBtn.onClick, ArtLeft);
		EventDelegate.Add (ArtListRightBtn.onClick, ArtRight);

		EventDelegate.Add (RearSiegeArtBtnGroup.Btn.onClick, ArtsPush);
		EventDelegate.Add (FrontAttackBtnGroup.Btn.onClick, FrontAttackPush);
		EventDelegate.Add (FrontSkillBtnGroup.Btn.onClick, SkillBtnPush);
		EventDelegate.Add (FrontArtBtnGroup.Btn.onClick, ArtsPush);
		EventDelegate.Add (SkillListCloseBtn.onClick, SkillListClosePush);
		EventDelegate.Add (ArtListCloseBtn.onClick, ArtListClosePush);

		EventDelegate.Add (HPRefillBtn.onClick, ownRecover);
		EventDelegate.Add (HPrefillDeadBtn.onClick, deadRecover);

		EventDelegate.Add (EnemyArtOnBtn.onClick, ArtsDischarging);
		EventDelegate.Add (EnemyArtReadyBtn.onClick, ArtsCharging);
		// The refill button's UIButton is looked up here and again in cardReget and
		// restoreCardReget.
		EventDelegate.Add(CardRefill.GetComponent<UIButton>().onClick, cardReget);
		EventDelegate.Add (OmikujiOnBtn.onClick, omikujiOn);
		EventDelegate.Add (ChatBtn.onClick, chatOn);
		EventDelegate.Add (LogBtn.onClick, logOn);
		EventDelegate.Add (StatusTouchScreen.onClick, switchStatusScreen);
		EventDelegate.Add (ErrorClose.onClick, errorClose);
		EventDelegate.Add (CannonBtn.onClick, cannonPush);
		EventDelegate.Add (NotifyBtn.onClick, notifyToMember);
		EventDelegate.Add (ReloadBtn.onClick, setReload);
	}

	void Update () {

	}

	/// <summary>
	/// Unity runs Awake before any Start. This makes the static grey-out reference and the dialog
	/// mediator available to other scripts' Start methods.
	/// </summary>
	void Awake(){
		GreyOutBackObjectGlobal = GreyOutBackObject;
		this.dialogMediator = this.gameObject.GetComponent<DialogMediator>();
		artLabel = string.Empty;
	}

	/// <summary>
	/// カードの選択用のスプライトを所定時間の間だけ隠して待機状態とします。
	/// </summary>
	/// <param name="waitTime">Wait time.</param>
	private IEnumerator cardButtonOnAfterWaiting(float waitTime){

		// 引数で指定された時間分このコルーチンは中断されますが、
		// 中断されている間にコルーチンが上書きされる可能性があります。
		// その場合、最後に start されたコルーチンの引数に合わせて waitTime が上書きされます。
		// この状態でそのまま処理を続行すると中断されたコルーチンでもボタン選択ができるのでフラグ管理にて動作を制御しています。
		if (0 < waitTime) {
			// When waitTime is zero or negative this block is skipped, so ButtonOnInSkill(0f)
			// unlocks the cards on the coroutine's first step and never shows a cover.
			IsCoveringCard = true;

			// 引数で指定された時間後にこのコルーチンは終了してボタンが選択できるようになります。
			var lockEndTime = Time.realtimeSinceStartup + waitTime;

			// スプライトを隠した状態でボタンを選択できないように制御します。
			for (var i = 0; i < CardCovers.Length; i++) {
				// A cover is shown only over a slot whose card has a non-empty CardDataId. Empty
				// slots stay uncovered.
				CardParam cardParam = CardDelegateParam[i].GetComponent<CardParam>();
				if(!string.IsNullOrEmpty(cardParam.CardDataId)){
					CardCovers[i].gameObject.SetActive(true);
				}
			}

			// 所定時間が経過するまでループを抜けないようにします。
			// また、このループ中にコルーチンが上書きされると、所定時間ループを抜けた状態でもボタンを選択できないようにして
			// ボタン選択できる状態になるのは最後に start されたコルーチンによるループ処理が終了してからとしています。
			while(Time.realtimeSinceStartup <= lockEndTime){
				// 所定時間からこのコルーチンが開始するまでに経過した時間を減じたものを
				// 所定時間で除算してスプライトの隠す割合を制御します。
				var diffTime = lockEndTime - Time.realtimeSinceStartup;
				foreach (UISprite cover in CardCovers) {
					// The fill is the remaining time divided by waitTime, so the cover shrinks
					// toward 0. With waitTime 3 and 1.2 s passed, diffTime is 1.8 and the fill is
					// 0.6. realtimeSinceStartup ignores Time.timeScale, so the timing holds even
					// when the game is slowed.
					cover.fillAmount = diffTime / waitTime;
				}

				// Waits one frame before updating the fill again.
				yield return null;
			}
		}

		// ボタンの選択を許可してカバー用のスプライトを非表示にします。
		IsCoveringCard = false;
		// Every card button is re-enabled here, including empty slots. CardSelector itself ignores
		// presses on cards that have no master id or no frame sprite.
		for (var i = 0; i < CardBtns.Length; i++) {
			CardCovers [i].gameObject.SetActive (false);
			CardBtns [i].enabled = true;
		}
	}

	/// <summary>
	/// Read by ArtsPush to choose between showing the active art's details and opening the art
	/// list.
	/// </summary>
	public bool IsArtNow {
		get {
			return isArtNow;
		}
		set {
			isArtNow = value;
		}
	}

	public void ArtTimerOff(){
		if (ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (false);
		}
	}
	public void ArtTimerOn(){
		if (!ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (true);
		}
	}
	/// <summary>
	/// With flag true the art object is only stored and nothing is shown. With flag false the
	/// right-hand art timer is hidden.
	/// </summary>
	public void setRightArtsTimer(bool flag, JSONObject art_obj){
		if (flag) {
			rhs_art = art_obj;
		} else {
			ArtTimerRight.SetActive (false);
		}
	}
	/// <summary>
	/// A one-digit maximum moves "count_member_label" to a fixed position. For example, 9 gives
	/// "9", which has length 1 and triggers the move, while 10 leaves the label where it is.
	/// </summary>
	public void SetMaxMember(int member){
		UILabel member_deno = GameObject.Find ("member_deno").GetComponent<UILabel> ();
		GameObject count_member = GameObject.Find ("count_member_label");
		member_deno.text = member.ToString ();
		if (member.ToString ().Length < 2) {
			count_member.transform.localPosition = new Vector3 (17f, -13f, 0f);
		}
	}
	/// <summary>
	/// The label is written only when the count differs from the one last shown.
	/// </summary>
	public void SetBattleMemberCount(int member){
		if (now_member != member) {
			now_member = member;
			GameObject.Find ("member_nume").GetComponent<UILabel> ().text = now_member.ToString ();
		}
	}
	public void SetChatLabel(string msg){
		GameObject.Find ("express_label").GetComponent<UILabel> ().text = msg;
	}

	/// <summary>
	/// Reads status.player.hp_max from ContextData, so the "status" and "player" objects must
	/// already be present.
	/// </summary>
	public void SetMaxHP() {
		GameObject.Find ("hp_denominator").GetComponent<UILabel> ().text = Connector.ContextData.GetObject ("status").GetObject ("player").GetNumber ("hp_max").ToString ();
	}
	public void SetMaxSP() {
		GameObject.Find ("sp_denominator").GetComponent<UILabel> ().text = Connector.ContextData.GetObject ("status").GetObject ("player").GetNumber ("sp_max").ToString ();
	}
	/// <summary>
	/// A side of "lhs" picks the left label. Any other value picks the right one.
	/// </summary>
	public void SetCombo (string count, string side) {
		UILabel combo;
		string combo_count;
		if (side == "lhs") {
			combo = leftComboCount;
			combo_count = leftCombo;
		}else{
			combo = rightComboCount;
			combo_count = rightCombo;
		}
		if (combo_count == count) {
			return;
		}
		combo_count = count;
		combo.text = combo_count.ToString();
	}
	/// <summary>
	/// SetActive is called only when the requested state differs from the current one.
	/// </summary>
	public void ComboChanceSet(bool is_chance) {
		if (is_chance && !comboChance.activeSelf) {
			comboChance.SetActive (true);
		} else if (!is_chance && comboChance.activeSelf) {
			comboChance.SetActive (false);
		}
	}
	public void AllEnemyArtBadgeHide() {
		EnemyArtOn.SetActive (false);
		EnemyArtReady.SetActive (false);
	}
	public void EnemyArtReadyShow() {
		EnemyArtOn.SetActive (false);
		EnemyArtReady.SetActive (true);
	}
	public void EnemyArtOnShow() {
		EnemyArtOn.SetActive (true);
		EnemyArtReady.SetActive (false);
	}


	/// <summary>
	/// hp is a fraction that sets the gauge's x scale over 0.5 s, so 0.25 shows a quarter-width
	/// bar. hp_nume is the number shown as text.
	/// </summary>
	public void SetHP(float hp, int hp_nume) {
		iTween.ScaleTo (GameObject.Find ("hp_gauge"),new Vector3(hp, 1.0f, 1.0f), 0.5f);
		HPnumerator.text = hp_nume.ToString();
	}
	/// <summary>
	/// Same as SetHP but for the SP gauge and its number label.
	/// </summary>
	public void SetSP(float sp, int sp_nume) {
		iTween.ScaleTo (GameObject.Find ("sp_gauge"), new Vector3 (sp, 1.0f, 1.0f), 0.5f);
		SPnumerator.text = sp_nume.ToString();
	}

	/// <summary>
	/// score is the player's share of the gauge. It moves ScoreEffect to local x = 640 * score, so
	/// 0.75 gives 480, and sets the own gauge sprite's x scale to the same fraction.
	/// </summary>
	public void SetScore(float score, int own_score, int enemy_score) {
		float move_x = 640f * score;
		iTween.MoveTo(ScoreEffect, iTween.Hash("position", new Vector3(move_x, 0f, 0f), "islocal", true, "time", 0.5f));
		iTween.ScaleTo (GameObject.Find("own_bukou_sprite"), new Vector3 (score, 1.0f, 1.0f), 0.5f);
		ownScore.text = own_score.ToString ();
		enemyScore.text = enemy_score.ToString ();
	}
	
	//rear = 2
	public void UIPositionSet(int position){
		// 1 shows the front set and 2 shows the rear set. Any other value does nothing, and
		// neither branch hides the other set.
		if (position == 1) {
            Debug.Log("front_1");
			FrontBtns.SetActive (true);
			VanIcon.SetActive (true);
		}
		if (position == 2) {
            Debug.Log("rear_1");
            RearBtns.SetActive (true);
			BackIcon.SetActive (true);
		}
	}

	public void GuildNameSet(string ally, string enemy){
		allyGuildName.text = ally;
		enemyGuildName.text = enemy;
	}

	/// <summary>
	/// The refill button stays disabled for one second to absorb repeated taps. Any exception from
	/// Connector.CardRefillCall, including a NullReferenceException when Connector is null, sends
	/// the call to SoloConnector instead.
	/// </summary>
	private void cardReget() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

		CardRefill.GetComponent<UIButton>().enabled = false;
		StartCoroutine(restoreCardReget());
		try	{
			Connector.CardRefillCall();
		} catch {
			SoloConnector.CardRefillCall();
		}
	}

	private IEnumerator restoreCardReget() {
		yield return new WaitForSeconds(1);
		CardRefill.GetComponent<UIButton>().enabled = true;
	}

	/// <summary>
	/// Goes through Connector only, with no solo branch.
	/// </summary>
	void ownRecover () {
		Connector.HPrecoverReceiver ();
	}

	void deadRecover () {
		Connector.HPDeadRecoverReceiver ();
	}

	/// <summary>
	/// Reads rhs.art from ContextData and returns silently if either object is missing. It then
	/// opens the art popup in its active-art layout, without a start button. The title is moved to
	/// x -70 and its background widened to 180, and ArtPopUpClose resets both. The title text is
	/// also kept in artLabel.
	/// </summary>
	void ArtsDischarging () {
		JSONObject enemyObj = Connector.ContextData.GetObject ("rhs");
		if (enemyObj == null) {
			return;
		}
		JSONObject artObj = enemyObj.GetObject ("art");
		if (artObj == null) {
			return;
		}

		string artImg = artObj.GetString ("art_img");
		string artName = artObj.GetString ("art_name");
		string artEffect = StringUtil.StripJsonMetaChars (artObj.GetString ("art_effect"));
		string artRange = artObj.GetString ("art_range");

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		ArtDesRangeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);

		ArtStartBtn.gameObject.SetActive (false);

		// Unity's GameObject.Find only finds active objects, so the popup has to be active before
		// the Find calls below can find its children.
		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		Connector.GetArtIcon (GameObject.Find ("art_icon"), artImg);

		Vector3 title_localposition = GameObject.Find ("art_des_name_text").GetComponent<Transform> ().localPosition;
		GameObject.Find ("art_des_name_text").GetComponent<Transform> ().localPosition = new Vector3 (-70f, title_localposition.y, title_localposition.z);

		GameObject.Find ("art_title_bg_now_activate/bg_sindex").GetComponent<UISprite> ().width = 180;
		GameObject.Find ("art_title_bg_now_activate/sindex_Label").GetComponent<UILabel> ().text = artLabel = "敵奥義発動中";

		GameObject.Find ("art_des_name_text").gameObject.GetComponent<UILabel> ().text = artName;
		GameObject.Find ("art_des_text").gameObject.GetComponent<UILabel> ().text = artEffect;
		GameObject.Find ("art_des_range_text2").gameObject.GetComponent<UILabel> ().text = artRange;
	}

	/// <summary>
	/// Same layout and steps as ArtsDischarging. Only the title text written into artLabel differs.
	/// </summary>
	void ArtsCharging () {
		JSONObject enemyObj = Connector.ContextData.GetObject ("rhs");
		if (enemyObj == null) {
			return;
		}
		JSONObject artObj = enemyObj.GetObject ("art");
		if (artObj == null) {
			return;
		}

		string artImg = artObj.GetString ("art_img");
		string artName = artObj.GetString ("art_name");
		string artEffect = StringUtil.StripJsonMetaChars (artObj.GetString ("art_effect"));
		string artRange = artObj.GetString ("art_range");

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		ArtDesRangeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);

		ArtStartBtn.gameObject.SetActive (false);

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		Connector.GetArtIcon (GameObject.Find ("art_icon"), artImg);

		Vector3 title_localposition = GameObject.Find ("art_des_name_text").GetComponent<Transform> ().localPosition;
		GameObject.Find ("art_des_name_text").GetComponent<Transform> ().localPosition = new Vector3 (-70f, title_localposition.y, title_localposition.z);

		GameObject.Find ("art_title_bg_now_activate/bg_sindex").GetComponent<UISprite> ().width = 180;
		GameObject.Find ("art_title_bg_now_activate/sindex_Label").GetComponent<UILabel> ().text = artLabel = "敵奥義準備中";

		GameObject.Find ("art_des_name_text").gameObject.GetComponent<UILabel> ().text = artName;
		GameObject.Find ("art_des_text").gameObject.GetComponent<UILabel> ().text = artEffect;
		GameObject.Find ("art_des_range_text2").gameObject.GetComponent<UILabel> ().text = artRange;
	}


	/// <summary>
	/// NGUI calls the handler by its name, so "ArtSelector" must match a method on this class. Its
	/// one parameter is taken from the generated art button object.
	/// </summary>
	void artDelegate(GameObject artButtonObj, UIButton btn, int index){
		EventDelegate artCall = new EventDelegate (this, "ArtSelector");
		EventDelegate.Parameter paramSelector = new EventDelegate.Parameter (artButtonObj, "ArtParam");

        artCall.parameters.SetValue(paramSelector, 0);

        EventDelegate.Add (btn.onClick, artCall);
	}
	/// <summary>
	/// The parameter reads this component's field "Card" + (index + 1), so index 0 reads Card1.
	/// CardSelector therefore receives whatever object that field holds at click time.
	/// "CardSelector" must match a method name.
	/// </summary>
	void cardDelegate(GameObject card, UIButton btn, int index) {		
		EventDelegate cardCall = new EventDelegate (this, "CardSelector");
		EventDelegate.Parameter paramSelector = new EventDelegate.Parameter (this, "Card" + (index + 1));

        cardCall.parameters.SetValue(paramSelector, 0);

        EventDelegate.Add (btn.onClick, cardCall);

		// 所有していないカードは押せないようにセットされるので押下時のスプライトを表示しないように制御します。
		// （UIButton を継承したクラス内部で選択時の処理を定義して制御しているようです。）
		btn.hoverSprite = null;
	}
	/// <summary>
	/// Shows the status screen if it is hidden and hides it otherwise.
	/// </summary>
	void switchStatusScreen() {
		if (!StatusScreen.activeSelf) {
			StatusScreen.SetActive (true);
		} else {
			StatusScreen.SetActive (false);
		}
	}
	public void RightStatusHide() {
		rightStatus.SetActive (false);
	}
	public void RightStatusShow() {
		rightStatus.SetActive (true);
	}
	/// <summary>
	/// card is the button object. Its parent must hold "card_frame" with an "icon" child, and both
	/// are tinted back to white.
	/// </summary>
	public void cardEnable(GameObject card) {
		card.GetComponent<UIButton> ().isEnabled = true;
		card.transform.parent.FindChild ("card_frame").GetComponent<UISprite>().color = Color.white;
		card.transform.parent.FindChild ("card_frame").FindChild ("icon").GetComponent<UISprite>().color = Color.white;
	}
	/// <summary>
	/// Disables the button and dims the frame and icon to grey (50/255 on each channel).
	/// </summary>
	public void cardDisable(GameObject card) {
		card.GetComponent<UIButton> ().isEnabled = false;
		card.transform.parent.FindChild ("card_frame").GetComponent<UISprite>().color = new Color (50f/255f, 50f/255f, 50f/255f);
		card.transform.parent.FindChild ("card_frame").FindChild ("icon").GetComponent<UISprite>().color = new Color (50f/255f, 50f/255f, 50f/255f);
	}

	/// <summary>
	/// Locks the three attack groups and the skill start button, then unlocks them after
	/// waitingTime. Each call starts its own unlock coroutine.
	/// </summary>
	void btnDisable() {
		FrontAttackBtnGroup.BtnDisable ();
		RearAttackBtnGroup.BtnDisable ();
		RearSiegeAttackBtnGroup.BtnDisable ();
		SkillStartBtnGroup.BtnDisable (true);
		StartCoroutine (btnEnable ());
	}

	/// <summary>
	/// Also started by setReload, so a reload unlocks these groups after waitingTime as well.
	/// </summary>
	IEnumerator btnEnable () {
		yield return new WaitForSeconds (waitingTime);
		FrontAttackBtnGroup.BtnEnable ();
		RearAttackBtnGroup.BtnEnable ();
		RearSiegeAttackBtnGroup.BtnEnable ();
		SkillStartBtnGroup.BtnEnable (true);
	}

	/// <summary>
	/// The side key "lhs" or "rhs" is passed to main_instance to choose which guild page to open.
	/// </summary>
	void LhsGuildPush() {
		main_instance.JumpToGuildPage ("lhs");
	}

	void RhsGuildPush() {
		main_instance.JumpToGuildPage ("rhs");
	}

	/// <summary>
	/// Requires a "siege" object in ContextData. siege_mode 1 sends "attack" and siege_mode 2 sends
	/// "siege_attack", and both then lock the buttons. Any other mode sends nothing and leaves the
	/// buttons enabled.
	/// </summary>
	public void RearAttackPush() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		Debug.Log("push");
		siegeData = Connector.ContextData.GetObject ("siege");
        Debug.Log((int)siegeData.GetNumber ("siege_mode"));

        if (((int)siegeData.GetNumber ("siege_mode")) == 1) {
			Connector.AttackActionReceiver ("attack");
			btnDisable ();
		} else if (((int)siegeData.GetNumber ("siege_mode")) == 2) {
            Debug.Log("siege_attack");
			Connector.AttackActionReceiver ("siege_attack");
			btnDisable ();
		} else {
            Debug.Log("not_attack");
		}

	}

	/// <summary>
	/// In PVP mode this dispatches on siege_mode exactly like RearAttackPush. In solo mode it
	/// always sends "attack" and does not lock the buttons.
	/// </summary>
	public void FrontAttackPush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));

		if (SoloFlag == null) {	// PVP Mode
			if (siegeData == null) {
				siegeData = Connector.ContextData.GetObject ("siege");
			}

			siegeData = Connector.ContextData.GetObject ("siege");

			if (((int)siegeData.GetNumber ("siege_mode")) == 1) {
                Debug.Log("siege_mode:" + siegeData.GetNumber("siege_mode"));
				Connector.AttackActionReceiver ("attack");
				btnDisable ();
			} else if (((int)siegeData.GetNumber ("siege_mode")) == 2) {
                Debug.Log("siege_attack");
				Connector.AttackActionReceiver ("siege_attack");
				btnDisable ();
			} else {
                Debug.Log("not_attack");
			}

		} else {	//SOLO Mode
			SoloConnector.AttackActionReceiver ("attack");
		}
	}

	public void RearSkillPush() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		Debug.Log ("push");

		Animator anim = playerCharacter.GetComponent<Animator> ();
	}

	/// <summary>
	/// MiddleBtns must carry a TweenAlpha. It is disabled and then replayed so the fade restarts
	/// each time the card list opens.
	/// </summary>
	public void SkillBtnPush() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

		TweenAlpha tweenAlpha = (TweenAlpha)MiddleBtns.GetComponent (typeof(TweenAlpha));
		PositionIcon.SetActive (false);
		SkillListClose.SetActive (true);

		OpenCardList ();

		tweenAlpha.enabled = false;
		tweenAlpha.Play (true);
		tweenAlpha.SetStartToCurrentValue ();
	}

	public void SkillListClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		SkillListCloseExe ();
	}

	/// <summary>
	/// Restores the middle buttons by setting alpha straight to 1 and plays no sound. DispHpRecover
	/// calls it directly for that reason.
	/// </summary>
	public void SkillListCloseExe() {
		UIWidget tweenAlpha = (UIWidget)MiddleBtns.GetComponent (typeof(UIWidget));
		PositionIcon.SetActive (true);
		SkillListClose.SetActive (false);
		CList.SetActive (false);

		tweenAlpha.alpha = 1f;
	}

	public void ArtListClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		ArtListCloseExe ();

	}

	/// <summary>
	/// Counterpart of SkillListCloseExe for the art list. It also hides the page buttons.
	/// </summary>
	public void ArtListCloseExe() {
		ArtListButtons.SetActive (false);
		UIWidget tweenAlpha = (UIWidget)MiddleBtns.GetComponent (typeof(UIWidget));
		PositionIcon.SetActive (true);
		ArtListClose.SetActive (false);
		_arts_list_wrapper.SetActive (false);
		tweenAlpha.alpha = 1f;
	}
	public void OpenCardList() {
		CList.SetActive (true);
	}
	/// <summary>
	/// Only plays the popup sound. It does not hide the list.
	/// </summary>
	public void CloseCardList() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
	}
	/// <summary>
	/// While an art is active this shows its details instead of the list. Otherwise it fades the
	/// middle buttons out, builds the art buttons on the first open only, and redraws the pager on
	/// every open.
	/// </summary>
	public void ArtsPush() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

		UIWidget tweenAlpha = (UIWidget)MiddleBtns.GetComponent (typeof(UIWidget));

		if (isArtNow) {
			ArtActivating ();
		} else {
			tweenAlpha.alpha = 0f;
			ArtListButtons.SetActive (true);
			if (art_prepare) {
				ArtsButtonsGenerate ();
				art_prepare = false;
			}
			pagerGenerate (arts_page_number);
			PositionIcon.SetActive (false);
			ArtListClose.SetActive (true);
			OpenArtList ();
		}
	}

	public void OpenArtList() {
		_arts_list_wrapper.SetActive (true);
	}

	/// <summary>
	/// Player numbers below 6 are found by the path "lhs_N/uid", so 3 and 12345 give "lhs_3/12345".
	/// Numbers of 6 or more use the "back_obj" child of "lhs_back_obj".
	/// </summary>
	public void BtnBind(int player_num, double uid) {
		if (player_num < 6) {
			playerCharacter = GameObject.Find ("lhs_" + player_num.ToString () + "/" + uid.ToString ());
		} else {
			playerCharacter = GameObject.Find ("lhs_back_obj").transform.FindChild ("back_obj").transform.gameObject;
		}

	}

	/// <summary>
	/// Returns without sound if the card has no master id or its frame has no sprite name, which is
	/// the case for an empty slot. Otherwise it copies the card into the shared SkillParam that
	/// SkillStart reads. The popup is activated first because GameObject.Find only finds active
	/// objects.
	/// </summary>
	void CardSelector(GameObject card) {
		CardParam cp = card.GetComponent<CardParam> ();

		if (cp.CardMstId == null) {
			return;
		}

		if (string.IsNullOrEmpty (card.GetComponent<Transform> ().FindChild ("card_frame").gameObject.GetComponent<UISprite> ().spriteName)) {
			return;
		}

		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

		SkillPopUp.SetActive (true);
		ButtonOffInSkill ();

		GameObject skillIcon = GameObject.Find ("skill_icon");

		this.SkillParam.SkillMstId = cp.CardMstId;
		this.SkillParam.SkillDataId = cp.CardDataId;
		this.SkillParam.Attribute = cp.Attribute;
		this.SkillParam.SkillCategory = (int)cp.SkillData.GetNumber ("skill_category");
		this.SkillParam.SkillName = cp.SkillData.GetString ("skill_name");
		this.SkillParam.SkillNote = StringUtil.StripJsonMetaChars(cp.SkillData.GetString ("skill_note"));
		this.SkillParam.SkillImg = (int)cp.SkillData.GetNumber ("skill_img");
		this.SkillParam.SkillRange = cp.SkillData.GetString ("skill_type_label");
		this.SkillParam.SkillCost = cp.CardCost;

		GameObject.Find ("skill_des_text").gameObject.GetComponent<UILabel> ().text = SkillParam.SkillNote;
		GameObject.Find ("skill_title_bar_text").GetComponent<UILabel> ().text = SkillParam.SkillName;
		GameObject.Find ("skill_range_text").GetComponent<UILabel> ().text = SkillParam.SkillRange;
		Connector.GetSkillIcon (skillIcon, SkillParam.SkillImg.ToString ());

		Debug.Log (SkillParam.SkillName);
	}

	/// <summary>
	/// Re-enables the surrounding buttons and hides the grey-out. It stops any earlier card-unlock
	/// coroutine before starting a new one, so only the latest wait time decides when the cards
	/// unlock. The default of 0 unlocks them on the next step.
	/// </summary>
	public void ButtonOnInSkill(float cardButtonWaitTime = 0f) {
		HomeButton.enabled = true;
		ChatBtn.enabled = true;
		LogBtn.enabled = true;
		OmikujiOnBtn.enabled = true;
		NotifyBtn.enabled = true;
		ReloadBtn.enabled = true;
		SkillListCloseBtn.enabled = true;
		PartyGuildNameBtn.enabled = true;
		EnemyGuildNameBtn.enabled = true;

		GreyOutObject.SetActive (false);

		if (this.coroutinCardButtonOn != null) {
			StopCoroutine(this.coroutinCardButtonOn);
		}
		this.coroutinCardButtonOn = this.cardButtonOnAfterWaiting(cardButtonWaitTime);
		StartCoroutine(this.coroutinCardButtonOn);
	}

	/// <summary>
	/// Besides the surrounding buttons, this disables every card button. It shows the grey-out and
	/// restarts its fade from the beginning.
	/// </summary>
	public void ButtonOffInSkill() {
		HomeButton.enabled = false;
		ChatBtn.enabled = false;
		LogBtn.enabled = false;
		OmikujiOnBtn.enabled = false;
		NotifyBtn.enabled = false;
		ReloadBtn.enabled = false;
		SkillListCloseBtn.enabled = false;
		PartyGuildNameBtn.enabled = false;
		EnemyGuildNameBtn.enabled = false;

		for (int i = 0; i < CardBtns.Length; i++) {
			CardBtns [i].enabled = false;
		}
		GreyOutObject.SetActive (true);
		TweenAlpha tween_grey_out = GreyOutObject.GetComponent<TweenAlpha> ();
		tween_grey_out.enabled = true;
		tween_grey_out.ResetToBeginning ();
	}

	/// <summary>
	/// The title toggle runs before the null check, so a button without a name still switches the
	/// title. Only ArtMstId and ArtName go into the shared ArtParam that ArtStart reads. The lead
	/// time in milliseconds is divided as an integer and formatted, so 90500 becomes 90 and then
	/// "1:30".
	/// </summary>
	void ArtSelector(GameObject artButton){
		ArtParam ap = artButton.GetComponent<ArtParam> ();
		ArtTitleEnable.SetActive (true);
		ArtTitleNow.SetActive (false);

		if (ap.ArtName == null) {
			Debug.Log ("Art name is null");
			return;
		}
		Debug.Log ("Art selector");
		this.ArtParam.ArtMstId = ap.ArtMstId;
		this.ArtParam.ArtName = ap.ArtName;

		ArtStartBtn.gameObject.SetActive (true);

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		GameObject ArtIcon = GameObject.Find ("art_icon");

		GameObject.Find ("art_des_name_text").gameObject.GetComponent<UILabel> ().text = ap.ArtName;
		GameObject.Find ("art_des_text").gameObject.GetComponent<UILabel> ().text = ap.ArtDescription;
		ArtDesRangeObject.gameObject.SetActive (true);
		ArtTimeObject.gameObject.SetActive (true);
		ArtDesRange2Object.gameObject.SetActive (false);
		ArtInitiatorObject.gameObject.SetActive (false);
		GameObject.Find ("art_des_range_text").gameObject.GetComponent<UILabel> ().text = ap.ArtRange;
		GameObject.Find ("art_des_lead_time_text").gameObject.GetComponent<UILabel> ().text = formatTime (ap.ArtLeadTime/1000);

		Connector.GetArtIcon (ArtIcon, ap.ArtImg);

		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
	}

	/// <summary>
	/// Unlike ButtonOnInSkill, this also unlocks the art paging and art buttons, and it does not
	/// touch the card buttons.
	/// </summary>
	public void ButtonOnInArt() {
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
			for (int i = 0; i < ArtBtns.Length; i++) {
				ArtBtns [i].enabled = true;
			}
		}
		GreyOutObject.SetActive (false);
	}
	/// <summary>
	/// Mirror of ButtonOnInArt that disables the same buttons and shows the grey-out with its fade
	/// restarted.
	/// </summary>
	public void ButtonOffInArt() {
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
			for (int i = 0; i < ArtBtns.Length; i++) {
				ArtBtns [i].enabled = false;
			}
		}
		GreyOutObject.SetActive (true);
		TweenAlpha tween_grey_out = GreyOutObject.GetComponent<TweenAlpha> ();
		tween_grey_out.enabled = true;
		tween_grey_out.ResetToBeginning ();
	}

	/// <summary>
	/// Points the webview at the "mypage" URL, then loads the Webview scene, which leaves the
	/// battle.
	/// </summary>
	void HomeButtonPush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl ( GlobalDefine.CreateConnectionUrl ("mypage"));
		Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString ());
	}

	/// <summary>
	/// Reads lhs.art directly, so the "lhs" object must exist when an art is active. It shows the
	/// active layout with the initiator's name and no start button.
	/// </summary>
	void ArtActivating() {
		JSONObject artObj = Connector.ContextData.GetObject ("lhs").GetObject ("art");

		long activate_time = (long)artObj.GetNumber ("activate_time");
		long limit_time = (long)artObj.GetNumber ("limit_time");
		DateTime utc_today = Timecop.UtcNow;
		long stamp_today = (long)(utc_today - epochStart).TotalSeconds;

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		long leadtime = (activate_time / 1000) - stamp_today;
		if (leadtime < 0L) {
			leadtime = (limit_time / 1000) - stamp_today;
		}

		ArtStartBtn.gameObject.SetActive (false);

		ArtPopUp.SetActive (true);
		ButtonOffInArt ();

		GameObject ArtIcon = GameObject.Find ("art_icon");
		Debug.Log (activate_time);

		GameObject.Find ("art_des_name_text").gameObject.GetComponent<UILabel> ().text = artObj.GetString ("art_name");
		GameObject.Find ("art_des_text").gameObject.GetComponent<UILabel> ().text = StringUtil.StripJsonMetaChars (artObj.GetString ("art_effect"));
		ArtDesRangeObject.gameObject.SetActive (false);
		ArtTimeObject.gameObject.SetActive (false);
		ArtDesRange2Object.gameObject.SetActive (true);
		ArtInitiatorObject.gameObject.SetActive (true);
		GameObject.Find ("art_des_range_text2").gameObject.GetComponent<UILabel> ().text = artObj.GetString ("art_range");
		GameObject.Find ("art_initiator_name").gameObject.GetComponent<UILabel> ().text = artObj.GetString ("initiator_name");
		Connector.GetArtIcon (ArtIcon, artObj.GetString ("art_img"));
	}

	/// <summary>
	/// The flag makes repeated calls do nothing. Any of the three enable methods clears it.
	/// </summary>
	public void ArtBtnDisable() {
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
		RearSiegeArtNowBadge.SetActive (false);
		RearSiegeArtCanBadge.SetActive (false);
		RearSiegeArtPreBadge.SetActive (false);

		isArtBtnDisabled = true;
	}
	/// <summary>
	/// Shows the active badges and hides the start button. The popup title keeps an enemy-art label
	/// if one is set and uses the default active text otherwise. The label is found by path, so
	/// when the popup is closed the lookup fails and the title is left alone.
	/// </summary>
	public void ArtBtnEnableNow(){
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);

		FrontArtNowBadge.SetActive (true);
		FrontArtCanBadge.SetActive (false);
		FrontArtPreBadge.SetActive (false);
		RearArtNowBadge.SetActive (true);
		RearArtCanBadge.SetActive (false);
		RearArtPreBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive (true);
		RearSiegeArtCanBadge.SetActive (false);
		RearSiegeArtPreBadge.SetActive (false);

		ArtStartBtnGroup.BtnHide ();

		isArtBtnDisabled = false;

		GameObject artTitle = GameObject.Find("art_title_bg_now_activate/sindex_Label");
		if (artTitle != null) {
			if (artLabel.Equals (string.Empty)) {
				artTitle.GetComponent<UILabel> ().text = "発動中";
			} else {
				artTitle.GetComponent<UILabel> ().text = artLabel;
			}
		}
	}
	/// <summary>
	/// Shows the "can" badges and brings back the start button that the preparing and active states
	/// hide.
	/// </summary>
	public void ArtBtnEnable(){
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);

		FrontArtNowBadge.SetActive (false);
		FrontArtCanBadge.SetActive (true);
		FrontArtPreBadge.SetActive (false);
		RearArtNowBadge.SetActive (false);
		RearArtCanBadge.SetActive (true);
		RearArtPreBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive (false);
		RearSiegeArtCanBadge.SetActive (true);
		RearSiegeArtPreBadge.SetActive (false);

		ArtStartBtnGroup.BtnShow ();

		isArtBtnDisabled = false;
	}
	/// <summary>
	/// Shows the preparing badges and the active-style title. The default preparing text is used
	/// unless an enemy-art label is set.
	/// </summary>
	public void ArtBtnPre(){
		FrontArtBtnGroup.BtnEnable (true);
		RearArtBtnGroup.BtnEnable (true);
		RearSiegeArtBtnGroup.BtnEnable (true);

		FrontArtNowBadge.SetActive (false);
		FrontArtPreBadge.SetActive (true);
		FrontArtCanBadge.SetActive (false);
		RearArtNowBadge.SetActive (false);
		RearArtPreBadge.SetActive (true);
		RearArtCanBadge.SetActive (false);
		RearSiegeArtNowBadge.SetActive (false);
		RearSiegeArtCanBadge.SetActive (false);
		RearSiegeArtPreBadge.SetActive (true);

		ArtTitleEnable.SetActive (false);
		ArtTitleNow.SetActive (true);

		ArtStartBtnGroup.BtnHide ();

		isArtBtnDisabled = false;

		GameObject artTitle = GameObject.Find("art_title_bg_now_activate/sindex_Label");
		if (artTitle != null) {
			if (artLabel.Equals (string.Empty)) {
				artTitle.GetComponent<UILabel> ().text = "準備中";
			} else {
				artTitle.GetComponent<UILabel> ().text = artLabel;
			}
		}
	}

	public void SkillPopUpClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		SkillPopUpClose ();
	}
	
	/// <summary>
	/// Passes a wait of 0, so the cards unlock at once.
	/// </summary>
	public void SkillPopUpClose() {
		SkillPopUp.SetActive (false);
		ButtonOnInSkill (0f);
	}

	public void ArtPopUpClosePush() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		ArtPopUpClose ();
	}

	/// <summary>
	/// Puts back the title position (x -150) and background width (100) that the enemy-art popups
	/// change. artLabel is cleared only when its label object is found, which requires the popup to
	/// be active.
	/// </summary>
	public void ArtPopUpClose() {
		GameObject artObj = GameObject.Find ("art_des_name_text");
		Vector3 local_position;
		if (artObj != null) {
			local_position = artObj.GetComponent<Transform> ().localPosition;
			artObj.GetComponent<Transform> ().localPosition = new Vector3 (-150f, local_position.y, local_position.z);
		}
		GameObject bgObj = GameObject.Find ("art_title_bg_now_activate/bg_sindex");
		if (bgObj != null) {
			bgObj.GetComponent<UISprite> ().width = 100;
		}
		GameObject artTitle = GameObject.Find("art_title_bg_now_activate/sindex_Label");
		if (artTitle != null) {
			artTitle.GetComponent<UILabel> ().text = artLabel = string.Empty;
		}
		ArtPopUp.SetActive (false);
		ButtonOnInArt();
	}

	/// <summary>
	/// The target x is (2 - page) * 640, one page to the right, so page 3 moves to -640. Below page
	/// 1 it wraps to the last page at -640 * (pages - 1), which is -1280 for 3 pages, and y and z
	/// reset to 0.
	/// </summary>
	public void ArtLeft() {
		Vector3 page_move = new Vector3 (640f, 0f, 0f);
		float plus = (1 - current_arts_page) * 640f;
		page_move.x += plus;
		Vector3 page_init = _arts_list_wrapper.transform.localPosition;
		page_move.y = page_init.y;
		page_move.z = _arts_list_wrapper.transform.localPosition.z;
		Debug.Log ("Right art button pressed");
		current_arts_page--;
		if (current_arts_page < 1) {
			current_arts_page = arts_page_number;
			page_move.x = -640 * (arts_page_number - 1);
			page_move.y = 0f;
			page_move.z = 0f;
		}
		artPagerBlink (current_arts_page);
		iTween.MoveTo (_arts_list_wrapper, iTween.Hash ("position", page_move, "islocal", true, "time", 1));
	}

	/// <summary>
	/// The target x is -page * 640, so page 1 moves to -640, which is page 2's slot. Past the last
	/// page it wraps back to page 1 at x 0.
	/// </summary>
	public void ArtRight() {
		Vector3 page_move = new Vector3 (-640f, 0f, 0f);
		float plus = (1 - current_arts_page) * 640f;
		page_move.x += plus;
		Vector3 page_init = _arts_list_wrapper.transform.localPosition;
		page_move.y = page_init.y;
		page_move.z = _arts_list_wrapper.transform.localPosition.z;
		Debug.Log ("Left art button pressed");
		current_arts_page++;
		if (current_arts_page > arts_page_number) {
			current_arts_page = 1;
			page_move.x = 0f;
			page_move.y = 0f;
			page_move.z = 0f;
		}
		artPagerBlink (current_arts_page);
		iTween.MoveTo (_arts_list_wrapper, iTween.Hash ("position", page_move, "islocal", true, "time", 1));
	}

	/// <summary>
	/// Turns every indicator off, then lights the one for the current page. Child names are
	/// 0-based, so page 2 lights "art_pager_1".
	/// </summary>
	void artPagerBlink(int current_num) {
		GameObject pager_wrapper = GameObject.Find ("art_pager_wrapper");
		for (int i = 0; i < arts_page_number; i++) {
			pager_wrapper.transform.FindChild ("art_pager_" + i.ToString ()).transform.Find ("pager_on_" + i.ToString ()).gameObject.SetActive (false);
			pager_wrapper.transform.FindChild ("art_pager_" + i.ToString ()).transform.Find ("pager_off_" + i.ToString ()).gameObject.SetActive (true);
		}
		pager_wrapper.transform.FindChild ("art_pager_" + (current_num - 1).ToString ()).transform.Find ("pager_on_" + (current_num - 1).ToString ()).gameObject.SetActive (true);
		pager_wrapper.transform.FindChild ("art_pager_" + (current_num - 1).ToString ()).transform.Find ("pager_off_" + (current_num - 1).ToString ()).gameObject.SetActive (false);
	}

	/// <summary>
	/// The skill is used only when its cost fits the current SP.
	/// </summary>
	public void SkillStart() {
		UnityEngine.UI.Text cutinNameText = GameObject.Find ("cutin_name_text").GetComponent<UnityEngine.UI.Text> ();
		int attribute = this.SkillParam.Attribute;
		int skillCost = this.SkillParam.SkillCost;
		SkillAttr = attribute;

		cutinNameText.text = this.SkillParam.SkillName;

		// The cutin name is already set when this check runs. If SP is short, the method returns
		// with no sound and no action, and UsedCardDataId keeps its old value.
		if (this.SkillParam.SkillCost <= main_instance.SP) {
			UsedCardDataId = this.SkillParam.SkillDataId;
		} else {
			return;
		}

		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));

		// In PVP the cards stay covered for Connector.skillPopupWaitTime. In solo mode they unlock
		// at once.
		if (SoloFlag == null) {	// PVP Mode
			Connector.SkillActionReceiver (this.SkillParam.SkillDataId);		
			Connector.GetSkillCutin (CutinCore, SkillParam.SkillMstId);
			SkillPopUp.SetActive (false);
			ButtonOnInSkill (Connector.skillPopupWaitTime);

			btnDisable ();
		} else {	//SOLO Mode
			SoloConnector.SkillActionReceiver (this.SkillParam.SkillDataId);		
			SoloConnector.GetSkillCutin (CutinCore, SkillParam.SkillMstId);
			SkillPopUp.SetActive (false);
			ButtonOnInSkill (0f);

			btnDisable ();
		}
		// The skill cost is deducted through main_instance in both modes.
		main_instance.SPCutBack (skillCost);
	}

	/// <summary>
	/// Sends the art id that ArtSelector stored. PVP only, with no solo branch.
	/// </summary>
	public void ArtStart() {
		Debug.Log (this.ArtParam.ArtMstId);
		Connector.ArtActionReceiver (this.ArtParam.ArtMstId);
		art_btn_pressed_time = (int)(Timecop.UtcNow - epochStart).TotalSeconds;

		ArtPopUp.SetActive (false);
		ButtonOnInArt ();

		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
	}

	/// <summary>
	/// Places four buttons per page in a 2x2 grid: i % 4 picks the slot and (i / 4) * 640 shifts to
	/// the page. With 6 arts there are ceil(6/4) = 2 pages, and i = 5 lands at x = 175 + 640 = 815.
	/// main_instance.artsData must be filled before the art list first opens, because this runs
	/// only once.
	/// </summary>
	public void ArtsButtonsGenerate() {
		Vector3 Vpos_left = new Vector3(-175f, -200f, 0f);
		Vector3 Vpos_right = new Vector3(175f, -200f, 0f);
		Vector3 Vpos_left_down = new Vector3(-175f, -280f, 0f);
		Vector3 Vpos_right_down = new Vector3(175f, -280f, 0f);
		Vector3 Vpos = new Vector3(-175f, -200f, 0f);
		Debug.Log ("Arts_length");
		Debug.Log (main_instance.artsData.Length);
		arts_page_number = (int)Mathf.CeilToInt (main_instance.artsData.Length / 4f);
		Debug.Log (arts_page_number);
		ArtBtns = new UIButton[main_instance.artsData.Length];
		for(int i = 0; i < main_instance.artsData.Length; ++i) {
			switch (i % 4) {
			case 0:
				Vpos = Vpos_left;
				break;
			case 1:
				Vpos = Vpos_right;
				break;
			case 2:
				Vpos = Vpos_left_down;
				break;
			case 3:
				Vpos = Vpos_right_down;
				break;
			default:
				Vpos = Vpos_left;
				break;
			}
			Vpos.x += (i / 4) * 640f;
			JSONObject artObj = main_instance.artsData [i].Obj;
			GameObject artBtnObj = (GameObject)Instantiate (art_btn_prefab);
			artBtnObj.transform.parent = _arts_list_wrapper.transform;
			artBtnObj.transform.localScale = new Vector3 (1f, 1f, 1f);
			artBtnObj.transform.localPosition = Vpos;
			ArtParam ap = artBtnObj.GetComponent<ArtParam> ();
			ap.ArtName = artObj.GetString ("art_name");
			ap.ArtMstId = artObj.GetString ("art_id");
			ap.ArtDescription = StringUtil.StripJsonMetaChars(artObj.GetString ("art_effect"));
			ap.ArtRange = artObj.GetString ("art_range");
			ap.ArtImg = artObj.GetString ("art_img");
			ap.ArtLeadTime = (int)artObj.GetNumber ("lead_time");
			ap.ArtDuration = (int)artObj.GetNumber ("duration");
			UILabel artNameBox = artBtnObj.transform.FindChild ("art_name_text").gameObject.GetComponent<UILabel> ();
			// Each generated button needs an "art_core" child UIButton. That button is stored for
			// the enable and disable loops and bound to ArtSelector.
			ArtBtns [i] = artBtnObj.transform.FindChild ("art_core").gameObject.GetComponent<UIButton>();
			artNameBox.text = ap.ArtName;
			artDelegate (artBtnObj, ArtBtns [i], i);
		}
	}

	/// <summary>
	/// There are five pager slots. The last 5 - n are hidden, so n = 2 hides art_pager_4, 3 and 2.
	/// The visible ones are set to off, the wrapper is centred by count, and page 0 is lit.
	/// </summary>
	void pagerGenerate(int number) {
		int max = 5;
		int pager = (int)number;
		int invisible = max - pager;
		GameObject pager_wrapper = GameObject.Find ("art_pager_wrapper");
		for (int i = 0; i < invisible; i++) {
			pager_wrapper.transform.FindChild ("art_pager_" + (max - 1 - i).ToString ()).gameObject.SetActive (false);
		}
		for (int i = 0; i < pager; i++) {
			pager_wrapper.transform.FindChild ("art_pager_" + i.ToString ()).transform.Find ("pager_on_" + i.ToString ()).gameObject.SetActive (false);
			pager_wrapper.transform.FindChild ("art_pager_" + i.ToString ()).transform.Find ("pager_off_" + i.ToString ()).gameObject.SetActive (true);
		}
		Debug.Log (number);
		switch (pager) {
			case 1:
			pager_wrapper.transform.localPosition = new Vector3 (93f, -398f, 0f);
				break;
			case 2:
			pager_wrapper.transform.localPosition = new Vector3 (79f, -398f, 0f);
				break;
			case 3:
			pager_wrapper.transform.localPosition = new Vector3 (63f, -398f, 0f);
				break;
			case 4:
			pager_wrapper.transform.localPosition = new Vector3 (47f, -398f, 0f);
				break;
			case 5:
			pager_wrapper.transform.localPosition = new Vector3 (30f, -398f, 0f);
				break;
		}
		artPager0.transform.Find("pager_on_0").gameObject.SetActive(true);
		artPager0.transform.Find ("pager_off_0").gameObject.SetActive (false);
	}

	/// <summary>
	/// Shows the message, has main_instance change mode, re-lays out the status icons with the
	/// current vanguard counts, and hides the message again after two seconds.
	/// </summary>
	public void MessageOpen(string message) {
		message_text = GameObject.Find ("message_popup").transform.FindChild ("message_label").transform.gameObject.GetComponent<UILabel> ();
		message_text.text = message;
		MessagePopup.alpha = 1f;
		main_instance.ModeChange ();
		NormalModeStatusSet (main_instance.LhsVangurd.Count, main_instance.RhsVangurd.Count);
		StartCoroutine (MessageClose());
	}

	/// <summary>
	/// Clears main_instance.IsAnimation at the same moment the message hides.
	/// </summary>
	IEnumerator MessageClose() {
		yield return new WaitForSeconds (2f);
		main_instance.IsAnimation = false;
		MessagePopup.alpha = 0f;
	}

	/// <summary>
	/// Runs allTimerManager by name after 1 s and then every second. Each call adds another
	/// repeating invocation.
	/// </summary>
	public void StartTimer() {
		InvokeRepeating ("allTimerManager",1f,1f);
	}

	void allTimerManager() {
		battleTimer ();
		artTimerManager ();
	}

	/// <summary>
	/// An empty lhs.art hides the timer. While both times are in the future, the countdown runs to
	/// activation with a red gradient and the preparing badges. After activation and before the
	/// limit, it runs to the limit with a gold gradient and the active badges. For example, with
	/// now 1000, activate 1045000 ms and limit 1105000 ms, it shows "0:45", and at now 1046 it
	/// shows "0:59". Any other case, such as a difference of exactly zero or a passed limit, leaves
	/// the display as it is.
	/// </summary>
	void artTimerManager() {
		JSONObject artObj = Connector.ContextData.GetObject ("lhs").GetObject ("art");

		if (artObj.values.Count == 0) {
			if (ArtTimerLeft.activeSelf) {
				ArtTimerLeft.SetActive (false);
				ArtActivateLabel.SetActive (false);
				ArtLimitLabel.SetActive (false);
			}
			return;
		}
		if (!ArtTimerLeft.activeSelf) {
			ArtTimerLeft.SetActive (true);
		}
		DateTime utc_today = Timecop.UtcNow;
		long stamp_today = (long)(utc_today - epochStart).TotalSeconds;
		long activate_stamp = (long)artObj.GetNumber ("activate_time") / 1000L;
		long limit_stamp = (long)artObj.GetNumber ("limit_time") / 1000L;
		if (activate_stamp - stamp_today > 0 && limit_stamp - stamp_today > 0) {
			activateText ();
			// Colours change only when the label first turns on, not on every tick.
			if(!ArtActivateLabel.activeSelf) {
				ArtActivateLabel.SetActive (true);
				ArtTimeLabel.GetComponent<UILabel>().gradientTop = new Color (255f / 255f, 0f, 0f);
				ArtTimeLabel.GetComponent<UILabel>().gradientBottom = new Color (0.705f, 0, 0);
				ArtTimeLabel.GetComponent<UILabel>().effectColor = new Color (255f/255f, 255f/255f, 255f/255f, 255f / 255f);
			}
			if(ArtLimitLabel.activeSelf) {
				ArtLimitLabel.SetActive (false);
			}
			ArtBtnPre ();
			activateTimeCount (activate_stamp - stamp_today);
		} else if (activate_stamp - stamp_today < 0 && limit_stamp - stamp_today > 0) {
			limitText ();
			if (ArtActivateLabel.activeSelf) {
				ArtActivateLabel.SetActive (false);
			}
			if (!ArtLimitLabel.activeSelf) {
                Debug.Log("change_color");
				ArtLimitLabel.SetActive (true);
				ArtTimeLabel.GetComponent<UILabel>().gradientTop = new Color (255f / 255f, 0.96f, 0.552f);
				ArtTimeLabel.GetComponent<UILabel>().gradientBottom = new Color (255f / 255f, 0.68f, 0f / 255f);
				ArtTimeLabel.GetComponent<UILabel>().effectColor = new Color (0f, 0f, 0f, 255f / 255f);
			}
			ArtBtnEnableNow ();
			limitTimeCount (limit_stamp - stamp_today);
		}
	}

	void activateText() {
		ArtLeadtimeText.SetActive (true);
		ArtLimittimeText.SetActive (false);
	}
	void limitText() {
		ArtLeadtimeText.SetActive (false);
		ArtLimittimeText.SetActive (true);
	}

	void activateTimeCount(long time) {
		UILabel timeCount = ArtTimeLabel.GetComponent<UILabel>();
		timeCount.text = formatTime ((int)time);
	}

	void limitTimeCount(long time) {
		UILabel timeCount = ArtTimeLabel.GetComponent<UILabel>();
		timeCount.text = formatTime ((int)time);
	}

	/// <summary>
	/// Converts time_limit from milliseconds to seconds, subtracts now and clamps at 0. A limit of
	/// 1000600000 ms with now 1000000 gives 600, shown as "10:00". The value is also returned.
	/// </summary>
	public long battleTimer() {
		long current;
		long timeLimitMilliSec = (long)Connector.ContextData.GetObject ("general").GetNumber ("time_limit");
		long timeLimit;
		System.DateTime utcToday = Timecop.UtcNow;
		long todayTimeStamp = (long)(utcToday - epochStart).TotalSeconds;
		current = ((timeLimitMilliSec / 1000L) - todayTimeStamp) < 0 ? 0 : (timeLimitMilliSec / 1000L) - todayTimeStamp;
		string remine = formatTime ((int)current);
		battleTimeCount.text = remine;
		return current;
	}
	/// <summary>
	/// Minutes are not padded and seconds are padded to two digits. 125 gives "2:05" and 3725 gives
	/// "62:05", because minutes are not wrapped into hours. seconds / 60 is integer division before
	/// Floor.
	/// </summary>
	string formatTime(int seconds) {
		int minutes = (int)Mathf.Floor (seconds / 60);
		int remainSeconds = (int)Mathf.Floor (seconds % 60);
		string res = string.Format ("{0:0}:{1:00}", minutes, remainSeconds);
		return res;
	}

    public void CastleHealthSet(bool is_active)
    {
        if (is_active)
        {
            CastleHealthWrapper.SetActive(true);
        }
        else if (!is_active)
        {
            CastleHealthWrapper.SetActive(false);
        }
    }

    public void DeadStatusSet(bool is_active)
    {
        if (is_active)
        {
            DeadUIWrapper.SetActive(true);
        }
        else if (!is_active)
        {
            DeadUIWrapper.SetActive(false);
        }
    }

	/// <summary>
	/// Shows the refill prompt and closes every list and popup, which puts the other buttons back.
	/// It then hides the button set for the given position.
	/// </summary>
	public void DispHpRecover(bool isVanguard) {
		HpRefill.SetActive (true);
		SkillListCloseExe ();
		SkillPopUpClose ();
		ArtPopUpClose ();
		ArtListCloseExe ();
		if (isVanguard) {
			FrontBtns.SetActive (false);
		} else {
			RearBtns.SetActive (false);
		}
	}

	public void HideHpRecover(bool isVanguard) {
		HpRefill.SetActive (false);
		if (isVanguard) {
            Debug.Log("front_2");
			FrontBtns.SetActive (true);
		} else {
            Debug.Log("rear_22");
            RearBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Like DispHpRecover, but it swaps the normal refill prompt for the dead one.
	/// </summary>
	public void DispDeadHpRecover(bool isVanguard) {
		HpRefill.SetActive (false);
		HpRefillDead.SetActive (true);
		SkillListCloseExe ();
		SkillPopUpClose ();
		ArtPopUpClose ();
		ArtListCloseExe ();
		if (isVanguard) {
			FrontBtns.SetActive (false);
		} else {
			RearBtns.SetActive (false);
		}
	}

	public void HideDeadHpRecover(bool isVanguard) {
		HpRefill.SetActive (false);
		HpRefillDead.SetActive (false);
		if (isVanguard) {
            Debug.Log("front_3");
            FrontBtns.SetActive (true);
		} else {
            Debug.Log("rear_3");
            RearBtns.SetActive(true);
		}
	}

	/// <summary>
	/// Fixed positions for the five left-side status icons in dead mode.
	/// </summary>
	public void DeadModeStatusSet() {
		LeftStatus.transform.FindChild ("lhs_1_status").transform.localPosition = new Vector3 (222f, -29f, 0f);
		LeftStatus.transform.FindChild ("lhs_2_status").transform.localPosition = new Vector3 (171f, -149f, 0f);
		LeftStatus.transform.FindChild ("lhs_3_status").transform.localPosition = new Vector3 (-169f, -101f, 0f);
		LeftStatus.transform.FindChild ("lhs_4_status").transform.localPosition = new Vector3 (-59f, -24f, 0f);
		LeftStatus.transform.FindChild ("lhs_5_status").transform.localPosition = new Vector3 (29f, 57f, 0f);
	}

	/// <summary>
	/// A count of 3 on a side uses that side's alternate layout. Any other count, including the
	/// default 5, uses the standard layout.
	/// </summary>
	public void NormalModeStatusSet(int lhsNum = 5, int rhsNum = 5) {
        if (lhsNum == 3)
        {
            LeftStatus.transform.FindChild("lhs_1_status").transform.localPosition = new Vector3(-146f, 37f, 0f);
            LeftStatus.transform.FindChild("lhs_2_status").transform.localPosition = new Vector3(-146f, -186f, 0f);
            LeftStatus.transform.FindChild("lhs_3_status").transform.localPosition = new Vector3(-259f, -63f, 0f);
            LeftStatus.transform.FindChild("lhs_4_status").transform.localPosition = new Vector3(-257f, -129f, 0f);
            LeftStatus.transform.FindChild("lhs_5_status").transform.localPosition = new Vector3(-259f, -21f, 0f);
        }
        else
        {
            LeftStatus.transform.FindChild("lhs_1_status").transform.localPosition = new Vector3(-129f, -63f, 0f);
            LeftStatus.transform.FindChild("lhs_2_status").transform.localPosition = new Vector3(-146f, -186f, 0f);
            LeftStatus.transform.FindChild("lhs_3_status").transform.localPosition = new Vector3(-146f, 37f, 0f);
            LeftStatus.transform.FindChild("lhs_4_status").transform.localPosition = new Vector3(-257f, -129f, 0f);
            LeftStatus.transform.FindChild("lhs_5_status").transform.localPosition = new Vector3(-259f, -21f, 0f);
        }
        if (rhsNum == 3)
        {
            rightStatus.transform.FindChild("rhs_1_status").transform.localPosition = new Vector3(-238f, -3f, 0f);
            rightStatus.transform.FindChild("rhs_2_status").transform.localPosition = new Vector3(-197f, -240f, 0f);
            rightStatus.transform.FindChild("rhs_3_status").transform.localPosition = new Vector3(-136f, -109f, 0f);
            rightStatus.transform.FindChild("rhs_4_status").transform.localPosition = new Vector3(-134f, -156f, 0f);
            rightStatus.transform.FindChild("rhs_5_status").transform.localPosition = new Vector3(-136f, -69f, 0f);
        }
        else
        {
            rightStatus.transform.FindChild("rhs_1_status").transform.localPosition = new Vector3(-254f, -109f, 0f);
            rightStatus.transform.FindChild("rhs_2_status").transform.localPosition = new Vector3(-197f, -240f, 0f);
            rightStatus.transform.FindChild("rhs_3_status").transform.localPosition = new Vector3(-238f, -3f, 0f);
            rightStatus.transform.FindChild("rhs_4_status").transform.localPosition = new Vector3(-134f, -156f, 0f);
            rightStatus.transform.FindChild("rhs_5_status").transform.localPosition = new Vector3(-136f, -69f, 0f);
        }
    }

	/// <summary>
	/// メッセージボタンを有効にする。
	/// </summary>
	public void EnableNotifyButton() {
		NotifyBtn.gameObject.SetActive (true);
	}

	/// <summary>
	/// メッセージボタンを無効にする。
	/// </summary>
	public void DisableNotifyButton() {
		NotifyBtn.gameObject.SetActive (false);
	}

	void omikujiOn() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		// Needs an OmikujiManager on the same object.
		this.gameObject.GetComponent<OmikujiManager> ().OmikujiEnable ();
	}

	void chatOn() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		ChatPanel.SetActive (true);
	}

	void logOn() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		LogPanel.SetActive (true);
	}

	/// <summary>
	/// The reload button stays disabled until Connector.updateDelay has passed. This also starts
	/// btnEnable, which unlocks the attack and skill groups after waitingTime.
	/// </summary>
	void setReload(){
		ReloadBtn.isEnabled = false;
		StartCoroutine (btnEnable ());
		Connector.ForceReload ();
		StartCoroutine (canReload());
	}

	IEnumerator canReload() {
		yield return new WaitForSeconds (Connector.updateDelay);
		ReloadBtn.isEnabled = true;
	}

	void errorClose() {
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
		ErrorPopup.SetActive (false);
	}

	public void ErrorPopUpOpen(string error){
		// Shows the error through the DialogMediator under the key "error". The first callback
		// fills in and opens the popup and the second closes it. The last two arguments are passed
		// on as given.
		dialogMediator.ShowDialog("error", () => {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
			errorText.text = error;
			ErrorPopup.SetActive (true);
		}, () => {
			SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_POPUP_01"));
			ErrorPopup.SetActive (false);
		}, true, 3f);
	}

	void cannonPush() {
		Connector.CannonReceiver ();
	}

	void notifyToMember() {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		// The button is hidden before the request is sent. EnableNotifyButton shows it again.
		this.DisableNotifyButton ();
		Connector.NotifyToMemberReceiver ();
	}

}
