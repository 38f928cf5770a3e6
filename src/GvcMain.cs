using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using Boomlagoon.JSON;
using Gemini;
using UniRx;

public class GvcMain : MonoBehaviour
{
	// 戦闘状態フラグ
	public const int BATTLE_RESULT_DURING = 0;
	public const int BATTLE_RESULT_TIMEOUT = 1;
	public const int BATTLE_RESULT_VICTORY = 2;

	public JSONObject Context;
	public JSONObject Delta;
	public GameObject JsonDataHolder; 
	public GvcJsonHolder AllData;

	public bool IsAnimation;

	// 前衛データ
	public List<SolParam> LhsVangurd;
	public bool PlayerIsVangurad;
	public int PlayerPosition;
	private int playerID;
	private int playerJob;

	// 後衛データ
	public List<SolParam> LhsBack;

	public GameObject G_lhs_1;
	public GameObject G_lhs_2;
	public GameObject G_lhs_3;
	public GameObject G_lhs_4;
	public GameObject G_lhs_5;
	[NonSerialized]
	public GameObject[] lhsList;
	public GameObject[] DamageObjectList;

	// 陣形切替用
	public GameObject LeftWrapper;
	public GameObject RightWrapper;

	// 自分後衛
	public GameObject LhsBackMyself;

	// 他人後衛
	public GameObject LhsBackOther;
	public GameObject RhsBackObj;

	// ロード
	public GameObject LoadingBg;
	public GameObject LoadingIcon;
	public GameObject LoadingTips;
	public Text LoadingTipsText;

	public GameObject[] LhsBackList;

	// 前衛2~のコンポーネントを格納する用
	public List<GameObject> LhsUserList;
	public List<GameObject> RhsUserList;

	public List<GameObject> LhsBackUserList;
	public List<GameObject> RhsBackUserList;

	// card
	public GameObject Card1;
	public GameObject Card2;
	public GameObject Card3;
	public GameObject Card4;
	public GameObject Card5;
	public Texture2D BlankCard;
	private GameObject[] cardList;
	
	public JSONArray ContextDeck;

	// arts
	public bool IsAngerMode;
	public List<ArtData> artsData;

	// 発動者側のarts
	public JSONObject lhs_art;
	// 対象者側のarts
	public JSONObject rhs_art;

	private GvcUIBtnObjects uiObjects;

	// skillにアタッチされたスクリプト
	public GvcSkillAction skillManager;
	// artsにアタッチされたスクリプト
	public GvcArtAction ArtManager;

	// 敵マネージャ
	public GvcEnemyManager EnemyManager;
	
	// 陣形切替マネージャ
	public GvcPositionChange PositionChange;

	// 周回マネージャ
	public GvcSwitchNextStage SwitchNextStage;

	// UIのステータス
	private int hpMax;
	private int spMax;
	private int totalScore;
	private int attack_rein;
	private int defense_rein;
	private String chatMessage;

	// レイヤー別アニメーター
	public Animator LeftAnimt;
	public Animator CenterAnimt;
	public Animator RightAnimt;
	
	public AudioSource LeftAudio;
	public AudioSource CenterAudio;
	public AudioSource RightAudio;

	private static GvcMain instance;

    private IDisposable mainBgmRx;

	// 永続アートのUIデータ
	public GameObject[] lhsEternals;
	public GameObject[] rhsEternals;
	public Image[] lhsEternalTexture;
	public Image[] rhsEternalTexture;

	// デッキ入れ替えを常時ボタン表示にするか
	private bool canDeckChange = false;

	// 周回用のフラグ
	public bool IsTransitionMode;

	// ペナルティフラグ
	public bool IsPenaltyMode;

	// 敵が出現し終わった状態かのフラグ
	public bool IsEnemyAppeared;

	// UI周り
	public Text TextAtkPow;
	public Text TextDefPow;
	public Text TextAtkPlusPow;
	public Text TextAtkMinusPow;
	public Text TextDefPlusPow;
	public Text TextDefMinusPow;
	public bool DoSwitchNextStage = false;
	public bool IsBeforeStart = false;
	private bool isBeforeStart = false;

	private int hp = -1; // UI描画用
	private int sp = -1; // UI描画用
	private string attack_power = "0"; // UI描画用
	private string defense_power = "0"; // UI描画用
	private bool isFirst = true;
	private DateTime epochStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	private bool isComboFailed = true;

	public int PlayerID
	{
		get { return this.playerID; }
	}

	public int PlayerJob
	{
		get { return this.playerJob; }
	}

	public int Sp
	{
		get { return this.sp; }
	}

	public int SpMax
	{
		get { return this.spMax; }
	}

	// Use this for initialization
	void Start()
	{
		Application.targetFrameRate = 30;
		
		this.lhsList = new[]{ this.G_lhs_1, this.G_lhs_2, this.G_lhs_3, this.G_lhs_4, this.G_lhs_5 };
		this.cardList = new[]{ this.Card1, this.Card2, this.Card3, this.Card4, this.Card5 };
		
		// ボタンのバインド
		this.uiObjects = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>();
		this.skillManager = GameObject.Find("UI_root_Canvas").GetComponent<GvcSkillAction>();
		this.ArtManager = GameObject.Find("UI_root_Canvas").GetComponent<GvcArtAction>();

		// ゲーム画面に入った事を記録
		HistoryManager.Instance.PushUnitySceneHistory(Application.loadedLevelName);

		this.TextAtkPow = GameObject.Find("AtkPow").GetComponent<Text>();
		this.TextDefPow = GameObject.Find("DefPow").GetComponent<Text>();
		this.TextAtkPlusPow = GameObject.Find("AtkPlusPow").GetComponent<Text>();
		this.TextAtkMinusPow = GameObject.Find("AtkMinusPow").GetComponent<Text>();
		this.TextDefPlusPow = GameObject.Find("DefPlusPow").GetComponent<Text>();
		this.TextDefMinusPow = GameObject.Find("DefMinusPow").GetComponent<Text>();

		this.LoadingBg.SetActive(true);
		this.LoadingIcon.SetActive(true);
		this.LoadingTipsText.text = TipsDataStore.GetTips(TipsDataStore.ETipsTypes.Gvc);
		this.LoadingTips.SetActive(true);
    }

	// Update is called once per frame
	void Update()
	{
		if (this.DoSwitchNextStage)
		{
			this.TransitionNextStage();
			this.DoSwitchNextStage = false;
		}
		if (this.IsBeforeStart && !this.isBeforeStart)
		{
			this.isBeforeStart = true;
			this.EnemyManager.UntilEnemiesAppear();
		}
		else if (!this.IsBeforeStart && this.isBeforeStart)
		{
			this.isBeforeStart = false;
			this.EnemyManager.EnemiesAppear();
		}

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HistoryManager.Instance.HistoryBack();
        }

		if (this.Context == null)
		{
			return;
		}

		this.ArtStatus();
		this.enemyArtStatus();
		this.comboStatus();
		this.setChatMessage();
		this.memberCount();
		this.playerStatus();

		// デッキチェンジの項目
		if (this.uiObjects)
		{
			if (this.uiObjects.deckChangeTimer() <= 0 &&
			    this.uiObjects.preTimer() > this.uiObjects.BattleEnemyAppearTime &&
			    this.uiObjects.preTimer() <= this.uiObjects.BattleWaitTime)
			{
				if (this.PlayerIsVangurad)
				{
					this.uiObjects.FrontDeckChangeBtn.gameObject.SetActive(true);
					this.uiObjects.FrontDeckChangeBtn.interactable = true;
				}
				else
				{
					this.uiObjects.RearDeckChangeBtn.gameObject.SetActive(true);
					this.uiObjects.RearDeckChangeBtn.interactable = true;
				}
			}
			else
			{
				this.uiObjects.FrontDeckChangeBtn.gameObject.SetActive(false);
				this.uiObjects.RearDeckChangeBtn.gameObject.SetActive(false);
			}
		}

		this.UpdateBGM();
	}
		
	public void TransitionEnding()
	{
		if (this.IsTransitionMode)
		{
			return;
		}
		this.IsTransitionMode = true;
		this.IsAnimation = true;
		foreach (var item in this.EnemyManager.Enemies)
		{
			if (item.GetType() == typeof(GvcEnemyBoss))
			{
				item.SetHp(0, item.MaxHp);
			}
			if (item.GetType() != typeof(GvcEnemyBoss))
			{
				item.Clear();
			}
		}

		this.uiObjects.skillManager.SkillPopUpClose();
		this.uiObjects.ArtManager.ArtPopUpClose();
		this.uiObjects.StatusScreen.SetActive(false);
		this.uiObjects.GreyOutObject.SetActive(false);
		if (this.uiObjects.DeckChangeManager.DeckChangeWrapper.activeSelf)
		{
			this.uiObjects.DeckChangeManager.CloseDeckChange(false);
		}
		if (this.uiObjects.CList.activeSelf)
		{
			this.uiObjects.skillManager.SkillListCloseExe();
		}
		if (this.uiObjects.ArtManager.ArtListButtons.activeSelf)
		{
			this.uiObjects.ArtManager.ArtListCloseExe();
		}
		this.uiObjects.DisableAllButtons();
		this.EnemyManager.BossHpGage.DisableArtButtons();
		this.StartCoroutine(this.iTransitionEnding());
	}

	IEnumerator iTransitionEnding()
	{
		var battleResult = (int)this.AllData.ContextData.GetNumber("battle_result");
		if (battleResult == BATTLE_RESULT_VICTORY)
		{
			var enemyBoss = this.EnemyManager.Enemies[0].GetComponent<GvcEnemyBoss>();
			if (this.EnemyManager.DeadEffectType == "1")
			{
				enemyBoss.Escape();
			}
			else if (this.EnemyManager.DeadEffectType == "2")
			{
				enemyBoss.MortalDown();
			}

			yield return new WaitForSeconds(4f);
		}

		this.AllData.MoveToEndingPage();
	}

	public void TransitionNextStage(float waitSeconds = 0f)
	{
		if (this.IsTransitionMode)
		{
			return;
		}
		this.IsTransitionMode = true;
		this.IsAnimation = true;
		foreach (var item in this.EnemyManager.Enemies)
		{
			if (item.GetType() == typeof(GvcEnemyBoss))
			{
				item.SetHp(0, item.MaxHp);
			}
			if (item.GetType() != typeof(GvcEnemyBoss))
			{
				item.Clear();
			}
		}

		this.uiObjects.skillManager.SkillPopUpClose();
		this.uiObjects.ArtManager.ArtPopUpClose();
		this.uiObjects.StatusScreen.SetActive(false);
		this.uiObjects.GreyOutObject.SetActive(false);
		if (this.uiObjects.DeckChangeManager.DeckChangeWrapper.activeSelf)
		{
			this.uiObjects.DeckChangeManager.CloseDeckChange(false);
		}
		if (this.uiObjects.CList.activeSelf)
		{
			this.uiObjects.skillManager.SkillListCloseExe();
		}
		if (this.uiObjects.ArtManager.ArtListButtons.activeSelf)
		{
			this.uiObjects.ArtManager.ArtListCloseExe();
		}
		this.uiObjects.DisableAllButtons();
		this.EnemyManager.BossHpGage.DisableArtButtons();
		var nextStageNum = this.SwitchNextStage.NextStageNum;
		if (this.AllData.DeltaDataOfStage != null)
		{
			nextStageNum = (int)this.AllData.DeltaDataOfStage.GetNumber("next_stage_cnt");
		}
		var isCollabo = false;
		if (this.AllData.CommonData.ContainsKey("is_collabo"))
		{
			isCollabo = this.AllData.CommonData.GetBoolean("is_collabo");
		}
		var doNotChase = false;
		if (this.AllData.CommonData.ContainsKey("do_not_chase"))
		{
			doNotChase = this.AllData.CommonData.GetBoolean("do_not_chase");
		}
		this.StartCoroutine(this.iTransitionNextStage(nextStageNum, waitSeconds, isCollabo, doNotChase));
	}

	IEnumerator iTransitionNextStage(int nextStageNum, float waitSeconds, bool isCollabo, bool doNotChase)
	{
		yield return new WaitForSeconds(waitSeconds);
		var bossData = this.EnemyManager.Enemies[0].GetComponent<GvcEnemyBoss>();
		if (this.EnemyManager.DeadEffectType == "1")
		{
			bossData.Escape();
		}
		else if (this.EnemyManager.DeadEffectType == "2")
		{
			bossData.MortalDown();
		}

		// 味方チェイスがない周回はここだけ
		if (doNotChase == true)
		{
			yield return new WaitForSeconds(3f);
		}

		if (!doNotChase)
		{
			var list = new List<GameObject>(this.lhsList);
			list.Add(this.LhsBackMyself);
			
			foreach (var item in list)
			{
				if (item.activeSelf)
				{
					var animator = item.GetComponentInChildren<Animator>();
					if (animator != null)
					{
						animator.Play("job_gvc_nextstage_jump");
					}
				}
			} 
			
			yield return new WaitForSeconds(0.5f);
		}
		
		this.SwitchNextStage.NextStageNum = nextStageNum;
		this.SwitchNextStage.ShowCutin(isCollabo);
		yield return new WaitForSeconds(1.5f);
		this.StartCoroutine(this.AllData.RebootSync());
	}
	
	IEnumerator timeUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(4f);
		}
	}

	public void SetJobCache(Sprite[] sprite, string job_no)
	{
		SpriteCache cache = new SpriteCache();
		cache.Name = job_no;
		cache.Sprites = sprite;
		SpriteCacheList.SpriteList.Add(cache);
	}
	
	void Awake()
	{
		instance = this;
		SoundManager.Instance.SetupAudioListener();

		this.lhsEternalTexture = new Image[this.lhsEternals.Length];
		this.rhsEternalTexture = new Image[this.rhsEternals.Length];
		for (var ii = 0; ii < this.lhsEternals.Length; ++ii)
		{
			this.lhsEternalTexture[ii] = this.lhsEternals[ii].AddComponent<Image>();
			this.lhsEternalTexture[ii].enabled = false;
		}
		for (var ii = 0; ii < this.rhsEternals.Length; ++ii)
		{
			this.rhsEternalTexture[ii] = this.rhsEternals[ii].AddComponent<Image>();
			this.rhsEternalTexture[ii].enabled = false;
		}
	}

	public void Initialize()
	{
		this.AllData = this.JsonDataHolder.GetComponent<GvcJsonHolder>();
		this.Context = this.AllData.ContextData;
		this.LhsVangurd = this.GetComponent<GvcSetSoldierData>().LHSVangurdList;
		this.LhsBack = this.GetComponent<GvcSetSoldierData>().LHSBackList;
		this.AllData.GetSceneData();

		if (this.Context == null ||
		    this.Context.GetObject("deck") == null ||
		    this.Context.GetObject("status") == null ||
		    this.Context.GetObject("lhs") == null ||
		    this.Context.GetObject("rhs") == null)
			this.AllData.MoveToTopPage();
		
		this.vanguardSort();
		this.PlayerPosition = this.playerSearch();
		Debug.Log(this.PlayerPosition);

		this.ContextDeck = this.Context.GetObject("deck").GetArray("card_list");

		this.artsData = this.GetComponent<SetArtData>().ArtList;

		// 味方
		this.lhs_art = this.Context.GetObject("lhs").GetObject("art");
		this.rhs_art = this.Context.GetObject("rhs").GetObject("art");

		if (this.rhs_art.GetString("art_effect") == string.Empty)
		{
			this.ArtManager.setRightArtsTimer(false, null);
			Debug.Log("Art is null");
		}
		else
		{
			this.ArtManager.setRightArtsTimer(true, this.rhs_art);
			Debug.Log("Art is not null");
		}
		
		var xx = this.LhsVangurd.Count;

		this.playerID = (int)this.Context.GetObject("status").GetObject("player").GetNumber("uid");
		var member = this.Context.GetObject("lhs").GetObject("guild").GetObject("member");
		var playerUid = member.GetObject(this.playerID.ToString());
		var userData = playerUid.GetObject("user_data");
		this.playerJob = (int)userData.GetNumber("job_mst_id");

		this.vanguardSet();
		this.cardSetUp();
		this.backSet();
		this.switchVanguardFormation(this.PlayerIsVangurad);
		
		this.EnemyManager.InitEnemies(this.AllData.CommonData, this.AllData.ContextData);
		
		this.setChatMessage();

		this.uiObjects.UIPositionSet((int)this.Context.GetObject("status").GetObject("player").GetNumber("position"));
		this.uiObjects.GuildNameSet(this.Context.GetObject("lhs").GetObject("guild").GetObject("data").GetString("guild_name"));
		this.uiObjects.EnemyNameSet(this.AllData.CommonData.GetString("enemy_name"));
		this.uiObjects.StageInfoSet(this.AllData.CommonData.GetString("difficulty_text"), this.AllData.CommonData.GetString("stage_name"));
		this.AllData.StageCount =  this.AllData.ContextData.GetString("stage_cnt");

		this.uiObjects.StartTimer();

        this.uiObjects.SetMaxHP();
        this.uiObjects.SetMaxSP();

		GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>().BtnBind(this.PlayerPosition, this.Context.GetObject("status").GetObject("player").GetNumber("uid"));

		this.uiObjects.StatusScreen.SetActive(false);
		this.AutoRefresh();
		this.memberMax();
		this.memberCount();
		
		if (this.LoadingBg.activeSelf)
		{
			StartCoroutine(this.loadingClear(1.5f));
		}
		else
		{
			this.uiObjects.EnableAllButtons();
		}
		
		StartCoroutine(this.timeUpdate());
	}

	private void releaseBundle()
	{
		AssetLoader.Instance.DisposeLoadedAsset("gvc");
	}

	private IEnumerator loadingClear(float waitSeconds = 0)
	{
		yield return new WaitForSeconds(waitSeconds);
		while (!this.EnemyManager.IsLoadedEnemies || !this.EnemyManager.BossHpGage.IsLoadedEnemyIcon)
		{
			yield return null;
		}
		var preTime = this.uiObjects.preTimer();
		if (preTime > 0 && preTime <= this.uiObjects.BattleWaitTime)
		{
			this.IsEnemyAppeared = false;
			this.playerStatus();
			this.cardReset(true);
			this.EnemyManager.UntilEnemiesAppear();
		}
		else
		{
			this.IsEnemyAppeared = true;
		}
		
		this.LoadingBg.SetActive(false);
		this.LoadingIcon.SetActive(false);
		this.LoadingTips.SetActive(false);
		// bundle解除
		this.releaseBundle();
		
		this.uiObjects.EnableAllButtons();
	}

	public void LoadOn()
	{
		this.LoadingIcon.SetActive(true);
	}

	public void LoadOff()
	{
		this.LoadingIcon.SetActive(false);
	}

	private void memberCount()
	{
		var aa = (int)this.Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("participating");
		this.uiObjects.SetBattleMemberCount(aa);
	}

	private void memberMax()
	{
		var aa = (int)this.Context.GetObject("lhs").GetObject("guild").GetObject("member_num").GetNumber("total");
		this.uiObjects.SetMaxMember(aa);
	}

	private void setChatMessage()
	{
		if (this.chatMessage == null)
		{
			this.chatMessage = this.Context.GetObject("general").GetString("chat_message");
			this.uiObjects.SetChatLabel(StringUtil.StripJsonMetaChars(this.chatMessage));
			Debug.Log(this.chatMessage);
		}
		
		if (this.chatMessage != this.Context.GetObject("general").GetString("chat_message"))
		{
			Debug.Log(this.chatMessage);
			this.chatMessage = this.Context.GetObject("general").GetString("chat_message");
			this.uiObjects.SetChatLabel(StringUtil.StripJsonMetaChars(this.chatMessage));
		}
	}

	private void comboStatus()
	{
		if (this.uiObjects.ComboFailure.activeSelf)
		{
			return;
		}
		
		var combo = this.Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetString("count");
		
		var active = this.Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetBoolean("active");
		
		var is_failed = this.Context.GetObject("lhs").GetObject("combo").GetObject("attack").GetBoolean("is_failed");
		
		if (is_failed && !this.isComboFailed)
		{
			this.uiObjects.ShowComboFailure();
		}
		
		this.isComboFailed = is_failed;

		this.uiObjects.SetCombo(combo, "lhs");
		
		this.uiObjects.ComboChanceSet(active);
	}

	public void ArtStatus()
	{
		var finished = this.GetComponent<SetArtData>().IsArtFinished;

		var lhs_Art = this.Context.GetObject("lhs").GetObject("art");
		if (lhs_Art.values.Count == 0)
		{
			this.ArtManager.IsArtNow = false;
		}
		else
		{
			this.AllData.ArtInfo = "&info[]=art";
		}

		if (this.ArtManager.IsArtNow == false && this.artsData.Count == 0)
		{
			this.ArtManager.ArtBtnDisable();
		}
			
		if (this.ArtManager.IsArtNow == false)
		{
			if (finished == true && lhs_Art.values.Count == 0)
			{
				this.AllData.ArtInfo = string.Empty;
				this.ArtManager.ArtBtnDisable();
			}
		}
		
		if (finished == true && lhs_Art.values.Count != 0)
		{
			this.ArtManager.IsArtNow = true;
		}
		
		if (finished == false && lhs_Art.values.Count != 0)
		{
			this.ArtManager.IsArtNow = true;
		}
		
		if (finished == false && lhs_Art.values.Count == 0 && this.artsData.Count > 0)
		{
			this.AllData.ArtInfo = string.Empty;
			this.ArtManager.IsArtNow = false;
			this.ArtManager.ArtBtnEnable();
		}

		this.eternalArt();
	}

	// 永続アーツの受け取り箇所
	private void eternalArt()
	{
		var lhs = this.Context.GetObject("lhs").GetObject("eternal_art").GetArray("eternal_art");
		var rhs = this.Context.GetObject("rhs").GetObject("eternal_art").GetArray("eternal_art");

		// 見た目の差し替えと、アクティブ・非アクティブの切り替え
		for (int ii = 0; ii < this.lhsEternalTexture.Length; ++ii)
		{
			if (ii < lhs.Length)
			{
				if (ii < this.lhsEternalTexture.Length)
				{
					StartCoroutine(this.loadTexture(this.Context.GetObject("lhs").GetObject("eternal_art_img").GetString(lhs[ii].ToString()), this.lhsEternalTexture[ii]));
				}
			}
			else
			{
				this.lhsEternalTexture[ii].enabled = false;
			}
		}
		for (var ii = 0; ii < rhsEternalTexture.Length; ++ii)
		{
			if (ii < rhs.Length)
			{
				if (ii < rhsEternalTexture.Length)
				{
					StartCoroutine(this.loadTexture(this.Context.GetObject("rhs").GetObject("eternal_art_img").GetString(rhs[ii].ToString()), this.rhsEternalTexture[ii]));
				}
			}
			else
			{
				this.rhsEternalTexture[ii].enabled = false;
			}
		}
	}
	private IEnumerator loadTexture(string url, Image img)
	{
		if (img.sprite && img.sprite.name == url)
		{
			yield break;
		}

		var _container = this.AllData.HTTPClient.CreateContainer("http://" + this.AllData.Host + url.Replace("\\", string.Empty), true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		if (_data.error == null)
		{
			img.enabled = true;
			img.sprite = Sprite.Create(_data.texture, new Rect(0, 0, _data.texture.width, _data.texture.height), new Vector2(0.5f, 0.5f));
			img.sprite.name = url;
		}
		else
		{
			Debug.Log(_data.error);
		}
		_data.Dispose();
	}
	private void enemyArtStatus()
	{
		// GvC 周回中はアートボタンの更新を止める
		if (this.IsTransitionMode)
		{
			if (this.EnemyManager.BossHpGage.IsArtStart)
			{
				this.EnemyManager.BossHpGage.StopArt();
			}
			if (this.EnemyManager.BossHpGage.IsArtReady)
			{
				this.EnemyManager.BossHpGage.StopArtReady();
			}
			return;
		}
		var rhsArt = this.Context.GetObject("rhs").GetObject("art");
		var localTime = Timecop.UtcNow;
		var nowTime = (long)(localTime - this.epochStart).TotalSeconds;
		if (rhsArt.values.Count != 0)
		{
			var activeTime = (long)rhsArt.GetNumber("activate_time") / 1000;
			var limitTime = (long)rhsArt.GetNumber("limit_time") / 1000;
			
			if (nowTime < activeTime)
			{
				if (!this.EnemyManager.BossHpGage.IsArtReady)
				{
					this.EnemyManager.BossHpGage.StartArtReady();
				}
			}
			else if (activeTime <= nowTime && nowTime <= limitTime)
			{
				if (!this.EnemyManager.BossHpGage.IsArtStart)
				{
					this.EnemyManager.BossHpGage.StartArt();
				}
			}
		}
		else if (rhsArt.values.Count == 0)
		{
			if (this.EnemyManager.BossHpGage.IsArtStart)
			{
				this.EnemyManager.BossHpGage.StopArt();
			}
			if (this.EnemyManager.BossHpGage.IsArtReady)
			{
				this.EnemyManager.BossHpGage.StopArtReady();
			}
		}
	}
	
	private void playerStatus()
	{
		var player = this.Context.GetObject("status").GetObject("player");

		if (this.hp == -1)
		{
			if ((int)player.GetNumber("hp") == 0)
			{
				this.uiObjects.DispHpRecover(this.PlayerIsVangurad);
			}
			this.hpMax = (int)player.GetNumber("hp_max");
			this.hp = (int)player.GetNumber("hp");

			var newHeight = (float)this.hp / this.hpMax;
			this.uiObjects.SetHP(newHeight, this.hp);
		}
		
		if (this.sp == -1)
		{
			this.spMax = (int)player.GetNumber("sp_max");
			this.sp = (int)player.GetNumber("gvc_sp");
			
			var newHeight = (float)this.sp / this.spMax;
			this.uiObjects.SetSP(newHeight, this.sp);
		}
		
		if ((int)player.GetNumber("hp") != this.hp ||
		    (int)player.GetNumber("hp_max") != this.hpMax)
		{
			if ((int)player.GetNumber("hp") == 0 && this.hp > 0)
				this.uiObjects.DispHpRecover(this.PlayerIsVangurad);
			
			this.hpMax = (int)player.GetNumber("hp_max");
			this.hp = (int)player.GetNumber("hp");
			
			this.uiObjects.SetMaxHP();
			
			var newHeight = (float)this.hp / this.hpMax;
			this.uiObjects.SetHP(newHeight, this.hp);
		}

		if ((int)player.GetNumber("hp") > 0 && this.uiObjects.HpRefill.activeSelf)
		{
			this.uiObjects.HideHpRecover(this.PlayerIsVangurad);
		}
		
		if ((int)player.GetNumber("gvc_sp") != this.sp ||
		    (int)player.GetNumber("sp_max") != this.spMax)
		{
			this.spMax = (int)player.GetNumber("sp_max");
			
			this.uiObjects.SetMaxSP();
			
			this.sp = (int)player.GetNumber("gvc_sp");
			
			var newHeight = (float)this.sp / this.spMax;
			this.uiObjects.SetSP(newHeight, this.sp);
		}

		this.battlePower();
		
		if (this.isFirst)
		{
			this.isFirst = false;
		}
	}

	private void battlePower()
	{
		var atk_pow = this.Context.GetObject("status").GetObject("vanguard");

		// 強化値を調べるために取得
		var attack_rein = int.Parse(atk_pow.GetObject("reinforced").GetString("attack"));
		var defense_rein = int.Parse(atk_pow.GetObject("reinforced").GetString("defence"));

		// ステータス値を取得
		if (this.attack_power != atk_pow.GetObject("default_status").GetString("attack"))
		{
			this.attack_power = atk_pow.GetObject("default_status").GetString("attack");
			this.attack_power = double.Parse(this.attack_power).ToString("N0"); // カンマ付与ショートハンド
			this.TextAtkPow.text = this.attack_power;
		}
		if (this.defense_power != atk_pow.GetObject("default_status").GetString("defence"))
		{
			this.defense_power = atk_pow.GetObject("default_status").GetString("defence");
			this.defense_power = double.Parse(this.defense_power).ToString("N0"); // カンマ付与ショートハンド
			this.TextDefPow.text = this.defense_power;
		}

		// 強化値を取得
		if (this.attack_rein != attack_rein)
		{
			this.attack_rein = attack_rein;
			if (this.attack_rein == 0)
			{
				this.TextAtkPlusPow.text = "[± " + this.attack_rein.ToString("N0") + "]";
				this.TextAtkMinusPow.text = string.Empty;
			}
			else if (this.attack_rein > 0)
			{
				this.TextAtkPlusPow.text = "[+ " + this.attack_rein.ToString("N0") + "]";
				this.TextAtkMinusPow.text = string.Empty;
			}
			else if (this.attack_rein < 0)
			{
				this.TextAtkPlusPow.text = string.Empty;
				this.TextAtkMinusPow.text = "[- " + this.attack_rein.ToString("N0").Replace("-", string.Empty) + "]";
			}
		}
		if (this.defense_rein != defense_rein)
		{
			this.defense_rein = defense_rein;
			if (this.defense_rein == 0)
			{
				this.TextDefPlusPow.text = "[± " + this.defense_rein.ToString("N0") + "]";
				this.TextDefMinusPow.text = string.Empty;
			}
			else if (this.defense_rein > 0)
			{
				this.TextDefPlusPow.text = "[+ " + this.defense_rein.ToString("N0") + "]";
				this.TextDefMinusPow.text = string.Empty;
			}
			else if (this.defense_rein < 0)
			{
				this.TextDefPlusPow.text = string.Empty;
				this.TextDefMinusPow.text = "[- " + this.defense_rein.ToString("N0").Replace("-", string.Empty) + "]";
			}
		}
	}

	public void ShiftPenaltyMode()
	{
		if (this.IsPenaltyMode)
		{
			return;
		}
		this.IsPenaltyMode = true;

		this.uiObjects.skillManager.SkillPopUpClose();
		this.uiObjects.ArtManager.ArtPopUpClose();
		this.uiObjects.GreyOutObject.SetActive(false);
		if (this.uiObjects.DeckChangeManager.DeckChangeWrapper.activeSelf)
		{
			this.uiObjects.DeckChangeManager.CloseDeckChange(false);
		}
		if (this.uiObjects.CList.activeSelf)
		{
			this.uiObjects.skillManager.SkillListCloseExe();
		}
		if (this.uiObjects.ArtManager.ArtListButtons.activeSelf)
		{
			this.uiObjects.ArtManager.ArtListCloseExe();
		}
		this.AllData.RefreshStatus();

		var list_obj = new List<GameObject>(this.lhsList);
		list_obj.Add(this.LhsBackMyself);
		foreach (var item in list_obj)
		{
			if (item.activeSelf)
			{
				var animator = item.GetComponentInChildren<Animator>();
				if (animator != null)
				{
					animator.Play("idle");
				}
			}
		}

		var endTime = (long)this.AllData.PenaltyData.GetNumber("enable_time");
		var message = this.AllData.PenaltyData.GetString("message");

		this.StartCoroutine(this.iShiftPenaltyMode(endTime, message));
	}

	IEnumerator iShiftPenaltyMode(double endTime, string message)
	{
		this.uiObjects.DisableActionButtons();
		this.EnemyManager.BossHpGage.DisableArtButtons();

		this.uiObjects.PenaltyPopup.MessageText.text = message;
		this.uiObjects.PenaltyPopup.Show();

		// 時間が過ぎるまで待機
		var localTime = Timecop.UtcNow;
		var nowTime = (long)(localTime - this.uiObjects.EpochStart).TotalSeconds;

		while (nowTime < endTime)
		{
			yield return new WaitForSeconds(1f); // 1秒ごとに判定を取る

			localTime = Timecop.UtcNow;
			nowTime = (long)(localTime - this.uiObjects.EpochStart).TotalSeconds;

			this.uiObjects.DisableActionButtons();

			yield return null;
		}

		this.uiObjects.PenaltyPopup.Hide();
		this.uiObjects.EnableActionButtons();
		this.EnemyManager.BossHpGage.EnableArtButtons();
		this.IsPenaltyMode = false;
	}

	private void cardReset(bool forcedReplace = false)
	{
		// cardEnable
		for (int i = 0; i < 5; i++)
		{
			if (this.cardList[i].GetComponent<CardParam>().CardCost > this.sp)
			{
				this.skillManager.cardDisable(this.cardList[i].transform.FindChild("CardCore").gameObject);
			}
			else
			{
				this.skillManager.cardEnable(this.cardList[i].transform.FindChild("CardCore").gameObject);
			}
		}
		
		if (this.Context.GetObject("deck") == null)
		{
			return;
		}
		
		this.uiObjects.Deck_change = (long)this.Context.GetObject("deck").GetNumber("change");
		
		this.ContextDeck = this.Context.GetObject("deck").GetArray("card_list");
		
		var listLength = this.ContextDeck.Length;
		
		for (var i = 0; i < 5; i++)
		{
			var cardParam = this.cardList[i].GetComponent<CardParam>();

			var usedCard = false;
			if (!string.IsNullOrEmpty(this.skillManager.UsedCardDataId) &&
			    cardParam.CardDataId == this.skillManager.UsedCardDataId)
			{
				usedCard = true;
			}

			if (i < listLength && !usedCard)
			{
				var deckObj = this.ContextDeck[i].Obj;
				
				var conMstId = deckObj.GetNumber("card_mst_id").ToString();
				
				var cardMstId = cardParam.CardMstId;
				
				if (forcedReplace || conMstId != cardMstId)
				{
					cardParam.CardMstId = deckObj.GetNumber("card_mst_id").ToString();
					cardParam.CardDataId = deckObj.GetNumber("card_data_id").ToString();
					cardParam.Attribute = (int)deckObj.GetNumber("attribute");
					cardParam.SkillData = deckObj.GetObject("skill");
					cardParam.CardCost = (int)deckObj.GetObject("skill").GetNumber("sp");
					cardParam.IsFinalEvol = deckObj.GetBoolean("is_final_evol");
					
					var delay = 0.1f * i;
					
					this.AllData.GetImg(this.cardList[i].transform.FindChild("CardCore").gameObject, cardParam.CardMstId, delay);
					
					var frame = this.cardList[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
					var icon = frame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
					frame.enabled = true;
					icon.enabled = true;
					
					var attribute = ((cardParam.Attribute - 1) % 3) + 1;
					var attributeStr = attribute.ToString();
					var spriteName = "frame_scard0" + attributeStr;
					var sprite = this.GetSprite("Image/uguiAtlas", spriteName);
					frame.sprite = sprite;
					
					var iconNum = string.Empty;
					if (cardParam.IsFinalEvol)
					{
						iconNum = "frame_scard_icon04";
					}
					else
					{
						iconNum = "frame_scard_icon0" + cardParam.Attribute;
					}
					var iconSprite = this.GetSprite("Image/uguiAtlas", iconNum);
					icon.sprite = iconSprite;
					
					var cost = this.cardList[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
					cost.text = cardParam.CardCost.ToString();
					this.cardList[i].transform.FindChild("CardCostSp").gameObject.SetActive(true);

					if (this.skillManager.IsCoveringCard)
					{
						this.uiObjects.CardCovers[i].gameObject.SetActive(true);
					}
					else
					{
						this.uiObjects.CardCovers[i].gameObject.SetActive(false);						
					}
				}
			}
			else
			{
				// カードが存在しない場合の表示処理
				cardParam.CardDataId = string.Empty;

				GameObject card = this.cardList[i].transform.FindChild("CardCore").gameObject;
				Sprite sprite = Sprite.Create(this.BlankCard, new Rect(0, 0, this.BlankCard.width, this.BlankCard.height), new Vector2(0f, 0f), 600f);
				card.GetComponent<Image>().sprite = sprite;

				this.cardList[i].transform.FindChild("CardListener").gameObject.GetComponent<Button>().interactable = false;

				var frame = this.cardList[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
				frame.enabled = false;
				var icon = frame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
				icon.enabled = false;
				
				var cost = this.cardList[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
				cost.text = string.Empty;
				this.cardList[i].transform.FindChild("CardCostSp").gameObject.SetActive(false);
				this.uiObjects.CardCovers[i].gameObject.SetActive(false);
			}
		}
		
		// 補充ボタンの表示方法を変化
		if (listLength == 0)
		{
			Debug.Log("deckChangeTimer " + this.uiObjects.deckChangeTimer());
			if (this.canDeckChange)
			{
				this.uiObjects.CardRefillHalf.SetActive(true);
				this.uiObjects.MiniDeckChangeBtn.gameObject.SetActive(true);
			}
			else
			{
				if (!this.uiObjects.CardRefill.activeSelf)
				{
					this.uiObjects.CardRefill.SetActive(true);
				}
			}
		}
		else
		{
			if (this.uiObjects.CardRefill.activeSelf)
			{
				this.uiObjects.CardRefill.SetActive(false);
			}
			this.uiObjects.CardRefillHalf.SetActive(false);
			this.uiObjects.MiniDeckChangeBtn.gameObject.SetActive(false);
		}
	}
	
	public Sprite GetSprite(string fileName, string spriteName)
	{
		var sprites = Resources.LoadAll<Sprite>(fileName);
		return Array.Find(sprites, (sprite) => sprite.name.Equals(spriteName));
	}
	
	public void SPCutBack(int cut_sp)
	{
		this.sp -= cut_sp;
		this.cardReset(true);
	}

	public void SPIncrease(int in_sp)
	{
		this.sp = in_sp;
		this.cardReset(true);
	}

	public void AutoRefresh()
	{
		this.Context = this.AllData.ContextData;
		this.cardReset(true);
		this.ArtStatus();
		this.enemyArtStatus();
		this.checkChangeInfo();
	}
	
	private void checkChangeInfo()
	{
		var isChange = this.Context.GetObject("party_sequence_change").GetBoolean("is_change");
		if (isChange && !this.IsTransitionMode)
		{
			this.uiObjects.PositionChangeMessage(this.Context.GetObject("party_sequence_change").GetString("msg"));
			this.PositionChange.ShowCutin();
		}
	}
	
	public void FactCallbackRefresh()
	{
		this.Context = this.AllData.ContextData;
		this.cardReset(true);
	}

	private void cardSetUp()
	{
		var listLength = this.ContextDeck.Length;

		this.canDeckChange = this.Context.GetObject("deck").GetBoolean("can_change");

		for (var i = 0; i < listLength; i++)
		{
			var cardParam = this.cardList[i].GetComponent<CardParam>();
			
			var deckObj = this.ContextDeck[i].Obj;
			
			cardParam.CardMstId = deckObj.GetNumber("card_mst_id").ToString();
			cardParam.CardDataId = deckObj.GetNumber("card_data_id").ToString();
			cardParam.Attribute = (int)deckObj.GetNumber("attribute");
			cardParam.SkillData = deckObj.GetObject("skill");
			cardParam.CardCost = (int)deckObj.GetObject("skill").GetNumber("sp");
			cardParam.IsFinalEvol = deckObj.GetBoolean("is_final_evol");
			
			this.AllData.GetImg(this.cardList[i].transform.FindChild("CardCore").gameObject, cardParam.CardMstId, 0.1f);
			
			var frame = this.cardList[i].transform.FindChild("CardFrame").gameObject.GetComponent<Image>();
			frame.enabled = true;
			var icon = frame.transform.FindChild("Icon").gameObject.GetComponent<Image>();
			icon.enabled = true;
			
			var attribute = ((cardParam.Attribute - 1) % 3) + 1;
			var attributeStr = attribute.ToString();
			var spriteName = "frame_scard0" + attributeStr;
			var sprite = this.GetSprite("Image/uguiAtlas", spriteName);
			frame.sprite = sprite;
			
			var iconNum = string.Empty;
			if (cardParam.IsFinalEvol)
			{
				iconNum = "frame_scard_icon04";
			}
			else
			{
				iconNum = "frame_scard_icon0" + cardParam.Attribute;
			}
			var iconSprite = this.GetSprite("Image/uguiAtlas", iconNum);
			icon.sprite = iconSprite;
			
			var cost = this.cardList[i].transform.FindChild("CardCost").gameObject.GetComponent<Text>();
			cost.text = cardParam.CardCost.ToString();
			this.cardList[i].transform.FindChild("CardCostSp").gameObject.SetActive(true);
		}
	}
	
	private void vanguardSet()
	{
		// 前衛同士のエフェクト干渉修正のため、一旦削除
		GvcActionSpliter[] lhsActionSpliter = this.LeftWrapper.GetComponentsInChildren<GvcActionSpliter>(true);
		foreach (GvcActionSpliter item in lhsActionSpliter)
		{
			Destroy(item.gameObject);
		}
		
		// 前衛
		var lhsVangurd = this.LhsVangurd;

		{
			var lhsVangardCount = lhsVangurd.Count;
			
			for (int i = 0; i < lhsVangardCount; i++)
			{
				var jobPrefab = (GameObject)Resources.Load("Sprites/job/JobGVC");
				var jobPrefabSibling = Instantiate(jobPrefab);

				jobPrefabSibling.transform.parent = this.lhsList[i].transform;
				jobPrefabSibling.transform.localPosition = Vector3.zero;
				jobPrefabSibling.name = "job_class";
				
				this.lhsList[i].transform.FindChild("job_class").name = lhsVangurd[i].Uid.ToString();
				
				var LhsUserbj = this.lhsList[i].transform.FindChild(lhsVangurd[i].Uid.ToString()).gameObject;
				
				this.LhsUserList.Add(LhsUserbj);
				
				var spliter = LhsUserbj.GetComponent<GvcActionSpliter>();
				
				spliter.AttackSide = "lhs";
				spliter.Position = i + 1;
				
				var statusObj = GameObject.Find("Lhs" + spliter.Position + "Status");
				spliter.DamageObjectSet();
				
				spliter.Status = statusObj;
				
				var job_no = lhsVangurd[i].JobMstId;
				
				LhsUserbj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>()
					.Initialize(job_no.ToString(), this.AllData, true);

				// HPバーの高さ調整する職業
				if (this.AllData.adjustHpBar.Any(item => item == job_no))
				{
					LhsUserbj.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
				}

				LhsUserbj.transform.localPosition = new Vector3(0f, 0f, 0f);
				LhsUserbj.transform.localScale = new Vector3(1f, 1f, 1f);
				
				this.sortNoSet(LhsUserbj, "lhs", i + 1);
			}

			// 足りない分は非表示
			for (var i = 0; i < 5 - lhsVangardCount; i++)
			{
				GameObject.Find("Lhs" + (5 - i) + "Status").SetActive(false);
			}
		}
	}

	public void setHPBar()
	{
		// 前衛HPバーの高さジャッジ
		List<SolParam> LhsVangard = this.LhsVangurd;
		
		var lhsVangardCount = LhsVangard.Count;
		for (var i = 0; i < lhsVangardCount; i++)
		{
			var job_no = LhsVangard[i].JobMstId;
			var LhsUserbj = this.lhsList[i].transform.FindChild(LhsVangard[i].Uid.ToString()).gameObject;

			// HPバーの高さ調整する職業
			if (this.AllData.adjustHpBar.Any(item => item == job_no))
			{
				LhsUserbj.transform.FindChild("HP").transform.position += Vector3.up * 0.05f;
			}
		}
	}

	private void sortNoSet(GameObject target, string side, int no)
	{
		var tmpNo = 0;
		if (side == "lhs")
		{
			switch (no)
			{
			case 1:
				tmpNo = 3;
				break;
			case 2:
				tmpNo = 6;
				break;
			case 3:
				tmpNo = 1;
				break;
			case 4:
				tmpNo = 5;
				break;
			case 5:
				tmpNo = 2;
				break;
			case 6:
				tmpNo = 4;
				break;
			}
			target.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = 36 + tmpNo;
			target.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = 35 + tmpNo;
			target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = 37 + tmpNo;
			target.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = 36 + tmpNo;
		}
	}

	private void vanguardSort()
	{
		var member = this.Context.GetObject("lhs").GetObject("guild").GetObject("member");
		var enemyMember = this.Context.GetObject("rhs").GetObject("guild").GetObject("member");
		var list1 = new List<JSONObject>();
		var list2 = new List<JSONObject>();
		var list3 = new List<JSONObject>();
		foreach (var item in member)
		{
			var list1item = item.Value.Obj;
			list1.Add(list1item);
		}
		for (var i = 0; i < list1.Count; i++)
		{
			if (list1[i].GetObject("gvc_user_data").GetNumber("party_sequence") == 1)
			{
				list3.Add(list1[i]);
			}
			else if (list1[i].GetObject("gvc_user_data").GetNumber("party_sequence") == 2)
			{
				list2.Add(list1[i]);
			}
		}
		
		list3.Sort((a, b) => a.GetObject("gvc_user_data").GetNumber("member_rank") < b.GetObject("gvc_user_data").GetNumber("member_rank") ? -1 :
		           a.GetObject("gvc_user_data").GetNumber("member_rank") > b.GetObject("gvc_user_data").GetNumber("member_rank") ? 1 : 0);
	}

	private void backSet()
	{
		List<SolParam> lhsBack = this.LhsBack;

		GameObject lhsBackObj;
		GameObject lhsBackObjActive = GameObject.Find("lhs_back");
		GameObject rhsBackObjActive = GameObject.Find("rhs_back");
		
		var lhsBackLength = lhsBack.Count;
		
		List<GameObject> lhsBackListTmp = new List<GameObject>();
		List<GameObject> rhsBackListTmp = new List<GameObject>();
		
		int sortOrder = 45;
		
		// 他人用
		if (lhsBack.Count > 0)
		{
			var lhsBackOtherPrefab = (GameObject)Resources.Load("Sprites/job/JobGVC");
			var lhsBackOtherPrefabSibling = Instantiate(lhsBackOtherPrefab);
			
			lhsBackOtherPrefabSibling.name = "back_other";
			lhsBackOtherPrefabSibling.transform.parent = this.LhsBackOther.transform;
			lhsBackOtherPrefabSibling.transform.localPosition = new Vector3(0f, 0f, 0f);
			lhsBackOtherPrefabSibling.GetComponent<GvcActionSpliter>().AttackSide = "lhs";
			
			lhsBackOtherPrefabSibling.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("attack_effect").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("card_effect").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("skill_effect").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("arts_effect").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("status_up").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("status_down").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("heal_pole").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("heal_ball").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			lhsBackOtherPrefabSibling.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").GetComponent<SpriteRenderer>().sortingOrder = sortOrder + 1;
			lhsBackOtherPrefabSibling.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("bar_bg").GetComponent<SpriteRenderer>().sortingOrder = sortOrder;
			
		}
		
		for (var i = 0; i < lhsBackLength; i++)
		{
			lhsBackObj = new GameObject();
			lhsBackObj.name = lhsBack[i].Uid.ToString();
			lhsBackObj.AddComponent<GvcBackActionSpliter>();
			lhsBackObj.GetComponent<GvcBackActionSpliter>().AttackSide = "lhs";
			lhsBackObj.transform.parent = lhsBackObjActive.transform;
			lhsBackListTmp.Add(lhsBackObj);
		}
		
		this.LhsBackMyself.SetActive(true);
		var backMyselfObj = (GameObject)Resources.Load("Sprites/job/jobGVC");
		var myselfbj = Instantiate(backMyselfObj);

		myselfbj.name = "back_myself";
		myselfbj.transform.parent = this.LhsBackMyself.transform;
		myselfbj.transform.localPosition = Vector3.zero;
		myselfbj.transform.localScale = Vector3.one;

		this.sortNoSet(myselfbj, "lhs", 6);
		myselfbj.transform.FindChild("HP").gameObject.SetActive(false);

		var myselfJob = myselfbj.GetComponentInChildren<GvcSoldierLoad>();
		var localSetSoldierData = this.GetComponent<GvcSetSoldierData>();
		myselfJob.Initialize(localSetSoldierData.PlayerSodierInitParam.JobMstId.ToString(), this.AllData, true);

		GvcActionSpliter backSpliter = myselfbj.GetComponent<GvcActionSpliter>();
		backSpliter.AttackSide = "lhs";
		backSpliter.Status = GameObject.Find("LhsBackStatus");
	}
	
	private int playerSearch()
	{
		var Status = this.Context.GetObject("status");
		
		if (Status.GetObject("player").GetNumber("position") == 1)
		{
			this.PlayerIsVangurad = true;
			for (int i = 0; i < this.LhsVangurd.Count; i++)
			{
				if (this.LhsVangurd[i].Uid == (int)Status.GetObject("player").GetNumber("uid"))
				{
					return i + 1;
				}
			}
		}
		else
		{
			this.PlayerIsVangurad = false;
			return 6;
		}
		return 0;
	}
	
	public void ChangePosition(string new_uid)
	{
		if (new_uid == this.playerID.ToString())
		{
			// UI変更
			Debug.Log("UI change");
			this.PlayerPosition = this.playerSearch();
			this.uiObjects.UIPositionSet((int)this.Context.GetObject("status").GetObject("player").GetNumber("position"));
			this.switchVanguardFormation(this.PlayerIsVangurad);
		}
	}

	private void updateNotifyButton()
	{
		if (this.Context.GetBoolean("notification"))
		{
			this.uiObjects.EnableNotifyButton();
		}
		else
		{
			this.uiObjects.DisableNotifyButton();
		}
	}

	public static List<JSONObject> AffectListGenerate(JSONObject param)
	{
		var list = new List<JSONObject>();
		foreach (var obj in param)
		{
			list.Add(obj.Value.Obj);
		}
		
		return list;
	}
	
	public void ExeActionSpliter()
	{
		var num = this.lhsList.Length;

		this.lhsList.ToObservable()
			.Where(item => item.GetComponentInChildren<GvcActionSpliter>() != null)
			.Subscribe(item => item.GetComponentInChildren<GvcActionSpliter>().ForceDataRefresh());
	}

    public void UpdateBGM()
    {
        if (this.uiObjects == null)
        {
            return;
        }

        var nowPlayedBgm = SoundManager.Instance.LastPlayedBackNameOfBGM;
        if (string.IsNullOrEmpty(nowPlayedBgm))
        {
            return;
        }

        if (this.uiObjects.battleTimer() <= 60)
        {
            var nextBgm = SoundMapper.Solve("bgm_climax");
            if (!nowPlayedBgm.Equals(nextBgm))
            {
                SoundManager.Instance.PlayBGM(nextBgm, true);
            }
        }
        else
        {
            var nextBgm = SoundMapper.Solve("bgm");
            if (!nowPlayedBgm.Equals(nextBgm))
            {
                SoundManager.Instance.PlayBGM(nextBgm, true);
            }
        }
    }

	// 陣形切替
	private void switchVanguardFormation(bool isVanguard)
	{
		if (isVanguard)
		{
			this.G_lhs_1.transform.localPosition = new Vector3(-0.34f, 0.455f, 0f);
			this.G_lhs_2.transform.localPosition = new Vector3(-0.41f, 0.23f, 0f);
			this.G_lhs_3.transform.localPosition = new Vector3(-0.46f, 0.6f, 0f);
			this.G_lhs_4.transform.localPosition = new Vector3(-0.57f, 0.33f, 0f);
			this.G_lhs_5.transform.localPosition = new Vector3(-0.61f, 0.5f, 0f);
			this.LhsBackMyself.SetActive(false);
		}
		else
		{
			this.G_lhs_1.transform.localPosition = new Vector3(-0.37f, 0.5f, 0f);
			this.G_lhs_2.transform.localPosition = new Vector3(-0.33f, 0.3f, 0f);
			this.G_lhs_3.transform.localPosition = new Vector3(-0.32f, 0.7f, 0f);
			this.G_lhs_4.transform.localPosition = new Vector3(-0.6f, 0.3f, 0f);
			this.G_lhs_5.transform.localPosition = new Vector3(-0.6f, 0.7f, 0f);
		
			// バッジの位置を調整
			GameObject badge = this.LhsBackMyself.transform.FindChild("RearBadge").gameObject;

			if (this.AllData.adjustHpBar.Any(item => item == this.PlayerJob))
			{
				badge.transform.localPosition = new Vector3(0.15f + 0.02f, -0.06f);
			}
			else
			{
				badge.transform.localPosition = new Vector3(0.15f + 0.02f, -0.15f);
			}

			this.LhsBackMyself.SetActive(true);
		}

		// ダメージ表示
		for (var i = 0; i < this.lhsList.Length; i++)
		{
			var pos = this.lhsList[i].transform.localPosition;
			this.DamageObjectList[i].transform.localPosition = new Vector3(pos.x + 0.18f, pos.y - 0.38f);
		}

		// UIステータス表示切り替え
		this.uiObjects.SwitchStatusPosition(isVanguard);
	}
}
