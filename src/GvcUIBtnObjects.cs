/*
 * Drives the battle screen's UI: it finds and wires the scene's buttons, labels and gauges, and
 * shows timers, combo state, HP/SP and popups. Start runs once, in order: it rescales the
 * canvases, caches scene objects and the action managers on this GameObject, builds a
 * CommandBtnObj for each command button in btnSet, and only then attaches click handlers in
 * setEventDelegate, which reach those buttons through the groups. Once StartTimer is called,
 * allTimerManager runs every second: it refreshes the battle clock from the server time limit,
 * ticks art timers and makes enemies appear once the pre-battle countdown falls into range. Other
 * scripts call the public setters and the enable/disable methods to reflect game state held by
 * MainInstance and connector.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Gemini;

/// <summary>
/// Awake reads the DialogMediator with GetComponent, and this attribute makes Unity add one to the
/// GameObject, so dialogMediator is not null when ErrorPopUpOpen runs.
/// </summary>
[RequireComponent(typeof(DialogMediator))]
public class GvcUIBtnObjects : MonoBehaviour
{
	public GameObject RearSiegeBtns;
	public GameObject FrontBtns;
	public GameObject RearBtns;
	// ここから攻撃ボタンアセット郡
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
	public GameObject EnemyArtOn;
	public GameObject EnemyArtReady;
	public GameObject ChatPanel;
	public GameObject LogPanel;
	// 同盟名とギルド名を出すボタンオブジェクメ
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
	/// Rebuilt in Start from Card1 to Card5, in that order, so any value set in the Inspector is
	/// replaced.
	/// </summary>
	public GameObject[] CardDelegateParam;
	// カード画像
	public GameObject Card1;
	public GameObject Card2;
	public GameObject Card3;
	public GameObject Card4;
	public GameObject Card5;
	public Image[] CardCovers;
	public GameObject ScoreEffect;
	private GameObject comboChance;
	private Text battleTimeCount;
	// 攻撃選択ポップアップ用ボタンオブジェクトこっから
	private Text HPnumerator;
	private Text SPnumerator;
	public Button FrontAttackBtn;
	public CommandBtnObj FrontAttackBtnGroup;
	public Text FrontAttackBtnDescription;
	public Text FrontAttackBtnSublabel;
	public Button FrontSkillBtn;
	public CommandBtnObj FrontSkillBtnGroup;
	public Text FrontSkillBtnDescription;
	public Button RearAttackBtn;
	public CommandBtnObj RearAttackBtnGroup;
	public Text RearAttackBtnDesciption;
	public Text RearAttackBtnSubLabel;
	public Button RearAttackSiegeBtn;
	public CommandBtnObj RearSiegeAttackBtnGroup;
	public Text RearSiegeAttackDescription;
	public Text RearSiegeAttackSubLabel;
	public Button RearSkillBtn;
	public CommandBtnObj RearSkillBtnGroup;
	public Text RearSkillBtnDescription;
	public Button RearSiegeSkillBtn;
	public CommandBtnObj RearSiegeSkillBtnGroup;
	public Text RearSiegeSkillBtnDescription;
	public Button SkillListCloseBtn;
	public Button SkillStart;
	public CommandBtnObj SkillStartBtnGroup;
	public Text SkillStartDescription;
	public Button SkillClose;
	// ここから必殺ボタンオブジェクト
	public Button FrontArtBtn;
	public CommandBtnObj FrontArtBtnGroup;
	public Text FrontArtBtnDescription;
	public Button RearArtBtn;
	public CommandBtnObj RearArtBtnGroup;
	public Text RearArtBtnDescription;
	public Button ArtStartBtn;
	public Text ArtStartBtnDescription;
	public CommandBtnObj ArtStartBtnGroup;
	public Button ArtListLeftBtn;
	public Button ArtListRightBtn;
	public Button ArtListCloseBtn;
	// ここから入れ替えボタンオブジェクト
	public Button FrontDeckChangeBtn;
	public CommandBtnObj FrontDeckChangeBtnGroup;
	public Text FrontDeckChangeBtnDescription;
	public Button RearDeckChangeBtn;
	public CommandBtnObj RearDeckChangeBtnGroup;
	public Text RearDeckChangeBtnDescription;
	public Button MiniDeckChangeBtn;
	public CommandBtnObj MiniDeckChangeBtnGroup;
	public Text MiniDeckChangeBtnDescription;
	// ここから通常ボタンオブジェクトメ
	private GameObject playerCharacter;
	public Button HomeButton;
	public Button ChatBtn;
	public Button LogBtn;
  public Button NotifyBtn;
  public Button ReloadBtnOld;
  public Button ReloadBtn;
  public Button PartyGuildNameBtn;
  public Button EnemyGuildNameBtn;
  public Button ArtClose;

	public GvcAttackActions AttackManager;
	public GvcSkillAction skillManager;
	public GvcArtAction ArtManager;
	public GvcDeckChange DeckChangeManager;
	public GvcMain MainInstance;
	/// <summary>
	/// Found by name in Start. It is the source of server JSON (ContextData) and the receiver for
	/// reload, HP recovery, deck change and notify requests.
	/// </summary>
	private GvcJsonHolder connector;

	// 3/12 グローバル変数置き場 ここから
	public long starttime;
	/// <summary>
	/// Upper bound, in seconds left before starttime, of the window in which battleTimer sets
	/// IsBattleTime to false.
	/// </summary>
	public int BattleWaitTime;
	/// <summary>
	/// Seconds left on the pre-battle countdown at or below which allTimerManager makes enemies
	/// appear.
	/// </summary>
	public int BattleEnemyAppearTime;
	public bool IsBattleTime;
	public bool IsArtBtnDisabled;
	private Text allyGuildName;
	private Text enemyNameText;
	private Text stageClassText;
	private Text stageNameText;
	/// <summary>
	/// Last member count written by SetBattleMemberCount. It starts at 0, so a first call with 0
	/// leaves the label text as it was.
	/// </summary>
	private int now_member;
	// ここまで

	// 相手のArt発動ボタンのオブジェクト
	public Button EnemyArtOnBtn;
	public Button EnemyArtReadyBtn;
	// 連撃数のテキストオブジェクト
	private Text leftComboCount;
	private Text leftComboLabel;
	/// <summary>
	/// Compared with the incoming count in SetCombo. The method only assigns a local copy, so this
	/// field keeps its initial null.
	/// </summary>
	private string leftCombo;
  public GameObject ComboFailure;

  // ボタンのマテリアルです
  public Material BtnSilver;
  public Material BtnGrayout;
  /// <summary>
  /// Copied in btnSet from the BtnSilver and BtnGrayout fields of the GvcUIBtnObjects on
  /// "UI_root_Canvas", then handed to every CommandBtnObj.
  /// </summary>
  private Material btnSilver;
  private Material btnGrayout;

  public GameObject StatusScreen;
  private GameObject rightStatus;
  public GameObject LeftStatus;
  public GameObject LeftBackStatus;
  public Button StatusTouchScreen;

  // エラーポップアップですメ
  public Button ErrorClose;
  public GameObject ErrorPopup;
  private Text errorText;

  //追加エラーポップアップのDialogMediator（クソ）
  private DialogMediator dialogMediator;

  // メッセージ表示ですメ
  public GameObject MessagePopup;
  private Text messageText;

  public Button HPRefillBtn;
  public Button ChangeVanguardBtn;
  public GameObject ChangeVanguardPanel;

  public Button LogAndChatBtn;
    public Button StatusBtn;
  /// <summary>
  /// Unix epoch in UTC. The timers subtract it from Timecop.UtcNow to get the current time in whole
  /// seconds.
  /// </summary>
  public System.DateTime EpochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
  /// <summary>
  /// Deck-change deadline as Unix milliseconds, read by deckChangeTimer.
  /// </summary>
  public long Deck_change;
  /* ゲームオブジェクト再設計 17/05/17 */
  // 大砲ボタン
  public Button CannonBtn;
  public Button ChatTab;
  public Button LogTab;
  
  // 処理速度上から順(応急処置)
  // 画面左側エリア
  public GameObject UtilArea;
  // 画面右側エリア
  public GameObject BottomArea;
  // ポップアップ全部
  public GameObject SkillPop;
  public GameObject ArtPop;
  public GvcPenaltyPopup PenaltyPopup;
  /// <summary>
  /// Last time_limit read from the "general" JSON object. battleTimer falls back to it when that
  /// object is missing, so the clock keeps counting.
  /// </summary>
  private long prevTimeLimit;


  // ギルドメンバー数表示ですメ
  public Text TextMemberDeno;
  public GameObject CountMemberLabel;
  public Text TextMemberNume;
  public Text TextExpressLabel;
  public Text TextHpDenominator;
  public Text TextSpDenominator;
  public GameObject HpGauge;
  public GameObject SpGauge;
  public GameObject BossStatus;
  public Text BossAtkEffect;
  public Text BossDefEffect;

  /// <summary>
  /// Delay, in seconds, before BtnEnable turns the command buttons back on after BtnDisable.
  /// </summary>
  private float waitingTime = 3.0f;
  public float WaitingTime
  {
    get{ return waitingTime; }
    set{ waitingTime = value; }
  }

  public string EnemySerif = string.Empty;

  // 初期化するよ
  void Start()
  {
    // Runs first, so both canvas scalers match the screen before any UI is located or laid out.
    ajastForAspectRatio();
    connector = GameObject.Find ("JsonDataHolder").GetComponent<GvcJsonHolder> ();
    MainInstance = GameObject.Find ("GameManager").GetComponent<GvcMain> ();
    AttackManager = GetComponent<GvcAttackActions>();
    skillManager = GetComponent<GvcSkillAction>();
    ArtManager = GetComponent<GvcArtAction>();
    DeckChangeManager = GetComponent<GvcDeckChange>();
    battleTimeCount = GameObject.Find ("BattleTimer").GetComponent<Text>();
    // The five card objects in display order. The card click handlers below are wired to the same
    // objects one by one.
    CardDelegateParam = new GameObject[] { Card1, Card2, Card3, Card4, Card5 };
    StatusScreen = GameObject.Find("StatusScreenWrapper");
    LeftStatus = StatusScreen.transform.FindChild("LeftStatus").gameObject;
    rightStatus = (StatusScreen.transform.FindChild("RightStatus")).gameObject;
    allyGuildName = GameObject.Find ("PartyNameText").GetComponent<Text> ();
    enemyNameText = GameObject.Find ("EnemyNameText").GetComponent<Text> ();
    stageClassText = GameObject.Find ("StageClassText").GetComponent<Text> ();
    stageNameText = GameObject.Find ("StageNameText").GetComponent<Text> ();
    HPnumerator = GameObject.Find( "HpNumerator" ).GetComponent<Text> ();
    SPnumerator = GameObject.Find( "SpNumerator" ).GetComponent<Text>();
    // Called after the HP/SP text lookups and before btnSet and setEventDelegate, which bind
    // AttackManager's push handlers.
    AttackManager.Initialize();
    leftComboCount = GameObject.Find ("ComboLeftCount").GetComponent<Text> ();
    leftComboLabel = GameObject.Find ("ComboLeftLabel_1").GetComponent<Text> ();
    comboChance = GameObject.Find ("ComboChanceBadge");
    errorText = ErrorPopup.transform.FindChild("ErrorText").GetComponent<Text>();
    TextMemberDeno = GameObject.Find ("MemberDeno").GetComponent<Text> ();
    CountMemberLabel = GameObject.Find ("CountMemberLabel");
    TextMemberNume = GameObject.Find ("MemberNume").GetComponent<Text> ();
    TextExpressLabel = GameObject.Find ("ExpressLabel").GetComponent<Text> ();
    TextHpDenominator = GameObject.Find ("HpDenominator").GetComponent<Text> ();
    TextSpDenominator = GameObject.Find ("SpDenominator").GetComponent<Text> ();
    HpGauge = GameObject.Find("HpGauge");
    SpGauge = GameObject.Find("SpGauge");
    /* ゲームオブジェクト再設計 17/05/17 */
    btnSet();
		setEventDelegate ();
	}

	// 処理ないです

	void Update ()
	{
	}

  void Awake()
  {
    dialogMediator = gameObject.GetComponent<DialogMediator>();
  }

  // 画像ワイド調整機能
  void ajastForAspectRatio()
  {
    int width = Screen.width;
    int height = Screen.height;
    float aspectRatio;

    CanvasScaler ui_root_canvas_rescaler = GameObject.Find("UI_root_Canvas").GetComponent<CanvasScaler>();
    CanvasScaler over_ui_canvas_rescaler = GameObject.Find("OverUICanvas").GetComponent<CanvasScaler>();

    aspectRatio = (float)height / (float)width;
    if(aspectRatio > 1.30f && aspectRatio < 1.4f){
      ui_root_canvas_rescaler.matchWidthOrHeight = 0.79f;
      over_ui_canvas_rescaler.matchWidthOrHeight = 0.74f;
    }else if(aspectRatio >= 1.5f && aspectRatio < 1.6f){
      ui_root_canvas_rescaler.matchWidthOrHeight = 0.39f;
      over_ui_canvas_rescaler.matchWidthOrHeight = 0.35f;
      RectTransform leftblackbar = GameObject.Find("Black_Bg_Left").GetComponent<RectTransform>();
      RectTransform rightblackbar = GameObject.Find("Black_Bg_Right").GetComponent<RectTransform>();
      leftblackbar.localPosition = new Vector3(547.0f,0.0f,0.0f);
      rightblackbar.localPosition = new Vector3(-547.0f,0.0f,0.0f);

    }else if(aspectRatio < 1.6f){
      ui_root_canvas_rescaler.matchWidthOrHeight = 1.0f;
      over_ui_canvas_rescaler.matchWidthOrHeight = 1.0f;
    }else{
      ui_root_canvas_rescaler.matchWidthOrHeight = 0.0f;
      over_ui_canvas_rescaler.matchWidthOrHeight = 0.0f;
    }
  }

	// 各ボタンに処理を仕込むよ
	private void setEventDelegate() {
		/* 通常攻撃発射関係 */
    FrontAttackBtnGroup.Btn.onClick.AddListener(AttackManager.FrontAttackPush);
		RearAttackBtnGroup.Btn.onClick.AddListener(AttackManager.RearAttackPush);
		// The siege attack button shares the normal rear attack handler.
		RearSiegeAttackBtnGroup.Btn.onClick.AddListener (AttackManager.RearAttackPush);
		/* スキル発射関係 */
    FrontSkillBtnGroup.Btn.onClick.AddListener(skillManager.SkillBtnPush);
		RearSkillBtnGroup.Btn.onClick.AddListener(skillManager.SkillBtnPush);
		SkillListCloseBtn.onClick.AddListener(skillManager.SkillListClosePush);
		// Each lambda reads its Card field when clicked, and hands that card's GameObject to
		// CardSelector. The button sits on the child named "CardListener".
		Card1.transform.FindChild ("CardListener").gameObject.GetComponent<Button> ().onClick.AddListener (() => { skillManager.CardSelector (Card1); });
		Card2.transform.FindChild ("CardListener").gameObject.GetComponent<Button> ().onClick.AddListener (() => { skillManager.CardSelector (Card2); });
		Card3.transform.FindChild ("CardListener").gameObject.GetComponent<Button> ().onClick.AddListener (() => { skillManager.CardSelector (Card3); });
		Card4.transform.FindChild ("CardListener").gameObject.GetComponent<Button> ().onClick.AddListener (() => { skillManager.CardSelector (Card4); });
		Card5.transform.FindChild ("CardListener").gameObject.GetComponent<Button> ().onClick.AddListener (() => { skillManager.CardSelector (Card5); });
    SkillStartBtnGroup.Btn.onClick.AddListener(skillManager.SkillStart);
		CardRefill.GetComponent<Button>().onClick.AddListener(skillManager.CardReget);
		CardRefillHalf.GetComponent<Button>().onClick.AddListener(skillManager.CardReget);
    SkillClose.onClick.AddListener(skillManager.SkillPopUpClosePush);
		/* 必殺発射関係 */
    ArtClose.onClick.AddListener(ArtManager.ArtPopUpClosePush);
    ArtListLeftBtn.onClick.AddListener(ArtManager.ArtLeft);
    ArtListRightBtn.onClick.AddListener(ArtManager.ArtRight);
    FrontArtBtnGroup.Btn.onClick.AddListener(ArtManager.ArtsPush);
    RearArtBtnGroup.Btn.onClick.AddListener(ArtManager.ArtsPush);
    ArtStartBtnGroup.Btn.onClick.AddListener(ArtManager.ArtStart);
		/* デッキ入れ替え関係 */
		FrontDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);
		RearDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);
		// All three deck-change buttons run the same SP check in deckChangePush.
		MiniDeckChangeBtnGroup.Btn.onClick.AddListener(deckChangePush);
		/* 他通常ボタン */
    HomeButton.onClick.AddListener (HomeButtonPush);
		ChatBtn.onClick.AddListener (chatOn);
		LogBtn.onClick.AddListener (logOn);
		RearSiegeSkillBtn.onClick.AddListener(skillManager.SkillBtnPush);
		NotifyBtn.onClick.AddListener (notifyToMember);
		ErrorClose.onClick.AddListener (errorClose);
		ReloadBtn.onClick.AddListener (setReload);
		ReloadBtnOld.onClick.AddListener (setReload);
    HPRefillBtn.onClick.AddListener(ownRecover);
		ChangeVanguardBtn.onClick.AddListener (changeVnaguardPanelOpen);
		// The combined log-and-chat button opens the chat panel, like ChatBtn and ChatTab.
		LogAndChatBtn.onClick.AddListener (chatOn);
		StatusBtn.onClick.AddListener (switchStatusScreen);
    LogTab.onClick.AddListener(logOn);
    ChatTab.onClick.AddListener(chatOn);
  }

  void test()
  {
    Debug.Log("test");
  }

  // 各コマンドボタンの要素を配置するよ
  private void btnSet() {
    btnSilver = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>().BtnSilver;
    btnGrayout = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>().BtnGrayout;
    FrontAttackBtnGroup = new CommandBtnObj ();
		FrontAttackBtnGroup.CreateBtnSet (FrontAttackBtn, FrontAttackBtnDescription, FrontAttackBtnSublabel, btnSilver, btnGrayout);

    RearAttackBtnGroup = new CommandBtnObj ();
		RearAttackBtnGroup.CreateBtnSet (RearAttackBtn, RearAttackBtnDesciption, RearAttackBtnSubLabel, btnSilver, btnGrayout);

    RearSiegeAttackBtnGroup = new CommandBtnObj ();
		RearSiegeAttackBtnGroup.CreateBtnSet (RearAttackSiegeBtn, RearSiegeAttackDescription, RearSiegeAttackSubLabel, btnSilver, btnGrayout);

    FrontSkillBtnGroup = new CommandBtnObj ();
		FrontSkillBtnGroup.CreateBtnSet (FrontSkillBtn, FrontSkillBtnDescription, null, btnSilver, btnGrayout);

    RearSkillBtnGroup = new CommandBtnObj ();
		RearSkillBtnGroup.CreateBtnSet (RearSkillBtn, RearSkillBtnDescription, null, btnSilver, btnGrayout);

    RearSiegeSkillBtnGroup = new CommandBtnObj ();
    RearSiegeSkillBtnGroup.CreateBtnSet(RearSiegeSkillBtn, RearSiegeSkillBtnDescription, null, btnSilver, btnGrayout);

  SkillStartBtnGroup = new CommandBtnObj ();
    SkillStartBtnGroup.CreateBtnSet(SkillStart, SkillStartDescription, null, btnSilver, btnGrayout);
    FrontArtBtnGroup = new CommandBtnObj ();
		FrontArtBtnGroup.CreateBtnSet (FrontArtBtn, FrontArtBtnDescription, null, btnSilver, btnGrayout);

    RearArtBtnGroup = new CommandBtnObj ();
		RearArtBtnGroup.CreateBtnSet (RearArtBtn, RearArtBtnDescription, null, btnSilver, btnGrayout);
    ArtStartBtnGroup = new CommandBtnObj ();
    ArtStartBtnGroup.CreateBtnSet(ArtStartBtn, ArtStartBtnDescription, null, btnSilver, btnGrayout);
    // The art list close button is wired here, not in setEventDelegate, so it has a handler even
    // though it has no CommandBtnObj group.
    ArtListCloseBtn.onClick.AddListener(ArtManager.ArtListClosePush);

    FrontDeckChangeBtnGroup = new CommandBtnObj ();
		FrontDeckChangeBtnGroup.CreateBtnSet (FrontDeckChangeBtn, FrontDeckChangeBtnDescription, null, btnSilver, btnGrayout);
    RearDeckChangeBtnGroup = new CommandBtnObj ();
		RearDeckChangeBtnGroup.CreateBtnSet (RearDeckChangeBtn, RearDeckChangeBtnDescription, null, btnSilver, btnGrayout);
    MiniDeckChangeBtnGroup = new CommandBtnObj ();
    MiniDeckChangeBtnGroup.CreateBtnSet (MiniDeckChangeBtn, MiniDeckChangeBtnDescription, null, btnSilver, btnGrayout);
  }

	// 外から引数を指定して値をいじるよ
	public void GuildNameSet (string guildName){
		allyGuildName.text = guildName;
	}
	public void EnemyNameSet (string enemyName){
		enemyNameText.text = enemyName;
	}
	public void StageInfoSet (string stageClass, string stageName){
		stageClassText.text = stageClass;
		stageNameText.text = stageName;
	}
	/// <summary>
	/// Writes the maximum member count. When it has a single digit (for example 8, which is "8" of
	/// length 1), it moves CountMemberLabel to local x = 20. Nothing moves it back for longer
	/// numbers.
	/// </summary>
	public void SetMaxMember (int member){
		TextMemberDeno.text = member.ToString();
		if (member.ToString().Length < 2) {
			CountMemberLabel.transform.localPosition = new Vector3 (20, 0, 0);
		}
	}
	/// <summary>
	/// Rewrites the label only when the count changes, so polling with the same value costs no UI
	/// update.
	/// </summary>
	public void SetBattleMemberCount (int member){
		if (now_member != member) {
			now_member = member;
			TextMemberNume.text = now_member.ToString();
		}
	}
	public void SetChatLabel (string msg){
		TextExpressLabel.text = msg;
	}
	/// <summary>
	/// The three enemy-art methods keep at most one of the On and Ready badges visible at a time.
	/// </summary>
	public void AllEnemyArtBadgeHide() {
		EnemyArtOn.SetActive (false);
		EnemyArtReady.SetActive (false);
	}
	public void EnemyArtReadyShow (){
		EnemyArtOn.SetActive (false);
		EnemyArtReady.SetActive (true);
	}
	public void EnemyArtOnShow (){
		EnemyArtOn.SetActive (true);
		EnemyArtReady.SetActive (false);
	}
	// コンボ数に応じてUIを制御よ
	public void SetCombo (string count, string side){
		Text leftCountTextField;
		string latestCount;
		if (side == "lhs") {
			leftCountTextField = leftComboCount;
			latestCount = leftCombo;
		} else {
			return;
		}
		if (latestCount == count) {
			return;
		}
		latestCount = count;
		leftCountTextField.text = latestCount.ToString();
	}
  // 連撃チャンス有無
  public void ComboChanceSet(bool is_chance)
  {
    if( is_chance && comboChance.activeSelf == false){
      comboChance.SetActive(true);
    }else if(is_chance == false && comboChance.activeSelf == true){
      comboChance.SetActive(false);
    }
  }
  public void ShowComboFailure()
  {
    StartCoroutine(iShowComboFailure(2.0f));
  }

  /// <summary>
  /// Hides the combo count, combo label and chance badge, shows ComboFailure, and fades its alpha
  /// from 1 to 0 over the given seconds. After the wait, only the count and label come back; the
  /// chance badge stays hidden until ComboChanceSet turns it on again.
  /// </summary>
  IEnumerator iShowComboFailure(float seconds = 0.0f)
  {
    this.leftComboCount.gameObject.SetActive( false );
    this.leftComboLabel.gameObject.SetActive( false );
    this.comboChance.SetActive( false );
    this.ComboFailure.SetActive( true );

    // iTween calls SetComboFailureAlpha by its name string on this GameObject each frame, so
    // renaming that method would silently stop the fade.
    iTween.ValueTo(gameObject, iTween.Hash(
      "from", 1.0f,
      "to", 0.0f,
      "time", seconds,
      "onupdate", "SetComboFailureAlpha",
      "easetype", iTween.EaseType.easeInQuint
    ));

    yield return new WaitForSeconds( seconds );

    this.ComboFailure.SetActive( false );
    this.leftComboCount.gameObject.SetActive( true );
    this.leftComboLabel.gameObject.SetActive( true );
  }
  
  /// <summary>
  /// Sets only the alpha channel of ComboFailure's Image and keeps its RGB as it is.
  /// </summary>
  public void SetComboFailureAlpha( float alpha )
  {
    Image image = this.ComboFailure.GetComponent<Image> ();
    Color color = image.color;
    color.a = alpha;
    image.color = color;
  }

    // position切り替え用UI関数じゃよ
    public void UIPositionSet(int position)
    {
        if (position == 1)
        {
      Debug.Log ("front_1");
            MainInstance.PlayerIsVangurad = true;
            RearBtns.SetActive(false);
            RearSiegeBtns.SetActive(false);
            BackIcon.SetActive(false);
            FrontBtns.SetActive(true);
            VanIcon.SetActive(true);
        }
        if (position == 2)
        {
      Debug.Log ("rear_1");
            MainInstance.PlayerIsVangurad = false;
            FrontBtns.SetActive(false);
            VanIcon.SetActive(false);
            RearBtns.SetActive(true);
            BackIcon.SetActive(true);
        }
    }

    // はじめは全部非表示
    public void SetDefaultValue()
    {
        FrontBtns.SetActive(false);
        RearBtns.SetActive(false);
        RearSiegeBtns.SetActive(false);
        VanIcon.SetActive(false);
        BackIcon.SetActive(false);
    }

  // ボタンを押したら無効にするよ
  public void BtnDisable()
  {
    FrontAttackBtnGroup.BtnDisable ();
    RearAttackBtnGroup.BtnDisable ();
    RearSiegeAttackBtnGroup.BtnDisable ();
    SkillStartBtnGroup.BtnDisable (true);
		StartCoroutine (BtnEnable ());
	}
  // 一定時間後にボタンを有効に戻すよ
  public IEnumerator BtnEnable()
  {
		yield return new WaitForSeconds(waitingTime);
	
        // ポジションが入れ替わるときは有効にしない
		if (MainInstance.IsTransitionMode || MainInstance.IsPenaltyMode) {
			yield break;
		}
    FrontAttackBtnGroup.BtnEnable ();
    RearAttackBtnGroup.BtnEnable ();
    RearSiegeAttackBtnGroup.BtnEnable ();
    SkillStartBtnGroup.BtnEnable (true);
	}

	// ステータス画面
	public void SetMaxHP() {
		if (connector.ContextData.GetObject ("status") != null) {
			TextHpDenominator.text = connector.ContextData.GetObject ("status").GetObject ("player").GetNumber ("hp_max").ToString("N0");
		}
	}

	/// <summary>
	/// Same lookup for sp_max, written with plain ToString and no separators.
	/// </summary>
	public void SetMaxSP(){
		if (connector.ContextData.GetObject ("status") != null) {
			TextSpDenominator.text = connector.ContextData.GetObject ("status").GetObject ("player").GetNumber ("sp_max").ToString();
		}
	}

	/// <summary>
	/// Tweens the HP gauge's x scale to hp over 0.5 seconds and writes hp_nume with the same "N0"
	/// grouping as the maximum.
	/// </summary>
	public void SetHP(float hp, int hp_nume){
		iTween.ScaleTo (HpGauge, new Vector3 (hp, 1, 1), 0.5f);
		HPnumerator.text = hp_nume.ToString("N0");
	}

	public void SetSP(float sp, int sp_nume){
		iTween.ScaleTo (SpGauge, new Vector3 (sp, 1, 1), 0.5f);
    SPnumerator.text = sp_nume.ToString();
	}

	// ゲージ状況に応じてHP回復切り替え
  public void DispHpRecover(bool isVanguard)
  {
    HpRefill.SetActive (true);
    skillManager.SkillListCloseExe ();
    skillManager.SkillPopUpClose ();
    ArtManager.ArtPopUpClose ();
    ArtManager.ArtListCloseExe ();
    if (isVanguard) {
      FrontBtns.SetActive (false);
    } else {
      RearBtns.SetActive (false);
    }
  }

  /// <summary>
  /// Reverses DispHpRecover's visibility change by hiding the refill view and showing the row for
  /// the given position. The closed popups stay closed.
  /// </summary>
  public void HideHpRecover(bool isVanguard)
  {
    HpRefill.SetActive (false);
    if (isVanguard) {
			Debug.Log ("front_2");
      FrontBtns.SetActive (true);
    } else {
			Debug.Log ("rear_22");
      RearBtns.SetActive (true);
    }
	}

	/* ストップウォッチ処理 ここから */
	public string FormatTime( int seconds )
	{
		int min = (int)Mathf.Floor( seconds / 60 );
		int sec = (int)Mathf.Floor( seconds % 60 );
		string timeText = string.Format( "{0:0}:{1:00}", min, sec );
		
		return timeText;
	}

	// 開始時刻、経過時刻を取得して、その差分を計算している
	// 取得は秒単位
  public void StartTimer()
  {
    // Calls allTimerManager by name after 1 second and then every 1 second. Nothing in this class
    // cancels it.
    InvokeRepeating( "allTimerManager" , 1, 1 );
  }

	/// <summary>
	/// The per-second tick. It updates the battle clock and IsBattleTime, advances art timers, then
	/// checks the pre-battle countdown. Enemies appear once, when the countdown is above 0 and at
	/// or below BattleEnemyAppearTime, and IsEnemyAppeared blocks any repeat. A tick that finds the
	/// countdown already at 0 does not make them appear.
	/// </summary>
	void allTimerManager()
	{
		battleTimer();
		ArtManager.ArtTimerManager();
		long preTime = preTimer();
		// 敵出現時刻になったら敵を登場させる
		if (!MainInstance.IsEnemyAppeared && preTime > 0 && preTime <= BattleEnemyAppearTime) {
			MainInstance.EnemyManager.EnemiesAppear();
			MainInstance.IsEnemyAppeared = true;
		}
	}

	/// <summary>
	/// Returns the seconds left in battle, clamped at 0, and shows them as m:ss. time_limit is Unix
	/// milliseconds: with 1,000,090,000 ms and a current time of 1,000,000 s, 1,000,090 − 1,000,000
	/// = 90 is shown as "1:30".
	/// </summary>
	public long battleTimer()
	{
		long ServerTime;
		long DifferenceTime = 0;
		System.DateTime NowTime = Timecop.UtcNow;
		if (connector.ContextData.GetObject("general") != null) {
			DifferenceTime = (long)connector.ContextData.GetObject ("general").GetNumber ("time_limit");
			prevTimeLimit = DifferenceTime;
		} else {
			DifferenceTime = prevTimeLimit;
		}
		ServerTime = (long)(NowTime - EpochStart).TotalSeconds;
		long leftTime = ( ( DifferenceTime / 1000 ) - ServerTime) < 0 ? 0 : ( DifferenceTime / 1000 ) - ServerTime;

		string leftTimeString = this.FormatTime( ( int )leftTime );

		battleTimeCount.text = leftTimeString;

        // IsBattleTime is false only while the pre-battle countdown is above BattleEnemyAppearTime
        // and at most BattleWaitTime. With 10 and 60, a countdown of 30 gives false, while 5, 0 or
        // 61 give true.
        if (preTimer() > BattleEnemyAppearTime && preTimer() <= BattleWaitTime)
        {
            IsBattleTime = false;
        }
        else
        {
            IsBattleTime = true;
        }

        return leftTime;
	}

	/// <summary>
	/// Seconds left until Deck_change, clamped at 0. It uses the same millisecond-to-second
	/// conversion as battleTimer.
	/// </summary>
	public long deckChangeTimer()
	{
        long ServerTime;
		long deckChangeTime;

		System.DateTime NowTime = Timecop.UtcNow;
		ServerTime = (long)(NowTime - EpochStart).TotalSeconds;
		deckChangeTime = ( Deck_change / 1000 - ServerTime) < 0 ? 0 : Deck_change / 1000 - ServerTime;

		string deckChangeTimeString = this.FormatTime( ( int )deckChangeTime);

        return deckChangeTime;
	}

	/// <summary>
	/// Seconds left until starttime, clamped at 0. Both battleTimer and allTimerManager read it.
	/// </summary>
	public long preTimer()
	{
        long ServerTime;
        long preTime;

        System.DateTime NowTime = Timecop.UtcNow;
        ServerTime = (long)(NowTime - EpochStart).TotalSeconds;
        preTime = (starttime / 1000 - ServerTime) < 0 ? 0 : starttime / 1000 - ServerTime;

        string preTimeString = this.FormatTime((int)preTime);
    
        return preTime;
    }

  //プレイヤーのボタン情報をセットなのじゃ
  public void BtnBind(int player_num, double uid)
  {
    if (player_num < 6)
    {
      playerCharacter = GameObject.Find ("lhs_" + player_num.ToString () + "/" + uid.ToString ());
    } else {
      playerCharacter = GameObject.Find ("lhs_back_other").transform.FindChild ("back_other").transform.gameObject;
    }
  }

// ここから通常ボタン処理
	private void HomeButtonPush()
	{
		Gemini.SoundManager.Instance.PlaySE( Gemini.SoundMapper.Solve( "SE_TAP_04" ) );
		WebviewController.SetVisitSceduleUrl( GlobalDefine.CreateConnectionUrl("mypage") );
		Application.LoadLevel( GlobalDefine.ESceneNames.Webview.ToString() );
	}

  /// <summary>
  /// chatOn and logOn are mutually exclusive: each shows its own panel and hides the other.
  /// </summary>
  private void chatOn()
  {
		Gemini.SoundManager.Instance.PlaySE( Gemini.SoundMapper.Solve( "SE_TAP_04" ) );
    ChatPanel.SetActive (true);
    LogPanel.SetActive (false);
  }

  private void logOn()
  {
		Gemini.SoundManager.Instance.PlaySE( Gemini.SoundMapper.Solve( "SE_TAP_04" ) );
    LogPanel.SetActive (true);
    ChatPanel.SetActive (false);
  }

  private void omikujiOn()
  {
		Gemini.SoundManager.Instance.PlaySE( Gemini.SoundMapper.Solve( "SE_TAP_04" ) );
    GetComponent<OmikujiManager>().OmikujiEnable();
  }

  /// <summary>
  /// Toggles the status screen from its own active flag, so consecutive presses alternate between
  /// showing and hiding it.
  /// </summary>
  private void switchStatusScreen(){
    if( StatusScreen.activeSelf == false )
    {
      StatusScreen.SetActive(true);
    }else{
      StatusScreen.SetActive(false);
    }
	}

  /// <summary>
  /// A deck change needs at least 40 SP: with Sp 40 the request goes to connector, and with Sp 39
  /// an error popup opens instead.
  /// </summary>
  private void deckChangePush()
  {
		if(40 <= MainInstance.Sp){
			connector.DeckChangePopupReceiver();
		}else{
			ErrorPopUpOpen("SPが不足しています。");
		}
  }

    public void RightStatusHide()
    {
        rightStatus.SetActive(false);
    }

    public void RightStatusShow()
    {
        rightStatus.SetActive(true);
    }

    /// <summary>
    /// Lays out the five left-side status panels for the player's position. The back status panel
    /// is hidden for a vanguard and shown for a rear player, each with its own fixed coordinates.
    /// </summary>
    public void SwitchStatusPosition( bool isVanguard)
    {
        if (isVanguard)
        {
            LeftStatus.transform.FindChild("Lhs1Status").transform.localPosition = new Vector3(260, -70, 0);
            LeftStatus.transform.FindChild("Lhs2Status").transform.localPosition = new Vector3(220, -186, 0);
            LeftStatus.transform.FindChild("Lhs3Status").transform.localPosition = new Vector3(200, 37, 0);
            LeftStatus.transform.FindChild("Lhs4Status").transform.localPosition = new Vector3(120, -125, 0);
            LeftStatus.transform.FindChild("Lhs5Status").transform.localPosition = new Vector3(110, -17, 0);
            LeftStatus.transform.FindChild("LhsBackStatus").gameObject.SetActive(false);
        }
        else
        {
						LeftStatus.transform.FindChild("Lhs1Status").transform.localPosition = new Vector3(300, -55, 0);
						LeftStatus.transform.FindChild("Lhs2Status").transform.localPosition = new Vector3(260, -140, 0);
						LeftStatus.transform.FindChild("Lhs3Status").transform.localPosition = new Vector3(276, 47, 0);
						LeftStatus.transform.FindChild("Lhs4Status").transform.localPosition = new Vector3(135, -200, 0);
						LeftStatus.transform.FindChild("Lhs5Status").transform.localPosition = new Vector3(135, 90, 0);
            LeftStatus.transform.FindChild("LhsBackStatus").gameObject.SetActive(true);
        }
    }

  public void EnableNotifyButton()
  {
    NotifyBtn.gameObject.SetActive( true );
  }

  public void DisableNotifyButton()
  {
    NotifyBtn.gameObject.SetActive ( false );
  }

  /// <summary>
  /// Hides the notify button before sending the request, so it can't be pressed again until
  /// EnableNotifyButton is called.
  /// </summary>
  private void notifyToMember()
  {
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
    DisableNotifyButton ();
    connector.NotifyToMemberReceiver ();
  }

  /* popup close button */
  private void errorClose()
  {
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
    ErrorPopup.SetActive (false);
  }

  // meesage open function
  public void ErrorPopUpOpen(string error)
	{
		System.Action OpenAction = delegate()
		{
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
			errorText.text = StringUtil.HtmlToNative(StringUtil.StripJsonMetaChars(error));
			ErrorPopup.SetActive(true);
		};

		System.Action CloseAction = delegate()
		{
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
			ErrorPopup.SetActive(false);
		};

		dialogMediator.ShowDialog("error", OpenAction, CloseAction, true, 3.0f);
	}


  // MessageOpen(string message, float adjustY = 0f)
  // 第一引数に表示させる文、第二引数にtransformのＹ座標ずらす用の値を指定する
  // adjustYを指定するとその値だけずれて表示される。
  public void MessageOpen(string message, float adjustY = 0f)
  {
    Vector3 currentPosition = MessagePopup.transform.localPosition;
    if (adjustY != 0f)
    {
     MessagePopup.transform.localPosition = new Vector3(currentPosition.x,currentPosition.y + adjustY);
    }
    messageText = MessagePopup.transform.FindChild("MessageText").gameObject.GetComponent<Text>();
    messageText.text = message;
    MessagePopup.SetActive(true);
    StartCoroutine(MessageClose(currentPosition.y));
  }

  /* ストーリー表示機能 ここから */
  public void PositionChangeMessage(string message)
  {
		// Shows the message 100 units higher and hides the skill popup, the art popup and the
		// grey-out overlay.
		MessageOpen(message, 100f);
    SkillPop.SetActive(false);
    ArtPop.SetActive(false);
    GreyOutObject.SetActive(false);
  }

  /// <summary>
  /// After 2 seconds, it clears MainInstance.IsAnimation, hides the popup and moves it back to
  /// baseY. The x stays, and z becomes 0 because the two-argument Vector3 constructor is used.
  /// </summary>
  private IEnumerator MessageClose(float baseY = 0f)
  {
    yield return new WaitForSeconds(2.0f);
      MainInstance.IsAnimation = false;
        MessagePopup.SetActive(false);
    
    // When the popup is already at the original y, the restore is skipped.
    if ( MessagePopup.transform.localPosition.y != baseY )
    {
      Vector3 pos = MessagePopup.transform.localPosition;
      MessagePopup.transform.localPosition = new Vector3( pos.x, baseY );
    }
  }

  // リロードモード切り替え用
  private void setReload()
  {
    ReloadBtn.interactable = false;
    StartCoroutine (BtnEnable ());
		connector.ForceReload (); // リロード機能って変数がないと動かないよ！
		StartCoroutine (canReload ());
	}

  private IEnumerator canReload()
  {
		yield return new WaitForSeconds (connector.updateDelay);
		ReloadBtn.interactable = true;
  }
  private void ownRecover()
  {
		connector.HPrecoverReceiver ();
	}

	private void changeVnaguardPanelOpen()
	{
		ChangeVanguardPanel.SetActive (true);
		GetComponent<GvcChangeVanguard> ().PullList ();
	}

	/* 16/12/27 追加部分 */
	public void DisableAllButtons()
	{
    this.HomeButton.enabled = false;
    this.NotifyBtn.enabled = false;
    this.DisableActionButtons();
    this.ReloadBtn.enabled = false;
    this.ChangeVanguardBtn.enabled = false;
    this.LogAndChatBtn.enabled = false;
    this.StatusBtn.enabled = false;
	}
	/// <summary>
	/// Turns the same Button components back on and calls EnableActionButtons.
	/// </summary>
	public void EnableAllButtons()
	{
    this.HomeButton.enabled = true;
    this.NotifyBtn.enabled = true;
    this.EnableActionButtons();
    this.ReloadBtn.enabled = true;
    this.ChangeVanguardBtn.enabled = true;
    this.LogAndChatBtn.enabled = true;
    this.StatusBtn.enabled = true;
}

  /// <summary>
  /// Stops ArtManager's art button updates and disables all seven command groups, including both
  /// art groups.
  /// </summary>
  public void DisableActionButtons()
  {
    ArtManager.IsStopArtButtonUpdate = true;
    FrontAttackBtnGroup.BtnDisable();
    FrontSkillBtnGroup.BtnDisable();
    FrontArtBtnGroup.BtnDisable();
    RearAttackBtnGroup.BtnDisable();
    RearSkillBtnGroup.BtnDisable();
    RearArtBtnGroup.BtnDisable();
    SkillStartBtnGroup.BtnDisable();
  }

  /// <summary>
  /// Resumes ArtManager's art button updates and re-enables five groups: front and rear attack,
  /// front and rear skill, and skill start. The two art groups are not re-enabled here.
  /// </summary>
  public void EnableActionButtons()
  {
    ArtManager.IsStopArtButtonUpdate = false;
    FrontAttackBtnGroup.BtnEnable();
    FrontSkillBtnGroup.BtnEnable();
    RearAttackBtnGroup.BtnEnable();
    RearSkillBtnGroup.BtnEnable();
    SkillStartBtnGroup.BtnEnable();
  }
}
