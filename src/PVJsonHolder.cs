/*
 * Connects the battle scene to the game server. It sends HTTP requests through a WWWClient for
 * player actions and parses the JSON replies, then keeps the latest battle context and delta for
 * PVMain to render. Start builds the client and launches BootSync, which loads soldier sprite
 * rectangles, fetches a first refresh_fact snapshot and then starts the endless autoSync poll.
 * Action coroutines show the loading state, call an endpoint, show any "error" string in a popup
 * and then chain into syncStatus, which asks refresh_fact again with the current revision. Any
 * refresh reporting is_battle_finished drops the scene from history and opens the result page in
 * the webview scene. Image helpers download or read textures from disk, and card images and combo
 * cut-ins are cached in lists.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UniLinq;
using Aries.FileManager;
using Boomlagoon.JSON;
using Gemini;

public class PVJsonHolder : MonoBehaviour, IJsonHolder, IOmikujiHolder {

	private string jsonString;
	/// <summary>
	/// Latest afterContext from a refresh_fact reply. Its general.revision is sent back on later
	/// refreshes, and its is_battle_finished flag ends the scene. It stays null until a reply sets
	/// it.
	/// </summary>
	private JSONObject context;
	/// <summary>
	/// First element of the reply's delta array, or null when a reply carries none; replaced on
	/// every refresh before the PVMain refresh callback runs.
	/// </summary>
	private JSONObject delta;
	/// <summary>
	/// Whole get_main_view_json_params reply; reset to null when it has no result object, so
	/// SceneData can rely on result existing whenever this is set.
	/// </summary>
	private JSONObject sceneData;
	public JSONArray solRectData;
	public JSONArray SolRectData {
		get {
			return solRectData;
		}
		set {
			solRectData = value;
		}
	}
	public WWWClient HTTPClient;
	/// <summary>
	/// Filled by BootSync with one SoldierRect per entry of solRectData, in array order.
	/// </summary>
	private List<SoldierRect> solRectList = new List<SoldierRect>();
	public List<SoldierRect> SolRectList {
		get {
			return solRectList;
		}
	}
	public JSONObject message = new JSONObject();
	public JSONObject situation = new JSONObject();
	public GameObject GameManager;
	private PVBtnReceiver uiManager;
	private string host;
	[NonSerialized]
	public int[] adjustHpBar = new int[]{};
	public PVMain MainClass;
	/// <summary>
	/// Copied from PVMain in toInitialize; SiegeAttackFact and cannonFact read it to decide whether
	/// to send anything.
	/// </summary>
	public string battleStatus;
	/// <summary>
	/// Set to "pvp" in Start and used as the path segment of most endpoint URLs built below.
	/// </summary>
	private string battle_type;
	public string Battle_type {
		get {return battle_type;}
	}
	/// <summary>
	/// Downloaded card sprites keyed by the URL stored with each entry; entries are never removed.
	/// </summary>
	private List<CardImgData> cardImgList = new List<CardImgData>();
	public float skillPopupWaitTime;
	/// <summary>
	/// Combo cut-in sprites keyed by sprite name, which comboCutinReceiver sets to the card_mst_id.
	/// </summary>
	private List<Sprite> comboCutinCache = new List<Sprite>();
	private float timeout = 5;
	/// <summary>
	/// Seconds autoSync waits between polls; 5 until scene data supplies polling_interval_time.
	/// </summary>
	private float pollingTime = 5f;
	[NonSerialized]
	public float updateDelay = 5f;

	/// <summary>
	/// Set true just before the request coroutine starts and cleared once the response arrives,
	/// whether or not it failed.
	/// </summary>
	public bool sending;
	public bool recieving;

	/// <summary>
	/// StartCoroutine runs BootSync only up to its first yield, the sol_rect request, so assigning
	/// MainClass and uiManager after it still happens before BootSync resumes and needs them.
	/// </summary>
	void Start () {
		host = "test.game.example";
		host = GlobalDefine.GetApiServerDomain();
		battle_type = "pvp";
		HTTPClient = new WWWClient(host, "/account/login", "YOUR_APP_KEY");

		StartCoroutine(BootSync());

		MainClass = GameObject.Find("GameManager").GetComponent<PVMain>();
		uiManager = GameObject.Find("UIManager").GetComponent<PVBtnReceiver>();
	}

	public JSONObject ContextData {
		get {
			return context;
		}
	}
	public JSONObject DeltaData {
		get {
			return delta;
		}
		set {
			delta = value;
		}
	}
	public string Host {
		get {
			return host;
		}
	}
	/// <summary>
	/// Returns the sound file path stored under result.sound_files for the key, or an empty string
	/// when scene data has not loaded or the key is absent.
	/// </summary>
	public string SceneData(string path) {
		if (sceneData != null && sceneData.GetObject("result").GetObject("sound_files").ContainsKey(path)) {
		return sceneData.GetObject("result").GetObject("sound_files").GetString(path);

		}
		return string.Empty;
	}
	/// <summary>
	/// Only "attack" and "siege_attack" start a request; any other value does nothing.
	/// </summary>
	public void AttackActionReceiver(string ac_type) {
		if (ac_type == "attack") {
			StartCoroutine(AttackFact());
		} else if (ac_type == "siege_attack") {
			StartCoroutine(SiegeAttackFact());
		}
	}
	public void GetScenedata() {
		StartCoroutine(sceneDataReceiver());
	}
	/// <summary>
	/// Shows the loading state and refreshes with after_action=0, because no action was sent.
	/// </summary>
	public void ForceReload() {
		MainClass.LoadOn();
		StartCoroutine(syncStatus(false, false));
	}
	public void CardRefillCall() {
		StartCoroutine(cardRefillFact());
	}
	public void ArtActionReceiver(string art_no) {
		StartCoroutine(ArtFact(art_no));
	}
	public void HPrecoverReceiver() {
		StartCoroutine(recoverFact());
	}
	public void HPDeadRecoverReceiver() {
		StartCoroutine(deadRecoverFact());
	}
	public void SkillActionReceiver(string skill_no) {
		StartCoroutine(SkillFact(skill_no));
	}
	/// <summary>
	/// Runs synchronously from local storage, so unlike the other getters it starts no coroutine.
	/// </summary>
	public void GetBG(string path) {
		bgImgReceiver(path);
	}
	public void GetImg(GameObject card_core, string card_mst_id, float delay) {
		StartCoroutine(cardImgReceiver(card_core, card_mst_id, delay));
	}
	public void GetArtIcon(GameObject icon, string icon_id) {
		StartCoroutine(artIconReceiver(icon, icon_id));
	}
	public void GetSkillIcon(GameObject icon, string icon_id) {
		StartCoroutine(skillIconReceiver(icon, icon_id));
	}
	public void GetSkillCutin(GameObject cutin, string card_mst_id) {
		StartCoroutine(skillCutinReceiver(cutin, card_mst_id));
	}
	public void GetComboCutin(GameObject cutin, string card_mst_id) {
		StartCoroutine(comboCutinReceiver(cutin, card_mst_id));
	}
	public void SendText(string text) {
		sending = true;
		StartCoroutine(sendText(text));
	}
	public void RecieveText() {
		recieving = true;
		StartCoroutine(recieveText());
	}
	public void GetSituation () {
		StartCoroutine(getSituation());
	}
	/// <summary>
	/// Sends charge_fact and then refresh_fact one after the other, without a revision. Only the
	/// refresh request's transport error is checked; if it failed, no callback runs and context is
	/// left as it was.
	/// </summary>
	private IEnumerator cardRefillFact() {
		RequestContainer chageFactContainer = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/charge_fact", true);
		yield return StartCoroutine(chageFactContainer.WaitForResponse());
		WWW _data = chageFactContainer.GetWWW();
		RequestContainer	_refsContainer	= HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/refresh_fact", true);
		yield return StartCoroutine(_refsContainer.WaitForResponse());
		WWW _refs = _refsContainer.GetWWW();
		if (_refs.error == null) {
			JSONObject json = JSONObject.Parse(_data.text);
			if (json== null) {
				moveToMypage();
				yield break;
			}
			// A charge error is shown, but processing still continues with the refresh reply.
			if (json.GetString("error") != string.Empty) {
			uiManager.ErrorPopUpOpen(json.GetString("error"));
			}

			json = JSONObject.Parse(_refs.text);
			if (json== null) {
				moveToMypage();
				yield break;
			}
			context = json.GetObject("afterContext");

			JSONArray _delta = json.GetArray("delta");
			bool battle_finished = context.GetBoolean("is_battle_finished");
			if (battle_finished) {
				HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
				moveToResult();
				yield break;
			}
			// Only the first delta element is kept; a missing array clears the previous delta.
			if (_delta != null) {
				JSONValue _delta0 = _delta[0];
				delta = _delta0.Obj;
			} else {
				delta = null;
			}
			// Uses FactCallbackRefresh instead of the AutoRefresh that the poll and syncStatus
			// call.
			MainClass.FactCallbackRefresh();
		}
	}
	public void Omikujireceiver() {
		StartCoroutine(omikujiFact());
	}
	public void OmikujicountReceiver() {
		StartCoroutine(omikujiCountFact());
	}
	public void OmikujiImgReceiver(string id, GameObject target) {
		omikujiImgGet(id, target);
	}
	public void OmikujiErrorReceiver(string error) {
		uiManager.ErrorPopUpOpen(error);
	}
	public void CannonReceiver() {
		StartCoroutine(cannonFact());
	}
	public void NotifyToMemberReceiver() {
		StartCoroutine(notifyToMemberFact());
	}
	private IEnumerator sceneDataReceiver() {

		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/get_main_view_json_params", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW	_data	= _container.GetWWW();
			sceneData = JSONObject.Parse(_data.text);
			// Without a result object the tuning values below keep their defaults and no
			// background or sounds are loaded.
			if (sceneData == null || sceneData.GetObject("result") == null) {
				Debug.Log(_data.error);
				sceneData = null;
				yield break;
			}

			if (sceneData.GetObject("result").GetArray("adjust_hp_bar_job_mst_id") != null) {
				// Each array element is turned into a string and parsed as an int, so [3,7] gives
				// {3,7}.
				adjustHpBar = sceneData.GetObject("result").GetArray("adjust_hp_bar_job_mst_id").Select(item => int.Parse(item.ToString())).ToArray();
			}
			pollingTime = (float)sceneData.GetObject("result").GetNumber("polling_interval_time");
			updateDelay = (float)sceneData.GetObject("result").GetNumber("update_btn_wait_time");
			// A NaN reading is treated as absent and leaves skillPopupWaitTime at its inspector
			// value.
			if (!double.IsNaN(sceneData.GetObject("result").GetNumber("skill_popup_wait_time"))) {
				skillPopupWaitTime =  (float)sceneData.GetObject("result").GetNumber("skill_popup_wait_time");
			}
			GetBG(sceneData.GetObject("result").GetString("background_file"));
			uiManager.WaitingTime = (float)sceneData.GetObject("result").GetNumber("request_wait_time");
			MainClass.setHPBar();

			//SE読み込み
			foreach (var name in new []{"gvg_bgm", "gvg_bgm_2min", "gvg_siege", "gvgrevive"}) {
				SoundMapper.AddOrReplace(name, SceneData(name));
			}
			// BGMを更新
			MainClass.UpdateBGM();
		}
	}
	/// <summary>
	/// Reads the background image from persistent storage after removing backslashes from the
	/// server path, then shows it on the bg_1 object.
	/// </summary>
	private void bgImgReceiver(string path) {
	
		string url = path;


		url = url.Replace("\\", string.Empty);

		GameObject target = GameObject.Find("bg_1");
		url =	FileManager.GetPersistentDataPath (StringUtil.CorrectDirectorySeparator (url));
		Debug.Log(url);
		Texture2D bg =  ReadTexture(url, 643, 1100);
		// Pivot (0,1) anchors the sprite at its top-left corner, at 500 pixels per unit.
		Sprite bg_sprite = Sprite.Create(bg, new Rect(0,0,643,1100), new Vector2(0f,1f), 500f);
		target.GetComponent<SpriteRenderer>().sprite = bg_sprite;
	}

	/// <summary>
	/// A cache hit sets the sprite at once, without the delay. On a miss the image is downloaded,
	/// the delay is waited after the download, and the sprite is built and cached.
	/// </summary>
	private IEnumerator cardImgReceiver(GameObject card_core, string card_mst_id, float delay) {

		for (int i = 0; i < cardImgList.Count; i++){
			// The cache entry stores _data.url, so a later lookup hits only when that equals the
			// URL built here.
			if (cardImgList[i].CardUrl == "http://" + host + "/img/card/m/" + card_mst_id + ".jpg") {
				card_core.GetComponent<UI2DSprite>().sprite2D = cardImgList[i].CardImg;
				card_core.GetComponent<UIButton>().normalSprite2D = cardImgList[i].CardImg;
				card_core.GetComponent<UI2DSprite>().sprite2D.name = cardImgList[i].CardUrl;
				yield break;
			}
		}

		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/img/card/m/" + card_mst_id + ".jpg", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data =	_container.GetWWW();
			yield return new WaitForSeconds(delay);
			Debug.Log(_data.url);
			Texture2D png = _data.texture;

			// Uses the 120x150 bottom-left region of the texture, pivot bottom-left, at 600 pixels
			// per unit.
			Sprite card = Sprite.Create(png, new Rect(0, 0, 120, 150), new Vector2(0,0), 600f);
			CardImgData sprite_data = new CardImgData();
			sprite_data.CardImg = card;
			sprite_data.CardUrl = _data.url;
			cardImgList.Add(sprite_data);
			card_core.GetComponent<UI2DSprite>().sprite2D = card;
			card_core.GetComponent<UI2DSprite>().sprite2D.name = _data.url;
			card_core.GetComponent<UIButton>().normalSprite2D = card;
		}
	}
	/// <summary>
	/// Art icons are downloaded again on every call; the sprite uses a 130x130 region.
	/// </summary>
	private IEnumerator artIconReceiver(GameObject icon, string icon_id) {
		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/img/gvg/gvg_light/art_popup_Popup_image_" + icon_id + ".jpg", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data =	_container.GetWWW();
			Texture2D jpg = _data.texture;
			Sprite art_icon = Sprite.Create(jpg, new Rect(0, 0, 130, 130), new Vector2(0,0), 600f);
			Debug.Log(_data.url);
			icon.GetComponent<UI2DSprite>().sprite2D = art_icon;
			icon.GetComponent<UI2DSprite>().sprite2D.name = _data.url;
		}
	}
	/// <summary>
	/// Same flow as artIconReceiver from a different URL, with a 120x120 region.
	/// </summary>
	private IEnumerator skillIconReceiver(GameObject icon, string icon_id) {

		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/img/gvg/gvg_light/popup_Popup_image_" + icon_id + ".jpg", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data =	_container.GetWWW();
			Texture2D jpg = _data.texture;
			Debug.Log(jpg.height);
			Sprite skill_icon = Sprite.Create(jpg, new Rect(0, 0, 120, 120), new Vector2(0,0), 600f);
			Debug.Log(_data.url);
			icon.GetComponent<UI2DSprite>().sprite2D = skill_icon;
			icon.GetComponent<UI2DSprite>().sprite2D.name = _data.url;
		}
	}
	/// <summary>
	/// Uncached; the cut-in sprite covers 140x590 pixels at 260 pixels per unit.
	/// </summary>
	private IEnumerator skillCutinReceiver(GameObject cutin, string card_mst_id) {
		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/img/gvg/cutin/" + card_mst_id + "_kakusei.png", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW	_data =	_container.GetWWW();
			Texture2D png = _data.texture;
			
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, 140, 590), new Vector2(0,0), 260f);
			cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
		}
	}

	private IEnumerator comboCutinReceiver(GameObject cutin, string card_mst_id) {
		string id = card_mst_id;

		// Linear search by sprite name; the name is set to the id before caching, so matches are
		// exact id matches.
		for (int i = 0; i < comboCutinCache.Count; i++) {
			if (comboCutinCache[i].name == id) {
				cutin.GetComponent<SpriteRenderer>().sprite = comboCutinCache[i];
				Debug.Log("____cached");
				yield break;
			}
		}

		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/img/gvg/cutin/" + id + "_cutin.png", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW	_data =	_container.GetWWW();
			Texture2D png = _data.texture;
			
			// Combo cut-ins use a 320x68 region; naming the sprite after the id lets the cache
			// loop find it.
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, 320, 68), new Vector2(0,0), 260f);
			cutin_data.name = id;
			cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
			Debug.Log("_____not_cached");
			comboCutinCache.Add(cutin_data);
		}
	}
	/*
	 * 
	 * サーバーへのメソッド群
	 * 
	 */


	//初期化処理
	public IEnumerator BootSync() {
		// Loads the soldier layout first and then the first battle snapshot. This is the only
		// place that starts autoSync, so each boot runs one poll loop.
		Debug.Log(battle_type);
		using (RequestContainer	sol_rect_container	= HTTPClient.CreateContainer("http://" + host + "/js/util/sol_rect.json", true)) {
			yield return StartCoroutine(sol_rect_container.WaitForResponse());
			WWW sol_rect =	sol_rect_container.GetWWW();
			if (sol_rect.error == null) {
	
				// A failed sol_rect request leaves solRectList empty but does not stop the
				// snapshot request below.
				solRectData = JSONArray.Parse(sol_rect.text);
				Debug.Log(solRectData);
				int i = 0;
				while (solRectData.Length > i) {
		
					SoldierRect sol = new SoldierRect();
					// Rect coordinates and sizes are truncated to int, while pivots keep their
					// fractional value.
					sol.RectX = (int)solRectData[i].Obj.GetObject("rect").GetNumber("x");
					sol.RectY = (int)solRectData[i].Obj.GetObject("rect").GetNumber("y");
					sol.PivotX = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("x");
					sol.PivotY = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("y");
					sol.Width = (int)(solRectData[i].Obj.GetNumber("width"));
					sol.Height = (int)(solRectData[i].Obj.GetNumber("height"));
					solRectList.Add(sol);
					i++;
				}
			}
		}

		Debug.Log("http://" + host + "/" + battle_type + "/refresh_fact");
		// The first refresh carries no revision, so the reply describes the full current state.
		using (RequestContainer	_container	= HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/refresh_fact", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW	_data = _container.GetWWW();
			if (_data.error == null) {
				Debug.Log(_data.text);
				JSONObject json = JSONObject.Parse(_data.text);
				if (json == null) {
					moveToMypage();
					yield break;
				}
				context = json.GetObject("afterContext");
				bool battle_finished = context.GetBoolean("is_battle_finished");
				if (battle_finished) {
					HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
					moveToResult();
					yield break;
				} else {
					// The view is initialized before polling begins, so AutoRefresh never runs
					// ahead of Initialize on this path.
					toInitialize();
					StartCoroutine(autoSync());
				}
			} else {
				Debug.Log(_data.error);
				// On a failed first refresh the view is not initialized and context stays unset,
				// so the poll asks without a revision until a response sets it.
				StartCoroutine(autoSync());
			}
		}

	}
	/// <summary>
	/// Shows loading, asks for recovery and, even after an error popup, refreshes with
	/// after_action=1; syncStatus calls LoadOff again on either outcome.
	/// </summary>
	private IEnumerator recoverFact() {
		MainClass.LoadOn();
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/recovery_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);
		if (json.GetString("error") != string.Empty) {
			MainClass.LoadOff();
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		StartCoroutine(syncStatus(true, false));
	}

	private IEnumerator deadRecoverFact() {
		MainClass.LoadOn();
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/recovery_siege_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);
		if (json.GetString("error") != string.Empty) {
			MainClass.LoadOff();
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		StartCoroutine(syncStatus(true, false));
	}

	//戦いの処理
	public IEnumerator AttackFact() {
		MainClass.LoadOn();
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/attack_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW	_data = _container.GetWWW();
		Debug.Log(_data.text);
		JSONObject json = JSONObject.Parse(_data.text);
		// Unlike the other action handlers, an unparsable reply is tolerated here and still leads
		// to the refresh.
		if (json != null && json.GetString("error") != string.Empty) {
			MainClass.LoadOff();
			Debug.Log(json.GetString("error"));
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		StartCoroutine(syncStatus(true, false));
	}

	//砦を攻める
	public IEnumerator SiegeAttackFact() {
		// 防衛成功、防衛失敗、合戦終了の場合
		if (battleStatus == "6") {
			yield break;
		}

		MainClass.LoadOn();
		// This URL uses a fixed gvg path segment, not battle_type.
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/gvg/attack_siege_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW	_data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);
		if (json.GetString("error") != string.Empty) {
			MainClass.LoadOff();
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		StartCoroutine(syncStatus(true, false));
	}
	//スキル
	public IEnumerator SkillFact(string skill_no) {
		MainClass.LoadOn();
		// The skill number goes into the id query parameter.
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/skill_fact?id=" + skill_no.ToString(), true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		JSONObject json = JSONObject.Parse(_data.text);

		// On error the popup opens and ButtonOnInSkill(0) is called before the refresh.
		if (json.GetString("error") != string.Empty) {
			MainClass.LoadOff();
			uiManager.ErrorPopUpOpen(json.GetString("error"));
			uiManager.ButtonOnInSkill(0);
		}
		// Cleared on both success and error, before the refresh starts.
		uiManager.UsedCardDataId = string.Empty;
		StartCoroutine(syncStatus(true, true));
	}

	//アート
	public IEnumerator ArtFact(string art_no) {
		// Does not call LoadOn, so no loading state is shown while the art request runs.
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/art_fact?art_id=" + art_no.ToString(), true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.text);
		if (json.GetString("error") != null &&! json.GetString("error").Equals(string.Empty)) {
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		StartCoroutine(syncStatus(true, false));
	}

	// サーバーへの情報送信
	private IEnumerator sendText(string text) {
		WWWForm wwwform = new WWWForm();
		wwwform.AddField("message", text);

		RequestContainer container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/chat_message_post", wwwform, true);
		yield return StartCoroutine(container.WaitForResponse());
		sending = false;
		WWW	_data =	container.GetWWW();
		StartCoroutine(recieveText());
	}

	private IEnumerator recieveText() {
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/chat_log", true);
		yield return StartCoroutine(_container.WaitForResponse());
		recieving = false;
		WWW	_data = _container.GetWWW();
		
		if (_data.error == null) {
			// The previous chat log is kept when the request fails.
			message = JSONObject.Parse(_data.text);
		} else {
			Debug.Log(_data.error);
		}
	}
	private IEnumerator getSituation() {
		// Requests the battle history with is_newline_chg=1 and keeps the prior situation on
		// failure.
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/battle_history/?is_newline_chg=1", true);
		yield return StartCoroutine(_container.WaitForResponse());
		
		WWW	_data = _container.GetWWW();
		
		if (_data.error == null) {
			situation = JSONObject.Parse(_data.text);
		} else {
			Debug.Log(_data.error);
		}
	}

	//自動同期処理
	private IEnumerator autoSync() {

		while (true) {
			// Sends the last known revision so the server can answer with only what changed since
			// then; while context is still unset the request carries no revision.
			string post_param = string.Empty;
			if (ContextData != null) {
				double con_rev = ContextData.GetObject("general").GetNumber("revision");
				post_param = "?revision=" + con_rev;
			}
			RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/refresh_fact" + post_param, false);
			yield return StartCoroutine(_container.WaitForResponse());
			WWW	_data = _container.GetWWW();

			if (_data.error == null) {
				JSONObject json = JSONObject.Parse(_data.text);
				if (json == null) {
					moveToMypage();
					yield break;
				}
				JSONArray _delta = null;
				// A reply without afterContext keeps the previous context and is logged.
				if (json.GetObject("afterContext") == null) {
					Debug.Log("[[[[[context null]]]]]");
					Debug.Log(_data.text);
				} else {
					context = json.GetObject("afterContext");
					if (context.GetBoolean("is_battle_finished")) {
						HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
						moveToResult();
						yield break;
					}
				}

				if (json.GetArray("delta") == null) {
				} else {
					_delta = json.GetArray("delta");
				                   
				}
				
				bool battle_finished = context.GetBoolean("is_battle_finished");
				if (battle_finished) {
					Debug.Log("finish!");
					HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
					moveToResult();
					yield break;
				}
				
				if (_delta != null) {
					Debug.Log("delta_on");
					JSONValue _delta0 = _delta[0];
					delta = _delta0.Obj;
				} else {
					delta = null;
				}
				// Runs after every successful poll, even when delta is null.
				MainClass.AutoRefresh();
				
				yield return new WaitForSeconds(pollingTime);
				
			} else {
				Debug.Log(_data.error);
				yield return new WaitForSeconds(pollingTime);
			}
		}
	}

	//情報送信処理
	private IEnumerator syncStatus(bool is_action, bool is_from_skill) {
		double con_rev = ContextData.GetObject("general").GetNumber("revision");
		string action_param;
		if (is_action) {
			action_param = "after_action=1";
		} else {
			action_param = "after_action=0";
		}
		string post_param = "?revision=" + con_rev + "&" + action_param;

		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/" + battle_type + "/refresh_fact" + post_param, true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW	_data = _container.GetWWW();
		if (_data.error == null) {
			// The loading state ends as soon as the request succeeds, before the reply is parsed.
			MainClass.LoadOff();
			JSONObject json = JSONObject.Parse(_data.text);
			if (json == null) {
				moveToMypage();
				yield break;
			}
			context = json.GetObject("afterContext");
			bool battle_finished = context.GetBoolean("is_battle_finished");
			if (battle_finished) {
				HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
				moveToResult();
				yield break;
			}
			
			JSONArray _delta = json.GetArray("delta");
			if (_delta == null) {
				Debug.Log("[[[[[[detla_null]]]]]");
				Debug.Log(_data.url);
				delta = null;
			} else {
				JSONValue _delta0 = _delta[0];
				delta = _delta0.Obj;
				Debug.Log("is_delta");
			}
			Debug.Log("success");
			MainClass.AutoRefresh();
		} else {
			MainClass.LoadOff();
			Debug.Log(_data.error);
		}
	}


	//おみくじ
	private IEnumerator omikujiFact() {
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/gvg_fortune_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);

		GameObject.Find("UIManager").GetComponent<OmikujiManager>().OmikujiImgSet(json);
		int sp = 0;
		// TryParse leaves sp at 0 when gvg_sp is missing or not numeric, so SPIncrease gets 0.
		int.TryParse(json.GetString("gvg_sp"), out sp);
		MainClass.SPIncrease(sp);
		StartCoroutine(syncStatus(false, false));
	}

	/// <summary>
	/// Builds the image path from the fortune id under the persistent data path and shows the
	/// 500x290 image, pivot bottom-left, at 400 pixels per unit.
	/// </summary>
	private void omikujiImgGet (string omikuji_id, GameObject omikuji_target) {
		string url = FileManager.GetPersistentDataPath (StringUtil.CombinePath(new string[]{ "unity_files", "gvg", "omikuji_omikuji_lv" + omikuji_id + ".png" }));
		Debug.Log(url);
		Texture2D result_img =  ReadTexture(url, 500, 290);
		Sprite result_omikuji_sprite = Sprite.Create(result_img, new Rect(0,0,500,290), new Vector2(0f,0f), 400f);
		omikuji_target.GetComponent<SpriteRenderer>().sprite = result_omikuji_sprite;
	}
	private IEnumerator omikujiCountFact() {
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/"+ battle_type + "/gvg_fortune_info", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);

		Debug.Log(json);
		string cnt = json.GetString("gvg_fortune_num");
		// The count and current SP are passed as strings; the maximum is read as a number and
		// turned into a string.
		GameObject.Find("UIManager").GetComponent<OmikujiManager>().OmikujiCount(cnt, json.GetString("gvg_sp") , json.GetNumber("gvg_sp_max").ToString());
	}

	//大砲
	private IEnumerator cannonFact() {
		// 防衛成功、防衛失敗、合戦終了の場合
		if (battleStatus == "6") {
			yield break;
		}
		Debug.Log ("cannon");
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/gvg/cannon_fact", true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		JSONObject json = JSONObject.Parse(_data.text);
		if (json.GetString("error") != string.Empty) {
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}

		StartCoroutine(syncStatus(true, false));
	}

	//軍団員へ通知
	private IEnumerator notifyToMemberFact() {

		// The reply is not inspected; the confirmation message opens after any response.
		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/notification/gvg_push_call/", true);
		yield return StartCoroutine(_container.WaitForResponse());
		uiManager.MessageOpen("軍団員へ合戦参加をお願いする\nプッシュ通信を送信しました。");
	}



	//画面の割当て

	private void toInitialize() {
		// Reads the GameManager inspector field, not MainClass, and copies battleStatus before
		// Initialize runs.
		PVMain prv = GameManager.GetComponent<PVMain>();
		battleStatus = prv.battleStatus;
		prv.Initialize();
	}

	/// <summary>
	/// Opens the battle_type result page through the webview scene, which unloads this scene and
	/// its coroutines.
	/// </summary>
	private void moveToResult() {
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl(battle_type + "/"));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}
	private void moveToMypage() {
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("mypage/"));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}
	/// <summary>
	/// Reads the whole file into memory. FileMode.Open throws when the file is missing, and the int
	/// cast limits the size to int range.
	/// </summary>
	private byte[] ReadPngFile(string path) {
		using (FileStream fileStream
		       = new FileStream(path, FileMode.Open, FileAccess.Read))
		{
			BinaryReader bin = new BinaryReader(fileStream);
			byte[] rb = bin.ReadBytes((int)bin.BaseStream.Length);
			bin.Close();
			return rb;

		}
	}
	/// <summary>
	/// The width and height only size the initial texture; LoadImage replaces it with the decoded
	/// image's own size.
	/// </summary>
	private Texture2D ReadTexture(string path, int width, int height) {
		byte[] readBinary = ReadPngFile(path);
		
		Texture2D texture = new Texture2D (width, height);
		texture.LoadImage (readBinary);	
		return texture;
	}


	private void Update () {
	}

}
