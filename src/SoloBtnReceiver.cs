/*
 * Drives the solo battle screen's buttons, popups, gauges and card slots, and passes each player
 * action to the shared JSON holder (SoloConnector / jsonHolder), which does the actual battle
 * requests. Start finds scene objects by name, builds the three command button groups and wires
 * every click handler, so other methods assume Start has run. Button availability is shared state
 * switched from several places: Update locks the command buttons while the battle status is 1 or
 * 2, the skill and retreat popups grey out and disable the menu, and coroutines turn buttons back
 * on after timed waits. A card tap fills the shared SkillParam, and SkillStart later spends SP
 * using that same SkillParam. Other components push HP, SP, combo, experience-rate and
 * recovery-dialog state in through the public setters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using Aries.Common;
using Gemini;

/// <summary>
/// Awake reads SoloDialogMediator from this object, and this attribute makes Unity add that
/// component, so ErrorPopUpOpen can rely on it.
/// </summary>
[RequireComponent(typeof(SoloDialogMediator))]
public class SoloBtnReceiver : MonoBehaviour 
{
	/// <summary>
	/// Set to the selected card's data id only when SkillStart has enough SP to fire the skill.
	/// </summary>
	public string UsedCardDataId;

	protected SoloJsonHolder jsonHolder;
	private System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc) ;
	/// <summary>
	/// Seconds that disableButtons keeps the attack and skill-start buttons off; WaitingTime reads
	/// and writes it.
	/// </summary>
	private float waitingTime = 3f;
	public GameObject RearSiegeBtns;
	public GameObject FrontBtns;
	public GameObject RearBtns;
	public GameObject VanIcon;
	public GameObject CardRefill;
	public GameObject SkillListClose;
	public GameObject DeadUIWrapper;
	public GameObject HpRefill;
	public GameObject HpRefillDead;
	public UIButton StatusTouchScreen;
	public UIButton RetreatBtn;
	public UIButton SpRecoverBtn;
	public UIButton SpRecoverOpenBtn;
	public UIButton SpRecoverCloseBtn;
	public GameObject SpRecoverNothing;
	public UIButton BattleLogBtn;
	public GameObject BattleLogArea;
	public UIButton ReloadBtn;
	public UIButton SkipBtn;
	private GameObject gvgOpen;
	private GameObject expWrapper;
	private UISprite expNum;
	private UISprite expText;
	
	/// <summary>
	/// Created in btnInitialize from the four public attack widgets below, so the group exists only
	/// after Start has run.
	/// </summary>
	SoloCommandBtn FrontAttackBtnGroup;
	public UIButton FrontAttackBtn;
	public UILabel FrontAttackBtnDescription;
	public UILabel FrontAttackBtnSublabel;
	public UISprite FrontAttackBtnIcon;
	
	SoloCommandBtn FrontSkillBtnGroup;
	public UIButton FrontSkillBtn;
	public UILabel FrontSkillBtnDescription;
	public UISprite FrontSkillBtnIcon;

	/// <summary>
	/// Although public, Start replaces this with a new group in btnInitialize, so any value set in
	/// the inspector is discarded.
	/// </summary>
	public SoloCommandBtn SkillStartBtnGroup;
	public UIButton SkillStartBtn;
	public UILabel SkillStartBtnDescription;
	public UISprite SkillStartIcon;

	public UIButton SkillListCloseBtn;
	public UIButton RetreatCloseBtn;
	public UIButton RetreatConfirmBtn;
	public UIButton HPRefillBtn;
	public UIButton HPrefillDeadBtn;
	public UIButton HomeBtn;

	public GameObject Card1;
	public GameObject Card2;
	public GameObject Card3;
	public GameObject Card4;
	public GameObject Card5;
	/// <summary>
	/// Rebuilt in Start from Card1..Card5, so index i is slot i+1; cardButtonOnAfterWaiting pairs
	/// it with CardCovers by index.
	/// </summary>
	public GameObject[] CardDelegateParam;

	/// <summary>
	/// Each entry is the UIButton on the "card_core" child of the matching slot in
	/// CardDelegateParam.
	/// </summary>
	private UIButton[] CardBtns;

	/// <summary>
	/// Cover sprites whose fillAmount shows the remaining lock time; the cover coroutine indexes
	/// this, CardDelegateParam and CardBtns together, so all three need the same length of five.
	/// </summary>
	public UISprite[] CardCovers;
	/// <summary>
	/// True only while cardButtonOnAfterWaiting is counting down a positive wait.
	/// </summary>
	public bool IsCoveringCard;

	/// <summary>
	/// Keeps the running cover coroutine so ButtonOnInSkill can stop it before starting a new one.
	/// </summary>
	private IEnumerator coroutinCardButtonOn;

	public GameObject SampleObj;

	public GameObject ErrorPopup;


	private GameObject playerCharacter;

	private Boomlagoon.JSON.JSONObject statusData;
	public SoloJsonHolder SoloConnector;

	public UIWidget MiddleBtns;
	public GameObject CList;

	/// <summary>
	/// Filled by CardSelector from the tapped card and read by SkillStart, so it always describes
	/// the last card opened.
	/// </summary>
	public SkillParamHolder SkillParam;
	public ArtParamHolder ArtParam;

	/// <summary>
	/// Copied from SkillParam.Attribute each time SkillStart runs, even when SP is too low.
	/// </summary>
	public int SkillAttr = 1;

	public GameObject PopUp;
	public GameObject SkillPopUp;
	public UIButton SkillClose;
	public GameObject CutinCore;
	public GameObject _arts_list_wrapper;
	public GameObject RetreatPopUp;
	private GameObject StatusScreen;
	public GameObject SpRecoverPopup;

	public GameObject GreyOutObject;

	private UILabel errorText;
	public UIButton ErrorClose;


	private UILabel HPnumerator;
	private UILabel SPnumerator;
	private UILabel leftComboCount;
	/// <summary>
	/// Last combo count shown, so SetCombo rewrites the label only on change.
	/// </summary>
	private int leftCombo;
	private GameObject comboChance;
	public UIWidget MessagePopup;

	private UIProgressBar spGauge;
	private UIProgressBar hpGauge;

	private UILabel message_text;

	private UILabel battleTimeCount;

	private bool art_prepare;

	private Vector3 top_left;
	private Vector3 top_right;
	private Vector3 bottom_left;

	private Vector3 bottom_right;

	public SoloMain main_instance;

	private SoloOmikujiManager solo_omikuji_manager;

	private SoloDialogMediator dialogMediator;

	public GameObject tapGuard;

	// Use this for initialization
	void Start () 
	{
		// SoloConnector and jsonHolder below both read the SoloJsonHolder on "JsonDataHolder".
		SoloConnector = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();

		CardDelegateParam = new GameObject[]{Card1,Card2,Card3,Card4,Card5};
		CardBtns = new UIButton[CardDelegateParam.Length];

		for(int i = 0;i < CardDelegateParam.Length;i++)
		{
			// Expects each card slot to have a "card_core" child carrying a UIButton; a slot
			// without one throws here and stops the rest of Start.
			CardBtns[i] = CardDelegateParam[i].transform.FindChild("card_core").gameObject.GetComponent<UIButton>();
		}

		PopUp = GameObject.Find("popup");
		SkillPopUp = PopUp.transform.FindChild("skill_des_popup").gameObject;

		// The skill, retreat and SP popups start hidden so only the front command row is visible
		// at first.
		FrontBtns.SetActive(true);
		StatusScreen = GameObject.Find("status_screen");
		SkillPopUp.SetActive(false);
		RetreatPopUp.SetActive(false);
		SpRecoverPopup.SetActive(false);

		

		EventDelegate.Add(ReloadBtn.onClick,this.setReload);
		EventDelegate.Add(SkipBtn.onClick,this.SkipResult);
		EventDelegate.Add(RetreatBtn.onClick,this.Retreat);
		EventDelegate.Add(SpRecoverOpenBtn.onClick,this.SpRecoverOpen);
		EventDelegate.Add(BattleLogBtn.onClick,this.BattleLogOpen);
		EventDelegate.Add(SpRecoverBtn.onClick,this.SpRecoverExecute);
		EventDelegate.Add(SpRecoverCloseBtn.onClick,this.SpRecoverClose);
		EventDelegate.Add(RetreatCloseBtn.onClick,this.RetreatClose);
		EventDelegate.Add(RetreatConfirmBtn.onClick,this.RetreatConfirm);
		EventDelegate.Add(SkillClose.onClick,this.SkillPopUpClose);
		EventDelegate.Add(HomeBtn.onClick,this.HomeButtonPush);
		// Must come before the next wiring lines, which read the Btn of groups that btnInitialize
		// creates.
		btnInitialize();
		EventDelegate.Add(SkillStartBtnGroup.Btn.onClick,this.SkillStart);

		EventDelegate.Add(FrontAttackBtnGroup.Btn.onClick, this.FrontAttackPush);
		EventDelegate.Add(FrontSkillBtnGroup.Btn.onClick,this.SkillBtnPush);
		EventDelegate.Add(SkillListCloseBtn.onClick,this.SkillListClosePush);
		EventDelegate.Add(StatusTouchScreen.onClick,this.switchStatusScreen);
		EventDelegate.Add(HPRefillBtn.onClick,this.ownRecover);
		EventDelegate.Add(ErrorClose.onClick,this.errorClose);
		EventDelegate.Add(CardRefill.GetComponent<UIButton>().onClick,this.cardReget);

		HPnumerator = GameObject.Find("hp_numerator").GetComponent<UILabel>();
		SPnumerator = GameObject.Find("sp_numerator").GetComponent<UILabel>();

		// Binds each slot's button to CardSelector with the matching CardN field as its argument.
		cardDelegate(Card1,CardBtns[0],0);
		cardDelegate(Card2,CardBtns[1],1);
		cardDelegate(Card3,CardBtns[2],2);
		cardDelegate(Card4,CardBtns[3],3);
		cardDelegate(Card5,CardBtns[4],4);

		/// Meter drawing
		battleTimeCount = GameObject.Find("battle_timer").GetComponent<UILabel>();
		hpGauge = GameObject.Find("hp_gauge_wrapper").GetComponent<UIProgressBar>();
		spGauge = GameObject.Find("sp_gauge_wrapper").GetComponent<UIProgressBar>();

		/// Text
		errorText = ErrorPopup.transform.FindChild("error_text").GetComponent<UILabel>();
		leftComboCount = GameObject.Find("combo_left_count").GetComponent<UILabel>();
		comboChance = GameObject.Find("combo_chance_badge");


		solo_omikuji_manager = GameObject.Find("UIManager").GetComponent<SoloOmikujiManager>();

		// Toggles the status screen once, so its starting visibility is the opposite of how it is
		// placed in the scene.
		switchStatusScreen();

		jsonHolder = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();

		gvgOpen = GameObject.Find("gvg_open");
		expWrapper = GameObject.Find("exp_wrapper");
		expNum = GameObject.Find("exp_num").GetComponent<UISprite>();
		expText = GameObject.Find("exp_txt").GetComponent<UISprite>();

		// The GvG badge and experience bonus stay hidden until GvgOpenImg, AddExpRate or
		// AddExpRateView turns them on.
		gvgOpen.SetActive(false);
		expWrapper.SetActive(false);
			
	}




	/// WaitingTime property
	public float WaitingTime
	{
		get { return waitingTime; }
		set { waitingTime = value; }
	}

	private void Update()
	{
		// battle_statusが処理中(2)、又は判定前(1)の時スキップボタンが出る。
		var battle_status = jsonHolder.getBattleStatus;

		// While the status is 1 or 2 this block runs every frame: each frame starts another
		// delayed skip-button show, and the command, SP, log, HP-refill, retreat and card-refill
		// buttons are forced off and the skill list closed so nothing can be pressed mid-turn.
		if(battle_status == 2 || battle_status == 1)
		{
			ShowSkipButtonDelayed();

			//戦闘中ボタンを押させない
			FrontAttackBtnGroup.BtnDisable();
			FrontSkillBtnGroup.BtnDisable(true);
			SkillStartBtnGroup.BtnDisable(true);
			SpRecoverOpenBtn.isEnabled = false;
			BattleLogBtn.isEnabled = false;
			HPRefillBtn.isEnabled = false;
			RetreatBtn.isEnabled = false;
			CardRefill.GetComponent<UIButton>().isEnabled = false;

			SkillListCloseAuto();
		}
	}

	/// <summary>
	/// Wraps the loose button, label and icon fields into SoloCommandBtn groups so they can be
	/// enabled or disabled together; the skill groups have no sublabel and pass null.
	/// </summary>
	void btnInitialize()
	{
		FrontAttackBtnGroup = new SoloCommandBtn();
		FrontAttackBtnGroup.CreateBtnSet( FrontAttackBtn, FrontAttackBtnDescription, FrontAttackBtnSublabel, FrontAttackBtnIcon );

		FrontSkillBtnGroup = new SoloCommandBtn();
		FrontSkillBtnGroup.CreateBtnSet( FrontSkillBtn, FrontSkillBtnDescription, null, FrontSkillBtnIcon );

		SkillStartBtnGroup = new SoloCommandBtn();
		SkillStartBtnGroup.CreateBtnSet( SkillStartBtn, SkillStartBtnDescription, null, SkillStartIcon);
	}

	void Awake()
	{
		dialogMediator = this.gameObject.GetComponent<SoloDialogMediator>();
	}

	public void GvgOpenImg()
	{
		// Shows the GvG badge when the context data's "gvg" flag is true and hides it otherwise.
		bool gvg_open = SoloConnector.ContextData.GetBoolean("gvg");

		if(gvg_open)
		{
			this.gvgOpen.SetActive(true);
		}
		else
		{
			this.gvgOpen.SetActive(false);
		}
	}
	
	public void AddExpRate()
	{
		// The rate is turned into text, so a rate of 1 reads "1" and means no bonus; anything else
		// shows the badge.
		var value = SoloConnector.ContextData.GetObject("general").GetNumber("add_exp_rate").ToString();

		if( value != "1")
		{
			expWrapper.SetActive(true);
			// Sprite names cannot hold a dot, so a rate of 1.5 becomes "1_5" and the sprite
			// "exp_1_5".
			if( 0 <= value.IndexOf(".") )value = value.Replace(".", "_");

			expNum.spriteName = "exp_"+value;
			UISpriteData data = expNum.GetAtlasSprite();

			// 要素のサイズ取得
			UIRect rect_expNum = expNum.GetComponent<UIRect>();
			Vector3 location = rect_expNum.transform.localPosition;
			// SetRect resizes the widget to the atlas sprite's pixel size but also moves it, so
			// the saved local position is put back afterwards.
			rect_expNum.SetRect(0,0, data.width, data.height);
			rect_expNum.transform.localPosition = location;

			// txtを移動
			UIRect rect_expText = expText.GetComponent<UIRect>();
			float ltx = rect_expText.transform.localPosition.x;
		
			float lty = rect_expText.transform.localPosition.y;

			// Moves the caption right by the number sprite's width, e.g. a 40-pixel-wide sprite
			// pushes it 40 units right, so it sits after the number; each call shifts it by that
			// width again.
			Vector3 afterMoveLocation = new Vector3( ltx+data.width, lty, 0);
			rect_expText.transform.localPosition = afterMoveLocation;
		}
	}

	/// <summary>
	/// Same "1 means no bonus" test as AddExpRate, but it only switches visibility and leaves
	/// layout alone.
	/// </summary>
	public void AddExpRateView()
	{
		var value = SoloConnector.ContextData.GetObject("general").GetNumber("add_exp_rate").ToString();

		if( value != "1")
		{
			expWrapper.SetActive(true);
		}
		else
		{
			expWrapper.SetActive(false);
		}
	}

	public void SetMaxHP()
	{
		UILabel hp = GameObject.Find("hp_denominator").GetComponent<UILabel>();
		hp.text = SoloConnector.ContextData.GetObject("status").GetObject("player").GetNumber("hp_max").ToString();
	}

	public void SetMaxSP()
	{
		UILabel sp = GameObject.Find("sp_denominator").GetComponent<UILabel>();
		sp.text = SoloConnector.ContextData.GetObject("status").GetObject("player").GetNumber("sp_max").ToString();
	}

	/// <summary>
	/// hp goes straight to the gauge, which NGUI reads as a 0..1 fraction (e.g. 0.25 for 300 of
	/// 1200), and hp_nume is the number printed beside it; the caller supplies both.
	/// </summary>
	public void SetHP(float hp, int hp_nume)
	{
		hpGauge.value = hp;
		HPnumerator.text = hp_nume.ToString();
	}

	public void SetSP(float sp, int sp_nume)
	{
		spGauge.value = sp;
		SPnumerator.text = sp_nume.ToString();
	}

	private void cardReget()
	{
			Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
			SoloConnector.CardRefillCall();		
	}


	private void ownRecover()
	{
		SoloConnector.HPrecoverReceiver();
	}

	private void cardDelegate(GameObject card,UIButton btn,int index)
	{
		// NGUI resolves the method by the string "CardSelector", so renaming that method silently
		// breaks card taps.
		EventDelegate cardFront = new EventDelegate(this,"CardSelector");
		// The parameter reads the field named "Card1".."Card5" on this component when clicked, so
		// CardSelector gets the slot GameObject, not the button.
		EventDelegate.Parameter cardIndex = new EventDelegate.Parameter(this,"Card"+(index+1));
		cardFront.parameters.SetValue(cardIndex,0);
		
		
		EventDelegate.Add(btn.onClick,cardFront);
		btn.hoverSprite = null;
	}

	

	/// <summary>
	/// Three states: a count of zero hides the recover button and shows the "nothing" object; SP
	/// already at max shows the button disabled with a grey label; otherwise the button is enabled
	/// with a white label. SP and max are compared as text, so they must be formatted alike.
	/// </summary>
	public void OmikujiCount(int count,string solo_sp,string solo_sp_max)
	{
		if ( count == 0 )
		{
			SpRecoverBtn.gameObject.SetActive(false);
			SpRecoverNothing.SetActive(true);
		}
		else if ( solo_sp == solo_sp_max )
		{
			SpRecoverBtn.gameObject.SetActive(true);
			SpRecoverBtn.isEnabled = false;

			UILabel label = SpRecoverBtn.transform.FindChild("sp_recover_btn_label").GetComponent<UILabel>();
			label.color = Color.gray;	
			
			SpRecoverNothing.SetActive(false);
		}
		else
		{
			SpRecoverBtn.gameObject.SetActive(true);

			SpRecoverBtn.isEnabled = true;
			UILabel label = SpRecoverBtn.transform.FindChild("sp_recover_btn_label").GetComponent<UILabel>();
			label.color = Color.white;	
			
			SpRecoverNothing.SetActive(false);
		}
	}

	public void SpRecoverExecute()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		SoloConnector.SpRecoverReceiver();
		// Closes the popup right after sending the request, which plays the popup sound after the
		// tap sound.
		SpRecoverClose();
	}

	public void FrontAttackPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		Debug.Log("push");
		SoloConnector.AttackActionReceiver("attack");
		// Locks the attack and skill-start buttons for waitingTime seconds so the attack cannot be
		// sent again straight away.
		disableButtons();
	}

	public void BattleLogOpen()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		BattleLogArea.SetActive(true);
	}

	public void SkillBtnPush()
	{
		Debug.Log("SkillBtnPush");

		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		// Hides the vanguard icon, shows the list-close button and opens the card list, then plays
		// the middle-button alpha tween forward; SkillListCloseCommon later sets the alpha back to
		// 1.
		TweenAlpha ta = MiddleBtns.GetComponent<TweenAlpha>();
		VanIcon.SetActive(false);
		SkillListClose.SetActive(true);

		OpenCardList();
		ta.enabled = false;
		ta.Play(true);
		ta.SetStartToCurrentValue();
	}

	public void disableButtons()
	{
		FrontAttackBtnGroup.BtnDisable();
		SkillStartBtnGroup.BtnDisable(true);

		// Each call starts its own timer, so quick repeated calls re-enable the buttons once per
		// call as each wait ends.
		StartCoroutine(enableButtons());
	}

	IEnumerator enableButtons()
	{
		yield return new WaitForSeconds(waitingTime);
		FrontAttackBtnGroup.BtnEnable();
		SkillStartBtnGroup.BtnEnable(true);
	}

	void switchStatusScreen () 
	{
		// Plain toggle of the status screen, also used by Start and the touch area over the status
		// screen.
		if(StatusScreen.activeSelf == false)StatusScreen.SetActive(true);
		else StatusScreen.SetActive(false);
	}


	/// <summary>
	/// Shared close path that restores the vanguard icon and full middle-button alpha; the Push
	/// variant adds a sound and the Auto variant, used by Update and DispHpRecover, stays silent.
	/// </summary>
	public void SkillListCloseCommon()
	{
		UIWidget widget = MiddleBtns.GetComponent<UIWidget>();
		VanIcon.SetActive(true);
		SkillListClose.SetActive(false);

		CList.SetActive(false);

		widget.alpha = 1f;			
	}

	public void SkillListClosePush()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
		SkillListCloseCommon();
	}

	public void SkillListCloseAuto()
	{
		SkillListCloseCommon();
	}

	public void RetreatClose()
	{
		RetreatPopUp.SetActive(false);
		ButtonOnInRetreat();
		SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
	}

	public void RetreatConfirm()
	{

		// The surrender request is sent before the popup closes and the menu buttons are turned
		// back on.
		SoloConnector.SurrenderActionReceiver();
		RetreatPopUp.SetActive(false);
		ButtonOnInRetreat();

		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
	}



	public void OpenCardList()
	{
		TweenAlpha ta = MiddleBtns.GetComponent<TweenAlpha>();
		CList.SetActive(true);
	}

	public void CloseCardList()
	{		
		SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
	}

	void displayUserNumber()
	{
		// Reports one fewer than the number of vanguard entries as the co-fighter count, and
		// counts entries whose "hp" is exactly 0 as retreated; e.g. four entries with one at 0 HP
		// show "1人" and "共闘3人".
		int battle_user_max_count = SoloConnector.LhsCurrentVangurd.Count - 1;
		int retreat_count = 0;

		for( int index = 0 ; index < SoloConnector.LhsCurrentVangurd.Count; index++ )
		{
			if( SoloConnector.LhsCurrentVangurd[index].GetObject("solo_user_data").GetNumber("hp") == 0 )
			{
				retreat_count++;
			}
		}

		GameObject.Find( "num_retreated" ).GetComponent<UILabel>().text = retreat_count+"人";
		GameObject.Find( "text_assist2" ).GetComponent<UILabel>().text = "共闘"+battle_user_max_count+"人";
	}

	private void errorClose()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
		ErrorPopup.SetActive(false);
	}

	public void ErrorPopUpOpen(string error)
	{
		// The mediator decides when each callback runs: the first plays a sound, fills the error
		// text and shows the popup, and the second clears the text and hides it again.
		dialogMediator.ShowDialog("error", () =>
		{
			SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
			errorText.text = error;
			ErrorPopup.SetActive(true);
		}, () =>
		{
			SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
			errorText.text = string.Empty;
			ErrorPopup.SetActive(false);
		}, true, 3f);
	}

	public void Retreat()
	{
		RetreatPopUp.SetActive(true);
		// Greys out and locks the menu and cards, then fills in the retreat counts before the
		// popup is seen.
		ButtonOffInRetreat();
		displayUserNumber();
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
	}

	/// <summary>
	/// Undoes ButtonOffInRetreat; these use the component's enabled flag, not isEnabled, so they do
	/// not undo what Update turns off through isEnabled.
	/// </summary>
	public void ButtonOnInRetreat()
	{
		HomeBtn.enabled = true;
		BattleLogBtn.enabled = true;
		SpRecoverOpenBtn.enabled = true;
		ReloadBtn.enabled = true;
		SkillListCloseBtn.enabled = true;

		FrontAttackBtnGroup.BtnEnable();
		FrontSkillBtnGroup.BtnEnable(true);
		
		for (int i = 0; i < CardBtns.Length; i++)
		{
			CardBtns[i].enabled = true;
		}
		
		GreyOutObject.SetActive(false);
	}

	public void ButtonOffInRetreat()
	{
		HomeBtn.enabled = false;
		BattleLogBtn.enabled = false;
		SpRecoverOpenBtn.enabled = false;
		ReloadBtn.enabled = false;
		SkillListCloseBtn.enabled = false;

		FrontAttackBtnGroup.BtnDisable();
		FrontSkillBtnGroup.BtnDisable(true);
		
		for (int i = 0; i < CardBtns.Length; i++)
		{
			CardBtns[i].enabled = false;
		}
		
		GreyOutObject.SetActive(true);
		
		// Restarts the grey-out fade from its first frame each time the overlay is shown.
		TweenAlpha ta = GreyOutObject.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.ResetToBeginning();
	}

	public void SpRecoverOpen()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));
		// Asks the holder for the current SP-recover info before the popup opens; OmikujiCount is
		// the setter that shows the result in the popup.
		SoloConnector.getOmikujiInfoReceiver();
		SpRecoverPopup.SetActive(true);
	}

	public void SpRecoverClose()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_POPUP_01"));
		SpRecoverPopup.SetActive(false);
	}




	public void BtnBind(int player_num,double uid)
	{
		// Looks up the player's object by the path "lhs_<player_num>/<uid>"; SkillStart plays its
		// skill animation on this object, so BtnBind must run before any skill is used.
		playerCharacter = GameObject.Find("lhs_"+player_num+"/" + uid.ToString());
	}

	private void CardSelector(GameObject card)
	{
		CardParam cParam = card.GetComponent<CardParam>();
		// Empty slots have no master id or no frame sprite; both cases return before any sound or
		// popup.
		if(cParam.CardMstId == null)
		{
			return;
		}

		UISprite cardFrame = card.GetComponent<Transform>().FindChild("card_frame").gameObject.GetComponent<UISprite>();
		if(string.IsNullOrEmpty(cardFrame.spriteName))
		{
			return;
		}

		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		SkillPopUp.SetActive(true);
		ButtonOffInSkill();


		GameObject icon = GameObject.Find("skill_icon");

		SkillParam.SkillMstId = cParam.CardMstId;
		SkillParam.SkillDataId = cParam.CardDataId;
		SkillParam.Attribute = cParam.Attribute;
		// Copies the card's skill data into the shared SkillParam so the popup and a later
		// SkillStart use the same values.
		SkillParam.SkillCategory = (int)(cParam.SkillData.GetNumber("skill_category"));
		SkillParam.SkillName = cParam.SkillData.GetString("skill_name");
		// The note is passed through StringUtil.StripJsonMetaChars before it is shown, so text
		// displays without JSON meta characters.
		SkillParam.SkillNote = StringUtil.StripJsonMetaChars(cParam.SkillData.GetString("skill_note"));
		SkillParam.SkillImg = (int)(cParam.SkillData.GetNumber("skill_img"));
		SkillParam.SkillRange = cParam.SkillData.GetString("skill_type_label");
		SkillParam.SkillCost = cParam.CardCost;
		
		GameObject.Find("skill_des_text").gameObject.GetComponent<UILabel>().text = SkillParam.SkillNote;
		GameObject.Find ("skill_title_bar_text").GetComponent<UILabel>().text = SkillParam.SkillName;
		GameObject.Find ("skill_range_text").GetComponent<UILabel>().text = SkillParam.SkillRange;
		SoloConnector.GetSkillIcon(icon,SkillParam.SkillImg.ToString());

		Debug.Log(SkillParam.SkillName);
	}

	/// <summary>
	/// Menu buttons come back at once, but cards come back through a coroutine so they can stay
	/// covered for cardButtonWaitTime seconds.
	/// </summary>
	public void ButtonOnInSkill(float cardButtonWaitTime = 0)
	{
		HomeBtn.enabled = true;
		BattleLogBtn.enabled = true;
		SpRecoverOpenBtn.enabled = true;
		ReloadBtn.enabled = true;
		SkillListCloseBtn.enabled = true;
		RetreatBtn.enabled = true;

		GreyOutObject.SetActive(false);
		
		// Only one cover countdown runs at a time; a new call cancels the old wait so the latest
		// wait time decides when cards unlock.
		if(coroutinCardButtonOn!=null)
			StopCoroutine(coroutinCardButtonOn);


		// With a wait of 0 the coroutine has no yield before the unlock, so StartCoroutine turns
		// the cards on during this call.
		coroutinCardButtonOn = cardButtonOnAfterWaiting (cardButtonWaitTime);
		StartCoroutine(coroutinCardButtonOn);

	}

	IEnumerator cardButtonOnAfterWaiting (float waitTime){

		if(waitTime > 0){
			IsCoveringCard = true;
			// Uses realtimeSinceStartup, so the countdown keeps running even if Time.timeScale is
			// changed.
			var lockEndTime = Time.realtimeSinceStartup + waitTime;
			for(int i = 0; i < CardCovers.Length; i++){
				var cardParam = CardDelegateParam[i].GetComponent<CardParam>();
				// Only slots holding a card get a cover; empty slots stay uncovered.
				if(!string.IsNullOrEmpty(cardParam.CardDataId)){
					CardCovers[i].gameObject.SetActive(true);
				}
			}
			while( Time.realtimeSinceStartup <= lockEndTime){
				var diffTime = lockEndTime - Time.realtimeSinceStartup;
				foreach(var cover in CardCovers){
					// Covers drain as the time runs out, e.g. with a 4-second wait and 1 second
					// gone the fill is 3/4 = 0.75.
					cover.fillAmount = diffTime/waitTime;				
				}
				yield return null;
			} 
		}


		IsCoveringCard = false;

			// Runs after both a finished countdown and a zero wait, hiding every cover and
			// enabling every card button.
			for (int i = 0; i < CardBtns.Length; i++){
			CardCovers[i].gameObject.SetActive(false);
			CardBtns[i].enabled = true;
		}
		yield break;
	}

	/// <summary>
	/// Unlike the retreat lock, this also disables RetreatBtn but leaves the attack and skill
	/// command groups alone.
	/// </summary>
	public void ButtonOffInSkill()
	{
		HomeBtn.enabled = false;
		BattleLogBtn.enabled = false;
		SpRecoverOpenBtn.enabled = false;
		ReloadBtn.enabled = false;
		SkillListCloseBtn.enabled = false;
		RetreatBtn.enabled = false;
		
		for (int i = 0; i < CardBtns.Length; i++)
		{
			CardBtns[i].enabled = false;
		}
		
		GreyOutObject.SetActive(true);
		
		TweenAlpha ta = GreyOutObject.GetComponent<TweenAlpha>();
		ta.enabled = true;
		ta.ResetToBeginning();
	}

	/// <summary>
	/// Silent and sound-playing close paths share this; closing always re-enables menu and cards
	/// with no cover wait.
	/// </summary>
	public void SkillPopUpCloseCommon()
	{
		SkillPopUp.SetActive(false);				
		ButtonOnInSkill();		
	}

	public void SkillPopUpClose()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve( "SE_POPUP_01" ));
		SkillPopUpCloseCommon();
	}

	public void SkillPopUpCloseAuto()
	{
		SkillPopUpCloseCommon();
	}

	public void SkillStart()
	{
		var skill_name_text = GameObject.Find("cutin_name_text").GetComponent<UnityEngine.UI.Text>();
		var skill_attr = SkillParam.Attribute;
		var skill_cost = SkillParam.SkillCost;

		SkillAttr = skill_attr;
		skill_name_text.text = SkillParam.SkillName;

		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		GameObject.Find("cutin_wrapper").GetComponent<SoloCutinReceiver>().SkillNo = SkillParam.SkillDataId;

		// main_instance holds the SP that both this check and SPCutBack below use.
		Debug.Log( main_instance.SP );

		// The skill is used only when SP covers the cost.
		if( SkillParam.SkillCost <= main_instance.SP )
		{
			UsedCardDataId = SkillParam.SkillDataId;
			// Needs playerCharacter from BtnBind; the animation and cutin start before the skill
			// request is sent.
			playerCharacter.GetComponent<Animator>().Play("front_solo_skill");
			SoloConnector.GetSkillCutin(CutinCore,SkillParam.SkillMstId);
		}
		else
		{
			return;
		}

		SoloConnector.SkillActionReceiver(SkillParam.SkillDataId);

		SkillPopUp.SetActive(false);

		//ボタン押せないようにして
		ButtonOnInSkill(SoloConnector.skillPopupWaitTime);
		disableButtons();
		main_instance.SPCutBack(skill_cost);
	}

	public void HomeButtonPush()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		// Queues the "mypage" connection URL for the webview scene, then leaves the battle scene.
		Gemini.WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("mypage"));

		Application.LoadLevel( GlobalDefine.ESceneNames.Webview.ToString() );
	}

	public void MessageOpen(string message)
	{
		// The popup is found by name on each call and made visible with alpha instead of
		// SetActive.
		GameObject message_area = GameObject.Find("message_popup").transform.FindChild("message_area").transform.gameObject;
		message_text = GameObject.Find("message_popup").transform.FindChild("message_label").transform.gameObject.GetComponent<UILabel>();
		message_text.text = message;
		MessagePopup.alpha = 1;

		StartCoroutine(MessageClose());
	}

	IEnumerator MessageClose()
	{
		// After 2 seconds the message hides and the battle resumes: animation flag cleared, the
		// holder's spliceDelta runs, every SoloActionSpliter under "Right" checks RhsDeadOrAlive,
		// and the second animation is allowed.
		yield return new WaitForSeconds(2);
		main_instance.IsAnimation = false;
		MessagePopup.alpha = 0;
		SoloConnector.spliceDelta();
		GameObject.Find("Right").GetComponentsInChildren<SoloActionSpliter>().ToObservable().Subscribe(s_action_spliter => s_action_spliter.RhsDeadOrAlive());
		main_instance.EnableSecondAnimation = true;
	}


	public void StartTimer()
	{
		// Unity calls the method by its string name after 1 second and then every second; each
		// call to StartTimer adds another repeating call.
		InvokeRepeating("allTimerManager", 1f, 1f);
	}

	private void allTimerManager()
	{
		battleTimer();
	}

	/// <summary>
	/// card is the button object, and its frame and icon are found under the button's parent, so
	/// cardEnable and cardDisable expect that layout.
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

		// A dark grey (about 0.196 on each channel, full alpha) that dims the frame and icon of a
		// disabled card.
		var disableColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f );
		card.transform.parent.FindChild("card_frame").GetComponent<UISprite>().color = disableColor;
		card.transform.parent.FindChild("card_frame").FindChild("icon").GetComponent<UISprite>().color = disableColor;

	}

	private void battleTimer()
	{
	}

	private string formatTime(int seconds)
	{
		// Integer division splits the seconds, e.g. 125 gives minute 2 and second 5, shown as
		// "2:05".
		int minute = (int)Mathf.Floor( seconds / 60 );
		
		int second = (int)Mathf.Floor( seconds % 60 );

		string battle_time = string.Format("{0:0}:{1:00}",minute,second);
		
		return battle_time;
	}

	public void DeadStatusSet(bool is_active)
	{
		if( is_active )
		{
			DeadUIWrapper.SetActive(true);
		}
		else if( !is_active )
		{
			DeadUIWrapper.SetActive(false);
		}
	}

	public void DispHpRecover(bool isVanguard)
	{
		// Closes the skill list and skill popup before hiding the command row, so no skill UI
		// stays open under the HP refill dialog.
		HpRefill.SetActive(true);

		// 回復ダイアログが出てる際、各スキルボタンは消す
		SkillListCloseAuto();
		SkillPopUpCloseAuto();
		if(isVanguard) FrontBtns.SetActive(false);
		else RearBtns.SetActive(false);
	}

	public void HideHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		if(isVanguard) FrontBtns.SetActive(true);
		else RearBtns.SetActive(true);
	}

	/// <summary>
	/// The dead variant replaces the normal refill dialog; both are hidden by HideDeadHpRecover.
	/// </summary>
	public void DispDeadHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(true);
		if(isVanguard) FrontBtns.SetActive(false);
		else RearBtns.SetActive(false);
	}

	public void HideDeadHpRecover(bool isVanguard)
	{
		HpRefill.SetActive(false);
		HpRefillDead.SetActive(false);
		if(isVanguard) FrontBtns.SetActive(true);
		else RearBtns.SetActive(true);
	}

	private void forceGameObjectsToUpdateSelf()
	{
		int lhs_num = SoloConnector.LhsCurrentVangurd.Count;
		int rhs_num = main_instance.RhsVangurd.Count;
		Debug.Log( lhs_num );
		// Takes the uid of the last vanguard entry; the list needs at least one entry, because an
		// empty list indexes -1 and throws.
		double self_uid = SoloConnector.LhsCurrentVangurd[lhs_num-1].GetObject("user_data").GetNumber("uid");
		Debug.Log(self_uid.ToString());

		//自大破
		for(int lhs_count = 0; lhs_count < lhs_num; lhs_count++)
		{
			// Each vanguard's object is found by its uid as text and asked to refresh its state.
			GameObject.Find(SoloConnector.LhsCurrentVangurd[lhs_count].GetObject("user_data").GetNumber("uid").ToString()).GetComponent<SoloActionSpliter>().MyState();
		}

		// ボス大破
		GameObject.Find("BossWrapper").GetComponent<SoloActionSpliter>().enemyState();

		// Numbered enemy wrappers start at 2, so indices 0 and 1 of RhsVangurd are not looked up
		// here; the boss wrapper is refreshed separately above.
		for(int rhs_count = 2; rhs_count < rhs_num; rhs_count++)
		{
			GameObject.Find("EnemyWrapper"+rhs_count).GetComponent<SoloActionSpliter>().enemyState();
		}
	}

	public void SetCombo(int count, string side)
	{
		if(leftCombo !=  count  )
		{
			leftCombo = count;
			leftComboCount.text = leftCombo.ToString();
		}
	}

	public void ComboChanceSet(bool is_chance)
	{
		// Calls SetActive only when the badge is in the wrong state.
		if(is_chance && !comboChance.activeSelf) comboChance.SetActive(true);
		else if(!is_chance && comboChance.activeSelf) comboChance.SetActive(false);
	}

	//遅延表示
	public void ShowSkipButtonDelayed()
	{
		// The wait length comes from jsonHolder.resultBtnDelayTime; nothing here cancels an
		// earlier pending show.
		StartCoroutine(this.showSkipButtonDelayedInternal(jsonHolder.resultBtnDelayTime));
	}
	
	IEnumerator showSkipButtonDelayedInternal(float delay){

		yield return new WaitForSeconds(delay);

		this.SkipBtn.gameObject.SetActive (true);
	}

	public void HideSkipButton()
	{
		this.SkipBtn.gameObject.SetActive (false);
	}

	public void SkipResult()
	{

		// Drops the current scene from the history stack before leaving, then opens the solo page
		// with the retry query in the webview scene.
		Aries.Common.SingletonMonoBehaviour<HistoryManager>.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
		Gemini.WebviewController.SetVisitSceduleUrl(Gemini.GlobalDefine.CreateConnectionUrl("solo/?is_battle_retry=1"));

		
		Application.LoadLevel( Gemini.GlobalDefine.ESceneNames.Webview.ToString() );

	}

	private void setReload()
	{
		Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_TAP_04"));

		// The reload button stays disabled until the holder's updateDelay has passed, so a forced
		// reload cannot be repeated straight away.
		ReloadBtn.isEnabled = false;

		jsonHolder.ForceReload();

		StartCoroutine(this.canReload());
	}


	IEnumerator canReload(){

		yield return new WaitForSeconds(SoloConnector.updateDelay);
		this.ReloadBtn.isEnabled = true;
	}
}
