/*
 * Runs the client side of a guild-versus battle scene. It talks to the game server over HTTP and
 * passes the JSON replies to the scene's managers. Start builds the HTTP client and launches
 * BootSync, which loads soldier sprite rectangles and the first battle state, then starts the
 * autoSync polling loop. Each player action (attack, skill, art, recovery, deck or party change,
 * card refill) sends one request and then fetches refresh_fact. Its afterContext replaces the
 * shared context, and sortoutDelta splits its delta list into guild, enemy and stage entries,
 * which decide whether the battle ends, the stage reboots or enemies animate. Image helpers
 * download card art, icons and cut-ins and keep small in-memory caches.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UniLinq;

public partial class GvcJsonHolder : MonoBehaviour, IJsonHolder
{
	/// <summary>
	/// Static, so it keeps its value across scene reloads. BootSync compares it with the server's
	/// battle_num to decide whether the sprite cache from the previous battle must be cleared.
	/// </summary>
	public static string BattleNumber = string.Empty;
	string jsonString;
	/// <summary>
	/// Latest chat log, replaced on each successful chat_log fetch and passed to the recieveText
	/// callback.
	/// </summary>
	public JSONObject message = new JSONObject();
	/// <summary>
	/// Set once from initialize_fact's commonData in BootSync. GetSceneData reads it, so it must
	/// not be called before BootSync has succeeded.
	/// </summary>
	JSONObject commonData;
	/// <summary>
	/// Shared battle state, replaced by each refresh_fact afterContext. Every refresh URL reads
	/// general.revision from it, so it must be set before any sync or action coroutine runs.
	/// </summary>
	JSONObject context;
	/// <summary>
	/// The three delta fields are written only by sortoutDelta. Guild and enemy are reset on every
	/// call; stage is reset only during boot.
	/// </summary>
	JSONObject deltaOfGuild;
	JSONObject deltaOfEnemy;
	JSONObject deltaOfStage;
	JSONObject sceneData;  
	public JSONArray solRectData;
	/// <summary>
	/// Filled by BootSync from sol_rect.json, with one SoldierRect per array entry. It stays empty
	/// if that download fails.
	/// </summary>
	private List<SoldierRect> solRectList = new List<SoldierRect>();
	public JSONArray SolRectData{  
        set { this.solRectData = value;}  
        get { return solRectData;}  
    } 
	public List<SoldierRect> SolRectList
	{
		get { return solRectList; }
	}
	float timeout = 5;
	/// <summary>
	/// Card sprite cache, keyed by the full image URL stored in CardUrl. CardImgClear destroys its
	/// entries and empties it.
	/// </summary>
	private List<CardImgData> cardImgList = new List<CardImgData>();
	public WWWClient HTTPClient;
	
	public GameObject GameManager;
	public GvcMain MainClass;
	private GvcUIBtnObjects uiObjects;
	private GvcSkillAction skillAction;
	
	public const string ACTION_TYPE_ATTACK = "1";    //攻撃(敵にダメージを与える)
    public const string ACTION_TYPE_RECOVERY = "3";  //HP回復（守護者HPを回復させる）
    public const string ACTION_TYPE_ART_INVOKE = "4";//アーツ発動
    public const string ACTION_TYPE_SKILL = "5";     //技発動
    public const string ACTION_TYPE_ART_READY = "6"; //アーツ準備
    public const string ACTION_TYPE_SEQ_CHANGE = "23"; //隊列変更
    public const string ACTION_TYPE_NEXT_STAGE = "91"; //ステージ遷移

	/// <summary>
	/// Appended verbatim to the end of every refresh_fact query string. Any text in it therefore
	/// joins the last parameter unless it starts with its own separator.
	/// </summary>
	private string artInfo = string.Empty;
	public string ArtInfo
	{
		get { return artInfo; }
		set { artInfo = value; }
	}

	string host;
	public string battleStatus;
	string battle_type;
	public string Battle_type
	{
		get { return battle_type; }
	}
	/// <summary>
	/// Stays 0 unless commonData supplies skill_popup_wait_time.
	/// </summary>
	public float skillPopupWaitTime = 0;
	[System.NonSerialized]
	public int[] adjustHpBar = new int[0];

	GvcBattleDataInsert battleData;
	/// <summary>
	/// Sent with every refresh_fact request. Set from the context's gvc_data_id in BootSync,
	/// falling back to 0 when that value is not an integer.
	/// </summary>
	int gvc_data_id;
	/// <summary>
	/// Combo cut-in sprites, looked up by sprite name, which comboCutinReceiver sets to the card
	/// id.
	/// </summary>
	private List<Sprite> comboCutinCache = new List<Sprite>();
	
	/// <summary>
	/// URL-to-texture cache used only by LoadOrFindTexture and loadTexture.
	/// </summary>
	private Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();
	
	void Awake()
	{
	}

	void Start ()
	{
        host = "test-api.example";
        host = Gemini.GlobalDefine.GetApiServerDomain();
		battle_type = "gvc";


        // The host must be known before the client is built, because every request URL below is
        // formed from it.
        HTTPClient = new WWWClient(host, "/account/login", "master_b");
        Debug.Log("host : " + host);

        // Set before BootSync starts so that its wait loop passes at once.
        isLoadedAssetBundlesOnMemory = true;
        coroutineAutoSync = autoSync();
        // StartCoroutine runs BootSync only until its first real yield, the sol_rect request. The
        // MainClass, uiRoot, uiObjects and skillAction lookups below therefore finish before
        // BootSync resumes and uses them.
        StartCoroutine(BootSync());

        MainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();
        uiRoot = GameObject.Find("UI_root_Canvas");
        uiObjects = uiRoot.GetComponent<GvcUIBtnObjects>();
        skillAction = uiRoot.GetComponent<GvcSkillAction>();
        // Buttons stay disabled here; this method does not turn them back on.
        uiObjects.DisableAllButtons();
	}

    public JSONObject CommonData
    {
        get
        {
            return commonData;
        }
    }
	public JSONObject ContextData
	{
		get 
		{
            return context;
		}
	}
	
	public JSONObject DeltaDataOfGuild
	{
		get { return deltaOfGuild; }
		set { deltaOfGuild = value; }
	}
	public JSONObject DeltaDataOfEnemy
	{
		get { return deltaOfEnemy; }
		set { deltaOfEnemy = value; }
	}
	public JSONObject DeltaDataOfStage
	{
		get { return deltaOfStage; }
		set { deltaOfStage = value; }
	}
	public string Host
	{
		get { return host; }
	}

	public void DeckChangePopupReceiver()
	{
		StartCoroutine(deckChangePopupFact());
	}
	public void DeckChangeReceiver(string deck_id)
	{
		StartCoroutine(deckChangeFact(deck_id));
	}

	public void AttackActionReceiver(string ac_type)
	{
		StartCoroutine(AttackFact());
	}
	
	/// <summary>
	/// Copies scene settings from commonData into this holder, uiObjects and the sound mapper. Call
	/// it only after BootSync has set commonData.
	/// </summary>
	public void GetSceneData(){
        sceneData = commonData;
		Debug.Log("sceneDataReceiver " + sceneData);
        if (sceneData.GetArray("adjust_hp_bar_job_mst_id") != null)
        {
            // Each array item's text form is parsed as an int; for example, the values 12 and 40
            // become {12, 40}. A non-numeric item makes int.Parse throw.
            adjustHpBar = sceneData.GetArray("adjust_hp_bar_job_mst_id").Select<JSONValue, int>(item => int.Parse(item.ToString())).ToArray<int>();
        }

		// The polling and update delays replace the 5-second defaults of pollingTime and
		// updateDelay.
		this.pollingTime = (float)sceneData.GetNumber("polling_interval_time");
		this.updateDelay = (float)sceneData.GetNumber("update_btn_wait_time");
		// The NaN check keeps skillPopupWaitTime at 0 when the number cannot be read, instead of
		// storing NaN.
		if (double.IsNaN(sceneData.GetNumber("skill_popup_wait_time")) == false)
		{
			this.skillPopupWaitTime = (float)sceneData.GetNumber("skill_popup_wait_time");
		}
		GetBG(sceneData.GetString("background_file"));
		uiObjects.WaitingTime = (float)sceneData.GetNumber("request_wait_time");
		uiObjects.starttime = (long)sceneData.GetNumber("starttime");
		uiObjects.Deck_change = (long)sceneData.GetNumber("deck_change");
		uiObjects.BattleWaitTime = (int)sceneData.GetNumber("battle_wait_time");
		uiObjects.BattleEnemyAppearTime = (int)sceneData.GetNumber("battle_enemy_appear_time");
		this.uiObjects.EnemySerif = sceneData.GetString("enemy_serif");
		
		// Both BGM keys read from the bgm_files object of commonData, so that object must be
		// present.
		Gemini.SoundMapper.AddOrReplace("bgm", commonData.GetObject("bgm_files").GetString("bgm"));
		Gemini.SoundMapper.AddOrReplace("bgm_climax", commonData.GetObject("bgm_files").GetString("bgm_climax"));
	}

	/// <summary>
	/// Shows the loading state, then syncs with after_action=0. syncStatus turns loading off again
	/// on both success and transport error.
	/// </summary>
	public void ForceReload(){
		MainClass.LoadOn();
		StartCoroutine(syncStatus(string.Empty, false));
	}

	
    public void CardRefillCall()
    {
	    StartCoroutine(cardRefillFact());
    }

	public void ArtActionReceiver (string art_no)
	{
		StartCoroutine(ArtFact(art_no));
	}

	public void HPrecoverReceiver()
	{
		StartCoroutine(recoverFact());
	}
	
	public void SkillActionReceiver(string skill_no)
	{
		StartCoroutine(SkillFact(skill_no));
	}

	public void GetBG(string path)
	{
		bgImgReceiver(path);
	}
	
	public void GetImg(GameObject card_core, string card_mst_id, float delay)
	{
		StartCoroutine(cardImgReceiver(card_core, card_mst_id, delay));
	}
	
	public void GetArtIcon(GameObject icon, string icon_id)
	{
		StartCoroutine(artIconReceiver(icon, icon_id));
	}
	
	public void GetSkillIcon(GameObject icon, string icon_id)
	{
		StartCoroutine(skillIconReceiver(icon, icon_id));
	
	}
	
	public void GetSkillCutin(GameObject cutin, string card_mst_id)
	{
		StartCoroutine(skillCutinReceiver(cutin, card_mst_id));
	}
	
	public void GetComboCutin(GameObject cutin, string card_mst_id)
	{
		StartCoroutine(comboCutinReceiver(cutin, card_mst_id));
	}
	
	/// <summary>
	/// Returns without doing anything if the URL is empty or the callback is null. A cached texture
	/// is handed to onComplete at once, and a download still starts; on success it replaces the
	/// cache entry and calls onComplete again.
	/// </summary>
	public void LoadOrFindTexture(string url, System.Action<Texture2D> onComplete)
	{
		if (string.IsNullOrEmpty(url) || onComplete is System.Action<Texture2D> == false)
		{
			return;
		}
		if (textureCache.ContainsKey(url))
		{
			onComplete(textureCache[url]);
		}
		StartCoroutine(loadTexture(url, onComplete));
		return;
	}
	
	[System.NonSerialized]
	public bool sending = false;
	
	public void SendText(string text, System.Action<JSONObject> onComplete = null)
	{
		sending = true;
		StartCoroutine(sendText(text, onComplete));
	}
	
	[System.NonSerialized]
	public bool recieving = false;
	
	public void RecieveText(System.Action<JSONObject> onComplete = null)
	{
		recieving = true;
		StartCoroutine(recieveText(onComplete));
	}
	
	public void GetSituation(System.Action<JSONObject> onComplete = null)
	{
		StartCoroutine(getSituation(onComplete));
	}

	//隊列変更ポップアップ情報更新
	public void vanguardChangeListReceiver()
	{
		StartCoroutine(vanguardChangeListFact());
	}
	//隊列変更実行
	public void vanguardChangeReceiver(string uid)
	{
		StartCoroutine(vanguardChangeFact(uid));
	}
	
	/// <summary>
	/// Sends charge_fact, then refresh_fact with after_action=card_refill. The charge response is
	/// parsed only after the refresh succeeds: an error string opens a popup, and an unparsable
	/// body sends the player to mypage. Unlike syncStatus, it calls FactCallbackRefresh rather than
	/// AutoRefresh and AllUpdate.
	/// </summary>
	IEnumerator cardRefillFact(){
		Gemini.RequestContainer chageFactContainer = HTTPClient.CreateContainer("http://" + host + "/"+battle_type+"/charge_fact", true);
		yield return StartCoroutine(chageFactContainer.WaitForResponse());
		var _data = chageFactContainer.GetWWW();
		Debug.Log(_data.text);

        double con_rev = this.ContextData.GetObject("general").GetNumber("revision");

		string post_param = "?revision=" + con_rev + "&gvc_data_id=" + this.gvc_data_id + "&after_action=card_refill";
		string url = string.Format("http://{0}/{1}/refresh_fact", host, battle_type) + post_param + artInfo;
		Debug.Log(url);
		Gemini.RequestContainer _refsContainer = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_refsContainer.WaitForResponse());
		var _refs = _refsContainer.GetWWW();
		Debug.Log(_refs.text);
		// Recorded even on failure, so autoSync's extra-delay check measures from this request.
		this.lastSyncTime = Time.realtimeSinceStartup;
		if(_refs.error == null)
		{
			JSONObject json = JSONObject.Parse(_data.text);
			if (json == null)
			{
				this.moveToMypage();
				yield break; 
			}
			if (json.GetString("error") != string.Empty)
			{
				this.uiObjects.ErrorPopUpOpen (json.GetString("error"));
			}
			json = JSONObject.Parse(_refs.text);
			if (json == null)
			{
				this.moveToMypage();
				yield break;  
			}
			this.context = json.GetObject("afterContext");
			JSONArray _delta = json.GetArray("delta");
			if (context.GetBoolean("is_battle_finished"))
			{
				MainClass.TransitionEnding();
				yield break;
			}
			this.sortoutDelta(_delta);
			// A differing stage_cnt with no stage-transition delta, outside transition mode,
			// restarts the boot sequence instead of applying this update.
			if (this.deltaOfStage == null && context.GetString("stage_cnt") != this.StageCount && MainClass.IsTransitionMode == false)
			{
				StartCoroutine(this.RebootSync(false));
				yield break;
			}
			// A guild delta suppresses both enemy calls. Otherwise an enemy delta animates the
			// enemy action, and with no delta at all the enemies are refreshed from the context.
			if (this.deltaOfGuild == null)
			{
				if (this.deltaOfEnemy != null)
				{
					MainClass.EnemyManager.ActionByDelta(this.deltaOfEnemy);
				}
				else
				{
					MainClass.EnemyManager.RefreshEnemiesStatus(this.context);
				}
			}
			MainClass.FactCallbackRefresh();
		}
    }
	public JSONObject PenaltyData;
	public string StageCount;
	IEnumerator coroutineAutoSync;
	public void NotifyToMemberReceiver()
	{
		this.StartCoroutine(this.notifyToMemberFact());
	}
	
	/// <summary>
	/// Loads the background from a file under the persistent data path, not from the server.
	/// Backslashes are stripped and separators normalized first, and a missing file only logs.
	/// </summary>
	void bgImgReceiver(string path){
		string repath = path;
		Texture2D bgHhoto;
		GameObject bg = GameObject.Find ( "bg_1" );
		repath = repath.Replace("\\", string.Empty);
		repath = Aries.FileManager.FileManager.GetPersistentDataPath(repath.CorrectDirectorySeparator());
		Debug.Log(repath);
		if (Aries.FileManager.FileManager.IsFileExists(repath) == false)
		{
			Debug.Log("BACKGROUND IMAGE FILE NOT FOUND: "+repath);
			return;
		}
        bgHhoto = ImageUtil.ReadTexture(repath, 643, 1100);
        // Pivot (0,1) anchors the sprite at its top-left corner, at 500 pixels per unit.
        Sprite bgIMG = Sprite.Create(bgHhoto, new Rect (0, 0, bgHhoto.width, bgHhoto.height), new Vector2(0,1), 500);
		bg.GetComponent<SpriteRenderer>().sprite = bgIMG;
	}
	
	/// <summary>
	/// Destroys every cached card sprite and empties the cache, so later requests download again.
	/// </summary>
	public void CardImgClear(){
		foreach (var sprite in cardImgList)
		{
			sprite.Destroy();
		}
		cardImgList.Clear();
	}

	/// <summary>
	/// A cache hit is found by comparing each entry's stored URL with the URL built from host and
	/// card id. It assigns the sprite at once and ignores delay. A miss downloads the image, waits
	/// delay seconds, caches it and assigns it.
	/// </summary>
	IEnumerator cardImgReceiver(GameObject card_core, string card_mst_id, float delay = 0){
		for (int i = 0; i < cardImgList.Count; i ++ )
		{
			if (cardImgList[i].CardUrl == "http://" + host + "/img/card/m/" + card_mst_id + ".jpg")
			{
				card_core.GetComponent<UnityEngine.UI.Image>().sprite = cardImgList[i].CardImg;
				card_core.GetComponent<UnityEngine.UI.Image>().sprite.name = cardImgList[i].CardUrl;
				yield break;
			} 
		}
		using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/img/card/m/" + card_mst_id + ".jpg", true))
		{
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW();
			yield return new WaitForSeconds(delay);
			
			Debug.Log(_data.url);
			Texture2D png = _data.texture;
			Sprite card = Sprite.Create(png, new Rect (0, 0, png.width, png.height), new Vector2(0,0), 600);
			CardImgData sprite_data = new CardImgData();
			sprite_data.CardImg = card;
			// The cache key is the URL the WWW reports, which must equal the built URL for the
			// lookup above to hit.
			sprite_data.CardUrl = _data.url;
			cardImgList.Add(sprite_data);
			card_core.GetComponent<UnityEngine.UI.Image>().sprite = card;
			card_core.GetComponent<UnityEngine.UI.Image>().sprite.name = _data.url;
		}
	}
	
	/// <summary>
	/// Not cached: every call downloads the art popup image again and builds a new sprite at 600
	/// pixels per unit.
	/// </summary>
	IEnumerator artIconReceiver(GameObject icon, string icon_id){
	    using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/img/gvg/gvg_light/art_popup_Popup_image_" + icon_id + ".jpg", true))
		{
			    yield return StartCoroutine(_container.WaitForResponse());
			    WWW _data = _container.GetWWW();
			Texture2D jpg = _data.texture;
			Sprite art_icon = Sprite.Create(jpg, new Rect (0, 0, jpg.width, jpg.height), new Vector2(0,0), 600);
			Debug.Log(_data.url);
			icon.GetComponent<UnityEngine.UI.Image>().sprite = art_icon;
			icon.GetComponent<UnityEngine.UI.Image>().sprite.name = _data.url;
		}
	}
	
	/// <summary>
	/// Same as artIconReceiver, but with the skill popup image path.
	/// </summary>
	IEnumerator skillIconReceiver(GameObject icon, string icon_id){
	    using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/img/gvg/gvg_light/popup_Popup_image_" + icon_id + ".jpg", true))
		{
        	yield return StartCoroutine(_container.WaitForResponse());
        	WWW _data = _container.GetWWW();
			
			Texture2D jpg = _data.texture;
			Debug.Log(jpg.height);
			Sprite skill_icon = Sprite.Create(jpg, new Rect (0, 0, jpg.width, jpg.height), new Vector2(0,0), 600);
			Debug.Log(_data.url);
			icon.GetComponent<UnityEngine.UI.Image>().sprite = skill_icon;
			icon.GetComponent<UnityEngine.UI.Image>().sprite.name = _data.url;
		}
	}
	
	/// <summary>
	/// The old sprite's texture is destroyed immediately, with asset destruction allowed, before
	/// the download starts. The old sprite itself is destroyed only after the new one is ready.
	/// </summary>
	IEnumerator skillCutinReceiver(GameObject cutin, string card_mst_id){
		if (cutin.GetComponent<SpriteRenderer>() != null)
		{
			var alreadyedCutinRenderer = cutin.GetComponent<SpriteRenderer>();
			if (alreadyedCutinRenderer.sprite != null && alreadyedCutinRenderer.sprite.texture != null)
			{
				DestroyImmediate(alreadyedCutinRenderer.sprite.texture, true);
			}
		}

	    using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/img/gvg/cutin/" + card_mst_id + "_kakusei.png", true))
		{
		    yield return StartCoroutine(_container.WaitForResponse());
		    WWW _data = _container.GetWWW();

		    Texture2D png = _data.texture;
			
			// Cut-ins use 260 pixels per unit, so they render larger than the 600-unit card and
			// icon sprites.
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 0), 260);
			Destroy(cutin.GetComponent<SpriteRenderer>().sprite);
		    cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
		}
	}
	
	/// <summary>
	/// Cached by card id through the sprite name: a hit reuses the sprite, and a miss downloads the
	/// _cutin image, names it and adds it to comboCutinCache.
	/// </summary>
	IEnumerator comboCutinReceiver(GameObject cutin, string card_mst_id){
		string id = card_mst_id;
		for (int i = 0; i < comboCutinCache.Count; i ++)
		{
			if (comboCutinCache[i].name == id)
			{
				cutin.GetComponent<SpriteRenderer>().sprite = comboCutinCache[i];
				Debug.Log("____cached");
				yield break;
			}
		}
	    using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/img/gvg/cutin/" + id + "_cutin.png", true))
		{

		    yield return StartCoroutine(_container.WaitForResponse());
		    WWW _data = _container.GetWWW();
		
		    Texture2D png = _data.texture;
			
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 0), 260);
			cutin_data.name = id;
		    cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
			Debug.Log("_____not_cached");
			comboCutinCache.Add(cutin_data);
		}
	}
	
	/// <summary>
	/// Uses a plain WWW, not HTTPClient. On an error nothing is cached and onComplete is not
	/// called.
	/// </summary>
	IEnumerator loadTexture(string url, System.Action<Texture2D> onComplete)
	{
		using (WWW loader = new WWW(url))
		{
			yield return loader;
			if (loader.isDone && string.IsNullOrEmpty(loader.error))
			{
				// Any older entry is removed first, because Dictionary.Add throws on a duplicate
				// key.
				if (textureCache.ContainsKey(url))
				{
					textureCache.Remove(url);
				}
				textureCache.Add(url, loader.texture);
				onComplete(loader.texture);
			}
		}
	}

	//同期処理（初回用）
	public IEnumerator BootSync()
	{
        //ビルド済みアセットバンドル(バトル画面アセット)をメモリに読み込まないと正常稼働できないのでブロッキング処理
        while (isLoadedAssetBundlesOnMemory == false)
        {
            yield return null;
        }
        // A fresh autoSync enumerator is created, so the polling loop started below begins from
        // its first step.
        coroutineAutoSync = autoSync();

        Debug.Log(battle_type);
		using (Gemini.RequestContainer sol_rect_container = HTTPClient.CreateContainer("http://" + host + "/js/util/sol_rect.json", true))
		{
			yield return StartCoroutine(sol_rect_container.WaitForResponse());
			WWW sol_rect = sol_rect_container.GetWWW();

			if (sol_rect.error == null)
			{
				solRectData = JSONArray.Parse(sol_rect.text);
				Debug.Log(this.solRectData);
				
				// Each entry must have rect.x, rect.y, pivot.x, pivot.y, width and height; the
				// rect and size values are truncated to int.
				for (int i=0; solRectData.Length>i; i++)
				{
					SoldierRect sol = new SoldierRect();
					sol.RectX = (int)solRectData[i].Obj.GetObject("rect").GetNumber("x");
					sol.RectY = (int)solRectData[i].Obj.GetObject("rect").GetNumber("y");
					sol.PivotX = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("x");
					sol.PivotY = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("y");
					sol.Width = (int)solRectData[i].Obj.GetNumber("width");
					sol.Height = (int)solRectData[i].Obj.GetNumber("height");
					solRectList.Add(sol);
				}
			}
		}

		Debug.Log ("http://" + host + "/"+battle_type+"/initialize_fact");
		using (Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+battle_type+"/initialize_fact", true))
		{
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW();
			
			if(_data.error == null)
			{
				Debug.Log (_data.text);
				JSONObject json = JSONObject.Parse(_data.text);
				if (json == null)
				{
					this.moveToMypage();
					yield break; 
				}
				this.commonData = json.GetObject("commonData");
				this.context = json.GetObject("afterContext");
				if (context.GetBoolean("is_battle_finished"))
				{
					MainClass.TransitionEnding();
					yield break;
				}
				// Passing true also clears the stage delta left from an earlier battle or stage.
				this.sortoutDelta(null, true);
				battleData = GameObject.Find("GameManager").GetComponent<GvcBattleDataInsert>();
				battleData.AllInitilize(context); 

				// For example, "37" gives 37, and an empty or non-numeric id gives 0.
				if (int.TryParse(context.GetString("gvc_data_id"), out this.gvc_data_id) == false)
				{
					this.gvc_data_id = 0;
				}
				string presentBattleNumber = context.GetString("battle_num") ?? string.Empty;
				// A different battle number means cached sprites belong to another battle, so they
				// are cleared. The first boot after launch compares with an empty string.
				if (presentBattleNumber.Equals(BattleNumber) == false)
				{
					SpriteCacheList.ClearSpriteList();
				}
				BattleNumber = presentBattleNumber;
                // Scene initialization must come after AllInitilize and the id and battle number
                // setup, and before polling starts.
                toInitialize();

				StartCoroutine(coroutineAutoSync);
			}
            else
            {
                Debug.Log(_data.error);

                // Polling starts even when initialize_fact fails.
                StartCoroutine(coroutineAutoSync);
            }
		}
	}

	/// <summary>
	/// The action coroutines share one pattern: send the fact request, then parse the reply,
	/// falling back to an empty object so the error check still works on an unparsable body. On an
	/// error they turn loading off and show a popup, and in every case they end with syncStatus
	/// tagged with the action name.
	/// </summary>
	IEnumerator recoverFact(){
		this.MainClass.LoadOn();
		string url = string.Format("http://{0}/{1}/recovery_fact", host, battle_type);
		Debug.Log(url);

		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		Debug.Log(_data.text);

		JSONObject json = JSONObject.Parse(_data.text) ?? new JSONObject();
		if (json.GetString("error") != string.Empty)
		{
			this.MainClass.LoadOff();
			
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
		}
		this.StartCoroutine(syncStatus("recover"));
		
	}
	
	public IEnumerator AttackFact(){
		// The targeted enemy's rank is sent as enemy_id.
		int enemyRank = this.MainClass.EnemyManager.GetEnemyRankOnTarget();
		string url = string.Format("http://{0}/{1}/attack_fact?enemy_id={2}", host, battle_type, enemyRank);
		Debug.Log(url);
		this.MainClass.LoadOn();

		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		Debug.Log(_data.text);

		JSONObject json = JSONObject.Parse(_data.text) ?? new JSONObject();
		if (json.GetString("error") != string.Empty)
		{
			this.MainClass.LoadOff();
			Debug.Log ( json.GetString("error"));
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
		}
		this.StartCoroutine(syncStatus("attack"));
		
	}

	public IEnumerator SkillFact(string skill_no){
		this.MainClass.LoadOn();
        int enemyRank = this.MainClass.EnemyManager.GetEnemyRankOnTarget();
	    string url = string.Format("http://{0}/{1}/skill_fact?card_data_id={2}&enemy_id={3}", host, battle_type, skill_no, enemyRank);
	    Debug.Log(url);
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text) ?? new JSONObject();
		if (json.GetString("error") != string.Empty)
		{
			this.MainClass.LoadOff();
			
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
			// On failure the skill buttons are re-enabled through ButtonOnInSkill(0) before the
			// sync.
			skillAction.ButtonOnInSkill(0);
		}
		skillAction.UsedCardDataId = string.Empty;
		this.StartCoroutine(syncStatus ("card_throw", true));
		
	}
	
	/// <summary>
	/// Does not show the loading state, unlike the other action coroutines.
	/// </summary>
	public IEnumerator ArtFact(string art_no){

		Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+battle_type+"/art_fact?art_id=" + art_no.ToString(), true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text) ?? new JSONObject();
		// The extra null check lets an empty fallback object or a missing key pass quietly.
		if (json.GetString("error") != null && (json.GetString("error").Equals(string.Empty) == false))
		{
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
		}
		this.StartCoroutine(syncStatus("own_arts_start"));
		
	}
	
	/// <summary>
	/// After posting the message, the chat log is fetched right away, so onComplete receives the
	/// updated log rather than the post response.
	/// </summary>
	IEnumerator sendText(string text, System.Action<JSONObject> onComplete)
	{
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("message", text);
		Gemini.RequestContainer container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/chat_message_post", wwwform, true);
		yield return StartCoroutine(container.WaitForResponse());
		sending = false;
		var _data = container.GetWWW();
		StartCoroutine(recieveText(onComplete));
	}
	
	IEnumerator recieveText(System.Action<JSONObject> onComplete)
	{
		Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/chat_log", true);
		yield return StartCoroutine(_container.WaitForResponse());
		recieving = false;
		WWW _data = _container.GetWWW();
		if (_data.error == null)
		{
			message = JSONObject.Parse(_data.text);
			
			// The is test is false for null, so this works as a null check on the optional
			// callback.
			if (onComplete is System.Action<JSONObject>)
			{
				onComplete(message);
			}
		}
		else
		{
			Debug.Log(_data.error);
		}
	}

	public JSONObject Situation = new JSONObject();
	IEnumerator getSituation(System.Action<JSONObject> onComplete)
	{
		// is_newline_chg=1 is sent as part of the battle_history query.
		Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/battle_history/?is_newline_chg=1", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		Debug.Log(_data.text);
		if (_data.error == null)
		{
			Situation = JSONObject.Parse(_data.text);
			
			if (onComplete is System.Action<JSONObject>)
			{
				onComplete(Situation);
			}
		}
		else
		{
			Debug.Log(_data.error);
		}
	}
	
	/// <summary>
	/// Splits a delta list into one stage, one enemy and one guild entry. For the stage, the last
	/// action_type 91 entry wins. Entries of type 91 or 23 are otherwise ignored, and art invokes
	/// (4) are ignored once a stage delta exists. For each side the first remaining entry is kept
	/// unless a later art invoke replaces it. For example, guild attack, guild art invoke, enemy
	/// attack gives guild = art invoke and enemy = attack.
	/// </summary>
	void sortoutDelta(JSONArray deltaArray, bool doClearDeltaOfStage = false)
	{
		this.deltaOfGuild = null;
		this.deltaOfEnemy = null;
		// The stage delta is left alone on normal refreshes, so a stage transition seen once keeps
		// disabling the reboot check.
		if (doClearDeltaOfStage == true)
		{
			this.deltaOfStage = null;
		}

		if (deltaArray == null || deltaArray.Length == 0)
		{
			return;
		}
		Debug.Log ( deltaArray.ToString());
		foreach (var deltaItem in deltaArray)
		{
			JSONObject obj = deltaItem.Obj;
			String actionType = obj.GetString("action_type");
			if (actionType == ACTION_TYPE_NEXT_STAGE)
			{
				this.deltaOfStage = obj;
			}
		}
		foreach (var deltaItem in deltaArray)
		{
			JSONObject json = deltaItem.Obj;
			String actionType = json.GetString("action_type");
			if (actionType == ACTION_TYPE_NEXT_STAGE || actionType == ACTION_TYPE_SEQ_CHANGE)
			{
				continue;
			}
			if (this.deltaOfStage != null && actionType == GvcJsonHolder.ACTION_TYPE_ART_INVOKE)
			{
				continue;
			}
			bool isEnemy = json.GetBoolean("is_enemy");
			if (isEnemy == true)
			{
				if (this.deltaOfEnemy == null || actionType == GvcJsonHolder.ACTION_TYPE_ART_INVOKE)
				{
					//敵の行動の場合。
					this.deltaOfEnemy = json;
				}
			}
			else
			{
				if (this.deltaOfGuild == null || actionType == GvcJsonHolder.ACTION_TYPE_ART_INVOKE)
				{
					//軍団（自軍）旧隊長の行動の場合。
					this.deltaOfGuild = json;
				}
			}
		}
	}
 
	float pollingTime = 5f;
	/// <summary>
	/// Polling loop that runs until the battle ends, the response cannot be parsed or a stage
	/// change forces a reboot. On a transport error it logs and waits one polling interval.
	/// </summary>
	IEnumerator autoSync(){
		while (true){
		
			double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");

			string post_param = "?revision=" + con_rev + "&gvc_data_id=" + this.gvc_data_id;
			string url = string.Format("http://{0}/{1}/refresh_fact", host, battle_type) + post_param + artInfo;
			Debug.Log(url);
			// Polling requests pass false as the second argument, while every user-triggered
			// request passes true.
			Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, false);
			yield return StartCoroutine(_container.WaitForResponse());

			var _data = _container.GetWWW();
			Debug.Log(_data.text);
			if (_data.error == null)
			{
				JSONObject json = JSONObject.Parse(_data.text);
				if (json == null)
				{
					this.moveToMypage();
					yield break; 
				}
				JSONArray _delta = null;
				// A reply without afterContext keeps the previous context, and one without delta
				// is treated as an empty delta list.
				if ( json.GetObject("afterContext") == null)
				{
					//NOT GET BECAUSE DATA IS NULL
				}
				else {
					this.context = json.GetObject("afterContext");
				}

				if ( json.GetArray("delta") == null )
				{
					//NOT GET BECAUSE DATA IS NULL
				} else{
					_delta = json.GetArray("delta");	
				}

				Debug.Log(this.context); 
				if (context.GetBoolean("is_battle_finished"))
				{
					MainClass.TransitionEnding();
					yield break;
				}
				this.sortoutDelta(_delta);
				if (this.deltaOfStage == null && context.GetString("stage_cnt") != this.StageCount && MainClass.IsTransitionMode == false)
				{
					StartCoroutine(this.RebootSync(false));
					yield break;
				}
				MainClass.AutoRefresh();
				battleData.AllUpdate(context);
				// A present act_penalty object with is_act_penalty true switches the scene into
				// penalty mode on every refresh that reports it.
				this.PenaltyData = context.GetObject("act_penalty");
				if( this.PenaltyData != null && this.PenaltyData.GetBoolean("is_act_penalty"))
				{
					this.MainClass.ShiftPenaltyMode();
				}

				if (this.deltaOfGuild == null)
				{
					if (this.deltaOfEnemy != null)
					{
						MainClass.EnemyManager.ActionByDelta(this.deltaOfEnemy);
					}
					else
					{
						MainClass.EnemyManager.RefreshEnemiesStatus(this.context);
					}
				}

				yield return new WaitForSeconds(pollingTime);
				// If a user-triggered sync landed about one WaitingTime before now (within 0.5 s
				// either way), polling waits one more second. For example, WaitingTime 10, last
				// sync at 100 s and now at 110.3 s gives a difference of 0.3, so the loop waits an
				// extra second.
				var passedTime = Time.realtimeSinceStartup - this.lastSyncTime;
				var diffTime = passedTime - this.uiObjects.WaitingTime;
				if (-0.5f <= diffTime && diffTime <= 0.5f)
				{
					yield return new WaitForSeconds(1.0f);
				}
			} else {
				Debug.Log(_data.error);
				yield return new WaitForSeconds(pollingTime);
			}
		}
	}

	[System.NonSerialized]
	public float updateDelay = 5f;
	float lastSyncTime = 0f;
	/// <summary>
	/// Fetches refresh_fact after an action, tagged with after_action. For example, revision 42, id
	/// 7 and action "attack" give ?revision=42&amp;gvc_data_id=7&amp;after_action=attack, and an
	/// empty action gives after_action=0. Loading is turned off before the reply is parsed, on
	/// success as well as on transport error.
	/// </summary>
	IEnumerator syncStatus(string action, bool is_from_skill = false){
		double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");
		string action_param;
		if (action != string.Empty){
			action_param = "after_action=" + action;
		} else {
			action_param = "after_action=0";
		}
		string post_param = "?revision=" + con_rev + "&gvc_data_id=" + this.gvc_data_id + "&" + action_param;
		string url = string.Format("http://{0}/{1}/refresh_fact", host, battle_type) + post_param + artInfo;
		Debug.Log(url);
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		Debug.Log(_data.text);
		this.lastSyncTime = Time.realtimeSinceStartup;
		if(_data.error == null)
		{
            MainClass.LoadOff();
			
			JSONObject json = JSONObject.Parse(_data.text);
			if (json == null)
			{
				this.moveToMypage();
				yield break; 
			}
			this.context = json.GetObject("afterContext");
			
			if (context.GetBoolean("is_battle_finished"))
			{
				MainClass.TransitionEnding();
				yield break;
			}
			JSONArray _delta = json.GetArray("delta");
			this.sortoutDelta(_delta);
			if (this.deltaOfStage == null && context.GetString("stage_cnt") != this.StageCount && MainClass.IsTransitionMode == false)
			{
				StartCoroutine(this.RebootSync(false));
				yield break;
			}
			Debug.Log("success");
			MainClass.AutoRefresh();
			battleData.AllUpdate(context);
			this.PenaltyData = context.GetObject("act_penalty");
			if( PenaltyData != null && PenaltyData.GetBoolean("is_act_penalty"))
			{
				MainClass.ShiftPenaltyMode();
			}

			if (this.deltaOfGuild == null)
			{
				if (this.deltaOfEnemy != null)
				{
					MainClass.EnemyManager.ActionByDelta(this.deltaOfEnemy);
				}
				else
				{
					MainClass.EnemyManager.RefreshEnemiesStatus(this.context);
				}
			}
		}
		else
		{
			Debug.Log(_data.error);
			MainClass.LoadOff();
		}
	}
	
	/// <summary>
	/// Unlike ForceReload, it does not show the loading state first.
	/// </summary>
	public void RefreshStatus()
	{
		StartCoroutine(syncStatus(string.Empty));
	}

	/// <summary>
	/// Fetches the deck list and opens the deck change UI with it. An unparsable reply ends
	/// silently.
	/// </summary>
	IEnumerator deckChangePopupFact(){
		string url = string.Format("http://{0}/{1}/deck_list_fact", host, battle_type);
		Debug.Log(url);
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text);
		if (json == null)
		{
			yield break; 
		}
		GameObject.Find("UI_root_Canvas").GetComponent<GvcDeckChange>().OpenDeckChange(json);
	}
	
	IEnumerator deckChangeFact(string id){
		Debug.Log(id);
		string url = string.Format("http://{0}/{1}/change_deck_fact?deck_data_id={2}", host, battle_type, id);
		Debug.Log(url);
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		Debug.Log(_data.text);
		
		JSONObject json = JSONObject.Parse(_data.text);
		if (json == null)
		{
			yield break; 
		}
		if (json.GetString("error") != string.Empty)
		{
			string error = json.GetString("error");
			// Known server error codes map to fixed popup texts, and any other code shows no
			// popup. The refresh below runs whether or not an error was returned.
			switch (error)
			{
				case "MULTIPLE_ACCESS":
					uiObjects.ErrorPopUpOpen("短時間に複数行動することは出来ません");
					break;
				case "INVALID_DECK":
					uiObjects.ErrorPopUpOpen("不正なデッキです");
					break;
				case "DECK_CHANGE_UNAVAILABLE":
					uiObjects.ErrorPopUpOpen("討伐戦の時間ではありません");
					break;
				case "DECK_CHANGE_LIMIT_OVER":
					uiObjects.ErrorPopUpOpen("回数オーバーです。");
					break;
				case "DECK_CHANGE_USER_SP_SHORT":
					uiObjects.ErrorPopUpOpen("SPが不足しています。");
					break;
				case "DECK_CHANGE_ERROR":
					uiObjects.ErrorPopUpOpen("通信エラーです。");
					break;
			}
		}
        double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");

        string post_param = "?revision=" + con_rev + "&gvc_data_id=" + this.gvc_data_id + "&after_action=deck_change";
        url = string.Format("http://{0}/{1}/refresh_fact", host, battle_type) + post_param + artInfo;
        Debug.Log(url);
        Gemini.RequestContainer _refsContainer = HTTPClient.CreateContainer(url, true);
	    yield return StartCoroutine(_refsContainer.WaitForResponse());
	    var _refs = _refsContainer.GetWWW();
	    Debug.Log(_refs.text);
	    this.lastSyncTime = Time.realtimeSinceStartup;
        if(_refs.error == null)
        {
			json = JSONObject.Parse(_data.text);
			if (json == null)
			{
				this.moveToMypage();
				yield break; 
			}
		    json = JSONObject.Parse(_refs.text);
		    if (json == null)
		    {
			    this.moveToMypage();
			    yield break; 
		    }
            this.context = json.GetObject("afterContext");
            JSONArray _delta = json.GetArray("delta");
            if (this.context.GetBoolean("is_battle_finished"))
            {
                MainClass.TransitionEnding();
                yield break;
            }
            this.sortoutDelta(_delta);
            if (this.deltaOfStage == null && this.context.GetString("stage_cnt") != this.StageCount && MainClass.IsTransitionMode == false)
            {
                StartCoroutine(this.RebootSync(false));
                yield break;
            }
            if (this.deltaOfGuild == null)
            {
                if (this.deltaOfEnemy != null)
                {
                    MainClass.EnemyManager.ActionByDelta(this.deltaOfEnemy);
                }
                else
                {
                    MainClass.EnemyManager.RefreshEnemiesStatus(this.context);
                }
            }
            MainClass.FactCallbackRefresh();
        }
	}
	
	/// <summary>
	/// The confirmation message is shown once the request completes, whatever the server replied.
	/// </summary>
	IEnumerator notifyToMemberFact(){
		Gemini.RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/notification/gvg_push_call/", true);
		yield return StartCoroutine(_container.WaitForResponse());
		uiObjects.MessageOpen("軍団員へ討伐戦参加をお願いする\nプッシュ通信を送信しました。");
	}
	
	void toInitialize(){
		// Uses the GameManager field assigned on this component, not the scene lookup done in
		// Start.
		GvcMain main = GameManager.GetComponent<GvcMain>();
		main.Initialize();
	}
	
	/// <summary>
	/// The current scene is removed from the history stack before the webview scene loads the
	/// ending URL. MoveToResultPage does the same for the result URL.
	/// </summary>
	public void MoveToEndingPage()
	{
		Aries.Common.SingletonMonoBehaviour<Gemini.HistoryManager>.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
		
		var url = Gemini.GlobalDefine.CreateConnectionUrl(this.battle_type + "/ending/");
		Gemini.WebviewController.SetVisitSceduleUrl(url);
		Application.LoadLevel(Gemini.GlobalDefine.ESceneNames.Webview.ToString());
	}
	public void MoveToResultPage()
	{
		Aries.Common.SingletonMonoBehaviour<Gemini.HistoryManager>.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
		
		var url = Gemini.GlobalDefine.CreateConnectionUrl(this.battle_type + "/result/");
		Gemini.WebviewController.SetVisitSceduleUrl(url);
		Application.LoadLevel(Gemini.GlobalDefine.ESceneNames.Webview.ToString());
	}
	
	/// <summary>
	/// Unlike the ending and result moves, the history stack is left unchanged.
	/// </summary>
	public void MoveToTopPage()
	{
		Gemini.WebviewController.SetVisitSceduleUrl(Gemini.GlobalDefine.CreateConnectionUrl(this.battle_type + "/"));
		Application.LoadLevel(Gemini.GlobalDefine.ESceneNames.Webview.ToString());
	}
	
	/// <summary>
	/// Used whenever a server reply cannot be parsed; it leaves the battle for the webview mypage.
	/// </summary>
	void moveToMypage()
	{
		Gemini.WebviewController.SetVisitSceduleUrl(Gemini.GlobalDefine.CreateConnectionUrl("mypage/"));
		Application.LoadLevel(Gemini.GlobalDefine.ESceneNames.Webview.ToString());
	}

	private GameObject uiRoot;
	/// <summary>
	/// BootSync's wait loop blocks until this becomes true. Start sets it true before starting
	/// BootSync.
	/// </summary>
	private bool isLoadedAssetBundlesOnMemory = false;
	
	IEnumerator vanguardChangeListFact(){
		string url = string.Format("http://{0}/{1}/change_party_list_fact", host, battle_type);
		Debug.Log(url);
		
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text);
		// The parsed reply is passed on as-is, so Initialize receives null when the body is not
		// valid JSON.
		this.uiRoot.GetComponent<GvcChangeVanguard>().Initialize(json);
	}
	
	/// <summary>
	/// Moves the member with the given uid in the party order, then syncs with after_action=0
	/// whether or not the server returned an error.
	/// </summary>
	IEnumerator vanguardChangeFact(String uid){
		string url = string.Format("http://{0}/{1}/change_party_sequence_fact?target_uid={2}", host, battle_type, uid);
		Debug.Log(url);
		
		Gemini.RequestContainer _container = HTTPClient.CreateContainer(url, true);
		yield return StartCoroutine(_container.WaitForResponse());
		var _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text) ?? new JSONObject();
		Debug.Log("changed");
		if ( json.GetString("error") != string.Empty )
		{
			uiObjects.ErrorPopUpOpen( json.GetString("error") );
			Debug.Log ( json.GetString("error") );
		}
		this.StartCoroutine( syncStatus(string.Empty) );
	} 
	
	void Update()
	{
	}
}
