/*
 * Runs the client side of a solo battle scene. getSoloData loads the scene parameters, then
 * BootSync loads the soldier and enemy layout JSON and the first battle context, initializes
 * SoloMain and starts autoSync, which polls refresh_fact by revision. Player actions such as
 * attack, skill, recovery, card refill, surrender and the omikuji call their own endpoint and then
 * pull a fresh context, through syncStatus or an inline refresh. Each refresh replaces context and
 * may replace the delta_array queue, whose head is exposed as delta for SoloMain, and spliceDelta
 * advances that queue. Load or parse failures during setup send the player back to the web view
 * through moveToDispatchPage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;

using UniLinq;
using Boomlagoon.JSON;
using Gemini;
using Aries.Common;
using Aries.FileManager;

public class SoloJsonHolder : MonoBehaviour, IJsonHolder  {

	private string jsonString;

	/// <summary>
	/// Latest afterContext from a refresh_fact response. Its general.revision is sent with every
	/// later refresh, so cardRefillFact, SurrenderFact, syncStatus and autoSync must only run after
	/// BootSync has set it.
	/// </summary>
	private JSONObject context;

	/// <summary>
	/// Action handed to SoloMain: set to the head of delta_array when a new queue is accepted or
	/// when spliceDelta advances the queue.
	/// </summary>
	private JSONObject delta;

	/// <summary>
	/// Parsed get_main_view_json_params response; SceneData reads its result.sound_files object.
	/// </summary>
	private JSONObject json_data;

	public WWWClient HTTPClient;

	public GameObject GameManager;

	public SoloMain MainClass;

	/// <summary>
	/// Queue of pending actions from the last refresh that returned a delta; index 0 is the entry
	/// being played and spliceDelta removes it.
	/// </summary>
	private JSONArray delta_array;

	/// <summary>
	/// sol_rect.json exactly as BootSync loaded it; solRectList holds the same entries converted to
	/// SoldierRect.
	/// </summary>
	private JSONArray solRectData;

	private JSONArray enemyRectData;

	public string soloDataId;

	public string battleNum;

	public string soloAreaId;

	public string backgPath;

	/// <summary>
	/// 2 after a win, 1 after a loss, -2 when the context has is_incensed, -1 otherwise; reset to
	/// -1 in getSoloData and recomputed from each context in cardRefillFact and autoSync.
	/// </summary>
	public int battle_status;

	private List<SoldierRect> solRectList = new List<SoldierRect>();

	public JSONObject message = new JSONObject();

	public JSONObject situation = new JSONObject();

	private List<CardImgData> cardImgList = new List<CardImgData>();

	/// <summary>
	/// Null until getSoloData parses its response, and concatenating null adds nothing, so omikuji
	/// or recovery requests sent earlier carry no battle parameters.
	/// </summary>
	private string battle_num_and_solo_id;

	#region omikuji sp

	/// <summary>
	/// Number of left-side members whose models already exist. updateAssistState builds models only
	/// for indices from this value up to the current member count, then raises it.
	/// </summary>
	private int starting_member_number;

	[NonSerialized]
	public int[] adjustHpBar  = new int[0];

	#endregion

	#region Polling Refresh

	/// <summary>
	/// Seconds autoSync waits after each response or transport error; the 5 second default is
	/// replaced by polling_interval_time.
	/// </summary>
	private float pollingTime = 5f;

	[NonSerialized]
	public float updateDelay = 5f;
	
	public float resultBtnDelayTime = 0.5f;

	/// <summary>
	/// Left-side members sorted by ascending member_rank, rebuilt by checkLeftNumber on each
	/// context; updateAssistState reads entry i for model slot i.
	/// </summary>
	public List <JSONObject> LhsCurrentVangurd;

	private bool can_update;

	#endregion
	private string host;

	private Dictionary<string, string> receivedParameter;

	private SoloBtnReceiver uiManager;

	public JSONArray SolRectData {
		get{
			return solRectData;
		}
		set{
			solRectData = value;
		}
	}

	public JSONArray EnemyRectData {
		get{
			return enemyRectData;
		}
		set{
			enemyRectData = value;
		}
	}

	public List<SoldierRect> SolRectList{
		get{return solRectList;}
	}

	public float skillPopupWaitTime;

	#region OnHandler

	private void Start(){
		// Every server URL in this class is built from this host, so it must be set before
		// getSoloData starts.
		host = GlobalDefine.GetApiServerDomain();
	
		HTTPClient = new WWWClient(host, "/account/login", "master_b");

		can_update = false;

		delta_array = new JSONArray();
		StartCoroutine(getSoloData());

		// getSoloData assigns soloAreaId and backgPath only after its request returns, so these
		// defaults hold until then.
		soloAreaId = "0";
		
		backgPath = String.Empty;
			
		// ヒストリー登録
		HistoryManager.Instance.PushUnitySceneHistory(Application.loadedLevelName);
	}

	private void Update() {
	}
	#endregion


	#region publicMethod


	public int getBattleStatus {
		get {
			return this.battle_status;
		}
	}
	public JSONObject ContextData{
		get {
			return context;
		}
	}

	public JSONObject GetScenedata{
		get{
			return json_data;
		}
	}

	public JSONObject DeltaData{
		get{
			return delta;
		}
		set{
			delta = value;
		}
	}

	public string Host{
		get {
			return host;
		}
	}

	/// <summary>
	/// Returns result.sound_files[path] from the main view data, or an empty string when the data
	/// has not loaded or the key is absent; getSoloData feeds the values into SoundMapper.
	/// </summary>
	public string SceneData(string path){

		if (json_data != null && json_data.GetObject("result").GetObject("sound_files").ContainsKey(path)) {
			return json_data.GetObject("result").GetObject("sound_files").GetString(path);
		}


		return String.Empty;
	}

	public void GetSituation(){
		StartCoroutine(getSituation());
	}

	/// <summary>
	/// Loads the scene parameters. A transport error, an unparsable body, an error field or a
	/// missing result object ends the scene through moveToDispatchPage before anything else is set
	/// up.
	/// </summary>
	public IEnumerator getSoloData(){
		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/solo/get_main_view_json_params",true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();


		// 戦友ID取得エラー
		if (!string.IsNullOrEmpty(_data.error)) {
			moveToDispatchPage();
			yield break;
		}

		// 基本ゲーム情報を取得
		json_data = JSONObject.Parse(_data.text);


		// バトルエラー処理
		if (json_data == null || !string.IsNullOrEmpty(json_data.GetString("error"))) {
			Debug.LogError("received error json: "+ _data.text);
			moveToDispatchPage();
			yield break;
		}

		JSONObject json_result_data = json_data.GetObject("result");

		if (json_result_data == null) {
			Debug.LogError("nothing `result` parameter: "+ _data.text);
			moveToDispatchPage();
			yield break;
		}

		// 初期情報として基本データを格納
		soloAreaId = json_result_data.GetString("solo_area_id");

		soloDataId = json_result_data.GetString("solo_data_id");

		battleNum = json_result_data.GetString("battle_num");

		backgPath = json_result_data.GetString("backg_path");

		// 結果ボタン表示遅延時間
		if (json_result_data.ContainsKey("result_btn_delay_time")) {
			resultBtnDelayTime = (float)json_result_data.GetNumber("result_btn_delay_time");
		}

		// Example: battleNum "3" and soloDataId "17" give "?battle_num=3&solo_data_id=17".
		battle_num_and_solo_id = "?battle_num="+ battleNum + "&solo_data_id=" + soloDataId;

		// BootSync reads MainClass and starting_member_number only after its network waits, so the
		// assignments below come before it uses them.
		StartCoroutine(BootSync());

		MainClass = GameObject.Find("GameManager").GetComponent<SoloMain>();
		uiManager = GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>();

		// バトルステータス初期化
		battle_status = -1;

		starting_member_number = 0;
		
		#region BattleJsonSceneMap

		if (json_result_data.GetArray("adjust_hp_bar_job_mst_id") != null)
        {
            // Each array item's string form is parsed as an int; a non-numeric item throws and
            // ends this coroutine before the timing, background and sound setup below.
            adjustHpBar = json_result_data.GetArray("adjust_hp_bar_job_mst_id").Select(item => Int32.Parse(item.ToString())).ToArray();
        }

		pollingTime = (float)json_result_data.GetNumber("polling_interval_time");

		// 自動更新デリータイム
		updateDelay = (float)json_result_data.GetNumber("update_btn_wait_time");

		// When GetNumber yields NaN the existing skillPopupWaitTime is kept.
		if (!double.IsNaN(json_result_data.GetNumber("skill_popup_wait_time"))) {
			skillPopupWaitTime = (float)json_result_data.GetNumber("skill_popup_wait_time");
		}

		GetBG(json_result_data.GetString("background_file"));

		// 戦友SE反映
		string[] sound_list = new string[]{
			"solo_bgm",
			"solo_bgm_win",
			"solo_bgm_lose",
		};

		// Registers the three BGM names with their paths from result.sound_files; a missing key
		// maps the name to an empty string. UpdateBGM is called only after all three are
		// registered.
		foreach(string name in sound_list){
			SoundMapper.AddOrReplace(name, SceneData(name));
		}

		MainClass.UpdateBGM();
		#endregion
	}

	// 攻撃のサーバへの同期
	public void AttackActionReceiver(string ac_type){
		StartCoroutine(AttackFact());
	}

	// HP回復のサーバへの同期
	public void HPrecoverReceiver(){
		StartCoroutine(recoverFact());
	}

	/// <summary>
	/// Drops the finished head of the queue and, if anything is left, publishes the next entry and
	/// asks SoloMain to run it. Example: with three entries, the second becomes delta and two
	/// remain; with one entry, the queue empties and nothing is started.
	/// </summary>
	public void spliceDelta(){
		if (delta_array.Length > 0) {
			delta_array.Remove(0);
			Debug.Log("-------------------delta array after splice-----------------------------------");
			Debug.Log(delta_array);
			if (delta_array.Length > 0) {
				delta = delta_array[0].Obj;
				MainClass.ExeActionSpliter(false,false);
			}
		} else {
			Debug.Log("-------------------delta array after dont splice-----------------------------------");
		}
	}

	public void ForceReload(){
			// Resyncs with after_action=0 and shows the loading indicator until the refresh
			// completes.
			StartCoroutine(syncStatus(false,false,
				new Action(() =>
					{
						MainClass.ShowLoadingIndicator(false);
					}
				),
				new Action(() =>
					{
						MainClass.HideLoadingIndicator();
					}

				)
				)
			);
	}

	public void CardRefillCall(){
		StartCoroutine(cardRefillFact());
	}

	#region OmikujiInformation

	public void getOmikujiInfoReceiver(){
		StartCoroutine(getOmikujiInfo());
	}

	public void OmikujiImgReceiver(string id,GameObject target){
		StartCoroutine(omikujiImgGet(id,target));
	}

	#endregion

	#endregion

	/// <summary>
	/// Loads an omikuji level image from persistent storage into the target's SpriteRenderer; an
	/// empty id does nothing.
	/// </summary>
	private IEnumerator omikujiImgGet(string omikuji_id,GameObject omikuji_target){
	
		if (string.IsNullOrEmpty(omikuji_id)) {
			yield break;
		}
		
		// The old sprite's texture is destroyed, assets included, before a new one is assigned, so
		// repeated calls do not keep every loaded texture in memory.
		if(omikuji_target.GetComponent<SpriteRenderer>() != null) {
			var alreadyedOmikujiRenderer = omikuji_target.GetComponent<SpriteRenderer>();
            if (alreadyedOmikujiRenderer.sprite != null && alreadyedOmikujiRenderer.sprite.texture != null) {
                        DestroyImmediate(alreadyedOmikujiRenderer.sprite.texture, true);
            }
		}

		string data_path = FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "gvg", "omikuji_omikuji_lv"+ omikuji_id +".png"));
		data_path = "file://" + data_path;

		RequestContainer _container = HTTPClient.CreateContainer(data_path,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		Texture2D png = _data.texture;
		// Bottom-left pivot at 500 pixels per unit.
		Sprite omikuji_img = Sprite.Create(png,new Rect(0.0f,0.0f, png.width, png.height),new Vector2 (0.0f,0.0f),500.0f);
		omikuji_target.GetComponent<SpriteRenderer>().sprite = omikuji_img;
	}

	#region OmikujiReport

	/// <summary>
	/// Fetches fortune count and SP, then writes them to the labels, the gauge and SoloBtnReceiver.
	/// </summary>
	public IEnumerator getOmikujiInfo(){
		Debug.Log("get omikuji info");
		RequestContainer _container = HTTPClient.CreateContainer( "http://"+ host+ "/solo/solo_fortune_info" + battle_num_and_solo_id,true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		// This local shadows the json_data field, so the main view data is left untouched.
		JSONObject json_data = JSONObject.Parse(_data.text);

		int omikuji_num = (int)json_data.GetNumber("solo_fortune_num");

		string solo_sp = json_data.GetString("solo_sp");

		double a =json_data.GetNumber("solo_sp_max");
		string solo_sp_max = (a).ToString();

		// Gauge fill is current SP over max SP; for example 30 of 120 gives 0.25, which becomes
		// the gauge's x scale.
		float solo_sp_gauge = float.Parse(solo_sp)/float.Parse(solo_sp_max);

		GameObject.Find("num_of_solo_tickets").GetComponent<UILabel>().text = (omikuji_num) + "個";
		GameObject.Find("now_sp").GetComponent<UILabel>().text = solo_sp;
		GameObject.Find("max_sp").GetComponent<UILabel>().text = solo_sp_max;
		// A zero duration applies the scale at once.
		iTween.ScaleTo(GameObject.Find("omikuji_sp_gauge"),new Vector3(solo_sp_gauge,1,1),0);
	

		GameObject.Find("UIManager").GetComponent<SoloBtnReceiver>().OmikujiCount(omikuji_num,json_data.GetString("solo_sp"),json_data.GetNumber("solo_sp_max").ToString());

		yield break;
	}

	#endregion

	#region between server and client

	/// <summary>
	/// Sends the HP recovery request and then resyncs with after_action=1; an unparsable body ends
	/// the coroutine without a resync.
	/// </summary>
	private IEnumerator recoverFact(){

		RequestContainer _container = HTTPClient.CreateContainer( "http://"+ host+ "/solo/recovery_fact" + battle_num_and_solo_id ,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.data);

		if(json == null){
			yield break;
		}
		// An error popup does not stop the resync below.
		if(json.GetString("error") != string.Empty){
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}

		StartCoroutine(syncStatus(true,false));
	}

	#region SkillImageReceiver

	public void SkillActionReceiver(string skill_no){
		StartCoroutine(SkillFact(skill_no));
	}

	#endregion

	#region SoldierImageReceiver

	public void GetSolImg(string job_no, FrameOrder order){

		StartCoroutine(solReceiver(job_no, order));

	}
	#endregion

	public void SpRecoverReceiver(){
		StartCoroutine(SpRecoverFact());
	}

	#region GetBG

	// 背景取得
	public void GetBG(string num){
		StartCoroutine(bgImgReceiver(num));
	}

	#endregion

	#region Surrender

	public void SurrenderActionReceiver(){
		StartCoroutine(SurrenderFact());
	}

	#endregion

	// カード画像同期処理
	// カード画像を使う際に他の手続きより遅らせて取得する
	public void GetImg(GameObject card_core, string card_mst_id, float delay){
		StartCoroutine(cardImgReceiver(card_core, card_mst_id, delay));
	}

	#region CutIn:SkillCutIn

	public void GetSkillCutin(GameObject cutin, string card_mst_id){
		StartCoroutine(skillCutinReceiver(cutin, card_mst_id));
	}

	#endregion

	#region CutIn:ComboCutIn

	public void GetComboCutin(GameObject cutin, string card_mst_id){
		
		StartCoroutine(comboCutinReceiver( cutin,  card_mst_id));

	}

	#endregion

	#endregion

	#region private

	#region BGImageReceiver

	/// <summary>
	/// Loads the background image from persistent storage onto the bg_1 object.
	/// </summary>
	private IEnumerator bgImgReceiver(string bg_num){


		string bg_path = string.Empty;

		GameObject bg = GameObject.Find("bg_1");
		// Backslashes are stripped before separators are normalized; for example "bg\/001.jpg"
		// becomes "bg/001.jpg".
		bg_path = bg_num.Replace("\\" , string.Empty);
		bg_path = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator(bg_path));
		bg_path = "file://" + bg_path;

		RequestContainer _container = HTTPClient.CreateContainer(bg_path,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		Texture2D jpg = _data.texture;
		Sprite bg_img = Sprite.Create(jpg,new Rect(0.0f,0.0f,jpg.width,jpg.height),new Vector2 (0.0f,0.0f),500.0f);

		bg.GetComponent<SpriteRenderer>().sprite = bg_img;
	}

	#endregion

	#region CardReplace

	/// <summary>
	/// Sends charge_fact, then refresh_fact with the revision from before the charge, and applies
	/// the refreshed context the same way autoSync does, then calls FactCallbackRefresh.
	/// </summary>
	private IEnumerator cardRefillFact(){

		// Read before charge_fact is sent so the refresh reports everything that changed since
		// before the charge.
		double con_rev = this.ContextData.GetObject("general").GetNumber("revision");

		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/solo/charge_fact?battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		string post_param = "?revision="+con_rev;
		RequestContainer _refs_container = HTTPClient.CreateContainer("http://"+ host+ "/solo/refresh_fact" + post_param + "&battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);

		yield return StartCoroutine(_refs_container.WaitForResponse());
		WWW _refs = _refs_container.GetWWW();

		// Both bodies are used only when refresh_fact had no transport error; a charge_fact
		// failure is seen only through its JSON.
		if (_refs.error == null){
			JSONObject json = JSONObject.Parse(_data.text);

			if(json == null){
				moveToDispatchPage();
				yield break;
			}

			if (json.GetString("error") != string.Empty) {
				uiManager.ErrorPopUpOpen(json.GetString("error"));
			}

			json = JSONObject.Parse(_refs.text);

			if(json == null){
				moveToDispatchPage();
				yield break;
			}

			context = json.GetObject("afterContext");

			JSONArray _delta = json.GetArray("delta");

			updateAssistState(context);

			// Checked in this order, so a context with both is_win and is_lose counts as a win.
			if (context.GetBoolean("is_win")) {
				battle_status = 2;
			} else if (context.GetBoolean("is_lose")) {
				battle_status = 1;
			} else if (context.GetBoolean("is_incensed")) {
				battle_status = -2;
			} else {
				battle_status = -1;
			}

			// A new non-empty delta replaces the queue and its head is run. Otherwise a pending
			// queue is advanced: spliceDelta removes the current head and runs the next entry, if
			// any.
			if (_delta != null && _delta.Length > 0) {
				delta_array = _delta;
				delta = delta_array[0].Obj;
				MainClass.ExeActionSpliter(false,false);
			} else if (delta_array.Length > 0) {
				delta = delta_array[0].Obj;
				spliceDelta();
			}

			MainClass.FactCallbackRefresh();

	
		}

	}

	#endregion

	#region SoldierImageSend

	/// <summary>
	/// Loads unity_files/job/&lt;job_no&gt;.png from persistent storage and compresses the texture;
	/// Compress(false) selects normal rather than high quality.
	/// </summary>
	IEnumerator solReceiver(string job_no,FrameOrder order){
		string data_path = FileManager.GetPersistentDataPath(StringUtil.CombinePath("unity_files", "job", job_no +".png"));
		data_path = "file://" + data_path;

		RequestContainer _container = HTTPClient.CreateContainer(data_path,true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		Texture2D png = _data.texture;
		png.Compress(false);
	}
	#endregion

	#region CardImageReceiver

	/// <summary>
	/// Sets a card sprite, reusing a cached sprite when one was already downloaded for the same
	/// URL. A cache hit applies immediately and ignores delay.
	/// </summary>
	IEnumerator cardImgReceiver(GameObject card_core, string card_mst_id, float delay){
		for (var i = 0; i < cardImgList.Count; i++) {
			// Two calls for the same card before the first finishes both miss here, both download
			// and both add entries; later lookups take the first match.
			if (cardImgList[i].CardUrl == "http://"+ host+ "/img/card/m/" + card_mst_id + ".jpg") {
				card_core.GetComponent<UI2DSprite>().sprite2D = cardImgList[i].CardImg;
				card_core.GetComponent<UI2DSprite>().sprite2D.name = cardImgList[i].CardUrl;
				card_core.GetComponent<UIButton>().normalSprite2D = cardImgList[i].CardImg;
				yield break;
			}
		}
		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/img/card/m/" + card_mst_id + ".jpg",true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		// The delay starts after the download finishes, so the sprite appears at least delay
		// seconds after the response.
		yield return new WaitForSeconds(delay);

		Texture2D png = _data.texture;
		// Bottom-left pivot at 600 pixels per unit; the cache entry is keyed by the URL the
		// response reports.
		Sprite card = Sprite.Create(png,new Rect(0.0f,0.0f,png.width,png.height),new Vector2 (0.0f,0.0f),600.0f);
		CardImgData sprite_data = new CardImgData();
		sprite_data.CardImg = card;
		sprite_data.CardUrl = _data.url;
		cardImgList.Add (sprite_data);
		card_core.GetComponent<UI2DSprite>().sprite2D = card;
		card_core.GetComponent<UI2DSprite>().sprite2D.name = _data.url;
		card_core.GetComponent<UIButton>().normalSprite2D = card;
	}
	#endregion

	#region SkillCutInImageSend

	/// <summary>
	/// Replaces a skill cut-in sprite with the card's _kakusei image, destroying the previous
	/// texture first; 260 pixels per unit.
	/// </summary>
	IEnumerator skillCutinReceiver(GameObject cutin, string card_mst_id){
	
		if(cutin.GetComponent<SpriteRenderer>() != null) {
			var alreadyedCutinRenderer = cutin.GetComponent<SpriteRenderer>();
            if (alreadyedCutinRenderer.sprite != null && alreadyedCutinRenderer.sprite.texture != null) {
                        DestroyImmediate(alreadyedCutinRenderer.sprite.texture, true);
            }
		}

		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/img/gvg/cutin/" + card_mst_id + "_kakusei.png",true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		
		Texture2D png = _data.texture;

		Sprite cutin_data = Sprite.Create(png,new Rect(0.0f,0.0f,png.width,png.height),new Vector2 (0.0f,0.0f),260.0f);

		cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;

	}
	#endregion

	#region ComboCutInImageSend
	
	/// <summary>
	/// Sets the combo cut-in sprite from the card's _cutin image at 260 pixels per unit; unlike
	/// skillCutinReceiver it does not destroy the previous texture.
	/// </summary>
	IEnumerator comboCutinReceiver(GameObject cutin, string card_mst_id){

		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/img/gvg/cutin/" + card_mst_id + "_cutin.png",true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		Texture2D png = _data.texture;

		Sprite cutin_data = Sprite.Create(png,new Rect(0.0f,0.0f,png.width,png.height),new Vector2 (0.0f,0.0f),260.0f);

		cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;

	}

	#endregion
	#endregion

	#region Sync status

	/// <summary>
	/// Loads the soldier and enemy layout JSON, then the first context from refresh_fact without a
	/// revision, initializes SoloMain, records the starting member count and starts polling. A
	/// failed layout load or parse ends the scene.
	/// </summary>
	public IEnumerator BootSync(){
		RequestContainer sol_rect_container = HTTPClient.CreateContainer("http://"+ host+ "/js/util/sol_rect.json",true);
		yield return StartCoroutine(sol_rect_container.WaitForResponse());
		WWW sol_rect = sol_rect_container.GetWWW();

		// JSONロード失敗
		if (!string.IsNullOrEmpty(sol_rect.error)) {
			moveToDispatchPage();
			yield break;
		}

		solRectData = JSONArray.Parse(sol_rect.text);

		// JSON変換失敗
		if (solRectData == null) {
			moveToDispatchPage();
			yield break;
		}

		// Each entry must hold rect.x, rect.y, pivot.x, pivot.y, width and height; rect values and
		// sizes are truncated to int.
		int i = 0;
		while (solRectData.Length > i) {
			SoldierRect sol = new SoldierRect();
			sol.RectX = (int)solRectData[i].Obj.GetObject("rect").GetNumber("x");
			sol.RectY = (int)solRectData[i].Obj.GetObject("rect").GetNumber("y");
			sol.PivotX = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("x");
			sol.PivotY = (float)solRectData[i].Obj.GetObject("pivot").GetNumber("y");
			sol.Width = (int)solRectData[i].Obj.GetNumber("width");
			sol.Height = (int)solRectData[i].Obj.GetNumber("height");
			solRectList.Add(sol);
			i++;
		}

		RequestContainer enemy_rect_container = HTTPClient.CreateContainer("http://"+ host+ "/js/util/enemy_rect.json",true);
		yield return StartCoroutine(enemy_rect_container.WaitForResponse());
		WWW enemy_rect = enemy_rect_container.GetWWW();

		// JSONロード失敗
		if (!string.IsNullOrEmpty(enemy_rect.error)) {
			Debug.Log(enemy_rect.error);
			moveToDispatchPage();
			yield break;
		}

		enemyRectData = JSONArray.Parse(enemy_rect.text);

		// JSON変換失敗
		if (enemyRectData == null) {
			moveToDispatchPage();
			yield break;
		}

		Debug.Log(enemyRectData);

		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/solo/refresh_fact?battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		// データロード失敗するも、とりあえず自動更新は走らせる
		if (!string.IsNullOrEmpty(_data.error)) {
			Debug.Log(_data.error);
			StartCoroutine(autoSync());
		}

		Debug.Log(_data.text);
		// Parsing continues even after a transport error; a null result sends the player to the
		// dispatch page.
		JSONObject json = JSONObject.Parse(_data.text);
		if (json == null) {
			moveToDispatchPage();
			yield break;
		}
		context = json.GetObject("afterContext");
		
		// SoloMain is initialized from the first context, and its LhsUserList count becomes the
		// baseline updateAssistState grows from.
		toInitialize();
		starting_member_number = MainClass.LhsUserList.Count;
		Debug.Log("Starting users number");
		Debug.Log(starting_member_number);
		StartCoroutine(autoSync());
	}

	#region omikuji

	/// <summary>
	/// Sends the fortune request, adds the returned gvg_sp to SoloMain, resyncs with after_action=0
	/// and passes the response to SoloOmikujiManager.
	/// </summary>
	public IEnumerator SpRecoverFact (){

		Debug.Log("sp_recover");

		RequestContainer _container = HTTPClient.CreateContainer( "http://"+ host+"/solo/solo_fortune_fact" + battle_num_and_solo_id,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		
		JSONObject json = JSONObject.Parse(_data.data);

		if(json.GetString("error") != string.Empty){
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}
		int sp;

		// A missing or non-numeric gvg_sp leaves sp at 0.
		int.TryParse(json.GetString("gvg_sp"),out sp);

		MainClass.SPIncrease(sp);

		StartCoroutine(syncStatus(false,false));
		GameObject.Find("UIManager").GetComponent<SoloOmikujiManager>().OmikujiImgSet(json);
		yield break;
	}
	#endregion

	#region AttackFact

	/// <summary>
	/// Sends the attack and resyncs with after_action=1.
	/// </summary>
	public IEnumerator AttackFact(){

		Debug.Log("atk");

		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/solo/attack_fact?battle_num=" + battleNum + "&solo_data_id=" + soloDataId ,true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		JSONObject json = JSONObject.Parse(_data.data);

		// A response that is not JSON leaves the battle for the retry page instead of resyncing.
		if(json == null){
			Debug.Log("[[[[[   NO JSON!!!!!!  ]]]]]]]");
			MoveToResult();
			yield break;
		}

		if(json.GetString("error") != string.Empty){
			uiManager.ErrorPopUpOpen(json.GetString("error"));
		}

		StartCoroutine(syncStatus(true,false));
	}
	#endregion

	#region SurrenderFact

	/// <summary>
	/// Sends the surrender, shows any error from a parsable body, and resyncs with after_action=1
	/// whether or not the request failed.
	/// </summary>
	public IEnumerator SurrenderFact(){

		double con_rev = this.ContextData.GetObject("general").GetNumber("revision");

		Debug.Log("surrendered");

		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/solo/surrender_fact?battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		if (string.IsNullOrEmpty(_data.error)) {

			JSONObject json = JSONObject.Parse(_data.text);

			if (json != null && !string.IsNullOrEmpty(json.GetString("error"))) {
				uiManager.ErrorPopUpOpen(json.GetString("error"));
			}
		}

		StartCoroutine(syncStatus(true,false));

	}

	#endregion


	#region Skill Procedure




	/// <summary>
	/// Sends the skill by id, clears the used card id and resyncs with is_from_skill set, so
	/// syncStatus stores the new delta without starting SoloMain's action run.
	/// </summary>
	public IEnumerator SkillFact(string skill_no){

		RequestContainer _container = HTTPClient.CreateContainer("http://" + host + "/solo/skill_fact?id="+ skill_no.ToString() + "&battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		JSONObject json = JSONObject.Parse(_data.data);

		if(json == null){
			Debug.Log("[[[[[   NO JSON!!!!!!  ]]]]]]]");
			MoveToResult();
			yield break;
		}

		if(json.GetString("error") != string.Empty){
			uiManager.ErrorPopUpOpen(json.GetString("error"));
			// On an error the buttons are handed back to SoloBtnReceiver with a zero delay.
			uiManager.ButtonOnInSkill(0f);
		}

		uiManager.UsedCardDataId = string.Empty;

		StartCoroutine(syncStatus(true,true));
	}
	#endregion


	#region Auto Sync Process

	/// <summary>
	/// Polls refresh_fact with the last known revision for as long as the scene lives, waiting
	/// pollingTime seconds after each response or transport error.
	/// </summary>
	private IEnumerator autoSync(){
		while(true){
			// The revision is read fresh on every pass, so refreshes from other coroutines move
			// the polling point forward too.
			double con_rev = this.ContextData.GetObject("general").GetNumber("revision");

			string post_param = "?revision="+con_rev;

			RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/solo/refresh_fact" + post_param + "&battle_num=" + battleNum + "&solo_data_id=" + soloDataId , false);


			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW();

			if (_data.error == null){
				JSONObject json = JSONObject.Parse(_data.text);

				// A body that does not parse stops polling and leaves the scene.
				if(json == null){
					moveToDispatchPage();
					yield break;
				}

				context = json.GetObject("afterContext");

				JSONArray _delta = json.GetArray("delta");

				updateAssistState(context);

				if (context.GetBoolean("is_win")) {
					battle_status = 2;
				} else if (context.GetBoolean("is_lose")) {
					battle_status = 1;
				} else if (context.GetBoolean("is_incensed")) {
					battle_status = -2;
				} else {
					battle_status = -1;
				}

				if(_delta != null && _delta.Length > 0) {
					delta_array = _delta;
					// Each item emitted while SoloMain is not animating sets delta to the queue
					// head; the emitted items themselves are not used.
					Observable.Where(Observable.ToObservable(delta_array), item => !MainClass.IsAnimation).Subscribe(item => {
						delta = delta_array[0].Obj;
					});

					MainClass.ExeActionSpliter(false, false);
				} else if (delta_array.Length > 0 && MainClass.EnableSecondAnimation) {
					Observable.Where(Observable.ToObservable(delta_array), item => !MainClass.IsAnimation).Subscribe(item => {
						delta = delta_array[0].Obj;
					});

					MainClass.ExeActionSpliter(false, false);


					MainClass.EnableSecondAnimation = false;
				}

				//++++++++for update sol frame++++++++++
				MainClass.AutoRefresh();
				// With no new delta and an empty queue, SoloMain's action run is called with both
				// flags true.
				if (_delta == null || _delta.Length == 0) {
					if (delta_array.Length == 0) {
						MainClass.ExeActionSpliter(true,true);
					}
				}
				yield return new WaitForSeconds (pollingTime);
			}else{
				Debug.Log(_data.error);
				// Transport errors are logged and retried after the same interval, so polling
				// never stops on them.
				yield return new WaitForSeconds (pollingTime);
			}
		}
	}

	#endregion

	#region GetSituation

	/// <summary>
	/// Loads the battle history with newline conversion requested into situation; on a transport
	/// error the previous situation is kept.
	/// </summary>
	private IEnumerator getSituation(){

		RequestContainer _container = HTTPClient.CreateContainer( "http://"+host + "/solo/battle_history/"+"?battle_num=" + battleNum + "&solo_data_id=" + soloDataId + "&is_newline_chg=1",true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		if (_data.error == null){
			situation = JSONObject.Parse(_data.data);

		}else{
			Debug.Log(_data.error );
		}

	}

	#endregion


	/// <summary>
	/// Refreshes from the current revision and calls onStart before the request and onEnd
	/// afterwards. is_action sends after_action=1 or 0; is_from_skill stores the new queue without
	/// starting SoloMain's action run.
	/// </summary>
	private IEnumerator syncStatus(bool is_action ,bool is_from_skill ,Action onStart = null,Action onEnd = null){
		double con_rev = this.ContextData.GetObject("general").GetNumber("revision");

		string action_param;
		if (is_action) {
			action_param = "after_action=1";
		} else {
			action_param = "after_action=0";
		}

		string post_param = "?revision="+con_rev+"&"+action_param;

		if(onStart != null) onStart();

		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/solo/refresh_fact" + post_param + "&battle_num=" + battleNum + "&solo_data_id=" + soloDataId,true);

		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();

		if (_data.error == null){

			JSONObject json = JSONObject.Parse(_data.text);

			// This path leaves the scene without calling onEnd.
			if(json == null){
				moveToDispatchPage();
				yield break;
			}

			try{
				context = json.GetObject("afterContext");

				JSONArray _delta = json.GetArray("delta");

			// A null delta keeps the existing queue; any other array replaces it and its first
			// entry becomes delta.
			if(_delta == null){			
			}else{
				delta_array = _delta;
				delta = (JSONObject)delta_array[0].Obj;
					if (!is_from_skill) {
						MainClass.ExeActionSpliter(false,false);
					}
					Debug.Log("is_delta");
					Debug.Log(_delta);
			}
				Debug.Log("success");
			MainClass.AutoRefresh();
			}catch{
				Debug.Log(_data.text);
				MainClass.AutoRefresh();
			}


		} else {
			Debug.Log(_data.error);
		}

		// Reached after both success and transport errors, so a loading indicator started by
		// onStart is closed in both cases.
		if (onEnd != null) onEnd();
	}

	#endregion

	#region SyncMethod

	/// <summary>
	/// Uses the GameManager field set on the component, not the MainClass found in getSoloData.
	/// </summary>
	private void toInitialize(){
		SoloMain main = GameManager.GetComponent<SoloMain>();
		main.Initialize();
	}

	#endregion

	/// <summary>
	/// Builds models for left-side members who joined since the last count. Example: baseline 2 and
	/// 4 members now create slots 2 and 3 with positions 3 and 4, activate lhs_3_status and
	/// lhs_4_status, and raise the baseline to 4. A lower count changes nothing.
	/// </summary>
	private void updateAssistState(JSONObject context_data){
		int currentMemberNumber = checkLeftNumber(context_data);

		List<JSONObject> lhsList = LhsCurrentVangurd;

		//残数が前戦列数を上回っている場合対象の人数が欠けた位置に入っていく
		if (currentMemberNumber > starting_member_number) {

			for (var i = starting_member_number ; i < currentMemberNumber; i++) {

				Vector3 position = new Vector3(0f,0f,0f);

				GameObject temp = null;

				// A fresh JobSolo prefab is parented under SoloMain's slot object and starts its
				// healing animation.
				GameObject healPrefabInstance = (GameObject)Resources.Load ("Sprites/job/JobSolo"); 
				GameObject instance = (GameObject)GameObject.Instantiate(healPrefabInstance);
				instance.transform.parent = MainClass.lhsList[i].transform;
				instance.name = "job_class";
				instance.GetComponent<Animator>().Play("healing");
				// The new child is renamed to the member's uid right after creation, so the uid
				// lookup below finds it and a later job_class lookup does not.
				MainClass.lhsList[i].transform.FindChild("job_class").name = lhsList[i].GetObject("user_data").GetNumber("uid").ToString();

				GameObject usermodel = MainClass.lhsList[i].transform.FindChild(lhsList[i].GetObject("user_data").GetNumber("uid").ToString()).gameObject;
				usermodel.transform.localPosition = position;
				MainClass.LhsUserList.Add(usermodel);

				SoloActionSpliter active = usermodel.GetComponent<SoloActionSpliter>();
				active.Initialize();
				active.AttackSide = "lhs";
				// Positions are 1-based while list indices are 0-based.
				active.Position = i + 1;
				
				#region CreateChara


				// Only the first five slots have a status object; for later slots temp stays null
				// and active.Status is set to null.
				switch (i)
				{
				case 0:
					temp = MainClass.lhs_1_status;
					MainClass.lhs_1_status.SetActive(true);
					break;
				case 1:
					temp = MainClass.lhs_2_status;
					MainClass.lhs_2_status.SetActive(true);
					break;
				case 2:
					temp = MainClass.lhs_3_status;
					MainClass.lhs_3_status.SetActive(true);
					break;
				case 3:
					temp = MainClass.lhs_4_status;
					MainClass.lhs_4_status.SetActive(true);
					break;
				case 4:
					temp = MainClass.lhs_5_status;
					MainClass.lhs_5_status.SetActive(true);
					break;
				default:
					break;
				}

				active.DamageObjectSet();
				
				active.Status = temp;

				#endregion

				// キャラ後ろのHP　メーター
				#region JobUser

				int job_no = (int)lhsList[i].GetObject("user_data").GetNumber("job_mst_id");
				Debug.Log(job_no);
				usermodel.transform.FindChild("Job").transform
					.FindChild("JobPosition").transform
					.FindChild("Job").GetComponent<SoloSolderLoad>().Initialize(job_no.ToString(), this, false);
				// Members whose job id is in adjustHpBar get their HP bar raised 0.05 world units.
				if (adjustHpBar.Any(item => item == job_no)) {
					usermodel.transform.FindChild("HP").transform.position += Vector3.up*0.05f;
				}
				#endregion

				MainClass.sortNoSet(usermodel,"lhs",i + 1);


			}
			starting_member_number = currentMemberNumber;
		}
	}

	/// <summary>
	/// Returns the number of left-side guild members in the context and, as a side effect, rebuilds
	/// LhsCurrentVangurd sorted by ascending member_rank. Equal ranks have no guaranteed order,
	/// since List.Sort is not stable.
	/// </summary>
	private int checkLeftNumber(JSONObject context_data){
		
		//戦友の戦列
		JSONObject solo_users = context_data.GetObject("lhs").GetObject("guild").GetObject("member");
		
		List<JSONObject> dictinaryStorage = new List<JSONObject>();

		foreach(KeyValuePair<string,JSONValue> param in solo_users){
			JSONObject param_data = (JSONObject)param.Value.Obj;
			dictinaryStorage.Add(param_data);

		}

		List<JSONObject> secondeList = new List<JSONObject>();
		
		for(int i = 0; i < dictinaryStorage.Count; i++){
			secondeList.Add(dictinaryStorage[i]);
		}
		
		secondeList.Sort((a,b) => {
			
			if (a.GetObject("solo_user_data").GetNumber("member_rank") < b.GetObject("solo_user_data").GetNumber("member_rank")) {
				return -1;
			} else if (a.GetObject("solo_user_data").GetNumber("member_rank") > b.GetObject("solo_user_data").GetNumber("member_rank")) {
				return 1;
			} else {
				return 0;
			}
			
		});
		
		LhsCurrentVangurd = secondeList;

		// The count comes from the member object, so an empty member object returns 0.
		int memberNumber = dictinaryStorage.Count;

			return memberNumber;
	}

	#region rhsJobImageReceiver
	public void GetSkillIcon(GameObject icon, string icon_id){
		StartCoroutine(skillIconReceiver(icon, icon_id));
	}
	
	/// <summary>
	/// Sets a popup skill image on a UI2DSprite at 600 pixels per unit and names the sprite after
	/// the response URL.
	/// </summary>
	private IEnumerator skillIconReceiver(GameObject icon, string icon_id){
		RequestContainer _container = HTTPClient.CreateContainer("http://"+ host+ "/img/gvg/gvg_light/popup_Popup_image_" + icon_id + ".jpg",true);
		yield return StartCoroutine(_container.WaitForResponse());
		WWW _data = _container.GetWWW();
		Texture2D jpg = _data.texture;
		
		Debug.Log(jpg.height);
		Sprite skill_icon = Sprite.Create(jpg,new Rect(0.0f,0.0f,jpg.width,jpg.height),new Vector2 (0.0f,0.0f),600.0f);

		Debug.Log(_data.url);
		icon.GetComponent<UI2DSprite>().sprite2D = skill_icon;
		icon.GetComponent<UI2DSprite>().sprite2D.name = _data.url;
	}
	#endregion

	/// <summary>
	/// Removes this scene from the history stack pushed in Start, points the web view at the solo
	/// page and loads the web view scene.
	/// </summary>
	private void moveToDispatchPage(){

		HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);

		WebviewController.SetVisitSceduleUrl( GlobalDefine.CreateConnectionUrl("solo/") );
		
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}
	
	
	/// <summary>
	/// Same as moveToDispatchPage but opens the solo page with is_battle_retry=1; AttackFact and
	/// SkillFact call it when their response is not JSON.
	/// </summary>
	public void MoveToResult() {
		
		HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
		
		// リトライが押された判定
		WebviewController.SetVisitSceduleUrl( GlobalDefine.CreateConnectionUrl("solo/?is_battle_retry=1") );
		
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
		
	}
	
}
