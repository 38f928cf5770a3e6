/*
 * Runs a battle scene between two guilds, the lhs and rhs sides. It reads a JSON context from the
 * JsonHolder that covers both guilds, the player's status, the deck and the art data. From it, the
 * class builds the front-line and back-line characters and keeps the HUD in step with later
 * contexts. Start caches scene components and launch parameters, and Initialize must then be
 * called once the context is loaded. After that, Update re-reads combo, chat, member count, HP/SP
 * and BGM every frame, while the timeUpdate coroutine checks the siege mode every four seconds.
 * AutoRefresh and FactCallbackRefresh swap in a new context and redraw the hand, and
 * SPCutBack/SPIncrease change the cached SP before redrawing it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.IO;
using UniRx;
using Gemini;
using UnityEngine.UI;
using Aries.Common;
using Boomlagoon.JSON;
/// <summary>
/// Scene controller. Awake stores the latest instance in a static field, Start wires scene objects,
/// and Initialize builds everything from the context. Most per-frame work reads nested context keys
/// directly, so it runs only once Context is set.
/// </summary>
public class Main : MonoBehaviour
{
    /// <summary>
    /// Update and timeUpdate only wait while this is null, so per-frame context reads begin after
    /// Initialize or AutoRefresh assigns it.
    /// </summary>
    public JSONObject Context;
    public JSONObject Delta;
    public GameObject JsonDataHolder;
    public JsonHolder AllData;

    public bool IsNormalMode = true;
    public bool IsAnimation = false;

    /// <summary>
    /// Front-line members per side, taken from SetSolderData in Initialize. Entry x is placed in
    /// slot lhsList[x] or rhsList[x] and gets screen position x + 1.
    /// </summary>
    public List<SolParam> LhsVangurd;
    public List<SolParam> RhsVangurd;

    public bool PlayerIsVangurad;
    /// <summary>
    /// Set by playerSearch: the 1-based index among lhs front-line members, 6 for a player not in
    /// position 1, or 0 when a front-line uid isn't found.
    /// </summary>
    public int PlayerPosition;
    int playerID;

    public List<SolParam> LhsBack;
    public List<SolParam> RhsBack;

    public GameObject G_lhs_1;
    public GameObject G_lhs_2;
    public GameObject G_lhs_3;
    public GameObject G_lhs_4;
    public GameObject G_lhs_5;
    /// <summary>
    /// Built in Start from G_lhs_1 to G_lhs_5 in that order, so it always has five entries, though
    /// vangurardSet fills only as many as there are members.
    /// </summary>
    [System.NonSerialized] public GameObject[] lhsList;

    public GameObject G_rhs_1;
    public GameObject G_rhs_2;
    public GameObject G_rhs_3;
    public GameObject G_rhs_4;
    public GameObject G_rhs_5;
    [System.NonSerialized] public GameObject[] rhsList;

    public GameObject RightWrapper; //右サイド保持用
    public GameObject LhsBackObj;
    public GameObject LhsBackMyselfObj;
    public GameObject RhsBackObj;
    public GameObject CastlePac;
    public GameObject DeadPac;
    public GameObject LoadingBg;
    public GameObject LoadingIcon;
    public GameObject LoadingTips;
    public Text LoadingTipsText;
    public GameObject OverallCover;
    public GameObject[] LhsBackList;
    public List<GameObject> LhsUserList;
    public List<GameObject> RhsUserList;
    public List<GameObject> LhsBackUserList;    //後衛バック用ユーザーリスト
    public List<GameObject> RhsBackUserList;
    public GameObject Card1;
    public GameObject Card2;
    public GameObject Card3;
    public GameObject Card4;
    public GameObject Card5;
    public Texture2D BlankCard;
    /// <summary>
    /// The five hand slots in fixed order; cardSetUp and cardReset pair slot i with entry i of the
    /// deck's card_list.
    /// </summary>
    GameObject[] cardList;
    public JSONArray ContextDeck;

    public bool IsSiegeMode = false;
    public bool IsDeadMode = false;
    public CastleActionSpliter CsSpliter;   //城攻めモード上級者寄りスクリプト置き場
    public DeadModeManager DdManager;   //死亡モードマネージャー

    public List<ArtData> artsData;
    public JSONObject lhs_art;
    public JSONObject rhs_art;
    UIBtnObjects uiObjects;
    public SkillAction skillManager;
    public ArtAction ArtManager;
    int hpMax;
    /// <summary>
    /// -1 marks a value not read yet. The first playerStatus pass sees it, loads HP and max HP from
    /// the context and draws the bar without the change checks; sp below works the same way.
    /// </summary>
    int hp = -1;
    int spMax;
    int sp = -1;
    /// <summary>
    /// Sum of both guilds' points at the last draw; battleScoreCal redraws the score bar only when
    /// the sum changes or on the first pass.
    /// </summary>
    long totalScore;
    /// <summary>
    /// Text last shown for attack and defence power, after battlePower has formatted it with group
    /// separators.
    /// </summary>
    string attack_power = "0";
    string defense_power = "0";
    /// <summary>
    /// Last reinforcement values shown. They start at 0, so a first value of 0 takes no branch in
    /// battlePower and leaves the plus/minus labels as they are in the scene.
    /// </summary>
    int attack_rein;
    int defense_rein;
    string chatMessage;
    /// <summary>
    /// Stays true until the end of the first playerStatus pass, so battleScoreCal draws once even
    /// when the point total is still 0.
    /// </summary>
    bool isFirst = true;
    /// <summary>
    /// Unix epoch in UTC; enemyArtStatus subtracts it from the current time to get whole seconds.
    /// </summary>
    DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private Dictionary<string, string> receivedParameter;

    public Animator LeftAnimt;
    public Animator CenterAnimt;
    public Animator RightAnimt;
    public AudioSource LeftAudio;
    public AudioSource CenterAudio;
    public AudioSource RightAudio;

    static Main instance;
    public string battleStatus;
    public string soundType;
    public string backgroundType;

    #region --- [Mustache] ---
    IDisposable mainBgmRx;
    #endregion

    /// <summary>
    /// Icon slots for each side's eternal arts. Awake adds an Image to each slot and keeps it at
    /// the same index in lhsEternalTexture/rhsEternalTexture, hidden until eternalArt loads a
    /// picture into it.
    /// </summary>
    public GameObject[] lhsEternals;
    public GameObject[] rhsEternals;
    public Image[] lhsEternalTexture;
    public Image[] rhsEternalTexture;
    CastleActionSpliter castleAction;
    SetSiegeData siegeData;

    /// <summary>
    /// Runs before Start. It sets the static instance and the audio listener, then gives each
    /// eternal slot a disabled Image so eternalArt can fill the slots by index later.
    /// </summary>
    private void Awake()
    {
        instance = this;
        SoundManager.Instance.SetupAudioListener();

        lhsEternalTexture = new Image[lhsEternals.Length];
        rhsEternalTexture = new Image[rhsEternals.Length];

        for(int i = 0; i < lhsEternals.Length; i++)
        {
            lhsEternalTexture[i] = lhsEternals[i].AddComponent<Image>();
            lhsEternalTexture[i].enabled = false;
        }

        for (int i = 0; i < rhsEternals.Length; i++)
        {
            rhsEternalTexture[i] = rhsEternals[i].AddComponent<Image>();
            rhsEternalTexture[i].enabled = false;
        }
    }
    // Use this for initialization
    void Start()
    {
        // The cover stays up while the scene is built; Initialize hides it together with the
        // loading background, icon and tips.
        OverallCover.SetActive(true);
        Application.targetFrameRate = 30;
        IsNormalMode = true;
        IsSiegeMode = false;
        IsDeadMode = false;
        // These arrays are built here, not serialized, so anything that indexes lhsList, rhsList
        // or cardList must run after Start.
        lhsList = new GameObject[] { G_lhs_1, G_lhs_2, G_lhs_3, G_lhs_4, G_lhs_5 };
        rhsList = new GameObject[] { G_rhs_1, G_rhs_2, G_rhs_3, G_rhs_4, G_rhs_5 };
        cardList = new GameObject[]{
			Card1,Card2,Card3,Card4,Card5
		};
        // Objects named Castle_mode, Dead_mode and UI_root_Canvas must exist and be active when
        // Start runs, because GetComponent is called straight on each Find result and Find only
        // sees active objects.
        CsSpliter = GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>();
        DdManager = GameObject.Find("Dead_mode").GetComponent<DeadModeManager>();
        uiObjects = GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>();
        skillManager = GameObject.Find("UI_root_Canvas").GetComponent<SkillAction>();
        ArtManager = GameObject.Find("UI_root_Canvas").GetComponent<ArtAction>();

        /* イベントログ用の戦闘ステータスを取得 */
        this.receivedParameter = PersistentDataManager.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
        // Launch parameters are optional. A missing key only logs, leaving battleStatus, soundType
        // or backgroundType null.
        if(this.receivedParameter != null)
        {
            if (this.receivedParameter.ContainsKey("battle_status"))
            {
                this.battleStatus = this.receivedParameter["battle_status"];
                // The status is also copied onto the JsonHolder component.
                JsonDataHolder.GetComponent<JsonHolder>().battleStatus = this.battleStatus;
            }
            else
            {
                Debug.Log("battleStatus not found");
            }

            if (this.receivedParameter.ContainsKey("sound_type"))
            {
                this.soundType = this.receivedParameter["sound_type"];
            }
            else
            {
                Debug.Log("soundType not found");
            }

            if (this.receivedParameter.ContainsKey("background_type"))
            {
                this.backgroundType = this.receivedParameter["background_type"];
            }
            else
            {
                Debug.Log("backgroundType not found");
            }
        }

        // パラメータは使い終わったら削除しておく
        if(this.receivedParameter != null)
        {
            // Deleted after reading, so a later entry into this scene doesn't pick up these values
            // again.
            PersistentDataManager.Instance.Destroy("ReceivedParameter");
        }
        // Pushes this scene's name onto the history that the Escape handler in Update walks back
        // through.
        HistoryManager.Instance.PushUnitySceneHistory(Application.loadedLevelName);

        this.LoadingTipsText.text = TipsDataStore.GetTips (TipsDataStore.ETipsTypes.Gvg);
    }

    // Update is called once per frame
    void Update()
    {
        // Escape is checked before the Context test, so going back works even before Initialize
        // has run.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HistoryManager.Instance.HistoryBack();
        }

        if (Context == null)
        {
            return;
        }

        // Each of these re-reads the context every frame and either compares with a cached value
        // or just sets the UI again.
        comboStatus();
        setChatMessage();
        memberCount();
        playerStatus();

        // The cast to UnityEngine.Object uses the engine's boolean conversion, so a destroyed
        // UIBtnObjects counts as false here.
        if ((UnityEngine.Object)uiObjects)
        {
            // The deck-change button shows only when the change cooldown is at 0 or below and
            // preTimer lies in (10, 180]. For example, preTimer 11 shows it, while 10 or 181 hides
            // it. The front or rear button is picked by the player's line.
            if (uiObjects.deckChangeTimer() <= 0 && uiObjects.preTimer() > 10 && uiObjects.preTimer() <= 180)
            {
                if (this.PlayerIsVangurad)
                {
                    uiObjects.FrontDeckChangeBtn.gameObject.SetActive(true);
                    uiObjects.FrontDeckChangeBtn.interactable = true;
                }
                else
                {
                    uiObjects.RearDeckChangeBtn.gameObject.SetActive(true);
                    uiObjects.RearDeckChangeBtn.interactable = true;
                }
            }
            else
            {
                // Outside that window both buttons are hidden, whatever the player's line.
                uiObjects.FrontDeckChangeBtn.gameObject.SetActive(false);
                uiObjects.RearDeckChangeBtn.gameObject.SetActive(false);
            }
        }

        UpdateBGM();
    }

    /// <summary>
    /// Started once at the end of Initialize and runs for the life of this component. While Context
    /// is null it waits one frame at a time. Otherwise it calls ModeChange every four seconds,
    /// skipping the call while IsAnimation is set.
    /// </summary>
    IEnumerator timeUpdate()
    {
        while (true)
        {
            if (Context == null)
            {
                yield return null;
                continue;
            }

            if (!IsAnimation)
            {
                ModeChange();
            }

            yield return new WaitForSeconds(4);
        }
    }

    /// <summary>
    /// Read-only; assigned from status.player.uid during Initialize.
    /// </summary>
    public int PlayerID 
    { 
        get 
        {
            return this.playerID;
        } 
    }

    /// <summary>
    /// Cached SP. It is -1 until playerStatus first reads gvg_sp, and SPCutBack and SPIncrease
    /// change it between contexts.
    /// </summary>
    public int Sp
    {
        get
        {
            return this.sp;
        }
    }

    public int SpMax
    {
        get
        {
            return this.spMax;
        }
    }

    /// <summary>
    /// Each call appends a new entry to the shared SpriteCacheList; an existing entry with the same
    /// job_no is neither looked up nor replaced.
    /// </summary>
    public void SetJobCache(Sprite[] sprite, string job_no)
    {
        SpriteCache cache = new SpriteCache();
        cache.Name = job_no;
        cache.Sprites = sprite;
        SpriteCacheList.SpriteList.Add(cache);
    }

    /// <summary>
    /// Builds the scene from the loaded context and is meant to run once. PlayerPosition from
    /// playerSearch feeds BtnBind further down, and the member lists must be read before
    /// vangurardSet and backSet create the characters. timeUpdate starts last, so its first
    /// ModeChange poll runs against a built scene.
    /// </summary>
    public void Initialize()
    {
        AllData = JsonDataHolder.GetComponent<JsonHolder>();
        AllData.GetScenedata();
        Context = AllData.ContextData;
        LhsVangurd = GetComponent<SetSolderData>().LHSVangurdList;
        RhsVangurd = GetComponent<SetSolderData>().RHSVangurdList;
        LhsBack = GetComponent<SetSolderData>().LHSBackList;
        RhsBack = GetComponent<SetSolderData>().RHSBackList;

        // A context missing deck, status, lhs or rhs sends the player to the top page through the
        // JsonHolder.
        if(Context == null ||
            Context.GetObject("deck") == null ||
            Context.GetObject("status") == null ||
            Context.GetObject("lhs") == null ||
            Context.GetObject("rhs") == null
        )
        {
            AllData.MoveToTopPage();
        }
        // The same happens if any scene object looked up later in this method is absent or
        // inactive.
        if (GameObject.Find("UI_root_Canvas") == null || GameObject.Find("StatusScreenWrapper") == null || GameObject.Find("Castle_mode") == null)
        {
            AllData.MoveToTopPage();
        }
        vanguardSort();
        // Also sets PlayerIsVangurad, which Update, playerStatus, initSiegeMode and ChangePosition
        // read.
        PlayerPosition = this.playerSearch();
        Debug.Log(PlayerPosition);
        siegeData = GameObject.Find("Castle_mode").GetComponent<SetSiegeData>();
        ContextDeck = Context.GetObject("deck").GetArray("card_list");
        artsData = GetComponent<SetArtData>().ArtList;
        lhs_art = Context.GetObject("lhs").GetObject("art");
        rhs_art = Context.GetObject("rhs").GetObject("art");

        // An empty art_effect on the rhs art turns the enemy art timer off; otherwise the timer is
        // driven by the rhs art object.
        if(rhs_art.GetString("art_effect") == string.Empty) {
            ArtManager.setRightArtsTimer(false, null);
            Debug.Log("Art is null");
        } else {
            ArtManager.setRightArtsTimer(true, rhs_art);
            Debug.Log("Art is not null");
        }

        // Kept for JumpToGuildPage, so leaving for a guild page needs no context lookup.
        lhs_guild_data_id = (int)Context.GetObject("lhs").GetObject("guild").GetObject("data").GetNumber("guild_data_id");
        rhs_guild_data_id = (int)Context.GetObject("rhs").GetObject("guild").GetObject("data").GetNumber("guild_data_id");

        int lhsVangCount = LhsVangurd.Count;
        int rhsVangCount = RhsVangurd.Count;
        this.playerID = (int)Context.GetObject("status").GetObject("player").GetNumber("uid");
        vangurardSet();
        cardSetUp();
        backSet();
        setChatMessage();
        updateNotifyButton();
        CsSpliter.SetData();
        DdManager.SetData();
        // UIPositionSet gets the raw position value from the context, not the slot number that
        // playerSearch computed.
        uiObjects.UIPositionSet((int)Context.GetObject("status").GetObject("player").GetNumber("position"));
        uiObjects.NormalModeStatusSet(5, 5);
        ModeChange();
        uiObjects.GuildNameSet(Context.GetObject("lhs").GetObject("guild").GetObject("data").GetString("guild_name"), Context.GetObject("rhs").GetObject("guild").GetObject("data").GetString("guild_name"));
        uiObjects.StartTimer();
        uiObjects.SetMaxHP();
        uiObjects.SetMaxSP();
        GameObject.Find("UI_root_Canvas").GetComponent<UIBtnObjects>().BtnBind(this.PlayerPosition, Context.GetObject("status").GetObject("player").GetNumber("uid"));
        // Once deactivated, StatusScreenWrapper can no longer be found by GameObject.Find, so the
        // presence check above only passes while it is still active on entry.
        GameObject.Find("StatusScreenWrapper").SetActive(false);
        // Redraws the hand with forcedReplace right after cardSetUp, then sets up the notification
        // button, art state, enemy art badges and the position-change message.
        this.AutoRefresh();
        memberMax();
        memberCount();
        // castleAction is assigned only here, and ModeChange uses it when SiegeMode is 1.
        castleAction = GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>();

        LoadingBg.SetActive(false);
        LoadingIcon.SetActive(false);
        LoadingTips.SetActive(false);
        OverallCover.SetActive(false);

        StartCoroutine(this.timeUpdate());
    }

    /// <summary>
    /// Asks AssetLoader to dispose of the assets loaded under the common_materials and gvg keys.
    /// </summary>
    void releaseBundle()
    {
        AssetLoader.Instance.DisposeLoadedAsset("common_materials");
        AssetLoader.Instance.DisposeLoadedAsset("gvg");
    }

    /// <summary>
    /// Toggles only the spinning icon; the background and tips are handled by Initialize.
    /// </summary>
    public void LoadOn()
    {
        LoadingIcon.SetActive(true);
    }
    public void LoadOff()
    {
        LoadingIcon.SetActive(false);
    }

    /// <summary>
    /// Uses the lhs guild's participating count only and runs every frame from Update.
    /// </summary>
    void memberCount()
    {
        int cnt = (int)Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("participating");
        uiObjects.SetBattleMemberCount(cnt);
    }

    /// <summary>
    /// Sets the denominator for the member display from the lhs guild total; it is called once from
    /// Initialize.
    /// </summary>
    void memberMax()
    {
        int cnt = (int)Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("total");
        uiObjects.SetMaxMember(cnt);
    }

    /// <summary>
    /// The first call caches and shows the message. Later calls redraw only when the context's
    /// chat_message differs from the cached one. The label gets the text with JSON meta characters
    /// stripped, but the cache keeps the raw string, so the comparison is always against the raw
    /// context value.
    /// </summary>
    void setChatMessage()
    {
        if (chatMessage == null)
        {
            chatMessage = Context.GetObject("general").GetString("chat_message");
            uiObjects.SetChatLabel(StringUtil.StripJsonMetaChars(chatMessage));
            Debug.Log(chatMessage);
        }
        if (chatMessage != Context.GetObject("general").GetString("chat_message"))
        {
            Debug.Log(chatMessage);
            chatMessage = Context.GetObject("general").GetString("chat_message");
            uiObjects.SetChatLabel(StringUtil.StripJsonMetaChars(chatMessage));
        }
    }

    /// <summary>
    /// Both sides' counts go to the UI as strings, but only the lhs active flag decides the
    /// combo-chance display.
    /// </summary>
    void comboStatus()
    {
        string lhsCombo = Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetString("count");
        string rhsCombo = Context.GetObject("rhs").GetObject("combo").GetObject("attack").GetString("count");
        bool comboActive = Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetBoolean("active");
        uiObjects.SetCombo(lhsCombo, "lhs");
        uiObjects.SetCombo(rhsCombo, "rhs");
        uiObjects.ComboChanceSet(comboActive);
    }

    /// <summary>
    /// Sets the player's art state from the lhs art object and SetArtData.IsArtFinished. A
    /// non-empty art object always ends with IsArtNow true and ArtInfo set to the art query
    /// fragment. An empty one ends with IsArtNow false. The art button is enabled only when the art
    /// isn't finished, none is active and artsData has entries. It is disabled when nothing is
    /// active and either no arts are owned or a finished art has cleared. eternalArt runs at the
    /// end of every call.
    /// </summary>
    public void ArtStatus()
    {
        bool isArtFinished = GetComponent<SetArtData>().IsArtFinished;
        JSONObject arts_param = Context.GetObject("lhs").GetObject("art");
        if(arts_param.values.Count == 0) {
            ArtManager.IsArtNow = false;
        } else {
            // ArtInfo holds a query fragment that asks for art info while an art is present; the
            // branches below clear it once the art is gone.
            AllData.ArtInfo = "&info[]=art";
        }

        if(!ArtManager.IsArtNow && artsData.Count == 0) {
            ArtManager.ArtBtnDisable();
        }

        if(!ArtManager.IsArtNow) {
            if(isArtFinished && arts_param.values.Count == 0) {
                AllData.ArtInfo = string.Empty;
                ArtManager.ArtBtnDisable();
            }
        }

        if(isArtFinished && arts_param.values.Count != 0) {
            ArtManager.IsArtNow = true;
        }

        if(!isArtFinished && arts_param.values.Count != 0) {
            ArtManager.IsArtNow = true;
        }

        // Example: IsArtFinished false, empty art object and three entries in artsData give a
        // cleared ArtInfo, IsArtNow false and an enabled button.
        if (!isArtFinished && arts_param.values.Count == 0 && artsData.Count > 0)
        {
            AllData.ArtInfo = string.Empty;
            ArtManager.IsArtNow = false;
            ArtManager.ArtBtnEnable();
        }

        this.eternalArt();
    }

    /// <summary>
    /// Fills each side's icons in order. Slot i gets the image whose URL is stored in
    /// eternal_art_img under the i-th entry of eternal_art, and slots past the end of the list are
    /// hidden. For example, with three slots and two lhs entries, slots 0 and 1 start a load and
    /// slot 2 is hidden. loadTexture skips a slot already showing that URL, so calling this on
    /// every refresh only fetches changed images.
    /// </summary>
    void eternalArt()
    {
        JSONArray leftEternals = Context.GetObject("lhs").GetObject("eternal_art").GetArray("eternal_art");
        JSONArray rightEternals = Context.GetObject("rhs").GetObject("eternal_art").GetArray("eternal_art");

        for(int i = 0; i < this.lhsEternalTexture.Length; i++)
        {
            if(i < leftEternals.Length)
            {
                if (i < this.lhsEternalTexture.Length)
                {
                    // The lookup key is the entry's ToString text, so eternal_art values must
                    // match the key strings used in eternal_art_img.
                    StartCoroutine(this.loadTexture(Context.GetObject("lhs").GetObject("eternal_art_img").GetString(leftEternals[i].ToString()).ToString(), this.lhsEternalTexture[i]));
                }
            }
            else
            {
                this.lhsEternalTexture[i].enabled = false;
            }
        }

        for (int i = 0; i < this.rhsEternalTexture.Length; i++)
        {
            if (i < rightEternals.Length)
            {
                if (i < this.rhsEternalTexture.Length)
                {
                    StartCoroutine(this.loadTexture(Context.GetObject("rhs").GetObject("eternal_art_img").GetString(rightEternals[i].ToString()).ToString(), this.rhsEternalTexture[i]));
                }
            }
            else
            {
                this.rhsEternalTexture[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Downloads an image from the JsonHolder's host over http and shows it in img. The sprite is
    /// named after the url, and that name is checked first so a slot already showing this url isn't
    /// fetched again. Backslashes are removed only from the request address; the stored name keeps
    /// the raw url. On error the image is left as it was and the error is logged. The WWW is
    /// disposed on both paths.
    /// </summary>
    IEnumerator loadTexture(string url, Image img)
    {
        if (img.sprite != null && img.sprite.name == url)
        {
            yield break;
        }

        RequestContainer _container = AllData.HTTPClient.CreateContainer("http://" + AllData.Host + url.Replace("\\", string.Empty), true);
        yield return StartCoroutine(_container.WaitForResponse());
        WWW _data = _container.GetWWW();
        if (_data.error == null)
        {
            img.enabled = true;
            // The rect covers the whole downloaded texture, and the pivot sits at its centre.
            img.sprite = Sprite.Create(_data.texture, new Rect(0f, 0f, _data.texture.width, _data.texture.height), new Vector2(0.5f, 0.5f));
            img.sprite.name = url;
        }
        else
        {
            Debug.Log(_data.error);
        }
        _data.Dispose();
    }

    /// <summary>
    /// Picks the enemy art badge from the rhs art timing. Before activate_time it shows the ready
    /// badge, and from activate_time to limit_time inclusive it shows the active badge. With an
    /// empty art object all badges are hidden. Once now is past limit_time while the art object is
    /// still present, neither branch runs and the badges stay as they were.
    /// </summary>
    void enemyArtStatus()
    {
        JSONObject rhsArts_param = Context.GetObject("rhs").GetObject("art");
        long now = (long)(Timecop.UtcNow - epochStart).TotalSeconds;

        if (rhsArts_param.values.Count != 0)
        {
            // The cast to long happens before the division, so this is integer division: 90,500
            // becomes 90. That puts both times in the same whole-second scale as now.
            var arts_activate_time = (long)rhsArts_param.GetNumber("activate_time") / 1000;
            var arts_limit_time = (long)rhsArts_param.GetNumber("limit_time") / 1000;
            if (now < arts_activate_time)
            {
                ArtManager.EnemyArtReadyShow();
            }
            else if (arts_activate_time <= now && now <= arts_limit_time)
            {
                ArtManager.EnemyArtOnShow();
            }
        }
        else if (rhsArts_param.values.Count == 0)
        {
            ArtManager.AllEnemyArtBadgeHide();
        }
    }

    /// <summary>
    /// Runs every frame from Update and keeps the HP and SP bars and the recover prompts in step
    /// with status.player. It finishes by refreshing the score bar and power labels.
    /// </summary>
    void playerStatus()
    {
        JSONObject status = Context.GetObject("status").GetObject("player");
        // First pass. If HP is already 0 outside dead mode the recover prompt appears, and both
        // bars are drawn at current/max; for example, hp 300 of 1200 gives a rate of 0.25.
        if (this.hp == -1)
        {
            if ((int)status.GetNumber("hp") == 0 && !IsDeadMode)
            {
                uiObjects.DispHpRecover(PlayerIsVangurad);
            }

            this.hpMax = (int)status.GetNumber("hp_max");
            this.hp = (int)status.GetNumber("hp");
            float nowHpRate = (float)this.hp / (float)this.hpMax;
            uiObjects.SetHP(nowHpRate, hp);
        }
        if (this.sp == -1)
        {
            this.spMax = (int)status.GetNumber("sp_max");
            this.sp = (int)status.GetNumber("gvg_sp");
            float nowSpRate = (float)this.sp / (float)this.spMax;
            uiObjects.SetSP(nowSpRate, sp);
        }

        // Later passes redraw only on a change of current or max. The recover prompt appears when
        // HP falls from above 0 to exactly 0 while DeadPac is inactive.
        if ((int)status.GetNumber("hp") != this.hp || (int)status.GetNumber("hp_max") != this.hpMax)
        {
            if ((int)status.GetNumber("hp") == 0 && this.hp > 0 && !DeadPac.activeSelf)
            {
                uiObjects.DispHpRecover(PlayerIsVangurad);
            }

            this.hpMax = (int)status.GetNumber("hp_max");
            this.hp = (int)status.GetNumber("hp");
            uiObjects.SetMaxHP();
            float nowHpRate = (float)this.hp / (float)this.hpMax;
            uiObjects.SetHP(nowHpRate, hp);
        }

        // The prompt is hidden again as soon as HP is positive outside dead mode.
        if ((int)status.GetNumber("hp") > 0 && !DeadPac.activeSelf && uiObjects.HpRefill.activeSelf)
        {
            uiObjects.HideHpRecover(PlayerIsVangurad);
        }

        // In dead mode, zero HP shows the dead-mode recover prompt instead, and it is shown again
        // on every frame this holds.
        if ((int)status.GetNumber("hp") == 0 && DeadPac.activeSelf)
        {
            uiObjects.DispDeadHpRecover(PlayerIsVangurad);
        }

        // SP follows the same change check as HP, using gvg_sp as the current value.
        if ((int)status.GetNumber("gvg_sp") != this.sp || (int)status.GetNumber("sp_max") != this.spMax)
        {
            this.spMax = (int)status.GetNumber("sp_max");
            uiObjects.SetMaxSP();
            this.sp = (int)status.GetNumber("gvg_sp");
            float nowSpRate = (float)this.sp / (float)this.spMax;
            uiObjects.SetSP(nowSpRate, sp);
        }

        battleScoreCal();
        battlePower();
        // Cleared only after battleScoreCal has run with isFirst set, which guarantees one forced
        // score draw.
        if (isFirst)
        {
            isFirst = false;
        }
    }

    /// <summary>
    /// The bar rate is the lhs share of the combined points; for example, 300 against 100 gives
    /// 0.75. When both are 0 the bar is set to 0.5 instead of dividing by zero.
    /// </summary>
    void battleScoreCal()
    {
        JSONObject lhs = Context.GetObject("lhs").GetObject("guild");
        JSONObject rhs = Context.GetObject("rhs").GetObject("guild");

        long lhspoint = (long)lhs.GetObject("data").GetNumber("point");
        long rhspoint = (long)rhs.GetObject("data").GetNumber("point");
        if (this.totalScore != (lhspoint + rhspoint) || this.isFirst)
        {
            this.totalScore = lhspoint + rhspoint;
            float rate;
            if (this.totalScore == 0)
            {
                rate = 0.50f;
            }
            else
            {
                rate = (float)lhspoint / (float)(lhspoint + rhspoint);
            }

            uiObjects.SetScore(rate, lhspoint, rhspoint);
        }
    }

    /// <summary>
    /// Reads vanguard status every frame. The reinforced values go through Int32.Parse, so a
    /// missing or non-integer string throws here. Power strings are parsed as double and shown in
    /// N0 form, so "12345" displays as 12,345 under a culture that groups with commas.
    /// </summary>
    void battlePower()
    {
        JSONObject status = Context.GetObject("status").GetObject("vanguard");
        int attack_rein = Int32.Parse(status.GetObject("reinforced").GetString("attack"));
        int defence_rein = Int32.Parse(status.GetObject("reinforced").GetString("defence"));

        if (this.attack_power != status.GetObject("default_status").GetString("attack"))
        {
            this.attack_power = status.GetObject("default_status").GetString("attack");
            this.attack_power = double.Parse(this.attack_power).ToString("N0");
            GameObject.Find("AtkPow").GetComponent<Text>().text = this.attack_power;
        }
        if (this.defense_power != status.GetObject("default_status").GetString("defence"))
        {
            this.defense_power = status.GetObject("default_status").GetString("defence");
            this.defense_power = double.Parse(this.defense_power).ToString("N0");
            GameObject.Find("DefPow").GetComponent<Text>().text = this.defense_power;
        }

        // 強化率
        if (this.attack_rein != attack_rein)
        {
            this.attack_rein = attack_rein;
            if (this.attack_rein == 0)
            {
                GameObject.Find("AtkPlusPow").GetComponent<Text>().text = "[± " + this.attack_rein.ToString("N0") + "]";
                GameObject.Find("AtkMinusPow").GetComponent<Text>().text = string.Empty;
            }
            else if (this.attack_rein > 0)
            {
                GameObject.Find("AtkPlusPow").GetComponent<Text>().text = "[+ " + this.attack_rein.ToString("N0") + "]";
                GameObject.Find("AtkMinusPow").GetComponent<Text>().text = string.Empty;
            }
            else if (this.attack_rein < 0)
            {
                GameObject.Find("AtkPlusPow").GetComponent<Text>().text = string.Empty;
                GameObject.Find("AtkMinusPow").GetComponent<Text>().text = "[- " + this.attack_rein.ToString("N0").Replace("-", "") + "]";
            }
        }
        // Defence uses the same three cases; they are separate ifs, but only one condition can
        // hold for a given value.
        if (this.defense_rein != defence_rein)
        {
            this.defense_rein = defence_rein;
            if (this.defense_rein == 0)
            {
                GameObject.Find("DefPlusPow").GetComponent<Text>().text = "[± " + this.defense_rein.ToString("N0") + "]";
                GameObject.Find("DefMinusPow").GetComponent<Text>().text = string.Empty;
            }
            if (this.defense_rein > 0)
            {
                GameObject.Find("DefPlusPow").GetComponent<Text>().text = "[+ " + this.defense_rein.ToString("N0") + "]";
                GameObject.Find("DefMinusPow").GetComponent<Text>().text = string.Empty;
            }
            if (this.defense_rein < 0)
            {
                GameObject.Find("DefPlusPow").GetComponent<Text>().text = string.Empty;
                GameObject.Find("DefMinusPow").GetComponent<Text>().text = "[- " + this.defense_rein.ToString("N0").Replace("-", "") + "]";
            }
        }
    }

    //SiegeMode in
    public void ModeChange()
    {
        if (this.siegeData.SiegeParam.SiegeMode == 2 && !CastlePac.activeSelf)
        {

            // SiegeInfo holds a query fragment asking for siege info, set whenever siege or dead
            // mode starts.
            AllData.SiegeInfo = "&info[]=siege";
            this.initSiegeMode();
            this.uiObjects.RightStatusHide();
        }
        if (this.siegeData.SiegeParam.SiegeMode == 1)
        {
            if (CastlePac.activeSelf || DeadPac.activeSelf)
            {
                castleAction.ForceCastleKnockdown();
            }
        }

        if (this.siegeData.SiegeParam.SiegeMode == 3 && !DeadPac.activeSelf)
        {
            AllData.SiegeInfo = "&info[]=siege";
            this.initDeadMode();
            this.uiObjects.DeadModeStatusSet();
            this.uiObjects.RightStatusHide();
        }
    }

    /// <summary>
    /// Clears IsNormalMode and sets IsSiegeMode, which switches UpdateBGM to the siege track. It
    /// also shows the castle package and health, closes any open skill popup and starts the castle
    /// script. A player not in the front line gets the siege rear buttons in place of the normal
    /// rear buttons.
    /// </summary>
    void initSiegeMode()
    {
        this.IsNormalMode = false;
        this.IsSiegeMode = true;
        CastlePac.SetActive(true);
        uiObjects.CastleHealthSet(true);
        uiObjects.skillManager.SkillPopUpClose();
        if (!PlayerIsVangurad)
        {
            Debug.Log("後衛");
            uiObjects.RearSiegeBtns.SetActive(true);
            uiObjects.RearBtns.SetActive(false);
        }
        GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>().CastleStart();
    }

    /// <summary>
    /// Sets the flags that UpdateBGM and playerStatus read, shows DeadPac and the dead-mode recover
    /// prompt, and moves the five lhs slots to fixed local positions; toNormalMode moves them to
    /// another fixed set.
    /// </summary>
    void initDeadMode()
    {
        Debug.Log("dead_mode");
        this.IsNormalMode = false;
        this.IsDeadMode = true;
        DeadPac.SetActive(true);
        uiObjects.DeadStatusSet(true);
        uiObjects.DispDeadHpRecover(PlayerIsVangurad);
        G_lhs_1.transform.localPosition = new Vector3(0.176f, 0.489f, 0);
        G_lhs_2.transform.localPosition = new Vector3(0.067f, 0.32f, 0);
        G_lhs_3.transform.localPosition = new Vector3(-0.516f, 0.408f, 0);
        G_lhs_4.transform.localPosition = new Vector3(-0.3326541f, 0.4738619f, 0);
        G_lhs_5.transform.localPosition = new Vector3(-0.158f, 0.57f, 0);
    }

    /// <summary>
    /// Only hides the dead-mode recover prompt; flags and positions are left as they are.
    /// </summary>
    public void DeadModeToNormalMode()
    {
        uiObjects.HideDeadHpRecover(PlayerIsVangurad);
    }

    /// <summary>
    /// Only moves the lhs slots back; IsDeadMode, IsNormalMode and DeadPac are left unchanged.
    /// </summary>
    public void toNormalMode()
    {
        G_lhs_1.transform.localPosition = new Vector3(-0.34f, 0.455f, 0);
        G_lhs_2.transform.localPosition = new Vector3(-0.41f, 0.23f, 0);
        G_lhs_3.transform.localPosition = new Vector3(-0.46f, 0.6f, 0);
        G_lhs_4.transform.localPosition = new Vector3(-0.57f, 0.33f, 0);
        G_lhs_5.transform.localPosition = new Vector3(-0.61f, 0.5f, 0);
    }

    void userListSet()
    {
    }

    /// <summary>
    /// Set once by cardSetUp from deck.can_change; cardReset reads it to decide which refill prompt
    /// appears when the deck is empty.
    /// </summary>
    bool canDeckChange;
    /// <summary>
    /// Redraws the five hand slots from the context deck. It first greys out or enables each slot
    /// by comparing the slot's stored cost with the cached sp, using the costs from the previous
    /// draw. It then refreshes slots whose card_mst_id changed, or all of them with forcedReplace,
    /// but skips the card currently in use. Slots past the deck length are blanked, and an empty
    /// deck brings up a refill prompt.
    /// </summary>
    void cardReset(bool forcedReplace = false)
    {
        int i;
        for (i = 0; i < 5; i++)
        {
            if (cardList[i].GetComponent<CardParam>().CardCost > sp)
            {
                skillManager.cardDisable(cardList[i].transform.FindChild("CardCore").gameObject);
            }
            else
            {
                skillManager.cardEnable(cardList[i].transform.FindChild("CardCore").gameObject);
            }
        }

        // With no deck in the context, only the enable/disable pass above takes effect.
        if (Context.GetObject("deck") == null)
        {
            return;
        }
        uiObjects.Deck_change = (long)Context.GetObject("deck").GetNumber("change");

        ContextDeck = Context.GetObject("deck").GetArray("card_list");

        int canUseCard = ContextDeck.Length;

        for (int cardCnt = 0; cardCnt < 5; ++cardCnt)
        {
            CardParam param = cardList[cardCnt].GetComponent<CardParam>();

            // 現在使用中のカードは描画する
            bool isUsed = false;
            // A slot whose stored CardDataId matches the card in use is left untouched, whatever
            // the deck now holds at that index.
            if (!string.IsNullOrEmpty(this.skillManager.UsedCardDataId))
            {
                if (param.CardDataId == this.skillManager.UsedCardDataId)
                {
                    isUsed = true;
                }
            }

            // 使用状態か、使用中のカードでない
            if (cardCnt < canUseCard && !isUsed)
            {
                JSONObject info = ContextDeck[cardCnt].Obj;

                var cardMstId = info.GetNumber("card_mst_id").ToString();
                var deckParam = param.CardMstId;

                // Without forcedReplace only a changed master id redraws the slot, so a different
                // copy of the same card keeps the old CardDataId.
                if (forcedReplace || cardMstId != deckParam)
                {
                    param.CardMstId = info.GetNumber("card_mst_id").ToString();
                    param.CardDataId = info.GetNumber("card_data_id").ToString();
                    param.Attribute = (int)info.GetNumber("attribute");
                    param.SkillData = info.GetObject("skill");
                    param.CardCost = (int)info.GetObject("skill").GetNumber("sp");
                    param.IsFinalEvol = info.GetBoolean("is_final_evol");

                    //カード情報の表示
                    var delay = 0.1f * cardCnt;
                    AllData.GetImg(cardList[cardCnt].transform.FindChild("CardCore").gameObject, param.CardMstId, delay);
                    var cardFrame = cardList[cardCnt].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
                    var cardIcon = cardFrame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
                    cardFrame.enabled = true;
                    cardIcon.enabled = true;
                    // The frame variant cycles 1 to 3 by attribute: attribute 1 gives 1, 3 gives
                    // 3, 4 gives 1 and 5 gives 2. Attribute 0 gives 0, because C#'s % keeps the
                    // sign and (-1 % 3) + 1 is 0. The icon uses the raw attribute unless the card
                    // is final-evolved.
                    string type = ((param.Attribute - 1) % 3 + 1).ToString();
                    var spriteName = "frame_scard0" + type;
                    Sprite spriteData = GetSprite("Image/uguiAtlas", spriteName);
                    cardFrame.sprite = spriteData;

                    string iconName = string.Empty;
                    if (param.IsFinalEvol)
                    {
                        iconName = "frame_scard_icon04";
                    }
                    else
                    {
                        iconName = "frame_scard_icon0" + param.Attribute;
                    }
                    Sprite iconData = GetSprite("Image/uguiAtlas", iconName);
                    cardIcon.sprite = iconData;

                    // カードコストの表示
                    Text cost = cardList[cardCnt].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
                    cost.text = param.CardCost.ToString();
                    cardList[cardCnt].transform.FindChild("CardCostSp").gameObject.SetActive(true);

                    // The cover is shown on a redrawn slot only while the skill manager reports
                    // that cards are being covered.
                    if (skillManager.IsCoveringCard)
                    {
                        uiObjects.CardCovers[cardCnt].gameObject.SetActive(true);
                    }
                    else
                    {
                        uiObjects.CardCovers[cardCnt].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // Clearing the data id keeps a blank slot from ever matching UsedCardDataId, since
                // that match is tried only when UsedCardDataId is non-empty.
                param.CardDataId = string.Empty;

                // 空白のカードを表示
                GameObject cardCore = cardList[cardCnt].transform.FindChild("CardCore").gameObject;
                // A new sprite is made on every blank redraw, with a bottom-left pivot and 600
                // pixels per unit.
                Sprite blankSprite = Sprite.Create(BlankCard, new Rect(0, 0, BlankCard.width, BlankCard.height) , new Vector2(0f, 0f), 600.0f);
                cardCore.GetComponent<Image>().sprite = blankSprite;
                cardList[cardCnt].transform.FindChild("CardListener").gameObject.GetComponent<Button>().interactable = false;

                // 枠とアイコンを指定数以上のカード表示にはさせない
                var cardFrame = cardList[cardCnt].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
                cardFrame.enabled = false;
                var cardIcon = cardFrame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
                cardIcon.enabled = false;

                // カードコストの表示
                Text cost = cardList[cardCnt].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
                cost.text = string.Empty;
                cardList[cardCnt].transform.FindChild("CardCostSp").gameObject.SetActive(false);

                uiObjects.CardCovers[cardCnt].gameObject.SetActive(false);
            }
        }

        // 表示するカードがない場合
        // あくまで見た目の話なので。
        if (canUseCard == 0)
        {
            Debug.Log("deckChangeTimer " + uiObjects.deckChangeTimer());
            if (this.canDeckChange)
            {
                uiObjects.CardRefillHalf.SetActive(true);
                uiObjects.MiniDeckChangeBtn.gameObject.SetActive(true);
            }
            else if (!uiObjects.CardRefill.activeSelf)
            {
                uiObjects.CardRefill.SetActive(true);
            }
        }
        else
        {
            // With cards in hand, all three refill elements are hidden.
            if (uiObjects.CardRefill.activeSelf)
            {
                uiObjects.CardRefill.SetActive(false);
            }
            uiObjects.CardRefillHalf.SetActive(false);
            uiObjects.MiniDeckChangeBtn.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Loads every sprite at the Resources path on each call and returns the first whose name
    /// matches, or null if none does. The card drawing code calls it twice for every slot it draws.
    /// </summary>
    public Sprite GetSprite(string fileName, string spriteName)
    {
        Sprite[] iconlAll = Resources.LoadAll<Sprite>(fileName);
        return Array.Find(iconlAll, (sprite) => sprite.name.Equals(spriteName));
    }

    /// <summary>
    /// Lowers the cached SP and redraws the hand with forcedReplace, so the cost check uses the new
    /// value at once. playerStatus overwrites sp when the context's gvg_sp differs from it.
    /// </summary>
    public void SPCutBack(int cut_sp)
    {
        this.sp -= cut_sp;
        this.cardReset(true);
    }

    /// <summary>
    /// Sets sp to the given value; it does not add to it.
    /// </summary>
    public void SPIncrease(int in_sp)
    {
        this.sp = in_sp;
        this.cardReset(true);
    }

    /// <summary>
    /// Swaps in the JsonHolder's current context. It redraws what Update doesn't poll: the hand,
    /// the notification button, own and enemy art state and the position-change message.
    /// FactCallbackRefresh below does only the first two.
    /// </summary>
    public void AutoRefresh()
    {
        Context = AllData.ContextData;

        this.cardReset(true);
        updateNotifyButton();
        ArtStatus();
        enemyArtStatus();
        checkChangeInfo();
    }

    private void checkChangeInfo()
    {
        // While is_change stays true, every refresh shows the message again.
        bool _isChange = Context.GetObject("party_sequence_change").GetBoolean("is_change");
        if (_isChange)
        {
            uiObjects.PositionChangeMessage(Context.GetObject("party_sequence_change").GetString("msg"));
        }
    }

    public void FactCallbackRefresh()
    {
        Context = AllData.ContextData;

        this.cardReset(true);
        updateNotifyButton();
    }

    /// <summary>
    /// Fills the slots for the first time and stores can_change. Unlike cardReset, it neither
    /// blanks slots past the deck nor checks the card in use, and every image uses the same 0.1 s
    /// delay. It indexes cardList by deck position, so it expects no more than five cards.
    /// </summary>
    void cardSetUp()
    {
        int cardNum = ContextDeck.Length;

        canDeckChange = Context.GetObject("deck").GetBoolean("can_change");

        for (int i = 0; i < cardNum; i++)
        {
            CardParam param = cardList[i].GetComponent<CardParam>();
            JSONObject info = ContextDeck[i].Obj;
            param.CardMstId = info.GetNumber("card_mst_id").ToString();
            param.CardDataId = info.GetNumber("card_data_id").ToString();
            param.Attribute = (int)info.GetNumber("attribute");
            param.SkillData = info.GetObject("skill");
            param.CardCost = (int)info.GetObject("skill").GetNumber("sp");
            param.IsFinalEvol = info.GetBoolean("is_final_evol");

            AllData.GetImg(cardList[i].transform.FindChild("CardCore").gameObject, param.CardMstId, 0.1f);
            var cardFrame = cardList[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
            var cardIcon = cardFrame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
            cardFrame.enabled = true;
            cardIcon.enabled = true;
            string type = ((param.Attribute - 1) % 3 + 1).ToString();
            var spriteName = "frame_scard0" + type;
            Sprite spriteData = GetSprite("Image/uguiAtlas", spriteName);
            cardFrame.sprite = spriteData;

            string iconName = string.Empty;
            if (param.IsFinalEvol)
            {
                iconName = "frame_scard_icon04";
            }
            else
            {
                iconName = "frame_scard_icon0" + param.Attribute;
            }
            Sprite iconData = GetSprite("Image/uguiAtlas", iconName);
            cardIcon.sprite = iconData;

            // カードコストの表示
            Text cost = cardList[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
            cost.text = param.CardCost.ToString();
            cardList[i].transform.FindChild("CardCostSp").gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// For each front-line member in order, creates the side's job prefab under slot x and renames
    /// it to the member's uid so it can later be found by uid. It wires the prefab's ActionSpliter
    /// to the side, its 1-based position and the matching status panel, loads the job sprite and
    /// sets the sorting orders. It expects at most five members per side, the size of lhsList and
    /// rhsList.
    /// </summary>
    void vangurardSet()
    {
        List<SolParam> lhs = LhsVangurd;
        List<SolParam> rhs = RhsVangurd;

        int lhsVangCount = lhs.Count;
        int rhsVangCount = rhs.Count;

        int x = 0;
        for (x = 0; x < lhsVangCount; x++)
        {
            GameObject job = (GameObject)Resources.Load("Sprites/job/Job");
            GameObject Job = (GameObject)UnityEngine.Object.Instantiate(job);
            Job.transform.parent = lhsList[x].transform;
            Job.name = "job_class";
            // The new child is found again by its temporary name and renamed to the uid; FindChild
            // returns the first child with that name.
            lhsList[x].transform.FindChild("job_class").name = lhs[x].Uid.ToString();

            GameObject target = lhsList[x].transform.FindChild(lhs[x].Uid.ToString()).gameObject;
            this.LhsUserList.Add(target);
            ActionSpliter spliter = target.GetComponent<ActionSpliter>();
            spliter.AttackSide = "lhs";
            spliter.Position = x + 1;
            // GameObject.Find sees only active objects, so the panels must be wired here, before
            // the loop below deactivates the unused ones.
            GameObject refStatus = GameObject.Find("Lhs" + spliter.Position + "Status");
            spliter.DamageObjectSet();
            spliter.Status = refStatus;
            var job_no = lhs[x].JobMstId;

            target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_no.ToString(), AllData, true);

            // Jobs listed in adjustHpBar get their HP bar raised by 0.05 world units.
            if (AllData.adjustHpBar.Any(item => item == job_no))
            {
                target.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
            }

            // Setting transform.parent keeps the world position, so local position and scale are
            // reset to place the character at its slot's origin.
            target.transform.localPosition = new Vector3(0, 0, 0);
            target.transform.localScale = new Vector3(1, 1, 1);
            sortNoSet(target, "lhs", (x + 1));
        }

        // 人数設定されてないユーザー情報が出てこないようにする
        var remainderLhsSpirte = (5 - lhsVangCount);
        var tmpPosition = 5;
        for (var i = 0; i < remainderLhsSpirte; i++)
        {
            GameObject.Find("Lhs" + (tmpPosition - i) + "Status").SetActive(false);
        }

        x = 0;
        for (x = 0; x < rhsVangCount; x++)
        {
            GameObject job = (GameObject)Resources.Load("Sprites/job/JobR");
            GameObject Job = (GameObject)UnityEngine.Object.Instantiate(job);
            Job.transform.parent = rhsList[x].transform;
            Job.name = "job_class";
            rhsList[x].transform.FindChild("job_class").name = rhs[x].Uid.ToString();

            GameObject target = rhsList[x].transform.FindChild(rhs[x].Uid.ToString()).gameObject;
            this.RhsUserList.Add(target);
            ActionSpliter spliter = target.GetComponent<ActionSpliter>();
            spliter.AttackSide = "rhs";
            spliter.Position = x + 1;
            GameObject refStatus = GameObject.Find("Rhs" + spliter.Position + "Status");
            spliter.DamageObjectSet();
            spliter.Status = refStatus;
            var job_no =  rhs[x].JobMstId;

            target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().Initialize(job_no.ToString(), AllData, true);

            if (AllData.adjustHpBar.Any(item => item == job_no))
            {
                target.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
            }

            target.transform.localPosition = new Vector3(0, 0, 0);
            target.transform.localScale = new Vector3(1, 1, 1);
            sortNoSet(target, "rhs", (x + 1));
        }

        // 人数設定されてないユーザー情報が出てこないようにする
        var remainderRhsSpirte = (5 - rhsVangCount);
        for (var i = 0; i < remainderRhsSpirte; i++)
        {
            GameObject.Find("Rhs" + (5 - i) + "Status").SetActive(false);
        }
    }

    /// <summary>
    /// Applies the same adjustHpBar raise as vangurardSet to characters that already exist, found
    /// by their uid names. Each call adds another 0.05, so the raise grows with every call.
    /// </summary>
    public void setHPBar()
    {
        List<SolParam> lhs = LhsVangurd;
        List<SolParam> rhs = RhsVangurd;

        int lhsVangCount = lhs.Count;
        int rhsVangCount = rhs.Count;

        int x = 0;
        for (x = 0; x < lhsVangCount; x++)
        {
            var job_no = lhs[x].JobMstId;
            GameObject target = lhsList[x].transform.FindChild(lhs[x].Uid.ToString()).gameObject;
            if (AllData.adjustHpBar.Any(item => item == job_no))
            {
                target.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
            }
        }

        x = 0;
        for (x = 0; x < rhsVangCount; x++)
        {
            var job_no = rhs[x].JobMstId;
            GameObject target = rhsList[x].transform.FindChild(rhs[x].Uid.ToString()).gameObject;
            if (AllData.adjustHpBar.Any(item => item == job_no))
            {
                target.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
            }
        }
    }

    /// <summary>
    /// Turns the position into a depth rank (1→3, 2→5, 3→1, 4→4, 5→2) and offsets it from 35.
    /// Position 2 therefore draws its effects at 40, its skill effect and HP background at 41 and
    /// its HP bar at 42. Effect layers are set for lhs characters only; both sides get the job and
    /// HP-bar orders. A position outside 1 to 5 keeps rank 0.
    /// </summary>
    void sortNoSet(GameObject target, string side, int no)
    { 
		// no = 1:センター, 2:右, 3:左, 4:左奥, 5:右奥
        int effectOrder = 0;
		switch (no)
		{
			case 1: effectOrder = 3; break;
			case 2: effectOrder = 5; break;
			case 3: effectOrder = 1; break;
			case 4: effectOrder = 4; break;
			case 5: effectOrder = 2; break;
		}

		if (side == "lhs")
		{
			target.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = 36 + effectOrder;

			target.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;
		}

		if (side == "lhs" || side == "rhs")
		{
			target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = 35 + effectOrder;

			target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = 37 + effectOrder;

			target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = 36 + effectOrder;
		}
    }

    /// <summary>
    /// Splits each guild's members by party_sequence, 1 into the back lists and 2 into the front
    /// lists; other values are dropped. It then sorts the back lists by member_rank. The front-line
    /// order used for placement comes from SetSolderData.
    /// </summary>
    void vanguardSort()
    {
        JSONObject lhs = Context.GetObject("lhs").GetObject("guild").GetObject("member");
        JSONObject rhs = Context.GetObject("rhs").GetObject("guild").GetObject("member");

        var orderList = new List<JSONObject>();
        var orderList2 = new List<JSONObject>();
        var frontLhs = new List<JSONObject>();
        var frontRhs = new List<JSONObject>();
        var backLhs = new List<JSONObject>();
        var backRhs = new List<JSONObject>();

        // The member object is enumerated as key/value pairs, so order here follows the JSON
        // object's own key order.
        foreach (var item in lhs)
        {
            JSONObject data = item.Value.Obj;
            orderList.Add(data);
        }
        foreach (var item in rhs)
        {
            JSONObject data = item.Value.Obj;
            orderList2.Add(data);
        }


        for (var i = 0; i < orderList.Count; i++)
        {
            if (orderList[i].GetObject("gvg_user_data").GetNumber("party_sequence") == 1)
            {
                backLhs.Add(orderList[i]);
            }
            else if (orderList[i].GetObject("gvg_user_data").GetNumber("party_sequence") == 2)
            {
                frontLhs.Add(orderList[i]);
            }
        }
        for (int i = 0; i < orderList2.Count; i++)
        {
            if (orderList2[i].GetObject("gvg_user_data").GetNumber("party_sequence") == 1)
            {
                backRhs.Add(orderList2[i]);
            }
            else if (orderList2[i].GetObject("gvg_user_data").GetNumber("party_sequence") == 2)
            {
                frontRhs.Add(orderList2[i]);
            }

            // The rhs scan stops once five back-line members have been collected; the lhs scan
            // reads every member.
            if (backRhs.Count >= 5)
            {
                break;
            }
        }
        // Ascending by member_rank; equal ranks compare as 0, and List.Sort is not stable, so
        // their order may change.
        backLhs.Sort((a, b) => a.GetObject("gvg_user_data").GetNumber("member_rank") < b.GetObject("gvg_user_data").GetNumber("member_rank") ? -1 : a.GetObject("gvg_user_data").GetNumber("member_rank") > b.GetObject("gvg_user_data").GetNumber("member_rank") ? 1 : 0);
        backRhs.Sort((a, b) => a.GetObject("gvg_user_data").GetNumber("member_rank") < b.GetObject("gvg_user_data").GetNumber("member_rank") ? -1 : a.GetObject("gvg_user_data").GetNumber("member_rank") > b.GetObject("gvg_user_data").GetNumber("member_rank") ? 1 : 0);
    }

    /// <summary>
    /// Builds the back-line visuals. When a side has any back members, one shared job sprite is
    /// created under LhsBackObj or RhsBackObj. The lhs side gets a second sprite under
    /// LhsBackMyselfObj, drawn one order higher. Then each back member gets an empty object named
    /// by uid, with a BackActionSpliter for its side. The local lists built here are not kept.
    /// </summary>
    void backSet()
    {
        List<SolParam> lhs = LhsBack;
        List<SolParam> rhs = RhsBack;

        GameObject backObj;
        GameObject lhs_Back = GameObject.Find("lhs_back");
        GameObject rhs_Back = GameObject.Find("rhs_back");

        List<GameObject> lhsBackList = new List<GameObject>();
        List<GameObject> rhsBackList = new List<GameObject>();

        //スプライトだけ表示して、動きはモンスターの生死に依存
        int order = 45;
        if (lhs.Count > 0)
        {
            var jobData = (GameObject)Resources.Load("Sprites/job/Job");
            GameObject Job = (GameObject)UnityEngine.Object.Instantiate(jobData);
            Job.name = "back_obj";
            Job.transform.parent = LhsBackObj.transform;
            Job.transform.localPosition = new Vector3(0, 0, 0);
            Job.GetComponent<ActionSpliter>().AttackSide = "lhs";
            Job.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = order + 1;
            Job.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = order;

            // The player's own back sprite draws at 46 with its HP bar at 47, above the shared
            // one.
            int myOrder = 46;
            GameObject MyJob = (GameObject)UnityEngine.Object.Instantiate(jobData);
            MyJob.name = "back_obj";
            MyJob.transform.parent = LhsBackMyselfObj.transform;
            MyJob.transform.localPosition = new Vector3(0, 0, 0);
            MyJob.GetComponent<ActionSpliter>().AttackSide = "lhs";
            MyJob.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
            MyJob.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = myOrder + 1;

            MyJob.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = myOrder;
        }

        if (rhs.Count > 0)
        {
            var jobData = (GameObject)Resources.Load("Sprites/job/JobR");
            GameObject Job = (GameObject)UnityEngine.Object.Instantiate(jobData);
            Job.name = "back_obj";
            Job.transform.parent = RhsBackObj.transform;
            Job.transform.localPosition = new Vector3(0, 0, 0);
            Job.GetComponent<ActionSpliter>().AttackSide = "rhs";
            Job.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = order;
            Job.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = order + 1;
            Job.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = order;
        }

        // These objects carry no sprite; they only give each back member a BackActionSpliter under
        // lhs_back or rhs_back.
        int x = 0;
        for (x = 0; x < lhs.Count; x++)
        {
            backObj = new GameObject();
            backObj.name = lhs[x].Uid.ToString();
            backObj.AddComponent<BackActionSpliter>();
            backObj.GetComponent<BackActionSpliter>().AttackSide = "lhs";
            backObj.transform.parent = lhs_Back.transform;
            lhsBackList.Add(backObj);
        }

        x = 0;
        for (x = 0; x < rhs.Count; x++)
        {
            backObj = new GameObject();
            backObj.name = rhs[x].Uid.ToString();
            backObj.AddComponent<BackActionSpliter>();
            backObj.GetComponent<BackActionSpliter>().AttackSide = "rhs";
            backObj.transform.parent = rhs_Back.transform;
            rhsBackList.Add(backObj);
        }
    }

    /// <summary>
    /// Position 1 means front line. For that case it returns the 1-based index of the player's uid
    /// in LhsVangurd, so the third entry gives 3.
    /// </summary>
    int playerSearch()
    {
        JSONObject status = Context.GetObject("status");

        //vanguard
        if (status.GetObject("player").GetNumber("position") == 1)
        {
            this.PlayerIsVangurad = true;
            for (var i = 0; i < LhsVangurd.Count; i++)
            {
                if (LhsVangurd[i].Uid == (int)status.GetObject("player").GetNumber("uid"))
                {
                    return i + 1;
                }
            }
        }
        else
        {
            this.PlayerIsVangurad = false;
            // Any position other than 1 marks a back-line player.
            return 6;   //backとして6を代入しておく
        }
        // Reached only for a front-line player whose uid isn't in LhsVangurd; PlayerIsVangurad
        // stays true.
        return 0;
    }

    public void ChangePosition(string new_uid)
    {
        JSONObject status = Context.GetObject("status");
        // Acts only when the changed uid is the player's own. It recomputes slot and line and
        // repositions the UI. If the castle siege (mode 2) is running and the player is now
        // back-line, it brings in the siege rear buttons.
        if (new_uid == this.playerID.ToString())
        {
            Debug.Log("UI change");
            this.PlayerPosition = this.playerSearch();
            uiObjects.UIPositionSet((int)Context.GetObject("status").GetObject("player").GetNumber("position"));

            if (this.siegeData.SiegeParam.SiegeMode == 2 && !this.PlayerIsVangurad)
            {
                Debug.Log("後衛");
                uiObjects.RearSiegeBtns.SetActive(true);
                uiObjects.RearBtns.SetActive(false);
            }
        }
    }

    void updateNotifyButton()
    {
        // Reads the top-level notification flag of the context on each refresh.
        var activate = Context.GetBoolean("notification");
        if (activate)
        {
            uiObjects.EnableNotifyButton();
        }
        else
        {
            uiObjects.DisableNotifyButton();
        }
    }

    /// <summary>
    /// 配置された順にユーザーの情報を返します
    /// </summary>
    /// <param name="param"></param>
    /// <returns></returns>
    public static List<JSONObject> AffectListGenerate(JSONObject param)
    {
        // ユーザー情報の配置からソートした
        var orderList = new List<JSONObject>();
        // Entries are added in the object's enumeration order; nothing here reorders them.
        foreach (var item in param)
        {
            JSONObject data = item.Value.Obj;
            orderList.Add(data);
        }
        return orderList;
    }

    /// <summary>
    /// Filled in Initialize from each guild's guild_data_id and used only by JumpToGuildPage.
    /// </summary>
    int lhs_guild_data_id;
    int rhs_guild_data_id;

    public void JumpToGuildPage(string attack_side)
    {
        int guildDataId = 0;
        // A side other than lhs or rhs falls back to id 0. The method then loads the webview
        // scene, which leaves this scene.
        if (attack_side == "lhs")
        {
            guildDataId = this.lhs_guild_data_id;
        }
        else if (attack_side == "rhs")
        {
            guildDataId = this.rhs_guild_data_id;
        }
        WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("guild/?guild_data_id=" + guildDataId.ToString()));
        Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
    }

    /// <summary>
    /// ユーザーに配置された個体のスプリッター実行
    /// </summary>
    /// <remarks>
    /// スキル使用などするとConfigがリフレッシュして、初期値に戻ってしまうので、調整
    /// </remarks>
    public void ExeActionSpliter()
    {
        var lhsCount = this.lhsList.Length;
        var rhsCount = this.rhsList.Length;

        // Calls ForceDataRefresh on the first ActionSpliter under each of the ten slots. Slots
        // with none, such as positions past the member count, are skipped.
        this.lhsList.ToObservable()
                    .Where(item => item.GetComponentInChildren<ActionSpliter>() != null)
                    .Subscribe(item => item.GetComponentInChildren<ActionSpliter>().ForceDataRefresh());

        this.rhsList.ToObservable()
                    .Where(item => item.GetComponentInChildren<ActionSpliter>() != null)
                    .Subscribe(item => item.GetComponentInChildren<ActionSpliter>().ForceDataRefresh());
    }

    /// <summary>
    /// Chooses the BGM each frame by priority: siege, then dead mode, then a battleTimer of 120 or
    /// less, then the normal track. PlayBGM is called only when the chosen track differs from the
    /// last one played, so the same track isn't restarted every frame. Nothing changes until some
    /// BGM has been played, since an empty last name returns early.
    /// </summary>
    public void UpdateBGM()
    {
        if (this.uiObjects == null)
        {
            return;
        }

        string lastBgm = SoundManager.Instance.LastPlayedBackNameOfBGM;

        if (string.IsNullOrEmpty(lastBgm))
        {
            return;
        }

        if (this.IsSiegeMode)
        {
            string bgm = SoundMapper.Solve("gvg_siege");
            if (!lastBgm.Equals(bgm))
            {
                SoundManager.Instance.PlayBGM(bgm, true);
            }
        }
        else if(this.IsDeadMode)
        {
            string bgm = SoundMapper.Solve("gvgrevive");
            if (!lastBgm.Equals(bgm))
            {
                SoundManager.Instance.PlayBGM(bgm, true);
            }
        }
        else if (this.uiObjects.battleTimer() <= 120)
        {
            string bgm = SoundMapper.Solve("gvg_bgm_2min");
            if (!lastBgm.Equals(bgm))
            {
                SoundManager.Instance.PlayBGM(bgm, true);
            }
        }
        else
        {
            string bgm = SoundMapper.Solve("gvg_bgm");
            if (!lastBgm.Equals(bgm))
            {
                SoundManager.Instance.PlayBGM(bgm, true);
            }
        }
    }
}
