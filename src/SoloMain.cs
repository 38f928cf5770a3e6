/*
 * Runs the solo battle scene: it builds the player and enemy units, the five-card hand and the
 * status labels from the battle JSON, then keeps that display in step with the JSON each frame.
 * Start reads the door status passed in from the previous scene, picks the reward box and shows
 * the loading screen; Update does nothing until Context is set. Initialize must run first: it
 * sorts members into front rows, finds the player's slot, spawns units, fills cards, binds buttons
 * and removes the loading screen after half a second. After that, Update compares cached HP, SP
 * and power values with Context and redraws only what changed. SP changes and Context swaps redraw
 * the hand through cardReset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Aries.Common;
using Boomlagoon.JSON;
using Gemini;
using Gemini.Extensions;
using UniLinq;
using UniRx;

public class SoloMain : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened SoloMain.
    /// </summary>
    static SoloMain instance;
    Dictionary<string, string> receivedParameter;
    /// <summary>
    /// Looked up once in Start by the "UIManager" object name; every HP, SP, card and button call
    /// goes through it.
    /// </summary>
    private SoloBtnReceiver uiManager;

   
    private int playerID;
    /// <summary>
    /// -1 marks "not read yet", so the first playerStatus pass takes the initial HP branch.
    /// </summary>
    private int hp = -1;
    private int hpMax;
    /// <summary>
    /// Starts at -1, so the first comparison with solo_sp in playerStatus always differs and pulls
    /// in the real value.
    /// </summary>
    private int sp = -1;
    private int spMax;
    /// <summary>
    /// Cleared at the end of the first playerStatus call.
    /// </summary>
    private int totalScore;
    private bool isFirst = true;
    /// <summary>
    /// A cached value of 0 makes battlePower read the default again, so these are read once unless
    /// the default itself is 0.
    /// </summary>
    private int attack_power = 0;
    private int defense_power = 0;
    /// <summary>
    /// Last reinforcement shown; starting at 0 means a reinforcement of 0 on the first pass leaves
    /// the labels as the scene has them.
    /// </summary>
    private int attack_rein = 0;
    private int defense_rein = 0;

    #region Fileds

    /*
     * JSON data of the battle (including dummy)
     * Server sends us data that has two keys => ContextData and GetSceneData
     * ContextData KEY has some Context used in this battle from other API Calling
     * GetSceneData KEY has general data(like field id, boss battle size etc) for unity scene
     */
    [HeaderAttribute("General")]
    public JSONObject Context;
    public JSONObject GetSceneData;

    public JSONObject Delta;
    public GameObject JsonDataHolder;
    public SoloJsonHolder AllData;

    public bool IsAnimation;
    public bool EnableSecondAnimation;
    /// <summary>
    /// Read from the "door_status" parameter in Start; 0 shows the regular box, any other value
    /// shows the golden box.
    /// </summary>
    public int doorType = 0; // door Type of suberogi door

    public int PlayerID
    {
        get { return playerID; }
    }

    public int SP
    {
        get { return sp; }
    }


    #region Front Soldier

    /*
     * LHS = Left Hand Side
     * RHS = Right Hand Side
     * I use it because Boss is going to come to Left in final battle
     * Big picture of Battle and UI is:
     * 
     * (Lhs)====(Rhs)
     * (Player)--(Enemy)
     * 
     */
    [HeaderAttribute("Front Soldier")]
    //front soldier side data
    public List<JSONObject> LhsVangurd;
    public List<JSONObject> RhsVangurd;
    /// <summary>
    /// Set by playerSearch: true only when the player's status position is 1.
    /// </summary>
    public bool PlayerIsVangurad = false;

    // indicates the battle turn the player currently on 
    public int PlayerPosition;

    #endregion

    #region BackSoldier
    /// <summary>
    /// Filled with the front-row members (party_sequence 1) sorted by member_rank in vanguardSort;
    /// index i drives slot i of lhsList or rhsList.
    /// </summary>
    [HeaderAttribute("Back Soldier")]
    //back soldier side data
    public List<JSONObject> LhsBack;
    public List<JSONObject> RhsBack;

    #endregion

    #region GameObject
    [HeaderAttribute("GameObjects")]
    //btn
    public GameObject G_lhs_1;
    public GameObject G_lhs_2;
    public GameObject G_lhs_3;
    public GameObject G_lhs_4;
    public GameObject G_lhs_5;

    /// <summary>
    /// Built from G_lhs_1..5 in Start; index i holds the unit for front-row member i.
    /// </summary>
    public GameObject[] lhsList;

    public GameObject G_rhs_1;
    public GameObject G_rhs_2;
    public GameObject G_rhs_3;
    public GameObject G_rhs_4;
    public GameObject G_rhs_5;

    /// <summary>
    /// Index 0 always holds the boss; indexes 1 to 4 hold ordinary enemies.
    /// </summary>
    GameObject[] rhsList;

    //hp_bar
    public GameObject lhs_1_status;
    public GameObject lhs_2_status;
    public GameObject lhs_3_status;
    public GameObject lhs_4_status;
    public GameObject lhs_5_status;

    public GameObject rhs_1_status;
    public GameObject rhs_2_status;
    public GameObject rhs_3_status;
    public GameObject rhs_4_status;
    public GameObject rhs_5_status;

    //wrapper
    public GameObject RightWrapper;
    public GameObject LhsBackObj;

    public GameObject CastlePac;
    public GameObject DeadPac;

    #endregion

    #region BackEnd GameObject

    [HeaderAttribute("Backend GameObjects")]
    public GameObject[] LhsBackList;

    #endregion

    #region User List

    [HeaderAttribute("User List")]
    public List<GameObject> LhsUserList;
    public List<GameObject> RhsUserList;
    public List<GameObject> LhsBackUserList;
    public List<GameObject> RhsBackUserList;

    #endregion

    #region List of Card

    [HeaderAttribute("Card List")]
    /*
     * player's deck has 5 card
     * 4 byte of uint as Int32 used in unity by convertion
     * Card ID is used to getting image from server 
     */
    public GameObject Card1;
    public GameObject Card2;
    public GameObject Card3;
    public GameObject Card4;
    public GameObject Card5;
    public Texture2D BlankCard;
    public JSONArray ContextDeck;
    /// <summary>
    /// Built in Start from Card1..Card5; card loops address it by indexes 0 to 4.
    /// </summary>
    GameObject[] cardList;
    public bool IsSiegeMode = false;
    public bool IsDeadMode = false;

    #endregion

    #region List of Arts

    [HeaderAttribute("Arts List")]
    /*
     * Arts is made from "Broad", "Chance", "Assist", "Follow"
     * they are pretty complicate so i changed it into all below
     * into all=>1, adeq=>2, enemy=>3, follow=>4
     */
    public JSONArray artsData;
    public JSONObject lhs_art; //Lhs=>lhside
    public JSONObject rhs_art; //Rhs=>RhSide

    #endregion

    #region ActCount

    [HeaderAttribute("Act Count")]
    public GameObject rhs_1_count_object;
    public GameObject rhs_2_count_object;
    public GameObject rhs_3_count_object;
    public GameObject rhs_4_count_object;
    public GameObject rhs_5_count_object;

    #endregion

    #region Loading Screen

    [HeaderAttribute("Loading Screen")]
    public GameObject loadingUnit;
    public GameObject loadingScreenBg;
    public GameObject loadingIndicator;
    public GameObject loadingTips;
    public Text loadingTipsText;

    #endregion

    #region Sound Unit

    [HeaderAttribute("Sound Unit")]
    public Animator LeftAnimt;
    public Animator CenterAnimt;
    public Animator RightAnimt;
    public AudioSource LeftAudio;
    public AudioSource CenterAudio;
    public AudioSource RightAudio;

    #endregion

    #region Win/Lose Effect

    [HeaderAttribute("Win/Lose Effect")]
    public GameObject winHako;
    public GameObject regularBox;
    public GameObject goldenBox;
    #endregion

    [HeaderAttribute("State")]
    public bool IsNormalMode = true;


    #endregion

    /// <summary>
    /// Sets up the flags, slot arrays and reward box before the battle data arrives; Awake has
    /// already set the static instance.
    /// </summary>
    void Start()
    {
        // Caps rendering at 30 frames per second for this scene.
        Application.targetFrameRate = 30;
        //initial status || variable
        IsNormalMode = true;
        IsSiegeMode = false;
        IsDeadMode = false;

        // Can't initialize on field since Unity doesn't support the type well.
        this.lhsList = new GameObject[] {G_lhs_1, G_lhs_2, G_lhs_3, G_lhs_4, G_lhs_5 };
        this.rhsList = new GameObject[] {G_rhs_1, G_rhs_2, G_rhs_3, G_rhs_4, G_rhs_5 };
        this.cardList = new GameObject[] { Card1, Card2, Card3, Card4, Card5 };

        // Finds the UI manager by object name; if the object is absent, the GetComponent call
        // throws and later calls have no uiManager.
        this.uiManager = GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>();

        this.doorType = 0;
        this.receivedParameter = PersistentDataManager.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");

        if (this.receivedParameter != null)
        {
            // A missing key or a value that doesn't parse as an int both leave doorType at 0, so
            // "2" gives 2 and "abc" gives 0.
            if (!this.receivedParameter.ContainsKey("door_status") || !int.TryParse(this.receivedParameter["door_status"], out this.doorType))
            {
                this.doorType = 0;
            }
            
            // Removes the stored parameters after reading them, so a later entry into this scene
            // doesn't see the same door status.
            PersistentDataManager.Instance.Destroy("ReceivedParameter");
        }

        HistoryManager.Instance.PushUnitySceneHistory(Application.loadedLevelName);

        // display random tips
        this.loadingTipsText.text = TipsDataStore.GetTips(TipsDataStore.ETipsTypes.Solo);
        // The loading screen stays up until ReleaseTapPrevention hides it after Initialize.
        this.loadingUnit.SetActive(true);

        if (doorType == 0) {
            this.regularBox.SetActive(true);
            this.goldenBox.SetActive(false);
        } else {
            this.regularBox.SetActive(false);
            this.goldenBox.SetActive(true);
        }
    }

    /// <summary>
    /// Polls input and the battle JSON each frame.
    /// </summary>
    private void Update()
    {
        // On Android the back button is reported as Escape, so both return to the previous history
        // entry.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HistoryManager.Instance.HistoryBack();
        }

        // Context stays null until Initialize runs, so no status or combo work happens while
        // loading.
        if (Context == null)
        {
            return;
        }
        // HP, SP and power labels freeze while an animation plays; combo, EXP and the GvG image
        // still refresh.
        if (!IsAnimation)
        {
            this.playerStatus();
        }
        
        this.comboStatus();
        uiManager.AddExpRateView();
        uiManager.GvgOpenImg();
    }


    void Awake()
    {
        instance = this;
        SoundManager.Instance.SetupAudioListener();
    }

    /// <summary>
    /// Wires the loaded JSON into the scene. The order matters: vanguardSort fills LhsVangurd,
    /// playerSearch needs it to find the player's slot, and vangurardSet spawns units from it.
    /// ContextDeck must be read before cardSetUp.
    /// </summary>
    public void Initialize()
    {
        AllData = JsonDataHolder.GetComponent<SoloJsonHolder>();
        Context = AllData.ContextData;
        GetSceneData = AllData.GetScenedata;
        var stageName = Context.GetObject("general").GetString("stage_name");

        #region text
        //update this label
        stageName = stageName.Replace("\\", string.Empty);
        #endregion

        this.vanguardSort();
        PlayerPosition = this.playerSearch();
        Debug.Log(PlayerPosition);
        ContextDeck = Context.GetObject("deck").GetArray("card_list");
        vangurardSet();
        cardSetUp();

        uiManager.SetMaxHP();
        uiManager.SetMaxSP();

        uiManager.AddExpRate();
        uiManager.HideSkipButton();
        // The uid comes back as a JSON number and is cast to int here; BtnBind below gets the raw
        // number.
        playerID = (int)this.Context.GetObject("status").GetObject("player").GetNumber("uid");

        uiManager.MessagePopup.GetComponent<UIWidget>().alpha = 0;
        GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>().BtnBind(PlayerPosition, this.Context.GetObject("status").GetObject("player").GetNumber("uid"));
        GameObject.Find("StageName").GetComponent<UILabel>().text = stageName;
        // Only after this delay are the tap guard and loading screen removed.
        StartCoroutine(ReleaseTapPrevention());
    }

    /// <summary>
    /// Waits 0.5 seconds of scaled time before re-enabling input and hiding the loading screen.
    /// </summary>
    IEnumerator ReleaseTapPrevention()
    {
        yield return new WaitForSeconds(0.5f);
        this.DisableTapGuard();
        this.loadingUnit.SetActive(false);
    }

    /// <summary>
    /// Syncs cached HP, SP and their maxima with the JSON and pushes any change to the UI, then
    /// updates the power labels. The bar fill is value / max, e.g. hp 30 with hp_max 120 gives
    /// 0.25.
    /// </summary>
    void playerStatus()
    {
        var status = Context.GetObject("status").GetObject("player");

        //グローバル変数に格納
        if (hpMax == 0)
        {
            hpMax = (int)status.GetNumber("hp_max");
        }
        if (spMax == 0)
        {
            spMax = (int)status.GetNumber("sp_max");
        }

        //hpの初期化処理
        if (hp == -1)
        {
            if ((int)status.GetNumber("hp") == 0 && uiManager.HpRefill.activeSelf == false)
            {
                uiManager.DispHpRecover(this.PlayerIsVangurad);
            }
            
            this.hp = (int)status.GetNumber("hp");
            var refleshHp = (float)hp / (float)hpMax;
            uiManager.SetHP(refleshHp, hp);
        }
        if ((int)status.GetNumber("hp") != this.hp)
        {
            if ((int)status.GetNumber("hp") == 0 && uiManager.HpRefill.activeSelf == false)
            {
                uiManager.DispHpRecover(this.PlayerIsVangurad);
            }
            this.hp = (int)status.GetNumber("hp");
            var refleshHp = (float)hp / (float)hpMax;
            uiManager.SetHP(refleshHp, hp);
        }

        //hp_refill表示
        if (this.hp == 0)
        {
            this.hp = (int)status.GetNumber("hp");
            var refleshHp = (float)hp / (float)hpMax;
            uiManager.SetHP(refleshHp, hp);
        }
        // Closes the recovery prompt once the JSON reports HP above 0.
        if ((int)status.GetNumber("hp") > 0 && uiManager.HpRefill.activeSelf == true)
        {

            uiManager.HideHpRecover(this.PlayerIsVangurad);
        }

        //spの初期化処理
        if (sp == 0)
        {
            this.sp = (int)status.GetNumber("solo_sp");
            var reflesh_sp = (float)sp / (float)spMax;
            uiManager.SetSP(reflesh_sp, sp);
        }
        // A changed sp_max updates the cache and redraws the SP maximum on the UI.
        if (this.spMax != (int)status.GetNumber("sp_max"))
        {
            this.spMax = (int)status.GetNumber("sp_max");
            uiManager.SetMaxSP();
        }

        //hp or hpMAX増減処理
        if ((int)status.GetNumber("hp") != this.hp || (int)status.GetNumber("hp_max") != this.hpMax)
        {
            this.hp = (int)status.GetNumber("hp");
            this.hpMax = (int)status.GetNumber("hp_max");
            uiManager.SetMaxHP();

            var refleshHp = (float)hp / (float)hpMax;
            uiManager.SetHP(refleshHp, hp);
        }

        //sp増減処理
        if ((int)status.GetNumber("solo_sp") != this.sp)
        {
            this.sp = (int)status.GetNumber("solo_sp");
            var reflesh_sp = (float)sp / (float)spMax;
            uiManager.SetSP(reflesh_sp, sp);
        }

        battlePower();
        if (isFirst)
        {
            isFirst = false;
        }
    }

    /// <summary>
    /// Shows the front-row attack and defence: base values go on atk_pow and def_pow, reinforcement
    /// deltas go on separate plus and minus labels. The reinforcement values arrive as strings and
    /// go through int.Parse, which throws on text that isn't a number. Labels are found by object
    /// name on each call.
    /// </summary>
    void battlePower()
    {
        var powStatus = Context.GetObject("status").GetObject("vanguard");
        var attackPower = int.Parse(powStatus.GetObject("reinforced").GetString("attack"));
        var defensePower = int.Parse(powStatus.GetObject("reinforced").GetString("defence"));

        if (attack_power == 0)
        {
            this.attack_power = (int)powStatus.GetObject("default_status").GetNumber("attack");

            GameObject.Find("atk_pow").GetComponent<UILabel>().text = this.attack_power.ToString();
        }
        if (defense_power == 0)
        {
            this.defense_power = (int)powStatus.GetObject("default_status").GetNumber("defence");

            GameObject.Find("def_pow").GetComponent<UILabel>().text = defense_power.ToString();
        }
        // Only the label matching the sign holds text: 5 gives "[+ 5]" on the plus label, -3 gives
        // "[- 3]" on the minus label, and 0 gives "[± 0]" on the plus label.
        if(attack_rein != attackPower)
        {
            attack_rein = attackPower;
            if (attack_rein == 0)
            {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = "[± " + attack_rein.ToString() + "]";
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = string.Empty;
            }
            else if (attack_rein > 0)
            {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = "[+ " + attack_rein.ToString() + "]";
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = string.Empty;
            }
            else if (attack_rein < 0)
            {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = string.Empty;
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = "[- " + attack_rein.ToString().Replace("-", string.Empty) + "]";
            }
        }

        if (defense_rein != defensePower)
        {
            defense_rein = defensePower;
            if (defense_rein == 0)
            {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = "[± " + defense_rein.ToString() + "]";
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = string.Empty;
            }
            else if (defense_rein > 0)
            {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = "[+ " + defense_rein.ToString() + "]";
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = string.Empty;
            }
            else if (defense_rein < 0)
            {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = string.Empty;
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = "[- " + defense_rein.ToString().Replace("-", string.Empty) + "]";
            }

        }

    }

    /// <summary>
    /// Switches the scene into dead mode: it clears the normal flag, shows DeadPac and tells the UI
    /// manager.
    /// </summary>
    void initDeadMode()
    {
        Debug.Log("dead_mode");
        var siege = AllData.ContextData.GetObject("siege");

        IsNormalMode = false;
        IsDeadMode = true;
        DeadPac.SetActive(true);
        uiManager.DeadStatusSet(true);
    }

    /// <summary>
    /// Resets all three mode flags to normal and hides both the siege and dead overlays.
    /// </summary>
    void toNormalMode()
    {
        IsNormalMode = true;
        IsSiegeMode = false;
        IsDeadMode = false;
        CastlePac.SetActive(false);
        DeadPac.SetActive(false);
    }

    private void userListSet()
    {
        return;
    }

    /// <summary>
    /// Redraws the five card slots from Context's deck. It first greys out every card whose cost
    /// exceeds the current sp, e.g. cost 5 with sp 3 is disabled. Slots beyond the deck length, and
    /// the slot whose CardDataId equals the UI manager's used card, are blanked. Other slots are
    /// rebuilt only when the master id changed or forcedReplace is set.
    /// </summary>
    void cardReset(bool forcedReplace = false)
    {
        #region Card Cost Check
        // Uses each slot's cost as it was before this refresh, since the deck is re-read
        // afterwards.
        for (var i = 0; i < 5; i++)
        {
            if (cardList[i].GetComponent<CardParam>().CardCost > sp)
            {
                uiManager.cardDisable(cardList[i].transform.FindChild("card_core").gameObject);
            }
            else
            {
                uiManager.cardEnable(cardList[i].transform.FindChild("card_core").gameObject);
            }
        }
        #endregion

        //cardが用意されていない場合
        var deck = Context.GetObject("deck");
        // Without a deck the cost check above is all that runs.
        if (deck == null)
        {
            return;
        }
        ContextDeck = Context.GetObject("deck").GetArray("card_list");
        var cardCnt = ContextDeck.Length;
        for (int i = 0; i < 5; i++)
        {
            var e = cardList[i].GetComponent<CardParam>();
            #region Check Card Exist
            if (i < cardCnt && e.CardDataId != uiManager.UsedCardDataId)
            {
                var cCard = ContextDeck[i].Obj;
                var mst_id = cCard.GetNumber("card_mst_id").ToString();
                var card_mst_id = e.CardMstId;
                if (forcedReplace || mst_id != card_mst_id)
                {
                    e.CardMstId = cCard.GetNumber("card_mst_id").ToString();
                    e.CardDataId = cCard.GetNumber("card_data_id").ToString();
                    e.Attribute = (int)cCard.GetNumber("attribute");
                    e.SkillData = cCard.GetObject("skill");
                    e.CardCost = (int)cCard.GetObject("skill").GetNumber("sp");
                    e.IsFinalEvol = cCard.GetBoolean("is_final_evol");

                    #region Set Dependencies
                    // Staggers image loads by slot: slot 0 loads at once and slot 3 after 0.3
                    // seconds.
                    var delay = 0.1f * i;
                    AllData.GetImg(cardList[i].transform.FindChild("card_core").gameObject, e.CardMstId, delay);

                    var frameObj = cardList[i].transform.FindChild("card_frame").gameObject.GetComponent<UISprite>();
                    // Wraps the attribute into 1 to 3 for the frame sprite: attribute 1 gives
                    // "frame_scard01", and attribute 4 gives (3 % 3) + 1 = 1, so "frame_scard01"
                    // too.
                    var templateStr = string.Format("{0}", (e.Attribute - 1) % 3 + 1);
                    frameObj.spriteName = "frame_scard0" + templateStr;


                    var attrIconObject = frameObj.transform.FindChild("icon").gameObject.GetComponent<UISprite>();
                    // Fully evolved cards use icon04 whatever their attribute; the others use the
                    // raw attribute number in the sprite name.
                    if(e.IsFinalEvol == true)
                    {
                        attrIconObject.spriteName = "frame_scard_icon04";
                    }
                    else
                    {
                        attrIconObject.spriteName = "frame_scard_icon0" + e.Attribute;
                    }

                    var costLabel = cardList[i].transform.FindChild("card_cost").gameObject.GetComponent<UILabel>();
                    costLabel.text = e.CardCost.ToString();
                    cardList[i].transform.FindChild("card_cost_sp").gameObject.SetActive(true);

                    // Covers follow the UI manager's IsCoveringCard state for each rebuilt slot.
                    if(uiManager.IsCoveringCard)
                    {
                        uiManager.CardCovers[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        uiManager.CardCovers[i].gameObject.SetActive(false);
                    }
                    #endregion
                }
            }
            else
            {
                var cardCore = cardList[i].transform.FindChild("card_core").gameObject;
                // Builds a sprite from the whole blank texture, with its pivot at the bottom-left
                // corner and 600 pixels per unit.
                var blankSprite = Sprite.Create(BlankCard, new Rect(0, 0, BlankCard.width, BlankCard.height), new Vector2(0, 0), 600);

                cardCore.GetComponent<UI2DSprite>().sprite2D = blankSprite;
                cardCore.GetComponent<UIButton>().normalSprite2D = blankSprite;

                var frameObj = cardList[i].transform.FindChild("card_frame").gameObject.GetComponent<UISprite>();
                var frameStr = string.Empty;
                frameObj.spriteName = frameStr;
                var attrIconObject = frameObj.transform.FindChild("icon").gameObject.GetComponent<UISprite>();
                attrIconObject.spriteName = string.Empty;

                var costLabel = cardList[i].transform.FindChild("card_cost").gameObject.GetComponent<UILabel>();
                costLabel.text = String.Empty;
                cardList[i].transform.FindChild("card_cost_sp").gameObject.SetActive(false);

                uiManager.CardCovers[i].gameObject.SetActive(false);
            }
            #endregion
        }
        // An empty deck shows the card refill prompt; any cards hide it. SetActive is only called
        // when the state actually changes.
        if (cardCnt == 0)
        {
            if (uiManager.CardRefill.activeSelf == false)
            {
                uiManager.CardRefill.SetActive(true);
            }
        }
        else
        {
            if (uiManager.CardRefill.activeSelf == true)
            {
                uiManager.CardRefill.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Subtracts a card's SP cost from the cached sp and forces a full card redraw so affordability
    /// is checked again.
    /// </summary>
    public void SPCutBack(int cut_sp)
    {
        this.sp = this.sp - cut_sp;
        this.cardReset(true);
    }

    /// <summary>
    /// Despite the name, sets sp to the given value rather than adding it, then forces a card
    /// redraw.
    /// </summary>
    public void SPIncrease(int in_sp)
    {
        this.sp = in_sp;
        this.cardReset(true);
    }
    /// <summary>
    /// Takes the holder's current ContextData as Context and forces every card slot to redraw.
    /// </summary>
    public void AutoRefresh()
    {
        this.Context = AllData.ContextData;
        this.cardReset(true);
    }

    /// <summary>
    /// Does the same as AutoRefresh.
    /// </summary>
    public void FactCallbackRefresh()
    {
        this.Context = AllData.ContextData;
        this.cardReset(true);
    }

    /// <summary>
    /// Fills the hand on first load: each slot i below the deck length gets its card data, image,
    /// frame, icon and cost. Unlike cardReset, it doesn't blank unused slots, set covers or check
    /// cost.
    /// </summary>
    void cardSetUp()
    {
        var cardDeck = ContextDeck;
        int cardCnt = cardDeck.Length;

        // Loops over every deck entry, so each index must have a slot in cardList, which holds
        // five.
        for (int i = 0; i < cardCnt; i++)
        {
            var e = cardList[i].GetComponent<CardParam>();

            var cCard = cardDeck[i].Obj;
            e.CardMstId = cCard.GetNumber("card_mst_id").ToString();
            e.CardDataId = cCard.GetNumber("card_data_id").ToString();
            e.Attribute = (int)cCard.GetNumber("attribute");
            e.SkillData = cCard.GetObject("skill");
            e.CardCost = (int)cCard.GetObject("skill").GetNumber("sp");
            e.IsFinalEvol = cCard.GetBoolean("is_final_evol");

            AllData.GetImg(cardList[i].transform.FindChild("card_core").gameObject, e.CardMstId, 0.1f);

            var frameObj = cardList[i].transform.FindChild("card_frame").gameObject.GetComponent<UISprite>();
            var templateStr = string.Format("{0}", (e.Attribute - 1) % 3 + 1);
            frameObj.spriteName = "frame_scard0" + templateStr;


            var attrIconObject = frameObj.transform.FindChild("icon").gameObject.GetComponent<UISprite>();
            if(e.IsFinalEvol == true)
            {
                attrIconObject.spriteName = "frame_scard_icon04";
            }
            else
            {
                attrIconObject.spriteName = "frame_scard_icon0" + e.Attribute;
            }


            var costLabel = cardList[i].transform.FindChild("card_cost").gameObject.GetComponent<UILabel>();
            costLabel.text = e.CardCost.ToString();
            cardList[i].transform.FindChild("card_cost_sp").gameObject.SetActive(true);
            
        }

    }

    #region VanguardSetUp

    /// <summary>
    /// Spawns one unit per front-row member. On the left, each member gets a JobSolo prefab renamed
    /// to its uid and linked to its status bar. On the right, index 0 is always the boss, and later
    /// enemies spawn only with nonzero HP. The boss HP bar and attribute effects are set up last.
    /// </summary>
    void vangurardSet()
    {
        int lhsCnt = LhsVangurd.Count;
        int rhsCnt = RhsVangurd.Count;

        /*
         * get status and base user status then create Player as a prefab
         * if player is alive
         * Status => up and down && HP
         * Job => Light and Default version
         *
         */
        #region RHS/LHS

        for (int i = 0; i < lhsCnt; i++)
        {
            //adjust player position;

            var position = new Vector3(0, 0, 0);

            //prefab of player
            object Job = Resources.Load("Sprites/job/JobSolo");
            GameObject mother = (GameObject)Job;
            GameObject createdJob = Instantiate(mother);
            GameObject targetAct = null;

            // Parents the new prefab under slot i, then renames it to the member's uid so it can
            // be found again by that name.
            createdJob.transform.parent = this.lhsList[i].transform;
            createdJob.name = "job_class";//prefab_name

            //uid
            this.lhsList[i].transform.FindChild("job_class").name = LhsVangurd[i].GetObject("user_data").GetNumber("uid").ToString();
            //target_object
            var act = this.lhsList[i].transform.FindChild(LhsVangurd[i].GetObject("user_data").GetNumber("uid").ToString()).gameObject;
            act.transform.localPosition = position;
            LhsUserList.Add(act);
            SoloActionSpliter player = act.GetComponent<SoloActionSpliter>();
            player.AttackSide = "lhs";
            // Positions are 1-based, so slot index 0 is Position 1.
            player.Position = i + 1;
            var position_no = i;
            // Picks the status bar for the slot; only indexes 0 to 4 have one.
            switch (position_no)
            {
                case 0:
                    targetAct = lhs_1_status;
                    lhs_1_status.SetActive(true);
                    break;
                case 1:
                    targetAct = lhs_2_status;
                    lhs_2_status.SetActive(true);
                    break;
                case 2:
                    targetAct = lhs_3_status;
                    lhs_3_status.SetActive(true);
                    break;
                case 3:
                    targetAct = lhs_4_status;
                    lhs_4_status.SetActive(true);
                    break;
                case 4:
                    targetAct = lhs_5_status;
                    lhs_5_status.SetActive(true);
                    break;
            }
            player.DamageObjectSet();
            player.Status = targetAct;
            var job_no = (int)LhsVangurd[i].GetObject("user_data").GetNumber("job_mst_id");
            Debug.Log(act);
            act.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SoloSolderLoad>().Initialize(job_no.ToString(), this.AllData, false);
            // Listed job ids get their HP bar raised by 0.05 world units.
            if (AllData.adjustHpBar.Any(item => item == job_no))
            {
                act.transform.FindChild("HP").transform.position += (Vector3.up * .05f);
            }
            sortNoSet(act, "lhs", i + 1);


        }
        var cnt = 0;
        while (cnt < rhsCnt)
        {
            // The first right-hand entry is always treated as the boss, whatever its HP.
            if (cnt == 0)
            {
                var position_right = new Vector3(0, 0, 0);
                var img = RhsVangurd[cnt].GetObject("user_data").GetString("unity_enemy_img");
                var redImg = RhsVangurd[cnt].GetObject("user_data").GetString("unity_enemy_red_img");

                //prefab of player

                object Job = Resources.Load("Sprites/boss/Boss");
                GameObject mother = (GameObject)Job;
                GameObject createdJob = Instantiate(mother);
                createdJob.transform.parent = this.rhsList[cnt].transform;
                createdJob.name = "job_class";//prefab_name

                this.rhsList[cnt].transform.FindChild("job_class").name = "BossWrapper";
                var enemy = this.rhsList[cnt].transform.FindChild("BossWrapper").gameObject;
                // Adds the slot index to every sprite's sorting order in the slot; ToArray forces
                // the lazy Select to run.
                this.rhsList[cnt].GetComponentsInChildren<SpriteRenderer>().Select(item => { item.sortingOrder = item.sortingOrder + cnt; return item; }).ToArray();

                enemy.transform.localPosition = position_right;
                RhsUserList.Add(enemy);
                SoloActionSpliter rhs_1_actionSpliter = enemy.GetComponent<SoloActionSpliter>();
                rhs_1_actionSpliter.AttackSide = "rhs";
                rhs_1_actionSpliter.Position = cnt + 1;

                GameObject target_rhs_1_act = rhs_1_status;

                rhs_1_status.SetActive(true);
                rhs_1_actionSpliter.DamageObjectSet();
                rhs_1_actionSpliter.Status = target_rhs_1_act;

                rhs_1_count_object.SetActive(true);
                // The remaining turn count goes on the label named "count_1"; the other enemies
                // use "count_" + (cnt + 1).
                var remain = RhsVangurd[cnt].GetObject("solo_user_data").GetNumber("remaining_turn");
                var remain_turn = remain.ToString();
                //target.find
                GameObject.Find("count_1").GetComponent<UILabel>().text = remain_turn;


                // try getting the mst_id of this enemy
                var mst_id = (int)RhsVangurd[cnt].GetObject("user_data").GetNumber("job_mst_id");

                // bossの場合
                enemy.GetComponent<ReSkinAnimation>().spriteSheetName = "boss" + mst_id;
                enemy.GetComponent<ReSkinAnimation>().getImage(img, redImg, enemy, "boss");

            }
            else
            {
                // Enemies at 0 HP are skipped, so RhsUserList can hold fewer entries than
                // RhsVangurd and their slots stay empty.
                if (RhsVangurd[cnt].GetObject("solo_user_data").GetNumber("hp") != 0)
                {
                    var position_right = new Vector3(0, 0, 0);
                    var img = RhsVangurd[cnt].GetObject("user_data").GetString("unity_enemy_img");
                    var redImg = RhsVangurd[cnt].GetObject("user_data").GetString("unity_enemy_red_img");

                    //prefab of player
                    object Job = Resources.Load("Sprites/enemy/Enemy");
                    GameObject mother = (GameObject)Job;
                    GameObject createdJob = Instantiate(mother);
                    GameObject targetAct = null;

                    createdJob.transform.parent = this.rhsList[cnt].transform;
                    createdJob.name = "job_class";//prefab_name

                    this.rhsList[cnt].transform.FindChild("job_class").name = "EnemyWrapper" + RhsVangurd[cnt].GetObject("user_data").GetNumber("uid").ToString();
                    var enemy = this.rhsList[cnt].transform.FindChild("EnemyWrapper" + RhsVangurd[cnt].GetObject("user_data").GetNumber("uid").ToString()).gameObject;
                    this.rhsList[cnt].GetComponentsInChildren<SpriteRenderer>().Select(item => { item.sortingOrder = item.sortingOrder + cnt; return item; }).ToArray();


                    enemy.GetComponent<Animator>().SetBool("is_kill", false);
                    SpriteRenderer[] spriteRenderers = enemy.GetComponentsInChildren<SpriteRenderer>();
                    enemy.transform.localPosition = position_right;
                    RhsUserList.Add(enemy);
                    SoloActionSpliter rhs_1_actionSpliter = enemy.GetComponent<SoloActionSpliter>();
                    rhs_1_actionSpliter.AttackSide = "rhs";
                    rhs_1_actionSpliter.Position = cnt + 1;

                    switch (cnt)
                    {
                        case 1:
                            targetAct = rhs_2_status;
                            rhs_2_status.SetActive(true);
                            break;
                        case 2:
                            targetAct = rhs_3_status;
                            rhs_3_status.SetActive(true);
                            break;
                        case 3:
                            targetAct = rhs_4_status;
                            rhs_4_status.SetActive(true);
                            break;
                        case 4:
                            targetAct = rhs_5_status;
                            rhs_5_status.SetActive(true);
                            break;
                    }

                    rhs_1_actionSpliter.DamageObjectSet();
                    rhs_1_actionSpliter.Status = targetAct;
                    var mst_id = (int)RhsVangurd[cnt].GetObject("user_data").GetNumber("job_mst_id");

                    enemy.GetComponent<ReSkinAnimation>().getImage(img, redImg, enemy, "enemy");

                    switch (cnt)
                    {
                        case 1:
                            rhs_2_count_object.SetActive(true);
                            break;
                        case 2:
                            rhs_3_count_object.SetActive(true);
                            break;
                        case 3:
                            rhs_4_count_object.SetActive(true);
                            break;
                        case 4:
                            rhs_5_count_object.SetActive(true);
                            break;
                    }

                    var remain = RhsVangurd[cnt].GetObject("solo_user_data").GetNumber("remaining_turn").ToString();
                    //target.find
                    GameObject.Find("count_" + (cnt + 1)).GetComponent<UILabel>().text = remain;

                }
            }

            cnt += 1;
        }

        #endregion

        #region BossVanguard

        // The boss lookup below needs the BossWrapper created for right-hand index 0;
        // GameObject.Find only returns active objects.
        var boss_size = GetSceneData.GetObject("result").GetString("boss_size");
        var boss_attribute = GetSceneData.GetObject("result").GetString("boss_attribute");
        GameObject PosFire = GameObject.Find("eff_boss_fire");
        GameObject PosWater = GameObject.Find("eff_boss_water");
        GameObject PosAir = GameObject.Find("eff_boss_air");
        var bossHpSpot = GameObject.Find("BossWrapper").transform.FindChild("HP").gameObject;

        //adjust position of boss hp bar by boss size
        if (boss_size == "2")
        {
            bossHpSpot.transform.localPosition = new Vector3(0.3f, 0.71f, 0);
        }

        // Attributes "1", "2" and "3" show the fire, water and air effect; any other value hides
        // all three.
        if (boss_attribute == "1")
        {
            PosFire.SetActive(true);
            PosWater.SetActive(false);
            PosAir.SetActive(false);

        }
        else if (boss_attribute == "2")
        {
            PosFire.SetActive(false);
            PosWater.SetActive(true);
            PosAir.SetActive(false);
        }
        else if (boss_attribute == "3")
        {
            PosFire.SetActive(false);
            PosWater.SetActive(false);
            PosAir.SetActive(true);
        }
        else
        {
            PosFire.SetActive(false);
            PosWater.SetActive(false);
            PosAir.SetActive(false);
        }


        #endregion
    }

    #endregion

    //表示されるレイヤーの優先順位の設定
    public void sortNoSet(GameObject target, string side, int no)
    {
        // Sets the left-hand unit's layer order so neighbouring slots overlap in a fixed order.
        // Slots 1 to 5 get offsets 3, 5, 1, 4 and 2. Slot 1 has body and effects at 38, skill
        // effect and bar background at 39, and bar at 40. Slot 2 draws on top of all of them.
        // Right-hand units pass through unchanged.
        var offset = 0;
        if (side == "lhs")
        {
            switch (no)
            {
                case 1:
                    offset = 3;
                    break;
                case 2:
                    offset = 5;
                    break;
                case 3:
                    offset = 1;
                    break;
                case 4:
                    offset = 4;
                    break;
                case 5:
                    offset = 2;
                    break;
            }

            var jobPosition = target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>();
            var attackEffect = target.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>();
            var cardEffect = target.transform.FindChild("card_effect").GetComponent<SpriteRenderer>();
            var skillEffect = target.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>();
            var artsEffect = target.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>();
            var statusUp = target.transform.FindChild("status_up").GetComponent<SpriteRenderer>();
            var statusDown = target.transform.FindChild("status_down").GetComponent<SpriteRenderer>();
            var healPole = target.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>();
            var healBall = target.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>();
            var HpBar = target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>();
            var HpBarBg = target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>();

            jobPosition.sortingOrder = 35 + offset;
            attackEffect.sortingOrder = 35 + offset;
            cardEffect.sortingOrder = 35 + offset;
            skillEffect.sortingOrder = 36 + offset;
            artsEffect.sortingOrder = 35 + offset;
            statusUp.sortingOrder = 35 + offset;
            statusDown.sortingOrder = 35 + offset;
            healPole.sortingOrder = 35 + offset;
            healBall.sortingOrder = 35 + offset;
            HpBar.sortingOrder = 37 + offset;
            HpBarBg.sortingOrder = 36 + offset;
        }
    }

    #region VangurdList

    /// <summary>
    /// Splits both sides' guild members into front rows (party_sequence 1) and back rows
    /// (party_sequence 2); other values are dropped. The front rows are ordered by ascending
    /// member_rank into LhsVangurd and RhsVangurd. The JSON member order decides which members are
    /// read first.
    /// </summary>
    void vanguardSort()
    {

        JSONObject lhsMenber = Context.GetObject("lhs").GetObject("guild").GetObject("member");
        JSONObject rhsMenber = Context.GetObject("rhs").GetObject("guild").GetObject("member");

        List<JSONObject> LhsList = new List<JSONObject>();
        List<JSONObject> RhsList = new List<JSONObject>();

        List<JSONObject> LhsBackList = new List<JSONObject>();
        List<JSONObject> RhsBackList = new List<JSONObject>();

        List<JSONObject> LhsVanguardList = new List<JSONObject>();
        List<JSONObject> RhsVangurdList = new List<JSONObject>();

        foreach (KeyValuePair<string, JSONValue> job in lhsMenber)
        {
            var value = job.Value.Obj;
            LhsList.Add(value);
        }

        foreach (KeyValuePair<string, JSONValue> job in rhsMenber)
        {
            var value = job.Value.Obj;
            RhsList.Add(value);
        }


        for (int i = 0; i < LhsList.Count; i++)
        {
            if (LhsList[i].GetObject("solo_user_data").GetNumber("party_sequence") == 1)
            {
                LhsVanguardList.Add(LhsList[i]);
            }
            else if (LhsList[i].GetObject("solo_user_data").GetNumber("party_sequence") == 2)
            {
                LhsBackList.Add(LhsList[i]);
            }
        }

        for (int i = 0; i < RhsList.Count; i++)
        {
            if (RhsList[i].GetObject("solo_user_data").GetNumber("party_sequence") == 1)
            {
                RhsVangurdList.Add(RhsList[i]);
            }
            else if (RhsList[i].GetObject("solo_user_data").GetNumber("party_sequence") == 2)
            {
                RhsBackList.Add(RhsList[i]);
            }
            // Right-hand collection stops as soon as five front members are found, so members
            // after that aren't read at all, even back-row ones.
            if (RhsVangurdList.Count >= 5)
            {

                break;
            }

        }

        //set priority ;)
        LhsVanguardList.Sort((a, b) => { if (
                a.GetObject("solo_user_data").GetNumber("member_rank") < b.GetObject("solo_user_data").GetNumber("member_rank")) return -1; if (
                a.GetObject("solo_user_data").GetNumber("member_rank") > b.GetObject("solo_user_data").GetNumber("member_rank")) return 1; return 0; });


        RhsVangurdList.Sort((a, b) => {
            if (
                a.GetObject("solo_user_data").GetNumber("member_rank") < b.GetObject("solo_user_data").GetNumber("member_rank"))
                return -1;

            if (
                a.GetObject("solo_user_data").GetNumber("member_rank") > b.GetObject("solo_user_data").GetNumber("member_rank"))
                return 1;

            return 0;
        });
        LhsVangurd = LhsVanguardList;
        RhsVangurd = RhsVangurdList;
    }

    /// <summary>
    /// Returns the player's 1-based front slot, found by matching uid in the sorted LhsVangurd. A
    /// status position other than 1 returns 6 and marks the player as back row. A front-row player
    /// whose uid isn't found returns 0.
    /// </summary>
    int playerSearch()
    {
        var playerStatus = Context.GetObject("status");
        var playerPosition = playerStatus.GetObject("player").GetNumber("position");
        if (playerPosition == 1)
        {
            PlayerIsVangurad = true;

            for (int i = 0; i < LhsVangurd.Count; i++)
            {
                if (LhsVangurd[i].GetObject("user_data").GetNumber("uid") == playerStatus.GetObject("player").GetNumber("uid"))
                {

                    return i + 1;
                }
            }
        }
        else
        {
            PlayerIsVangurad = false;
            return 6;
        }
        return 0;
    }

    #endregion

    //from JSOn data to List<JSONObject>
    public static List<JSONObject> AffectListGenerate(JSONObject param)
    {
        List<JSONObject> result = new List<JSONObject>();
        foreach (KeyValuePair<string, JSONValue> job in param)
        {
            var value = job.Value.Obj;
            result.Add(value);
        }
        return result;
    }

    /// <summary>
    /// Shows the left side's combo count and whether the combo attack is active; it runs every
    /// frame once Context is set.
    /// </summary>
    void comboStatus()
    {
        int attakCount = (int)Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetNumber("count");
        bool attacking = Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetBoolean("active");
        uiManager.SetCombo(attakCount, "lhs");
        uiManager.ComboChanceSet(attacking);

    }

    #region methods for spliter
    /// <summary>
    /// Asks each slot's action splitter to refresh, skipping slots without one. The flag
    /// checkDeadOrAliveOnly is passed through to every splitter, and lhsListOnly stops after the
    /// left side.
    /// </summary>
    public void ExeActionSpliter(bool checkDeadOrAliveOnly = false, bool lhsListOnly = false)
    {
        var lhsLength = this.lhsList.Length;
        var rhsLength = this.rhsList.Length;

        this.lhsList.ToObservable().Where(item => item.GetComponentInChildren<SoloActionSpliter>() != null).Subscribe(item =>
        {
            item.GetComponentInChildren<SoloActionSpliter>().RefreshData(checkDeadOrAliveOnly);
        });

        if(lhsListOnly)
        {
            return;
        }

        this.rhsList.ToObservable().Where(item => item.GetComponentInChildren<SoloActionSpliter>() != null).Subscribe(item =>
        {
            item.GetComponentInChildren<SoloActionSpliter>().RefreshData(checkDeadOrAliveOnly);
        });
    }
    #endregion

    #region LoadingMask

    /// <summary>
    /// The spinner always shows; screenLocking decides whether the background and tips show with
    /// it.
    /// </summary>
    public void ShowLoadingIndicator(bool screenLocking = false)
    {
        this.loadingUnit.SetActive(true);
        this.loadingScreenBg.SetActive(screenLocking);
        this.loadingIndicator.SetActive(true);
        this.loadingTips.SetActive(screenLocking);
    }

    /// <summary>
    /// Hides every part of the loading screen, whatever ShowLoadingIndicator turned on.
    /// </summary>
    public void HideLoadingIndicator()
    {
        this.loadingUnit.SetActive(false);
        this.loadingScreenBg.SetActive(false);
        this.loadingIndicator.SetActive(false);
        this.loadingTips.SetActive(false);
    }

    /// <summary>
    /// Does nothing when the UI manager has no tap guard assigned.
    /// </summary>
    public void EnableTapGuard()
    {
        if (this.uiManager.tapGuard != null)
        {
            this.uiManager.tapGuard.SetActive(true);
        }
    }

    public void DisableTapGuard()
    {
        if (this.uiManager.tapGuard != null)
        {
            this.uiManager.tapGuard.SetActive(false);
        }
    }

    #endregion

    #region BGM

    /// <summary>
    /// Switches to the solo BGM only when a BGM has played before and it isn't already solo_bgm; an
    /// empty last name leaves sound unchanged.
    /// </summary>
    public void UpdateBGM()
    {
        var lastBgmName = SoundManager.Instance.LastPlayedBackNameOfBGM;
        if (String.IsNullOrEmpty(lastBgmName))
        {
            return;
        }

        if (!lastBgmName.Equals("solo_bgm"))
        {
            SoundManager.Instance.PlayBGM(SoundMapper.Solve("solo_bgm"), true);
        }
    }

    #endregion

}
