/*
 * Runs a guild battle screen. Awake and Start prepare art textures, read the parameters handed
 * over from the previous scene and pick the loading tip. Initialize then loads the JSON context
 * from PVJsonHolder, splits each guild's members into a front line and a back line, spawns
 * character prefabs, fills the five card slots and starts a four-second loop. Update returns until
 * Context is set and then pushes combo, chat, member count, HP, SP, score and power values to the
 * PVBtnReceiver UI on every frame. AutoRefresh and FactCallbackRefresh swap in a newer Context
 * from the holder and rebuild the cards. Cached fields such as hp, sp, chatMessage and the
 * reinforcement values let most UI writes happen only when the JSON value changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Aries.Common;
using Boomlagoon.JSON;
using Gemini;
using UnityEngine;
using UniRx;
using UniLinq;
using Debug = UnityEngine.Debug;

/// <summary>
/// Unity calls Awake first, then Start, which finds uiManager. Initialize needs uiManager, so it
/// must run after Start. Nothing per frame happens until Initialize has set Context.
/// </summary>
public class PVMain : MonoBehaviour
{
    /// <summary>
    /// Battle state that almost every method reads by key. It is replaced from AllData.ContextData
    /// by Initialize, AutoRefresh and FactCallbackRefresh. While it is null, Update and timeUpdate
    /// do nothing beyond the Escape check.
    /// </summary>
    public JSONObject Context;
    public JSONObject Delta;
    public GameObject JsonDataHolder;
    public PVJsonHolder AllData;
    /// <summary>
    /// While true, the timeUpdate loop skips its periodic UI status call.
    /// </summary>
    public bool IsAnimation;

    /// <summary>
    /// The value -1 means "not read yet". On its first pass playerStatus loads hp and sp straight
    /// from Context and pushes them to the UI before any change detection runs.
    /// </summary>
    private int hp = -1;
    /// <summary>
    /// Local SP, which cardReset compares against each card's cost. SPCutBack and SPIncrease change
    /// it directly, but playerStatus overwrites it on the next frame whenever gvg_sp in Context
    /// differs.
    /// </summary>
    private int sp = -1;
    public int PlayerID { get { return playerID; } }
    public int SP { get { return sp; } }
    /// <summary>
    /// The string "0" marks a label not yet filled. battlePower reads default_status into the label
    /// while the stored value is still "0".
    /// </summary>
    private string attack_power = "0", defense_power = "0";
    /// <summary>
    /// Stays true until the end of the first playerStatus pass. This forces battleScoreCal to push
    /// the score once, even when the point sum equals the initial totalScore of 0.
    /// </summary>
    private bool isFirst = true;
    /// <summary>
    /// Unix epoch. enemyArtStatus subtracts it from Timecop.UtcNow to get whole seconds comparable
    /// with the art timestamps.
    /// </summary>
    private DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Set by vanguardSort: members with party_sequence 1, sorted by member_rank ascending. Entry i
    /// belongs to slot i+1, the object lhsList[i].
    /// </summary>
    public List<JSONObject> LhsVangurd, RhsVangurd;
    /// <summary>
    /// Set by playerSearch. It is true only when the player's status position is 1.
    /// </summary>
    public bool PlayerIsVangurad;
    /// <summary>
    /// The player's 1-based front slot, or 6 when not in the front line, or 0 when in the front
    /// line but the uid was not found.
    /// </summary>
    public int PlayerPosition;
    private int playerID;

    /// <summary>
    /// Members with party_sequence 2. backSet spawns one named object per entry.
    /// </summary>
    public List<JSONObject> LhsBack, RhsBack;

    public GameObject G_lhs_1, G_lhs_2, G_lhs_3, G_lhs_4, G_lhs_5;
    /// <summary>
    /// Built in Start from G_lhs_1 to G_lhs_5, so index 0 is slot 1. NonSerialized keeps Unity from
    /// saving the array in the scene.
    /// </summary>
    [NonSerialized]
    public GameObject[] lhsList;
    public GameObject G_rhs_1, G_rhs_2, G_rhs_3, G_rhs_4, G_rhs_5;
    [NonSerialized]
    public GameObject[] rhsList;

    public GameObject RightWrapper, LhsBackObj, RhsBackObj;

    public GameObject LoadingBg, LoadingIcon, LoadingTips;
    public UnityEngine.UI.Text LoadingTipsText;

    public GameObject[] LhsBackList;

    /// <summary>
    /// vangurardSet appends one spawned fighter per front member, in slot order.
    /// </summary>
    public List<GameObject> LhsUserList, RhsUserList, LhsBackUserList, RhsBackUserList;

    public GameObject Card1, Card2, Card3, Card4, Card5;
    public Texture2D BlankCard;

    /// <summary>
    /// The five card slot objects. Index i shows entry i of the deck's card_list.
    /// </summary>
    private GameObject[] cardList;

    /// <summary>
    /// The deck's card_list array. cardReset reads it again from Context on every call.
    /// </summary>
    public JSONArray ContextDeck;

    /// <summary>
    /// Start resets these flags to normal mode.
    /// </summary>
    public bool IsNormalMode = true, IsSiegeMode = false, IsDeadMode = false;

    public JSONArray artsData;
    public JSONObject lhs_art, rhs_art;


    /// <summary>
    /// Found by name in Start. Every UI write in this class goes through it.
    /// </summary>
    private PVBtnReceiver uiManager;

    /// <summary>
    /// The last HP and SP maxima pushed to the UI, kept so playerStatus can spot changes.
    /// </summary>
    private int hpMax, spMax;
    /// <summary>
    /// The sum of both guilds' points at the last score push.
    /// </summary>
    private int totalScore;
    /// <summary>
    /// The last reinforcement bonus written to the labels. battlePower rewrites the labels only
    /// when the parsed value differs from this.
    /// </summary>
    private int attack_rein;
    private int defense_rein;

    /// <summary>
    /// Null until the first setChatMessage call. After that it holds the last message shown.
    /// </summary>
    private string chatMessage;

    /// <summary>
    /// Handoff data from the previous scene. Start reads it once and then removes it from
    /// PersistentDataManager.
    /// </summary>
    private Dictionary<string, string> receivedParameter;
    
    public Animator LeftAnimt, CenterAnimt, RightAnimt;
    public AudioSource LeftAudio, CenterAudio, RightAudio;
    /// <summary>
    /// Static reference to the latest PVMain that ran Awake.
    /// </summary>
    private static PVMain instance;


    /// <summary>
    /// Selects the loading tip in Start. When it is null, Start hides the tip and stops early.
    /// </summary>
    public String battleStatus;
    //SEを取得する変数
    public String soundType;
    //背景を取得する変数
    public string backgroundType;
    private IDisposable mainBgmRx;
    /// <summary>
    /// Awake adds a disabled UITexture to each of these objects. eternalArt fills them by index.
    /// </summary>
    public GameObject[] lhsEternals, rhsEternals;
    public UITexture[] lhsEternalTexture, rhsEternalTexture;
    CastleActionSpliter castleAction;

    // Use this for initialization
    void Start()
    {
        // Start caps the frame rate at 30 and resets the mode flags before any battle data exists.
        Application.targetFrameRate = 30;
        IsNormalMode = true;
        IsSiegeMode = false;
        IsDeadMode = false;

        // The slot arrays keep inspector order, so slot number n is index n-1 everywhere else.
        lhsList = new GameObject[] { G_lhs_1, G_lhs_2, G_lhs_3, G_lhs_4, G_lhs_5 };
        rhsList = new GameObject[] { G_rhs_1, G_rhs_2, G_rhs_3, G_rhs_4, G_rhs_5 };

        cardList = new GameObject[] {
            Card1, Card2, Card3, Card4, Card5
        };

        // Looked up by object name, so the scene must contain an active object called UIManager
        // with a PVBtnReceiver.
        uiManager = GameObject.Find("UIManager").GetComponent<PVBtnReceiver>();

        // Each key is optional. A missing key is only logged and leaves the field at its inspector
        // value.
        receivedParameter = SingletonMonoBehaviour<PersistentDataManager>.Instance.FindData<Dictionary<string, string>>("ReceivedParameter");
        if (receivedParameter != null) {
            if (receivedParameter.ContainsKey("battle_status")) { battleStatus = receivedParameter["battle_status"]; } else { Debug.Log("battleStatus not found"); }
            if (receivedParameter.ContainsKey("sound_type")) { soundType = receivedParameter["sound_type"]; } else { Debug.Log("soundType not found"); }
            if (receivedParameter.ContainsKey("background_type")) { backgroundType = receivedParameter["background_type"]; } else { Debug.Log("backgroundType not found"); }
        }

		// Removes the handoff so that a later load of this scene cannot reuse stale parameters.
		if (receivedParameter != null) {
			SingletonMonoBehaviour<PersistentDataManager>.Instance.Destroy ("ReceivedParameter");
		}

		// Records this scene so that HistoryBack, which Update calls on Escape, can return here.
		SingletonMonoBehaviour<HistoryManager>.Instance.PushUnitySceneHistory( Application.loadedLevelName );

		var BattleStatus = battleStatus;

        // With no battle status, the tip is hidden and the tip text is left unset.
        if (BattleStatus == null)
        {
            LoadingTips.SetActive(false);
            return;
        }


        // "3" selects guild-battle tips and "6" selects PvP tips. Any other value keeps the
        // existing tip text.
        if (BattleStatus.Equals("3")) // ギルドバトル
        {
            LoadingTipsText.text = TipsDataStore.GetTips(TipsDataStore.ETipsTypes.Gvg);
        }
        else if (BattleStatus.Equals("6")) // 暫定：ギルドカードゲームど対戦
        {
            LoadingTipsText.text = TipsDataStore.GetTips(TipsDataStore.ETipsTypes.Pvp);
        }



    }

	/// <summary>
	/// Escape is handled before the Context check, so back navigation works even while the screen
	/// is still loading.
	/// </summary>
	void Update () {

		if(Input.GetKeyDown(KeyCode.Escape)){
			SingletonMonoBehaviour<HistoryManager>.Instance.HistoryBack();
		}

        // The calls below read Context on every frame and rely on their own caches to limit UI
        // writes.
        if (Context == null) return;

        comboStatus();

        setChatMessage();

        memberCount();

		playerStatus();

	}

	/// <summary>
	/// Started once at the end of Initialize and never stopped. After Context exists, it refreshes
	/// the front-line counts every four seconds unless an animation is running.
	/// </summary>
	IEnumerator timeUpdate()
	{
		while (true) {

			// Waits one frame at a time instead of four seconds, so it starts updating as soon as
			// Context appears.
			if (Context == null) {
				yield return null;
				continue;
			}

			if (!IsAnimation) {
				ModeChange ();
				// The counts come from LhsVangurd and RhsVangurd, which are set only by
				// vanguardSort in Initialize. Later context refreshes therefore do not change
				// these numbers.
				uiManager.NormalModeStatusSet (LhsVangurd.Count, RhsVangurd.Count);
			} 

			yield return new WaitForSeconds (4f);


		
		}

	}



    /// <summary>
    /// Wraps the sprites under the job_no name and appends them to the shared SpriteCacheList.
    /// There is no duplicate check, so the same job_no can be added more than once.
    /// </summary>
    public void SetJobCache(Sprite[] sprite, string job_no)
    {

        SpriteCache cache = new SpriteCache();

        cache.Name = job_no;
        cache.Sprites = sprite;

        SpriteCacheList.SpriteList.Add(cache);

    }

    /// <summary>
    /// Runs before Start. It sets the static instance and creates the eternal-art textures that
    /// eternalArt later fills.
    /// </summary>
    void Awake() 
    {

        instance = this;
 
        //AudioListenerをインスタンスの動的生成より先に生成
        SoundManager.Instance.SetupAudioListener();

        // One UITexture per eternal slot, each disabled until loadTexture has a downloaded image
        // to show.
        lhsEternalTexture = new UITexture[lhsEternals.Length]; rhsEternalTexture = new UITexture[rhsEternals.Length];
        for ( int i=0;i<lhsEternals.Length;i++ ) {
            lhsEternalTexture[i] = lhsEternals[i].AddComponent<UITexture>();
            lhsEternalTexture[i].enabled = false;
        }
        for ( int i=0;i<rhsEternals.Length;i++ ) {
            rhsEternalTexture[i] = rhsEternals[i].AddComponent<UITexture>();
            rhsEternalTexture[i].enabled = false;
        }
    }

    /// <summary>
    /// Order matters: GetScenedata fills ContextData, and vanguardSort must set the front lists
    /// before playerSearch, the pvp layout and vangurardSet use them.
    /// </summary>
    public void Initialize()
    {

        AllData = JsonDataHolder.GetComponent<PVJsonHolder>();
        AllData.GetScenedata();
        Context = AllData.ContextData;

		// Must come before playerSearch, which searches LhsVangurd for the player's uid.
		vanguardSort ();

		PlayerPosition = playerSearch ();

		Debug.Log (PlayerPosition);

		// The first deck read. cardSetUp fills the slots from this array.
		ContextDeck = Context.GetObject("deck").GetArray("card_list");

		artsData = Context.GetObject("status").GetArray("art");

		lhs_art = Context.GetObject ("lhs").GetObject ("art");
		rhs_art = Context.GetObject ("rhs").GetObject ("art");

		// An empty art_effect string counts as "enemy has no art". Otherwise the whole rhs art
		// object is passed on for the timer.
		if (rhs_art.GetString("art_effect") == string.Empty) {
			uiManager.setRightArtsTimer(false, null);
            Debug.Log("Art is null");
		} else {
			
			uiManager.setRightArtsTimer(true, rhs_art);
            Debug.Log("Art is not null");
		}

		// Local aliases of the front lists sorted by vanguardSort.
		List<JSONObject> lhs_rank = LhsVangurd;
		List<JSONObject> rhs_rank = RhsVangurd;

		int lhs_unit = lhs_rank.Count;
		int rhs_unit = rhs_rank.Count;

        //PVPの場合は人数が少ないので配置を変える
		if (AllData.Battle_type == "pvp") {

			// Only a pvp side with exactly three front members gets this compact layout. The rhs
			// positions mirror the lhs x values.
			if (lhs_unit == 3) {
                lhsList[0].transform.localPosition = new Vector3(-0.46f, 0.600f, 0);
                lhsList[1].transform.localPosition = new Vector3(-0.41f, 0.230f, 0);
                lhsList[2].transform.localPosition = new Vector3(-0.61f, 0.455f, 0);
			}

			if (rhs_unit == 3) {
                rhsList[0].transform.localPosition = new Vector3(0.46f, 0.600f, 0);
                rhsList[1].transform.localPosition = new Vector3(0.41f, 0.230f, 0);
                rhsList[2].transform.localPosition = new Vector3(0.61f, 0.455f, 0);
			}
		}

        //フィールド上のコンボに適応
        //自分のユーザーIDを取得
        playerID = (int)Context.GetObject("status").GetObject("player").GetNumber("uid");
        //フィールド上に攻防メンバーを配置
        vangurardSet();
        //カードスプライトを反映
        cardSetUp();
        //退却ユーザーのスプライトを反映
        backSet();
        //チャットを配置
        setChatMessage();
        //通知ボタンを設定
        updateNotifyButton();
        //自分の順位を選択
        uiManager.UIPositionSet((int)Context.GetObject("status").GetObject("player").GetNumber("position"));

        // Initialize calls the same pair of UI updates that timeUpdate repeats later.
        ModeChange();

        uiManager.NormalModeStatusSet(LhsVangurd.Count, RhsVangurd.Count);

        //ギルド名をUIに表示
        uiManager.GuildNameSet(Context.GetObject("lhs").GetObject("guild").GetObject("data").GetString("guild_name"), Context.GetObject("rhs").GetObject("guild").GetObject("data").GetString("guild_name"));
        //チャットUIの初期状態をセット
        uiManager.MessagePopup.GetComponent<UIWidget>().alpha = 0;

        // The UI timer, HP max and SP max are set once here.
        uiManager.StartTimer();

        uiManager.SetMaxHP();

        uiManager.SetMaxSP();

        // Fetches the same PVBtnReceiver again by name and binds the buttons to the player's slot
        // and uid.
        GameObject.Find("UIManager").GetComponent<PVBtnReceiver>().BtnBind(PlayerPosition, Context.GetObject("status").GetObject("player").GetNumber("uid"));

        // The status screen is found by name and hidden.
        GameObject.Find("status_screen").SetActive(false);

		// The total comes first so the participating count that follows is shown against its
		// maximum.
		memberMax ();
		memberCount ();

        // The loading overlay is hidden only after every step above has run.
        LoadingBg.SetActive(false);
        LoadingIcon.SetActive(false);
        LoadingTips.SetActive(false);

		// Each call starts another loop, so Initialize is meant to run once per scene.
		StartCoroutine (timeUpdate ());

    }



	/// <summary>
	/// Shows only the spinner icon. The loading background and tips stay as they are.
	/// </summary>
	public void LoadOn() {

		LoadingIcon.SetActive(true);

	}

	public void LoadOff() {
		LoadingIcon.SetActive(false);
	}

    /// <summary>
    /// Only the lhs guild's participating count is shown. It is read again on every frame.
    /// </summary>
    void memberCount()
    {
        int lhs_count = (int)Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("participating");
        uiManager.SetBattleMemberCount(lhs_count);
    }


	/// <summary>
	/// The lhs guild's total member count, set once from Initialize.
	/// </summary>
	void memberMax()
	{
		int lhs_max = (int)Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("total");
		uiManager.SetMaxMember (lhs_max);
	}

    /// <summary>
    /// The first call always pushes the message. Later calls push only when the context text
    /// differs from the cached one. For example, null then "hi" pushes, "hi" again does nothing,
    /// and "yo" pushes. JSON meta characters are stripped only for display; the cache keeps the raw
    /// string.
    /// </summary>
    private void setChatMessage()
    {
        if (chatMessage == null)
        {
            chatMessage = Context.GetObject("general").GetString("chat_message");

            uiManager.SetChatLabel(StringUtil.StripJsonMetaChars(chatMessage));
            Debug.Log(chatMessage);

            return;
        }
        if (chatMessage != Context.GetObject("general").GetString("chat_message"))
        {
            Debug.Log(chatMessage);
            chatMessage = Context.GetObject("general").GetString("chat_message");
            uiManager.SetChatLabel(StringUtil.StripJsonMetaChars(chatMessage));
        }
    }


    /// <summary>
    /// Combo counts are passed to the UI as the raw JSON strings, one call per side.
    /// </summary>
    private void comboStatus()
    {
        var lhs_count = Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetString("count");
        var rhs_count = Context.GetObject("rhs").GetObject("combo").GetObject("attack").GetString("count");
        // Only the lhs combo's active flag drives the chance-time display.
        var combo_status = Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetBoolean("active");
        
        uiManager.SetCombo(lhs_count, "lhs");
        uiManager.SetCombo(rhs_count, "rhs");

        //チャンスタイム： 発動条件に達していれば表示
        uiManager.ComboChanceSet(combo_status);

    }

    /// <summary>
    /// Sets the art button and IsArtNow from two inputs: whether the player already used an art,
    /// and whether the lhs art object has any values. An empty status art list means the player has
    /// no art at all.
    /// </summary>
    public void ArtStatus()
    {
        Debug.Log("ArtStatus");

        // Read once at the start; the checks below reuse it.
        bool is_MyArtUsed = Context.GetObject("status").GetBoolean("is_art_already_use");
        Boomlagoon.JSON.JSONObject myArtData = Context.GetObject("lhs").GetObject("art");

        //自分の覚醒が終了してArtLimitCall処理完了後一度だけ通過する
        if (myArtData.values.Count == 0)
        {
            // An empty lhs art object means no art is running now, so IsArtNow is cleared before
            // the checks below.
            uiManager.IsArtNow = false;
        }

        Debug.Log(Context.GetObject("status").GetArray("art").Length);
        //無覚醒者
        if (!uiManager.IsArtNow && Context.GetObject("status").GetArray("art").Length == 0)
        {
            // A player with no art in the status list keeps a disabled button unless an art is
            // currently running.
            uiManager.ArtBtnDisable();
        }

        if (!uiManager.IsArtNow)
        {
            // An art that was used and has ended leaves the button disabled.
            if (is_MyArtUsed && myArtData.values.Count == 0)
            {
                uiManager.ArtBtnDisable();
            }
        }
        // A non-empty lhs art object sets IsArtNow, whether or not the used flag is set yet.
        if (is_MyArtUsed && myArtData.values.Count != 0)
        {
            uiManager.IsArtNow = true;
        }
        if (!is_MyArtUsed && myArtData.values.Count != 0)
        {
            uiManager.IsArtNow = true;
        }
        // Unused, not running, and at least one art available: the button is enabled again.
        if (!is_MyArtUsed && myArtData.values.Count == 0 && Context.GetObject("status").GetArray("art").Length>0)
        {
            uiManager.IsArtNow = false;
            uiManager.ArtBtnEnable();
        }
		// Eternal art icons are refreshed on every ArtStatus call.
		eternalArt();
    }

	/// <summary>
	/// For each eternal slot, if the side's eternal_art array has an entry at that index, the
	/// entry's text is used as the key into eternal_art_img to get an image path to load. Slots
	/// beyond the array length are hidden, and array entries beyond the slot count are ignored.
	/// </summary>
	void eternalArt()
	{
		Boomlagoon.JSON.JSONArray lhsEternalArr = Context.GetObject("lhs").GetObject("eternal_art").GetArray("eternal_art");
		Boomlagoon.JSON.JSONArray rhsEternalArr	= Context.GetObject("rhs").GetObject("eternal_art").GetArray("eternal_art");
        for ( int i=0;i<lhsEternalTexture.Length;i++ ) {
            if (i<lhsEternalArr.Length) {
                if (i<lhsEternalTexture.Length) {
					StartCoroutine(loadTexture( Context.GetObject("lhs").GetObject("eternal_art_img").GetString(lhsEternalArr[i].ToString()).ToString(), lhsEternalTexture[i] ));
                }
            }
            else {
                lhsEternalTexture[i].enabled = false;
            }
        }
        for (int i=0;i<rhsEternalTexture.Length;i++ ) {
            if (i<rhsEternalArr.Length) {
                if (i<rhsEternalTexture.Length) {
					StartCoroutine(loadTexture( Context.GetObject("rhs").GetObject("eternal_art_img").GetString(rhsEternalArr[i].ToString()).ToString(), rhsEternalTexture[i] ));
                }
            }
            else {
                rhsEternalTexture[i].enabled = false;
            }
        }
	}


	IEnumerator loadTexture( string url, UITexture img )
	{
		// The texture name holds the URL it was loaded from, so an unchanged path skips the
		// download.
		if ( img.mainTexture && img.mainTexture.name == url ) {
			yield break;
		}

		RequestContainer _container = AllData.HTTPClient.CreateContainer("http://"+AllData.Host+url.Replace("\\",string.Empty), true);
		yield return StartCoroutine( _container.WaitForResponse() );
		WWW _data = _container.GetWWW();
		// On success the texture is shown at its native pixel size. On error the old image and
		// enabled state stay.
		if ( _data.error==null ) {
    		img.mainTexture= _data.texture;
			// Sets the cache key that the early exit above compares against.
			img.mainTexture.name = url;
			img.width = _data.texture.width;
			img.height = _data.texture.height;
			img.enabled = true;
		}
		else {
			Debug.Log(_data.error);
		}
		// The WWW is disposed on both the success and the error path.
		_data.Dispose();

	}

	/// <summary>
	/// Compares now, in Unix seconds, with the rhs art window, whose timestamps are stored in
	/// milliseconds. The millisecond value is cast to long and then divided, so fractions of a
	/// second are dropped.
	/// </summary>
	private void enemyArtStatus()
	{
		var rhsArtInfo = Context.GetObject ("rhs").GetObject ("art");
        // Whole seconds since the epoch, by the game clock.
        long now = (long)(Timecop.UtcNow - epochStart).TotalSeconds;
        long activate_time;

		if (rhsArtInfo.values.Count != 0) // エネミーが覚醒者
		{
            activate_time = (long)rhsArtInfo.GetNumber("activate_time") / 1000;
            // For example, activate_time 120000 ms becomes 120 s. With now at 100 the badge shows
            // "ready".
            if (now < activate_time)
            {
                uiManager.EnemyArtReadyShow();
                return;
            }
            // With now at 130 and limit_time 160000 ms (160 s), the badge shows "on". After 160 s
            // no badge call is made, so the last badge stays.
            if (activate_time <= now && now <= (long)rhsArtInfo.GetNumber("limit_time") / 1000)
            {
                uiManager.EnemyArtOnShow();
                return;
            }
        }

        // An enemy with no art object has all its art badges hidden.
        if (rhsArtInfo.values.Count == 0) // エネミーが無覚醒者
		{
            uiManager.AllEnemyArtBadgeHide();
        }
    }

    /// <summary>
    /// Keeps the HP and SP bars in step with status.player. A full read happens on the first frame;
    /// after that, the UI is written only when a value differs from the cache.
    /// </summary>
    void playerStatus()
    {

        var player_obj = Context.GetObject("status").GetObject("player");

        //体力バー、体力状態を反映
        if (hp == -1) hpMax = (int) player_obj.GetNumber("hp_max");
        // The first read gives a ratio such as hp 30 of hpMax 120, which becomes 0.25 for the bar.
        if (hp == -1) 
        {
            hp = (int) player_obj.GetNumber("hp");
            var hp_status = (float)hp/(float)hpMax;
            uiManager.SetHP(hp_status, hp);
        }
        // SP uses gvg_sp as the current value and sp_max as the maximum.
        if (sp == -1)
        {
			spMax = (int)player_obj.GetNumber("sp_max");
			sp = (int)player_obj.GetNumber("gvg_sp");
			var sp_status = (float)sp/(float)spMax;
			uiManager.SetSP(sp_status, sp);
        }

        // A change in either HP or its maximum redraws the bar with both values read again.
        if ((int) player_obj.GetNumber("hp") != hp || (int) player_obj.GetNumber("hp_max") != hpMax) {

            hpMax = (int) player_obj.GetNumber("hp_max");

            hp = (int) player_obj.GetNumber("hp");
            var hp_status = (float)hp/(float)hpMax;
            uiManager.SetHP(hp_status, hp);

        }
        
        // A new SP maximum is cached before the gvg_sp check below runs, so that check then
        // compares against the updated maximum.
        if (spMax != (int) player_obj.GetNumber("sp_max")) {

            spMax = (int) player_obj.GetNumber("sp_max");

			uiManager.SetMaxSP();
        }

		// The HP refill prompt is hidden as soon as HP is above zero again.
		if (((int)player_obj.GetNumber ("hp") > 0) && uiManager.HpRefill.activeSelf) {
			uiManager.HideHpRecover (PlayerIsVangurad);
		}

		// Replaces local sp whenever gvg_sp in Context differs, including values set by SPCutBack
		// or SPIncrease.
		if ((int) player_obj.GetNumber("gvg_sp") != sp || (int) player_obj.GetNumber("sp_max") != spMax) {
			spMax = (int) player_obj.GetNumber("sp_max");
			sp = (int) player_obj.GetNumber("gvg_sp");
			var sp_status = (float)sp/(float)spMax;
			uiManager.SetSP(sp_status, sp);
		}

        battleScoreCal();

        battlePower();

        // Cleared after the first full pass, so the forced score push in battleScoreCal happens
        // only once.
        if (isFirst) isFirst = false;

    }

    /// <summary>
    /// The score bar ratio is the lhs share of all points. For example, 30 and 10 give 0.75. When
    /// both are 0 the bar sits at 0.5 instead of dividing by zero.
    /// </summary>
    private void battleScoreCal()
    {
        var lhs_obj = Context.GetObject("lhs").GetObject("guild");
        var rhs_obj = Context.GetObject("rhs").GetObject("guild");
        
        var lhsScore = (int) lhs_obj.GetObject("data").GetNumber("point");
        var rhsScore = (int) rhs_obj.GetObject("data").GetNumber("point");

        // The redraw triggers on a change in the summed points, or on the first frame.
        if (totalScore != lhsScore + rhsScore || isFirst) 
        {
            totalScore = lhsScore + rhsScore;
            float score_rate;
            if (lhsScore + rhsScore == 0) 
            {
                score_rate = 0.5f;
            }
            else
            {
                score_rate = (float) lhsScore/(float)(lhsScore + rhsScore);
            }
            uiManager.SetScore(score_rate, lhsScore, rhsScore);
        }
    }

    /// <summary>
    /// Shows the vanguard attack and defence values and their reinforcement bonuses. The labels are
    /// found by name on each write.
    /// </summary>
    private void battlePower()
    {
        var player = Context.GetObject("status").GetObject("vanguard");

        // The bonuses arrive as strings. int.Parse throws if they are not plain integers.
        var atk_reinforced = int.Parse(player.GetObject("reinforced").GetString("attack"));
        var def_reinforced = int.Parse(player.GetObject("reinforced").GetString("defence"));

        // The base values are filled once, while the stored text is still "0".
        if (attack_power == "0") {
            attack_power = player.GetObject("default_status").GetString("attack");
            GameObject.Find("atk_pow").GetComponent<UILabel> ().text = attack_power;
        }
        if (defense_power == "0") {
            defense_power = player.GetObject("default_status").GetString("defence");
            GameObject.Find("def_pow").GetComponent<UILabel> ().text = defense_power;
        }

        // Only one of the plus and minus labels holds text. For example, 0 gives "[± 0]", 5 gives
        // "[+ 5]", and -3 gives "[- 3]" with the sign stripped into the minus label.
        if (attack_rein != atk_reinforced) {
            attack_rein = atk_reinforced;
            if (attack_rein == 0) {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = "[± " + attack_rein.ToString() + "]";
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = string.Empty;
            } else if (attack_rein > 0) {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = "[+ " + attack_rein.ToString() + "]";
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = string.Empty;
            } else if (attack_rein < 0) {
                GameObject.Find("atk_plus_pow").GetComponent<UILabel>().text = string.Empty;
                GameObject.Find("atk_minus_pow").GetComponent<UILabel>().text = "[- " + attack_rein.ToString().Replace("-", string.Empty) + "]";
            }
        }
        // Defence follows the same three-way split as attack.
        if (defense_rein != def_reinforced) {
            defense_rein = def_reinforced;
            if (defense_rein == 0) {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = "[± " + defense_rein.ToString() + "]";
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = string.Empty;
            } else if (defense_rein > 0) {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = "[+ " + defense_rein.ToString() + "]";
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = string.Empty;
            } else if (defense_rein < 0) {
                GameObject.Find("def_plus_pow").GetComponent<UILabel>().text = string.Empty;
                GameObject.Find("def_minus_pow").GetComponent<UILabel>().text = "[- " + defense_rein.ToString().Replace("-", string.Empty) + "]";
            }
        }

    }

    public void ModeChange()
    {

    }

    private void initSiegeMode()
    {
    }

    private void initDeadMode()
    {
        
    }

    /// <summary>
    /// Hides the dead-state HP recovery prompt for the player's own line.
    /// </summary>
    public void DeadModeToNormalMode()
    {
        uiManager.HideDeadHpRecover (PlayerIsVangurad);
    }

    /// <summary>
    /// Moves all five lhs slots to fixed positions. This replaces the compact three-slot pvp layout
    /// that Initialize may have set.
    /// </summary>
    public void toNormalMode()
    {
        G_lhs_1.transform.localPosition = new Vector3(-0.340f, 0.455f, 0);
        G_lhs_2.transform.localPosition = new Vector3(-0.410f, 0.230f, 0);
        G_lhs_3.transform.localPosition = new Vector3(-0.460f, 0.600f, 0);
        G_lhs_4.transform.localPosition = new Vector3(-0.570f, 0.330f, 0);
        G_lhs_5.transform.localPosition = new Vector3(-0.61f, 0.500f, 0);
    }

    void userListSet()
    {
        
    }

    /// <summary>
    /// Syncs the five card slots with the deck's card_list. A filled slot is rewritten when
    /// forcedReplace is set or its master id changed. A slot past the deck length, or holding the
    /// card in UsedCardDataId, is blanked. Every slot is then enabled or disabled by comparing its
    /// cost with sp.
    /// </summary>
    private void cardReset(bool forcedReplace=false)
    {
		ContextDeck = Context.GetObject ("deck").GetArray ("card_list");
		var current_card_list_size = ContextDeck.Length;

		for (int i = 0; i < 5; i++) {
			CardParam card = cardList[i].GetComponent<CardParam>();
			// The used card's slot takes the blank branch even when the deck still has an entry at
			// this index.
			if (i < current_card_list_size && card.CardDataId!=uiManager.UsedCardDataId) {
				var cardData = ContextDeck [i].Obj;
				var mstIdInCache = cardData.GetNumber("card_mst_id").ToString();
				var mstIdInContext = card.CardMstId;
                if (forcedReplace || mstIdInCache!=mstIdInContext) {
                    card.CardMstId = cardData.GetNumber ("card_mst_id").ToString();
                    card.CardDataId = cardData.GetNumber ("card_data_id").ToString();
                    card.Attribute = (int)cardData.GetNumber ("attribute");
                    card.SkillData = cardData.GetObject ("skill");
                    card.CardCost = (int)cardData.GetObject ("skill").GetNumber ("sp");
                    card.IsFinalEvol = cardData.GetBoolean ("is_final_evol");

                    float nthCard;
                    // The value passed to GetImg grows by 0.1 per slot: slot index 3 gives 0.3.
                    nthCard = 0.1f*i;
                    //カードのスプライトを割り当て
                    AllData.GetImg (cardList [i].transform.FindChild ("card_core").gameObject, card.CardMstId, nthCard);
                    var cardFrame = cardList [i].transform.FindChild ("card_frame").gameObject.GetComponent<UISprite> ();
                    // Attributes wrap every three. Attribute 4 gives (3 % 3) + 1 = 1, so it uses
                    // "frame_scard01"; attribute 5 uses "frame_scard02".
                    cardFrame.spriteName = "frame_scard0" + ((card.Attribute - 1) % 3 + 1);
                    var cardFrameIconSprite = cardFrame.transform.FindChild ("icon").gameObject.GetComponent<UISprite> ();
                    // A final-evolution card uses icon 04 instead of its attribute icon.
                    if (card.IsFinalEvol) {
                        cardFrameIconSprite.spriteName = "frame_scard_icon04";
                    } else {
                        cardFrameIconSprite.spriteName = "frame_scard_icon0" + card.Attribute;
                    }
                    var cardCost = cardList [i].transform.FindChild ("card_cost").gameObject.GetComponent<UILabel> ();
                    cardCost.text = card.CardCost.ToString();
                    cardList [i].transform.FindChild ("card_cost_sp").gameObject.SetActive (true);

                    // The cover matches the current covering state at the moment the card is
                    // redrawn.
                    if (uiManager.IsCoveringCard) {
                        uiManager.CardCovers [i].gameObject.SetActive (true);
                    } else {
                        uiManager.CardCovers [i].gameObject.SetActive (false);
                    }
                }
            } else {
				var cardCoreSprite = cardList [i].transform.FindChild ("card_core").gameObject;
				// The blank sprite is built from BlankCard with its pivot at the bottom-left and
				// 600 pixels per unit. It replaces both the shown sprite and the button's normal
				// sprite.
				var blankCardSprite = Sprite.Create (BlankCard, new Rect (0, 0, BlankCard.width, BlankCard.height), new Vector2 (0, 0), 600.0f);
				cardCoreSprite.GetComponent<UI2DSprite>().sprite2D = blankCardSprite;
				cardCoreSprite.GetComponent<UIButton>().normalSprite2D = blankCardSprite;
				var cardFrame = cardList[i].transform.FindChild("card_frame").gameObject.GetComponent<UISprite>();
				var cardFrameIconName = "";
				cardFrame.spriteName = cardFrameIconName;
				var cardFrameIconSprite = cardFrame.transform.FindChild("icon").gameObject.GetComponent<UISprite>();
				cardFrameIconSprite.spriteName = "";
				var cardCost = cardList[i].transform.FindChild("card_cost").gameObject.GetComponent<UILabel>();
				cardCost.text = "";
				cardList[i].transform.FindChild("card_cost_sp").gameObject.SetActive(false);
	            // The blank branch clears the visuals only. The CardParam fields keep the previous
	            // card's values.
	            uiManager.CardCovers[i].gameObject.SetActive (false);
            }
            // A card costing more than the current sp is disabled. For example, cost 4 with sp 3
            // is disabled, while cost 3 with sp 3 is enabled.
            if (cardList[i].GetComponent<CardParam>().CardCost > sp) {
                uiManager.cardDisable(cardList[i].transform.FindChild("card_core").gameObject);
            }else{

                uiManager.cardEnable(cardList[i].transform.FindChild("card_core").gameObject);
            
            }
            
        }

        // The refill prompt is shown only when the deck is empty, and is toggled only if its state
        // needs to change.
        if (current_card_list_size == 0) {
			if (!(uiManager.CardRefill.activeSelf)) {
                uiManager.CardRefill.SetActive(true);
            }
        }
        else {
			if (uiManager.CardRefill.activeSelf) {
                uiManager.CardRefill.SetActive(false);
            }
        }

    }

    /// <summary>
    /// Subtracts the cost locally and redraws every card so affordability matches the new sp at
    /// once.
    /// </summary>
    public void SPCutBack(int cut_sp)
    {
        sp -= cut_sp;
        cardReset(true);

    }

    /// <summary>
    /// The value passed in becomes the new sp; it is not added to the current value.
    /// </summary>
    public void SPIncrease(int in_sp)
    {
        sp = in_sp;
        cardReset(true);
    }

	/// <summary>
	/// Takes the holder's current context and then refreshes, in order, the cards, the notify
	/// button, the player's own art and eternal icons, and the enemy art badge.
	/// </summary>
	public void AutoRefresh()
	{

        Context = AllData.ContextData;
		
		cardReset(true);
        updateNotifyButton();
		ArtStatus();
		enemyArtStatus();
    }

	/// <summary>
	/// Same as AutoRefresh but leaves the art displays untouched.
	/// </summary>
	public void FactCallbackRefresh()
	{

        Context = AllData.ContextData;
		
		cardReset(true);
        updateNotifyButton();
    }
        
    /// <summary>
    /// The initial fill: one slot per deck entry, with frame, icon and cost set. Covers and
    /// cost-based enabling are left to cardReset. Unlike cardReset, every slot passes 0.1 to
    /// GetImg.
    /// </summary>
    private void cardSetUp()
    {
        var listSize = ContextDeck.Length;
        for (int i = 0; i < listSize; i++)
        {
            CardParam card = cardList [i].GetComponent<CardParam>();
            var cardData = ContextDeck[i].Obj;
			card.CardMstId = cardData.GetNumber ("card_mst_id").ToString();
			card.CardDataId = cardData.GetNumber ("card_data_id").ToString ();
			card.Attribute = (int)cardData.GetNumber ("attribute");
			card.SkillData = cardData.GetObject ("skill");
			card.CardCost = (int)cardData.GetObject ("skill").GetNumber ("sp");
            card.IsFinalEvol = cardData.GetBoolean ("is_final_evol");

            float nthCard;
            nthCard = 0.1f;
            //カードのスプライトを割り当て
            AllData.GetImg(cardList[i].transform.FindChild("card_core").gameObject, card.CardMstId, nthCard);
            var cardFrame = cardList[i].transform.FindChild("card_frame").gameObject.GetComponent<UISprite>();
            cardFrame.spriteName = "frame_scard0" + ((card.Attribute - 1) % 3 + 1);
            var cardFrameIconSprite = cardFrame.transform.FindChild("icon").gameObject.GetComponent<UISprite>();
            if (card.IsFinalEvol)
            {
                cardFrameIconSprite.spriteName = "frame_scard_icon04";
            } else {
                cardFrameIconSprite.spriteName = "frame_scard_icon0" + card.Attribute;
            }
            var cardCost = cardList[i].transform.FindChild("card_cost").gameObject.GetComponent<UILabel>();
            cardCost.text = card.CardCost.ToString();
            cardList [i].transform.FindChild("card_cost_sp").gameObject.SetActive(true);

        }

        
    }

	/// <summary>
	/// Spawns a fighter under each front slot. Each fighter is named by the member's uid and linked
	/// to its "lhs_n_status" or "rhs_n_status" object by side and 1-based position. Its job sprite,
	/// HP bar height and draw order are set here. Status objects for empty slots are hidden.
	/// </summary>
	private void vangurardSet()
	{

		List<JSONObject> lhs_rank = LhsVangurd;
		List<JSONObject> rhs_rank = RhsVangurd;

		var lhs_unit = lhs_rank.Count;
		var rhs_unit = rhs_rank.Count;

		for (var i = 0; i < lhs_unit; i ++) {

            // The lhs side uses the JobPV prefab and the rhs side uses JobPVR.
            GameObject Character = (GameObject)Resources.Load("Sprites/job/JobPV");

            GameObject JobChara = UnityEngine.Object.Instantiate(Character) as GameObject;
            JobChara.transform.parent = lhsList [i].transform;
            JobChara.name = "job_class";
            // The temporary name job_class lets the fresh child be found and renamed to the uid.
            // The next line finds it again by that uid.
            lhsList [i].transform.FindChild ("job_class").name = lhs_rank [i].GetObject("user_data").GetNumber("uid").ToString();

			var vangurdObj = lhsList [i].transform.FindChild (lhs_rank [i].GetObject ("user_data").GetNumber ("uid").ToString ()).gameObject;
            LhsUserList.Add(vangurdObj);
			var actionJson = vangurdObj.GetComponent<PVActionSpliter> ();
				actionJson.AttackSide = "lhs";
				actionJson.Position = i + 1;
            var statusObj = GameObject.Find(actionJson.AttackSide+"_"+actionJson.Position+"_status");
            // DamageObjectSet runs before Status is assigned.
            actionJson.DamageObjectSet();
            actionJson.Status = statusObj;

			int job_no = (int)lhs_rank[i].GetObject("user_data").GetNumber("job_mst_id");

            //Job獲得アニメーション
            vangurdObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<PVSolderLoad>().Initialize(job_no.ToString(), AllData, false);

            // Jobs listed in adjustHpBar get their HP bar raised by 0.05 world units.
            if (AllData.adjustHpBar.Any(item => (item == job_no)))
            {
				vangurdObj.transform.FindChild("HP").transform.position += Vector3.up*0.050f;
			}

			vangurdObj.transform.localPosition = new Vector3(0,0,0);
			vangurdObj.transform.localScale =  new Vector3(1f,1f,1f);

			sortNoSet(vangurdObj, "lhs", (i + 1));

		}

		// Hides status objects from slot 5 downward. With 3 members, i = 0 and 1 hide lhs_5_status
		// and lhs_4_status.
		for (var i = 0; i < 5 - lhs_unit; i++) {
			GameObject.Find ("lhs_" + (5 - i) + "_status").SetActive (false);
		}

        


		// The rhs side repeats the lhs steps with JobPVR and "rhs" names.
		for (var i = 0; i < rhs_unit; i ++) {

            GameObject Character = (GameObject)Resources.Load("Sprites/job/JobPVR");

            GameObject JobChara = UnityEngine.Object.Instantiate(Character) as GameObject;
            JobChara.transform.parent = rhsList [i].transform;
            JobChara.name = "job_class";
            rhsList [i].transform.FindChild("job_class").name = rhs_rank [i].GetObject("user_data").GetNumber("uid").ToString();

			var vangurdObj = rhsList [i].transform.FindChild (rhs_rank [i].GetObject ("user_data").GetNumber ("uid").ToString ()).gameObject;
            RhsUserList.Add(vangurdObj);
            var actionJson = vangurdObj.GetComponent<PVActionSpliter>();
                actionJson.AttackSide = "rhs";
                actionJson.Position = i + 1;
            var statusObj = GameObject.Find(actionJson.AttackSide + "_" + actionJson.Position + "_status");
            actionJson.DamageObjectSet();
            actionJson.Status = statusObj;

			int job_no = (int)rhs_rank[i].GetObject("user_data").GetNumber("job_mst_id");

            //Job獲得アニメーション
            vangurdObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<PVSolderLoad>().Initialize(job_no.ToString(), AllData, false);

            if (AllData.adjustHpBar.Any(item => (item == job_no)))
            {
				vangurdObj.transform.FindChild("HP").transform.position += Vector3.up*0.050f;
			}

			vangurdObj.transform.localPosition = new Vector3(0,0,0);
			vangurdObj.transform.localScale =  new Vector3(1f,1f,1f);


            sortNoSet(vangurdObj, "rhs", (i + 1));
        }

		for (var i = 0; i < 5 - rhs_unit; i++) {
			GameObject.Find ("rhs_" + (5 - i) + "_status").SetActive (false);
		}


	}

	/// <summary>
	/// Raises the HP bar again for each listed job. Every call adds another 0.05, on top of the
	/// raise already applied in vangurardSet.
	/// </summary>
	public void setHPBar()
	{
        List<JSONObject> lhs_rank = LhsVangurd;
        List<JSONObject> rhs_rank = RhsVangurd;

        int lhs_unit = lhs_rank.Count;
        int rhs_unit = rhs_rank.Count;

        for (var i = 0; i < lhs_unit; i++)
        {
            int job_no = (int)lhs_rank[i].GetObject("user_data").GetNumber("job_mst_id");
            var vangurdObj = lhsList[i].transform.FindChild(lhs_rank[i].GetObject("user_data").GetNumber("uid").ToString()).gameObject;

            if (AllData.adjustHpBar.Any(item => (item == job_no)))
            {
                vangurdObj.transform.FindChild("HP").transform.position += Vector3.up * 0.050f;
            }
        }

        for (var i = 0; i < rhs_unit; i++)
        {
            int job_no = (int)rhs_rank[i].GetObject("user_data").GetNumber("job_mst_id");
            var vangurdObj = rhsList[i].transform.FindChild(rhs_rank[i].GetObject("user_data").GetNumber("uid").ToString()).gameObject;

            if (AllData.adjustHpBar.Any(item => (item == job_no)))
            {
                vangurdObj.transform.FindChild("HP").transform.position += Vector3.up * 0.050f;
            }
        }
	}

	/// <summary>
	/// Layers a fighter's sprites by slot. Slots 2 and 3 swap ranks: 1→1, 2→3, 3→2, 4→4, 5→5.
	/// Effects use 35 + rank, skill effect and bar background 36 + rank, HP bar 37 + rank. For
	/// example, slot 2 gives body 38, bar background 39, HP bar 40. A side other than "lhs" or
	/// "rhs" changes nothing.
	/// </summary>
	void sortNoSet(GameObject target, string side, int no)
	{
		var sortingNo = 0;

		if (side == "lhs" || side == "rhs") {
			switch (no) {
			case 1:
				sortingNo = 1;
				break;
			case 2:
				sortingNo = 3;
				break;
			case 3:
				sortingNo = 2;
				break;
			case 4:
				sortingNo = 4;
				break;
			case 5:
				sortingNo = 5;
				break;
			}
            //人体
            target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //攻撃演出
            target.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //カード使用演出
            target.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //スキル準備
            target.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = 36 + sortingNo;
            //七つの波動
            target.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //UP
            target.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //down
            target.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //ヒール柱
            target.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
            //ヒール
            target.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = 35 + sortingNo;
			//HPバー
            target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = 37 + sortingNo;
			//バーバック
            target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = 36 + sortingNo;
		}



	}

	/// <summary>
	/// Splits each guild's members by party_sequence: 1 goes to the front list, 2 to the back list,
	/// and any other value is dropped. The front lists are then sorted by member_rank ascending.
	/// </summary>
	private void vanguardSort()
	{

		var lhs_party = Context.GetObject("lhs").GetObject("guild").GetObject("member");
		var rhs_party = Context.GetObject("rhs").GetObject("guild").GetObject("member");


		var lhs_list = new List<JSONObject> ();
		var rhs_list = new List<JSONObject> ();

		var lhs_party_list = new List<JSONObject> ();
		var rhs_party_list = new List<JSONObject> ();

		var lhs_member = new List<JSONObject> ();
		var rhs_member = new List<JSONObject> ();

		var member_limit = 5;

		foreach (var item in lhs_party)
		{
			var obj = item.Value.Obj;
			lhs_list.Add (obj);
		}

		foreach (var item in rhs_party)
		{
			var obj = item.Value.Obj;
			rhs_list.Add (obj);
		}

		for (var i = 0; i < lhs_list.Count; i++) {

			// The lhs loop has no member cap.
			if (lhs_list [i].GetObject ("gvg_user_data").GetNumber ("party_sequence") == 1) {
				lhs_member.Add (lhs_list [i]);
			} else if (lhs_list [i].GetObject ("gvg_user_data").GetNumber ("party_sequence") == 2) {
				lhs_party_list.Add (lhs_list [i]);
			}

		}

		for (var i = 0; i < rhs_list.Count; i++) {

			if (rhs_list [i].GetObject ("gvg_user_data").GetNumber ("party_sequence") == 1) {
				rhs_member.Add (rhs_list [i]);
			} else if (rhs_list [i].GetObject ("gvg_user_data").GetNumber ("party_sequence") == 2) {
				rhs_party_list.Add (rhs_list [i]);
			}

			// The rhs scan stops once five front members are found. Later entries, including
			// back-line members, are not collected.
			if (rhs_member.Count >= member_limit) {
				break;
			}
		}
			

		// List.Sort is not stable, so members with equal member_rank may come out in either order.
		lhs_member.Sort(delegate(JSONObject a, JSONObject b) {
			if (a.GetObject("gvg_user_data").GetNumber("member_rank") < b.GetObject("gvg_user_data").GetNumber("member_rank")) {
				return -1;
			} else if (a.GetObject("gvg_user_data").GetNumber("member_rank") > b.GetObject("gvg_user_data").GetNumber("member_rank")) {
				return 1;
			} else {
				return 0;
			}
		});

		rhs_member.Sort(delegate(JSONObject a, JSONObject b) {
			if (a.GetObject("gvg_user_data").GetNumber("member_rank") < b.GetObject("gvg_user_data").GetNumber("member_rank")) {
				return -1;
			} else if (a.GetObject("gvg_user_data").GetNumber("member_rank") > b.GetObject("gvg_user_data").GetNumber("member_rank")) {
				return 1;
			} else {
				return 0;
			}
		});

		LhsVangurd = lhs_member;
		RhsVangurd = rhs_member;
		LhsBack = lhs_party_list;
		RhsBack = rhs_party_list;

	}

	/// <summary>
	/// All back-line members share one drawn character. Each member also gets a fighter named by uid,
	/// whose PVActionSpliter plays that member's actions. Nothing is created for an empty side.
	/// </summary>
	private void backSet()
	{
		List<JSONObject> lhs_back = LhsBack;
		List<JSONObject> rhs_back = RhsBack;

		GameObject obj;

        // The parents for per-member back objects are found by name.
        var lhs_target_back = GameObject.Find ("lhs_back");
		var rhs_target_back = GameObject.Find ("rhs_back"); 

        List<GameObject> lhsBackObjs = new List<GameObject>();
        List<GameObject> rhsBackObjs = new List<GameObject>();

        // 45 sits above the highest front-line order, which is 37 + 5 = 42. Back characters
        // therefore draw over front fighters.
        int sortNo = 45;

        if (lhs_back.Count > 0)
        {

            GameObject Character = (GameObject)Resources.Load("Sprites/job/JobPV");

            GameObject JobChara = UnityEngine.Object.Instantiate(Character) as GameObject;
            JobChara.name = "back_obj";
            JobChara.transform.parent = LhsBackObj.transform;
            JobChara.transform.localPosition = new Vector3(0, 0, 0);
            JobChara.GetComponent<PVActionSpliter>().AttackSide = "lhs";


            //人体
            JobChara.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //攻撃演出
            JobChara.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //カード使用演出
            JobChara.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //スキル準備
            JobChara.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //七つの波動
            JobChara.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //UP
            JobChara.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //down
            JobChara.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //ヒール柱
            JobChara.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //ヒール
            JobChara.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //HPバー
            JobChara.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = sortNo + 1;
            //バーバック
            JobChara.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
        }

		// One object per back member, named by uid, under lhs_back. These objects get no position
		// or sort order here.
		for (var i = 0; i < lhs_back.Count; i ++) {

            obj = (GameObject)Instantiate(Resources.Load("Sprites/job/JobPV"));
            obj.name = lhs_back[i].GetObject("user_data").GetNumber("uid").ToString();
            obj.GetComponent<PVActionSpliter>().AttackSide = "lhs";			
			obj.transform.parent = lhs_target_back.transform;

			lhsBackObjs.Add (obj);
			
		}

        // The rhs side mirrors the lhs steps with JobPVR under RhsBackObj and rhs_back.
        if (rhs_back.Count > 0)
        {

            GameObject Character = (GameObject)Resources.Load("Sprites/job/JobPVR");

            GameObject JobChara = UnityEngine.Object.Instantiate(Character) as GameObject;
            JobChara.name = "back_obj";
            JobChara.transform.parent = RhsBackObj.transform;
            JobChara.transform.localPosition = new Vector3(0, 0, 0);
            JobChara.GetComponent<PVActionSpliter>().AttackSide = "rhs";


            //人体
            JobChara.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //攻撃演出
            JobChara.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //カード使用演出
            JobChara.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //スキル準備
            JobChara.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //七つの波動
            JobChara.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //UP
            JobChara.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //down
            JobChara.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //ヒール柱
            JobChara.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //ヒール
            JobChara.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
            //HPバー
            JobChara.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = sortNo + 1;
            //バーバック
            JobChara.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.Find("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = sortNo;
        }

		for (var i = 0; i < rhs_back.Count; i ++) {

			obj = (GameObject)Instantiate(Resources.Load("Sprites/job/JobPVR"));
			obj.name = rhs_back[i].GetObject("user_data").GetNumber("uid").ToString();
			obj.GetComponent<PVActionSpliter>().AttackSide = "rhs";
			obj.transform.parent = rhs_target_back.transform;

			rhsBackObjs.Add (obj);
		}
	}

	/// <summary>
	/// Returns the player's front slot. If the player's uid is at LhsVangurd index 2, the result is
	/// 3. A non-front player gets 6.
	/// </summary>
	private int playerSearch()
	{
		var target_dungeon = Context.GetObject ("status");

        //自分がアタッカーの場合
		if (target_dungeon.GetObject("player").GetNumber("position") == 1)
        {
			PlayerIsVangurad = true;

			for(var i = 0;i < LhsVangurd.Count;i++){
				if (LhsVangurd [i].GetObject("user_data").GetNumber("uid") == target_dungeon.GetObject("player").GetNumber("uid")) {
					return i + 1;
				}
			}

		}else{

			PlayerIsVangurad = false;

			return 6;

		}

		// Reached only when the player is marked front line but no front member has the same uid.
		return 0;
		
	}

    /// <summary>
    /// Follows the top-level notification flag in Context.
    /// </summary>
    private void updateNotifyButton()
    {
        if (Context.GetBoolean("notification"))
        {
            uiManager.EnableNotifyButton();
        }
        else
        {
            uiManager.DisableNotifyButton();
        }
    }

    /// <summary>
    /// Flattens a JSON object's values into a list in iteration order. The keys are dropped.
    /// </summary>
    public static List<JSONObject> AffectListGenerate(JSONObject param)
    {
        var array = new List<JSONObject>();

        foreach (var val in param)
        {
            var obj = val.Value.Obj;

            array.Add(obj);
        }

        return array;
    }

	public void JumpToGuildPage(string attack_side)
	{
		// Does nothing in pvp battles. Otherwise it opens the guild page of the given side, "lhs"
		// or "rhs", in the Webview scene.
		if(AllData.Battle_type=="pvp") return;
		int guild_data_id = (int) Context.GetObject(attack_side).GetObject("guild").GetObject("data").GetNumber("guild_data_id");
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("guild/?guild_data_id="+guild_data_id));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}

	/// <summary>
	/// Calls ForceDataRefresh on every slot of both sides that has a PVActionSpliter in its
	/// children. Slots without one are skipped.
	/// </summary>
	public void ExeActionSpliter()
	{
		var lhsPerson = lhsList.Length;
		var rhsPerson = rhsList.Length;
		lhsList.ToObservable().Where (item => item.GetComponentInChildren<PVActionSpliter> () != null).Subscribe (
			item => item.GetComponentInChildren<PVActionSpliter> ().ForceDataRefresh());
		rhsList.ToObservable().Where (item => item.GetComponentInChildren<PVActionSpliter> () != null).Subscribe (
			item => item.GetComponentInChildren<PVActionSpliter> ().ForceDataRefresh());
	}

    /// <summary>
    /// Does nothing before any BGM has played. If the last BGM is not gvg_bgm, it plays gvg_bgm
    /// through SoundMapper.
    /// </summary>
    public void UpdateBGM()
    {
        string bgm = SoundManager.Instance.LastPlayedBackNameOfBGM;
        if (string.IsNullOrEmpty(bgm)) return;

        if (!bgm.Equals("gvg_bgm"))
        {
            SoundManager.Instance.PlayBGM(SoundMapper.Solve("gvg_bgm"), true);
            return;
        }


    }
}
