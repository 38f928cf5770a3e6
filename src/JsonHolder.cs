/*
 * Connects the battle scene to the game server. At start it loads the soldier rectangle table and
 * the initial battle context, then starts a polling loop that keeps asking refresh_fact_v2 for
 * changes. Each player action starts a coroutine that calls one "_fact" endpoint and shows any
 * error text the server returns. Most actions then run a refresh that sends back the current
 * revision. Every successful refresh replaces the shared context and delta, which Main and
 * BattleDataInsert then read. Card art, icons and cut-ins are downloaded into sprites, some
 * through in-memory lists. Backgrounds and other images are read synchronously from persistent
 * storage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniLinq;
using Boomlagoon.JSON;
using Aries;
using Aries.FileManager;
using Gemini;
using Aries.Common;

/// <summary>
/// The public receiver methods are the entry points other scene components call. Each one starts a
/// coroutine on this component, so each request and its follow-up run inside this object's
/// coroutine scheduler.
/// </summary>
public class JsonHolder : MonoBehaviour, IJsonHolder, IOmikujiHolder
{
	private string jsonString;
	/// <summary>
	/// The latest afterContext from the server, replaced as a whole by each successful initialize
	/// or refresh reply. Its general.revision is put into every refresh_fact_v2 query, so it must
	/// be set before any refresh runs.
	/// </summary>
	private JSONObject context;
	/// <summary>
	/// The first element of the last reply's delta array. It is set to null when a reply has no
	/// delta array, and an empty array leaves the previous value in place.
	/// </summary>
	private JSONObject delta;
	/// <summary>
	/// The parsed get_main_view_json_params reply. SceneData(path) looks up result.sound_files in
	/// it, and it stays null until that request succeeds.
	/// </summary>
	private JSONObject sceneData;

	/// <summary>
	/// The last chat log reply, replaced by recieveText. A reply that fails to parse leaves null
	/// here.
	/// </summary>
	public JSONObject message = new JSONObject ();
	/// <summary>
	/// The last battle history reply, replaced by getSituation on success, the same way as message.
	/// </summary>
	public JSONObject Situation = new JSONObject ();
	/// <summary>
	/// The raw sol_rect.json array. BootSync turns each element, in order, into one entry of
	/// solRectList.
	/// </summary>
	public JSONArray solRectData;
	private List<SoldierRect> solRectList = new List<SoldierRect>();

	/// <summary>
	/// Downloaded card sprites, matched by their full image URL. CardImgClear destroys and empties
	/// them.
	/// </summary>
	private List<CardImgData> cardImgList = new List<CardImgData>();

	public WWWClient HTTPClient;
	public GameObject GameManager;
	public Main MainClass;
	private UIBtnObjects uiObjects;
	private SkillAction skillAction;

	private string host;
	/// <summary>
	/// When this holds "6", SiegeAttackFact and cannonFact return before sending any request or
	/// showing the loading overlay.
	/// </summary>
	public string battleStatus;
	/// <summary>
	/// Set to "gvg" in Start. It forms the first path segment of most endpoint URLs and the webview
	/// URL in MoveToTopPage.
	/// </summary>
	private string battle_type;

	public float skillPopupWaitTime;

	private BattleDataInsert battleData;

	/// <summary>
	/// Parsed from the context's gvg_data_id at boot, so "34" gives 34, while an empty or
	/// non-numeric value gives 0. It is sent in every refresh_fact_v2 query.
	/// </summary>
	private int gvg_data_id = 0;

	/// <summary>
	/// Static, so it keeps its value when the scene is loaded again. BootSync compares the new
	/// battle_num with it to decide whether SpriteCacheList must be cleared.
	/// </summary>
	public static string BattleNumber = string.Empty;

	private float timeout = 5f;

	/// <summary>
	/// Filled from the scene data's adjust_hp_bar_job_mst_id. NonSerialized keeps Unity
	/// serialization from replacing the empty initial array.
	/// </summary>
	[System.NonSerialized]
	public int[] adjustHpBar = new int[0];

	public JSONArray SolRectData {
		get { return this.solRectData; }
		set { this.solRectData = value; }
	}

	public List<SoldierRect> SolRectList {
		get { return this.solRectList; }
	}

	public string Battle_type {
		get { return battle_type; }
	}

	private GameObject uiRoot;

	/// <summary>
	/// artInfo and siegeInfo are appended to refresh_fact_v2 URLs exactly as they are, with no
	/// separator. A value must therefore start with "&amp;" to form its own query parameter, or be
	/// empty.
	/// </summary>
	private string artInfo = string.Empty;
	public string ArtInfo {
		get { return artInfo; }
		set { artInfo = value; }
	}
	private string siegeInfo = string.Empty;
	public string SiegeInfo {
		get { return siegeInfo; }
		set { siegeInfo = value; }
	}

	/// <summary>
	/// host and battle_type are set before BootSync starts, because BootSync and every later
	/// request build their URLs from them.
	/// </summary>
	private void Start () {

		host = GlobalDefine.GetApiServerDomain ();

		battle_type = "gvg";

		this.HTTPClient = new WWWClient (host, "/account/login","00000000-0000-0000-0000-000000000000");

		StartCoroutine(this.BootSync ());

		this.MainClass = GameObject.Find("GameManager").GetComponent<Main> ();

		this.uiRoot = GameObject.Find ("UI_root_Canvas");
		this.uiObjects = this.uiRoot.GetComponent<UIBtnObjects> ();
		this.skillAction = this.uiRoot.GetComponent<SkillAction> ();
	}

	/// <summary>
	/// sending and recieving are raised by SendText and RecieveText. They are lowered as soon as
	/// the matching response arrives, whether it succeeded or failed.
	/// </summary>
	public bool sending;
	public bool recieving;

	public JSONObject ContextData {
		get { return context; }
	}

	public JSONObject DeltaData {
		get { return delta; }
		set { delta = value; }
	}

	public string Host {
		get { return host; }
	}

	/// <summary>
	/// Returns the sound file path stored under this key. It returns an empty string when scene
	/// data has not loaded yet or when the key is missing.
	/// </summary>
	public string SceneData(string path) {
		if (this.sceneData != null && this.sceneData.GetObject ("result").GetObject ("sound_files").ContainsKey (path)) {
			return this.sceneData.GetObject ("result").GetObject ("sound_files").GetString (path);
		}
		return string.Empty;
	}

	public void DeckChangePopupReceiver() {
		StartCoroutine (this.deckChangePopupFact ());
	}

	public void DeckChangeReceiver(string deck_id) {
		StartCoroutine (this.deckChangeFact (deck_id));
	}

	/// <summary>
	/// Only "attack" and "siege_attack" are recognised; any other value does nothing.
	/// </summary>
	public void AttackActionReceiver(string ac_type) {
		if(ac_type == "attack") {
			StartCoroutine(this.AttackFact());
		} else if(ac_type == "siege_attack") {
			StartCoroutine(this.SiegeAttackFact());
		}
	}

	public void GetScenedata() {
		StartCoroutine(this.sceneDataReceiver());
	}

	/// <summary>
	/// Shows the loading overlay and refreshes with after_action=0; syncStatus clears the overlay
	/// again.
	/// </summary>
	public void ForceReload() {
		MainClass.LoadOn ();
		StartCoroutine(this.syncStatus (string.Empty, false));
	}

	public void CardRefillCall() {
		StartCoroutine( this.cardRefillFact());
	}

	public void ArtActionReceiver(string art_no) {
		StartCoroutine( ArtFact(art_no) );
	}

	public void HPrecoverReceiver() {
		StartCoroutine(this.recoverFact());
	}

	public void HPDeadRecoverReceiver() {
		StartCoroutine(this.deadRecoverFact ());
	}

	public void SkillActionReceiver(string skill_no) {
		StartCoroutine( SkillFact(skill_no));
	}

	public void GetBG(string path) {
		this.bgImgReceiver (path);
	}

	public void GetImg(GameObject card_core, string card_mst_id, float delay) {
		StartCoroutine(this.cardImgReceiver(card_core, card_mst_id, delay));
	}
	public void GetArtIcon(GameObject icon, string icon_id) {
		StartCoroutine(this.artIconReceiver(icon, icon_id));
	}
	public void GetSkillIcon(GameObject icon, string icon_id) {
		StartCoroutine(this.skillIconReceiver(icon, icon_id));
	}
	public void GetSkillCutin(GameObject cutin, string card_mst_id) {
		StartCoroutine(skillCutinReceiver(cutin, card_mst_id));
	}
	public void GetComboCutin(GameObject cutin, string card_mst_id) {
		StartCoroutine(comboCutinReceiver(cutin, card_mst_id));
	}

	/// <summary>
	/// Replaced by polling_interval_time once scene data arrives. autoSync reads this field on
	/// every wait, so a new value takes effect after the wait in progress ends.
	/// </summary>
	private float pollingTime = 5; // これが、同期取れるまで、更新する間隔

	[System.NonSerialized] public float updateDelay = 5; // これは、更新ボタンが押せるまで

	/// <summary>
	/// Calls charge_fact and then refresh_fact_v2 with after_action=card_refill. The charge reply
	/// is only checked once the refresh has succeeded. An error in it shows a popup but does not
	/// stop the refresh result from being applied. This flow ends with FactCallbackRefresh instead
	/// of AutoRefresh.
	/// </summary>
	private IEnumerator cardRefillFact() {
		RequestContainer chageFactContainer = this.HTTPClient.CreateContainer("http://"+this.host+"/"+ battle_type + "/charge_fact", true);
		yield return StartCoroutine(chageFactContainer.WaitForResponse());
		WWW _data = chageFactContainer.GetWWW();
		
		// The revision is a double, so 12 is formatted as "12" in the query string.
		double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");
		string post_param = "?revision=" + con_rev + "&gvg_data_id=" + this.gvg_data_id + "&after_action=card_refill";
		RequestContainer _refsContainer = this.HTTPClient.CreateContainer ("http://" + this.host + "/" + battle_type + "/refresh_fact_v2" + post_param + artInfo + siegeInfo, true);
		yield return StartCoroutine (_refsContainer.WaitForResponse ());
		
		WWW _refs = _refsContainer.GetWWW ();
		if (_refs.error == null) {
			JSONObject json = JSONObject.Parse (_data.text);
			Debug.Log ("refresh_fact " + json);
			if (json == null) {
				moveToMypage ();
				yield break;
			}
			// The charge error is shown, and the refresh reply is still parsed and applied below.
			if(json.GetString("error") != string.Empty){
				uiObjects.ErrorPopUpOpen(json.GetString("error"));
			}
			json = JSONObject.Parse(_refs.text);
			if (json == null) {
				moveToMypage ();
				yield break;
			}
			context = json.GetObject ("afterContext");
			JSONArray _delta = json.GetArray ("delta");
			// A finished battle removes this scene from the history stack and opens the battle's
			// top page in the webview.
			var battle_finished = context.GetBoolean("is_battle_finished");
			if (battle_finished) {
				HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
				this.MoveToTopPage ();
				yield break;
			}
			if (_delta != null) {
				if (_delta.Length > 0) {
					JSONValue _delta0 = _delta [0];
					delta = _delta0.Obj;
				}
			} else {
				delta = null;
			}
			MainClass.FactCallbackRefresh ();
		}
	}

	public void Omikujireceiver() {
		StartCoroutine ( this.omikujiFact());
	}

	public void OmikujicountReceiver() {
		StartCoroutine (this.omikujiCountFact ());
	}

	public void OmikujiImgReceiver(string id, GameObject target) {
		this.omikujiImgGet(id, target);
	}

	public void OmikujiErrorReceiver(string error) {
		uiObjects.ErrorPopUpOpen (error);
	}

	public void CannonReceiver () {
		StartCoroutine (this.cannonFact ());
	}

	public void NotifyToMemberReceiver() {
		StartCoroutine(this.notifyToMemberFact());
	}

	/// <summary>
	/// Loads the per-scene settings and copies them onto this object, uiObjects, Main and the sound
	/// map. A reply that is not JSON leaves every setting as it was.
	/// </summary>
	private IEnumerator sceneDataReceiver() {
		using (RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/"+battle_type+"/get_main_view_json_params", true)) {
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			this.sceneData = JSONObject.Parse (_data.text);
			if (this.sceneData == null) {
				yield break;
			}
			
			Debug.Log ("sceneDataReceiver " + this.sceneData);
			
			if(this.sceneData.GetObject("result").GetArray("adjust_hp_bar_job_mst_id") != null) {
				// Each array item is converted through ToString and int.Parse. An entry that is
				// not an integer throws and ends this coroutine before the settings below are
				// read.
				this.adjustHpBar = this.sceneData.GetObject("result").GetArray("adjust_hp_bar_job_mst_id").Select(item => int.Parse(item.ToString())).ToArray();
			}
			pollingTime = (float)this.sceneData.GetObject ("result").GetNumber ("polling_interval_time");
			updateDelay = (float)this.sceneData.GetObject ("result").GetNumber ("update_btn_wait_time");
			
			// A NaN reading, which the check treats as a missing value, leaves skillPopupWaitTime
			// at its Inspector value.
			if (!double.IsNaN(this.sceneData.GetObject ("result").GetNumber ("skill_popup_wait_time"))) {
				skillPopupWaitTime = (float)this.sceneData.GetObject ("result").GetNumber ("skill_popup_wait_time");
			}
			
			// The background is read from local persistent storage, not downloaded, and this
			// happens synchronously inside this coroutine.
			this.GetBG (this.sceneData.GetObject ("result").GetString ("background_file"));
			uiObjects.WaitingTime = (float)this.sceneData.GetObject ("result").GetNumber ("request_wait_time");
			MainClass.setHPBar ();
			
			uiObjects.starttime = (long)this.sceneData.GetObject ("result").GetNumber ("starttime");
			uiObjects.Deck_change = (long)this.sceneData.GetObject ("result").GetNumber ("deck_change");

			uiObjects.BottomAreaChange(this.sceneData.GetObject("result").GetBoolean("is_party_sequence_button"));

			GameObject.Find("UI_root_Canvas").GetComponent<OmikujiManager>().setOmikujiCntText(this.sceneData.GetObject("result").GetNumber("fortune_num").ToString());

			// サウンドマップを作る
			foreach (string name in new string[]{"gvg_bgm", "gvg_bgm_2min", "gvg_siege", "gvgrevive"}) {
				// Each of the four names is mapped to its sound_files path, or to an empty string
				// when the key is missing.
				SoundMapper.AddOrReplace (name, this.SceneData (name));
			}
		}
	}

	/// <summary>
	/// Removes backslashes from the path and normalises directory separators before resolving it
	/// under the persistent data path. It then shows the image with a top-left pivot (0,1) at 500
	/// pixels per unit. A missing file throws from ReadPngFile.
	/// </summary>
	private void bgImgReceiver(string path) {
		string dl_url = path;

		GameObject bg = GameObject.Find ("bg_1");
		dl_url = dl_url.Replace("\\", string.Empty);
		string url = FileManager.GetPersistentDataPath (StringUtil.CorrectDirectorySeparator(dl_url));
		Debug.Log(url);
		Texture2D png = this.ReadTexture(url, 643, 1100);
		Sprite _spr = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 1), 500);
		bg.GetComponent<SpriteRenderer> ().sprite = _spr;
	}


	/// <summary>
	/// Destroys the resources of every cached card image before emptying the list, so sprites
	/// already assigned from it should no longer be used.
	/// </summary>
	public void CardImgClear() {
		CardImgData cardimg;
		foreach(CardImgData img in this.cardImgList) {
			cardimg = img;
			cardimg.Destroy();
		}
		this.cardImgList.Clear();
	}

	/// <summary>
	/// Looks through cardImgList for the card's URL. A hit assigns the sprite at once and skips the
	/// delay. A miss downloads the image, waits delay seconds, and then caches and assigns it. The
	/// sprite has pivot (0,0) at 600 pixels per unit, and its name is set to the URL.
	/// </summary>
	private IEnumerator cardImgReceiver(GameObject card_core, string card_mst_id, float delay) {
		for (int i=0; i<this.cardImgList.Count; i++) {
			if (this.cardImgList [i].CardUrl == "http://" + this.host + "/img/card/m/" + card_mst_id + ".jpg") {
				card_core.GetComponent<UnityEngine.UI.Image> ().sprite = this.cardImgList [i].CardImg;
				card_core.GetComponent<UnityEngine.UI.Image> ().sprite.name = this.cardImgList [i].CardUrl;
				yield break;
			}
		}

		using (RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/img/card/m/" + card_mst_id + ".jpg", true)) {
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			yield return new WaitForSeconds (delay);
			Debug.Log (_data.url);
			Texture2D png = _data.texture;
			Sprite card = Sprite.Create (png, new Rect (0, 0, png.width, png.height), new Vector2 (0, 0), 600);	
			CardImgData sprite_data = new CardImgData ();
			sprite_data.CardImg = card;
			// The cache key is the URL reported by the response, which is what later lookups
			// compare against the built URL.
			sprite_data.CardUrl = _data.url;
			this.cardImgList.Add (sprite_data);
			card_core.GetComponent<UnityEngine.UI.Image> ().sprite = card;
			card_core.GetComponent<UnityEngine.UI.Image> ().sprite.name = _data.url;
		}
	}

	/// <summary>
	/// Art icons are not cached, so each call downloads the image again.
	/// </summary>
	private IEnumerator artIconReceiver(GameObject icon, string icon_id) {
		using (RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/img/gvg/gvg_light/art_popup_Popup_image_" + icon_id + ".jpg", true)) {
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			Texture2D jpg = _data.texture;
			Sprite art_icon = Sprite.Create (jpg, new Rect (0, 0, jpg.width, jpg.height), new Vector2 (0, 0), 600);	
			Debug.Log (_data.url);
			icon.GetComponent<UnityEngine.UI.Image> ().sprite = art_icon;
			icon.GetComponent<UnityEngine.UI.Image> ().sprite.name = _data.url;
		}
	}
	
	/// <summary>
	/// Skill icons work like art icons, using the popup_Popup_image_ prefix and no cache.
	/// </summary>
	private IEnumerator skillIconReceiver(GameObject icon, string icon_id) {
		using (RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/img/gvg/gvg_light/popup_Popup_image_" + icon_id + ".jpg", true)) {
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			Texture2D jpg = _data.texture;
			Debug.Log(jpg.height);
			Sprite skill_icon = Sprite.Create (jpg, new Rect (0, 0, jpg.width, jpg.height), new Vector2 (0, 0), 600);	
			Debug.Log (_data.url);
			icon.GetComponent<UnityEngine.UI.Image> ().sprite = skill_icon;
			icon.GetComponent<UnityEngine.UI.Image> ().sprite.name = _data.url;
		}
	}

	/// <summary>
	/// The current sprite's texture is destroyed immediately, with asset destruction allowed,
	/// before the download starts. The new sprite uses 260 pixels per unit and replaces the old
	/// sprite, which is destroyed.
	/// </summary>
	private IEnumerator skillCutinReceiver(GameObject cutin, string card_mst_id) {
		if (cutin.GetComponent<SpriteRenderer>() != null) 
		{
			var alreadyedCutinRenderer = cutin.GetComponent<SpriteRenderer>();
			if(alreadyedCutinRenderer.sprite != null && alreadyedCutinRenderer.sprite.texture != null)
				GameObject.DestroyImmediate(alreadyedCutinRenderer.sprite.texture, true);
		}
		using(RequestContainer _container = this.HTTPClient.CreateContainer("http://"+this.host+"/img/gvg/cutin/"+card_mst_id+"_kakusei.png", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW ();
			Texture2D png = _data.texture;
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 0), 260);
			Destroy (cutin.GetComponent<SpriteRenderer>().sprite);
			cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
		}
	}

	/// <summary>
	/// Reuses a cached sprite whose name equals card_mst_id. Otherwise it downloads the _cutin.png
	/// image and names the sprite with that id so later calls find it.
	/// </summary>
	private IEnumerator comboCutinReceiver(GameObject cutin, string card_mst_id) {
		var id = card_mst_id;
		for (int i = 0; i < this.comboCutinCache.Count; i++) {
			if (this.comboCutinCache[i].name == id) {
				cutin.GetComponent<SpriteRenderer>().sprite = this.comboCutinCache[i];
				Debug.Log ("____cached");
				yield break;
			}
		}
		using(RequestContainer _container = this.HTTPClient.CreateContainer("http://"+this.host+"/img/gvg/cutin/"+id+"_cutin.png", true)) {
			yield return StartCoroutine(_container.WaitForResponse());
			WWW _data = _container.GetWWW ();
			Texture2D png = _data.texture;
			Sprite cutin_data = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 0), 260);
			cutin_data.name = id;
			cutin.GetComponent<SpriteRenderer>().sprite = cutin_data;
			Debug.Log ("_____not_cached");
			this.comboCutinCache.Add(cutin_data);
		}
	}
	

	/// <summary>
	/// Grows by one sprite for each id that misses the cache; nothing in this class removes
	/// entries.
	/// </summary>
	private List<Sprite> comboCutinCache = new List<Sprite>();
	/// <summary>
	/// Textures loaded by loadTexture, keyed by their exact URL.
	/// </summary>
	private Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D> ();
	
	/// <summary>
	/// Returns at once without loading when the URL is empty or no callback is given.
	/// </summary>
	public void LoadOrFindTexture(string url, System.Action<Texture2D> onComplete) {
		if (string.IsNullOrEmpty (url) || onComplete == null) {
			return;
		}
		
		if(this.textureCache.ContainsKey(url)) {
			onComplete(this.textureCache[url]);
		}
		
		StartCoroutine(this.loadTexture(url, onComplete));
	}
	
	/// <summary>
	/// Uses a plain WWW request instead of HTTPClient. On a transport error or an unfinished load,
	/// the callback is not invoked and the cache is left unchanged.
	/// </summary>
	private IEnumerator loadTexture(string url, System.Action<Texture2D> onComplete) {
		using (WWW loader = new WWW(url)) {
			yield return loader;
			if (!loader.isDone || !string.IsNullOrEmpty (loader.error)) {
				yield break;
			}
			
			// 同じURLのデータが入っていたら、念のため破棄しておく。
			if(this.textureCache.ContainsKey(url)) {
				this.textureCache.Remove(url);
			}
			this.textureCache.Add (url, loader.texture);
			onComplete(loader.texture);
		}
	}
	
	/// <summary>
	/// Posts a chat message. When the post succeeds, sendText fetches the chat log and passes it to
	/// onComplete.
	/// </summary>
	public void SendText(string text, System.Action<JSONObject> onComplete = null) {
		this.sending = true;
		StartCoroutine (this.sendText (text, onComplete));
	}
	
	/// <summary>
	/// Fetches only the chat log. onComplete receives the parsed log, which can be null.
	/// </summary>
	public void RecieveText(System.Action<JSONObject> onComplete = null) {
		this.recieving = true;
		StartCoroutine (this.recieveText (onComplete));
	}
	
	/// <summary>
	/// Fetches the battle history into Situation and passes it to onComplete.
	/// </summary>
	public void GetSituation(System.Action<JSONObject> onComplete = null) {
		StartCoroutine (this.getSituation (onComplete));
	}

	public void vanguardChangeListReceiver () {
		StartCoroutine (this.vanguardChangeListFact ());
	}
	public void vanguardChangeReceiver (string uid) {
		StartCoroutine (this.vanguardChangeFact (uid));
	}

	/// <summary>
	/// Runs once from Start. It first builds solRectList from sol_rect.json, then calls
	/// initialize_fact_v2 to get the first context and stores the battle data id and battle number.
	/// Finally it initialises Main and starts the polling loop.
	/// </summary>
	public IEnumerator BootSync () {
		Debug.Log (battle_type);
		using (RequestContainer sol_rect_container = this.HTTPClient.CreateContainer ("http://"+this.host+"/js/util/sol_rect.json", true)) {
			yield return StartCoroutine (sol_rect_container.WaitForResponse ());
			WWW sol_rect = sol_rect_container.GetWWW ();
			
			if (sol_rect.error == null) {
				solRectData = JSONArray.Parse (sol_rect.text);
				Debug.Log (solRectData);
				int i = 0;
				while (solRectData.Length > i) {
					SoldierRect sol = new SoldierRect ();
					// Casting to int drops the fraction, so a rect x of 12.7 becomes 12. Pivots
					// stay fractional as floats.
					sol.RectX = (int)solRectData [i].Obj.GetObject ("rect").GetNumber ("x");
					sol.RectY = (int)solRectData [i].Obj.GetObject ("rect").GetNumber ("y");
					sol.PivotX = (float)solRectData [i].Obj.GetObject ("pivot").GetNumber ("x");
					sol.PivotY = (float)solRectData [i].Obj.GetObject ("pivot").GetNumber ("y");
					sol.Width = (int)solRectData [i].Obj.GetNumber ("width");
					sol.Height = (int)solRectData [i].Obj.GetNumber ("height");
					solRectList.Add (sol);
					i++;
				}
			}
		}

		Debug.Log ("http://"+this.host+"/" + battle_type + "/initialize_fact_v2");
		using (RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/initialize_fact_v2", true)) {
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			
			if (_data.error == null) {

				Debug.Log (_data.text);

				JSONObject json = JSONObject.Parse (_data.text);
				if (json == null) {
					moveToMypage ();
					yield break;
				}
				context = json.GetObject ("afterContext");
				var battle_finished = context.GetBoolean("is_battle_finished");
				if(battle_finished) {
					HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
					this.MoveToTopPage();
					yield break;
				}
				// battleData is looked up only here. autoSync and syncStatus call AllUpdate on it
				// after each refresh.
				battleData = GameObject.Find("GameManager").GetComponent<BattleDataInsert>();
				battleData.AllInitilize(context);

				if (!int.TryParse (context.GetString ("gvg_data_id"), out gvg_data_id)) {
					gvg_data_id = 0;
				}

				// A missing battle_num counts as empty. For example, going from "3" to "4" clears
				// SpriteCacheList, while staying on "3" keeps the cached sprites.
				var presentBattleNumber = context.GetString("battle_num") ?? string.Empty;
				if (!presentBattleNumber.Equals(JsonHolder.BattleNumber)) {
					SpriteCacheList.ClearSpriteList();
				}
				JsonHolder.BattleNumber = presentBattleNumber;

				// Main.Initialize runs only after the context, battle data and gvg_data_id are
				// set, and polling starts after that.
				this.toInitialize();
				StartCoroutine (this.autoSync ());
			} else {
				Debug.Log (_data.error);
				StartCoroutine (this.autoSync ());
			}
		}
	}

	/// <summary>
	/// Shows the loading overlay, calls recovery_fact and shows any error, then returns the castle
	/// view to normal. It then refreshes with after_action=recover, which clears the overlay.
	/// </summary>
	private IEnumerator recoverFact() {
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/recovery_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		JSONObject json = JSONObject.Parse (_data.text);
		if(json.GetString("error") != string.Empty){
			MainClass.LoadOff ();
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
			
		}
		GameObject.Find ("Castle_mode").GetComponent<CastleActionSpliter> ().ForcebackToNormal ();
		StartCoroutine (syncStatus ("recover", false));
	}

	/// <summary>
	/// Works like recoverFact but calls recovery_siege_fact and does not change the castle view.
	/// </summary>
	private IEnumerator deadRecoverFact() {
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/recovery_siege_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		JSONObject json = JSONObject.Parse (_data.text);
		if(json.GetString("error") != string.Empty){
			MainClass.LoadOff ();
			uiObjects.ErrorPopUpOpen(json.GetString("error"));

		}
		StartCoroutine (syncStatus ("recover", false));
	}

	/// <summary>
	/// The null check means a reply that is not JSON is handled like a success, and the castle view
	/// returns to normal. In every case it refreshes with after_action=attack.
	/// </summary>
	public IEnumerator AttackFact() {
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/attack_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		Debug.Log (_data.text);
		
		JSONObject json = JSONObject.Parse (_data.text);
		if(json != null && json.GetString("error") != string.Empty){
			MainClass.LoadOff ();
			Debug.Log (json.GetString("error"));
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
		} else {
			GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>().ForcebackToNormal();
		}
		StartCoroutine (syncStatus("attack", false));
		
	}

	/// <summary>
	/// The path always uses "gvg" instead of battle_type. The refresh after it is sent as
	/// after_action=attack, the same as a normal attack.
	/// </summary>
	public IEnumerator SiegeAttackFact() {
		if (battleStatus == "6") {
			yield break;
		}
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/gvg/attack_siege_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		JSONObject json = JSONObject.Parse (_data.text);
		if (json.GetString ("error") != string.Empty) {
			MainClass.LoadOff ();
			uiObjects.ErrorPopUpOpen (json.GetString ("error"));
		}
		StartCoroutine (syncStatus ("attack", false));
	}

	/// <summary>
	/// On an error it re-enables the skill buttons through ButtonOnInSkill(0). UsedCardDataId is
	/// cleared in every case, and the refresh is sent as after_action=card_throw.
	/// </summary>
	public IEnumerator SkillFact(string skill_no) {
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/skill_fact?id="+skill_no.ToString(), true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();

		JSONObject json = JSONObject.Parse (_data.text);
		if(json.GetString("error") != string.Empty){
			MainClass.LoadOff ();
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
			this.skillAction.ButtonOnInSkill (0);
		} else {
			GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>().ForcebackToNormal();
		}
		this.skillAction.UsedCardDataId = string.Empty;
		StartCoroutine (syncStatus ("card_throw", true));
	}

	/// <summary>
	/// No loading overlay is shown for arts. The error test accepts both null and empty strings as
	/// "no error", and the refresh is sent as after_action=own_arts_start.
	/// </summary>
	public IEnumerator ArtFact(string art_no) {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/art_fact?art_id="+art_no.ToString(), true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		JSONObject json = JSONObject.Parse (_data.text);
		if(json.GetString("error") != null && !json.GetString("error").Equals(string.Empty)){
			uiObjects.ErrorPopUpOpen(json.GetString("error"));
		} else {
			GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>().ForcebackToNormal();
		}
		StartCoroutine (syncStatus ("own_arts_start", false));
		
	}
	/// <summary>
	/// Sends the text as the "message" form field. A transport error, a reply that is not JSON, or
	/// a missing or false "result" each show a popup and stop. A true result then fetches the chat
	/// log.
	/// </summary>
	private IEnumerator sendText(string text, System.Action<JSONObject> onComplete) {
		WWWForm wwwform = new WWWForm ();
		wwwform.AddField ("message", text);
		RequestContainer container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/chat_message_post", wwwform, true);
		yield return StartCoroutine (container.WaitForResponse());
		sending = false;
		
		WWW _data = container.GetWWW ();
		if (!string.IsNullOrEmpty(_data.error)) {
			uiObjects.ErrorPopUpOpen( "チャットサーバーとの通信に失敗しました。" );
			yield break;
		}
		
		JSONObject payload = JSONObject.Parse (_data.text);
		if (payload == null) {
			uiObjects.ErrorPopUpOpen( "チャットメッセージの投稿に失敗しました。" );
			yield break;
		}
		
		if (!payload.ContainsKey("result") || !payload.GetBoolean("result")) {
			// Uses the server's error text, or a fixed message when GetString returns null.
			string message = payload.GetString("error") ?? "チャットメッセージの投稿に失敗しました。";
			uiObjects.ErrorPopUpOpen ( message );
			yield break;
		}
		
		StartCoroutine (this.recieveText (onComplete));
	}
	
	private IEnumerator recieveText(System.Action<JSONObject> onComplete) {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/chat_log", true);
		yield return StartCoroutine (_container.WaitForResponse());
		recieving = false;
		
		WWW _data = _container.GetWWW ();
		
		if(_data.error == null) {
			this.message = JSONObject.Parse (_data.text);
			if (onComplete != null) {
				onComplete(this.message);
			}
		} else {
			Debug.Log (_data.error);
		}
	}
	
	/// <summary>
	/// Requests battle_history with is_newline_chg=1. On success it replaces Situation and passes
	/// it to onComplete; on a transport error it only logs.
	/// </summary>
	private IEnumerator getSituation(System.Action<JSONObject> onComplete) {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/battle_history/?is_newline_chg=1", true);
		yield return StartCoroutine (_container.WaitForResponse());
		
		WWW _data = _container.GetWWW ();
		
		if(_data.error == null) {
			this.Situation = JSONObject.Parse (_data.text);
			if (onComplete != null) {
				onComplete(this.Situation);
			}
		} else {
			Debug.Log (_data.error);
		}
	}

	/// <summary>
	/// The current polling interval, which sceneDataReceiver may have replaced.
	/// </summary>
	public float updateTime {
		get {
			return this.pollingTime;
		}
	}

	/// <summary>
	/// Polls refresh_fact_v2 forever, without the loading overlay, and stops only when leaving the
	/// scene. After each reply or transport error it waits pollingTime seconds, which the scene
	/// data can change at runtime.
	/// </summary>
	private IEnumerator autoSync () {
		while(true) {
			double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");
			string post_param = "?revision=" + con_rev + "&gvg_data_id=" + this.gvg_data_id;
			Debug.Log("http://"+this.host+"/" + battle_type + "/refresh_fact_v2" + post_param + artInfo + siegeInfo);
			RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/refresh_fact_v2" + post_param + artInfo + siegeInfo, false);
			yield return StartCoroutine (_container.WaitForResponse ());
			WWW _data = _container.GetWWW ();
			if (_data.error == null) {
				JSONObject json = JSONObject.Parse (_data.text);
				if(json == null) {
					moveToMypage();
					yield break;
				}
				JSONArray _delta = null;
				// A reply without afterContext keeps the previous context. The finish check and
				// the updates below then use that previous context.
				if(json.GetObject("afterContext") == null) {
					Debug.Log ("[[[[[context null]]]]]");
					Debug.Log (_data.text);
					
				} else {
					context = json.GetObject ("afterContext");
					var battle_finished = context.GetBoolean("is_battle_finished");
					if(battle_finished) {
						HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
						this.MoveToTopPage();
						yield break;
					}
				}

				// A missing delta array leaves _delta null, which sets delta to null further down.
				if (json.GetArray ("delta") == null) {
				} else {
					_delta = json.GetArray ("delta");
				}
				
				Debug.Log (context);
				var battle_finished2 = context.GetBoolean("is_battle_finished");
				if(battle_finished2) {
					Debug.Log ("finish!");
					HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
					this.MoveToTopPage();
					yield break;
				}
				
				if(_delta != null)
				{
					Debug.Log ("delta_on");
					if(_delta.Length > 0)
					{
						JSONValue _delta0 = _delta[0];
						
						delta = _delta0.Obj;
					}
				}
				else
					delta = null;
				
				// Each tick refreshes Main, updates battleData from the context, and then
				// re-applies the dead-mode status, in this order.
				MainClass.AutoRefresh ();
				battleData.AllUpdate (context);
				var deadModeManager = GameObject.Find("Dead_mode").GetComponent<DeadModeManager>();
				deadModeManager.PerformDeadStatus();
				
				yield return new WaitForSeconds (this.pollingTime);
			} else {
				Debug.Log (_data.error);
				yield return new WaitForSeconds (this.pollingTime);
			}
		}
	}
	
	/// <summary>
	/// Sends refresh_fact_v2 with the current revision and the action just taken, as
	/// "after_action=&lt;action&gt;", or "after_action=0" when action is empty. For example,
	/// revision 12 and gvg_data_id 34 after an attack give
	/// "?revision=12&amp;gvg_data_id=34&amp;after_action=attack", with artInfo and siegeInfo
	/// appended as they stand. The loading overlay is cleared whether or not the request itself
	/// succeeds. is_from_skill is not read here.
	/// </summary>
	private IEnumerator syncStatus(string action, bool is_from_skill) {
		double con_rev = this.ContextData.GetObject ("general").GetNumber ("revision");
		
		string action_param;
		if(action != string.Empty) {
			action_param = "after_action="+action;
		} else {
			action_param = "after_action=0";
		}
		string post_param = "?revision=" + con_rev + "&gvg_data_id=" + this.gvg_data_id + "&" + action_param;
		
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/refresh_fact_v2" + post_param + artInfo + siegeInfo, true);
		
		yield return StartCoroutine (_container.WaitForResponse ());
		
		WWW _data = _container.GetWWW ();
		if(_data.error == null) {
			// The overlay is cleared before parsing, so it is gone even when the reply is not JSON
			// and the scene switches to my page.
			MainClass.LoadOff ();
			JSONObject json = JSONObject.Parse (_data.text);
			if(json == null) {
				moveToMypage();
				yield break;
			}
			context = json.GetObject("afterContext");
			var battle_finished = context.GetBoolean("is_battle_finished");
			if(battle_finished) {
				HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
				this.MoveToTopPage();
				yield break;
			}
			// A non-empty delta array only ever has its first entry kept.
			JSONArray _delta = json.GetArray ("delta");
			if(_delta == null)
			{
				Debug.Log ("[[[[[[detla_null]]]]]");
				Debug.Log (_data.url);
				delta = null;
			}
			else if(_delta.Length > 0)
			{
				JSONValue _delta0 = _delta[0];
				delta = _delta0.Obj;
				Debug.Log ("is_delta");
			}
			Debug.Log ("success");
			
			// Unlike the refill and deck-change flows, an action refresh ends with AutoRefresh and
			// battleData.AllUpdate.
			MainClass.AutoRefresh ();
			battleData.AllUpdate(context);
			
		} else {
			Debug.Log (_data.error);
			MainClass.LoadOff ();
		}
	}

	/// <summary>
	/// Gets the deck list and opens the deck change UI with it. A reply that is not JSON opens
	/// nothing.
	/// </summary>
	private IEnumerator deckChangePopupFact() {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/deck_list_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		JSONObject json = JSONObject.Parse (_data.text);

		if (json == null) {yield break;}
		GameObject.Find ("UI_root_Canvas").GetComponent<DeckChange>().OpenDeckChange(json);

	}

	/// <summary>
	/// Calls change_deck_fact for the chosen deck and maps known error codes to fixed messages. It
	/// then refreshes with after_action=deck_change even when an error was returned.
	/// </summary>
	private IEnumerator deckChangeFact(string id) {
		Debug.Log (id);
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/" + battle_type + "/change_deck_fact?deck_data_id="+id, true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		JSONObject json = JSONObject.Parse (_data.text);
		Debug.Log (_data.text);
		
		if (json == null) {yield break;}
		
		if (json.GetString("error") != string.Empty)
		{
			string errorType = json.GetString("error");
			// Maps each known error code to a switch case. For example, "INVALID_DECK" gives 1 and
			// shows the second message. Codes not in this table show no popup.
			var layoutChoices = new Dictionary<string, int>(6) {
				{"MULTIPLE_ACCESS", 0 },  {"INVALID_DECK", 1 },
				{"DECK_CHANGE_UNAVAILABLE", 2 }, {"DECK_CHANGE_LIMIT_OVER", 3 },
				{"DECK_CHANGE_USER_SP_SHORT", 4 }, { "DECK_CHANGE_ERROR", 5 } };

			int layoutChoice;
			if (errorType != null && layoutChoices.TryGetValue (errorType, out layoutChoice)) {
				switch (layoutChoice) {
				case 0:
					uiObjects.ErrorPopUpOpen ("短時間に複数行動することは出来ません");
					break;
				case 1:
					uiObjects.ErrorPopUpOpen ("不正なデッキです");
					break;
				case 2:
					uiObjects.ErrorPopUpOpen ("合戦時間ではありません");
					break;
				case 3:
					uiObjects.ErrorPopUpOpen ("回数オーバーです。");
					break;
				case 4:
					uiObjects.ErrorPopUpOpen ("SPが不足しています。<SP回復>からSPを回復してください。");
					break;
				case 5:
					uiObjects.ErrorPopUpOpen ("通信エラーです。");
					break;
				}
			}
		}

		double con_rev = this.ContextData.GetObject("general").GetNumber("revision");
		string post_param = "?revision="+con_rev+"&gvg_data_id="+this.gvg_data_id+ "&after_action=deck_change";
		RequestContainer _refsContainer = this.HTTPClient.CreateContainer("http://"+this.host+"/" + battle_type + "/refresh_fact_v2"+post_param + artInfo + siegeInfo, true);
		yield return StartCoroutine(_refsContainer.WaitForResponse());
		WWW _refs = _refsContainer.GetWWW (); 
		if(_refs.error == null)
		{
			// The change_deck_fact reply is parsed again here; a null result sends the player to
			// my page before the refresh reply is read.
			json = JSONObject.Parse(_data.text);
			Debug.Log ("refresh_fact " + json);
			if(json == null) {
				moveToMypage();
				yield break;
			}
			json = JSONObject.Parse(_refs.text);
			if(json == null) {
				moveToMypage();
				yield break;
			}
			context = json.GetObject("afterContext");
			JSONArray _delta = json.GetArray("delta");
			var battle_finished = context.GetBoolean("is_battle_finished");
			if(battle_finished) {
				HistoryManager.Instance.PopRemoveInHistoryStack(Application.loadedLevelName);
				this.MoveToTopPage();
				yield break;
			}
			if(_delta != null)
			{
				if(_delta.Length > 0)
				{
					JSONValue _delta0 = _delta[0];
					
					delta = _delta0.Obj;
				}
			}
			else
				delta = null;
			
			MainClass.FactCallbackRefresh();
		}
	}
	
	/// <summary>
	/// Draws once through gvg_fortune_fact and passes the whole reply to OmikujiImgSet. It then
	/// adds gvg_sp to SP, updates the count text and refreshes with after_action=0.
	/// </summary>
	private IEnumerator omikujiFact() {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/"+battle_type+"/gvg_fortune_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		JSONObject json = JSONObject.Parse (_data.text);
		
		GameObject.Find ("UI_root_Canvas").GetComponent<OmikujiManager> ().OmikujiImgSet (json);

		int sp;
		// If gvg_sp is not numeric, TryParse leaves sp at 0, so SPIncrease receives 0.
		int.TryParse(json.GetString("gvg_sp"), out sp);
		MainClass.SPIncrease(sp);
		GameObject.Find ("UI_root_Canvas").GetComponent<OmikujiManager> ().setOmikujiCntText (json.GetNumber("fortune_num").ToString());

		StartCoroutine (syncStatus (string.Empty, false));
		
	}
	
	
	/// <summary>
	/// Destroys the target's current texture at once, then synchronously reads omikuji_omikuji_lv
	/// plus the id plus .png from unity_files/gvg in persistent storage. For example, id "3" reads
	/// omikuji_omikuji_lv3.png.
	/// </summary>
	private void omikujiImgGet(string omikuji_id, GameObject omikuji_target) {
		if (omikuji_target.GetComponent<SpriteRenderer>() != null)
		{
			var alreadyedCutinRenderer = omikuji_target.GetComponent<SpriteRenderer>();
			if(alreadyedCutinRenderer.sprite != null && alreadyedCutinRenderer.sprite.texture != null)
				GameObject.DestroyImmediate(alreadyedCutinRenderer.sprite.texture, true);
		}

		string url = FileManager.GetPersistentDataPath (StringUtil.CombinePath("unity_files", "gvg", "omikuji_omikuji_lv"+omikuji_id+".png"));
		Debug.Log (url);
		Texture2D png = this.ReadTexture(url, 500, 290);
		
		Sprite omikuji_spr = Sprite.Create(png, new Rect(0, 0, png.width, png.height), new Vector2(0, 0), 500);
		omikuji_target.GetComponent<SpriteRenderer>().sprite = omikuji_spr;
	}
	
	/// <summary>
	/// Gets the current count and SP, shows the panel with them, and enables the solo button only
	/// while the count is below the maximum. For example, 4 of 6 enables it and 6 of 6 disables it.
	/// A non-numeric count is treated as 0.
	/// </summary>
	private IEnumerator omikujiCountFact() {
		MainClass.LoadOn ();
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/"+battle_type+"/gvg_fortune_info", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		JSONObject json = JSONObject.Parse (_data.text);
		Debug.Log (json);
		string cnt = json.GetString ("gvg_fortune_num");

		var omikujiMgr = GameObject.Find("UI_root_Canvas").GetComponent<OmikujiManager> ();
		omikujiMgr.ShowOmikujiPanel ();
		omikujiMgr.OmikujiCount(cnt, json.GetString("gvg_sp"), json.GetNumber("gvg_sp_max").ToString());

		int countInt = 0;
		if(!int.TryParse(cnt, out countInt)) {
			Debug.LogError("gvg_fortune_num is not numeric value: " + cnt);	
		}
		// The maximum stays 6 when the reply has no gvg_fortune_num_max.
		int countMax = 6;		//デフォルト値は6
		
		if(json.ContainsKey ("gvg_fortune_num_max")) {
			countMax = (int)json.GetNumber("gvg_fortune_num_max");
		} else {
			Debug.LogError("gvg_fortune_num_max is not found");
		}
			
		omikujiMgr.SetInteractable_ToSoloBtn (countInt < countMax);
		
		MainClass.LoadOff ();
	}
	
	/// <summary>
	/// Like SiegeAttackFact, a status of "6" skips the request. No overlay is shown, and the
	/// refresh is sent as after_action=siege_canon.
	/// </summary>
	private IEnumerator cannonFact() {
		if (battleStatus == "6") {
			yield break;
		}
		Debug.Log ("cannon");
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/gvg/cannon_fact", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		WWW _data = _container.GetWWW ();
		
		JSONObject json = JSONObject.Parse (_data.text);
		if (json.GetString ("error") != string.Empty) {
			uiObjects.ErrorPopUpOpen (json.GetString ("error"));
		}
		StartCoroutine (syncStatus ("siege_canon", false));
		
	}

	/// <summary>
	/// The confirmation message is shown as soon as any response arrives; the reply content is not
	/// checked.
	/// </summary>
	private IEnumerator notifyToMemberFact() {
		RequestContainer _container = this.HTTPClient.CreateContainer ("http://"+this.host+"/notification/gvg_push_call/", true);
		yield return StartCoroutine (_container.WaitForResponse ());
		uiObjects.MessageOpen ("軍団員へ合戦参加をお願いする\nプッシュ通信を送信しました。");
	}

	/// <summary>
	/// Uses the GameManager field set in the Inspector, not the object that Start finds by name.
	/// </summary>
	private void toInitialize() {
		Main _main = this.GameManager.GetComponent<Main> ();
		_main.Initialize ();
	}
	
	
	/// <summary>
	/// Sets the webview's next URL to the battle type's page, for example "gvg/", and loads the
	/// Webview scene.
	/// </summary>
	public void MoveToTopPage(){
		WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl(this.battle_type+"/"));
		Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
	}
	/// <summary>
	/// Used when a reply cannot be parsed as JSON; it opens "mypage/" in the Webview scene.
	/// </summary>
	private void moveToMypage(){
		WebviewController.SetVisitSceduleUrl (GlobalDefine.CreateConnectionUrl("mypage/"));
		Application.LoadLevel( GlobalDefine.ESceneNames.Webview.ToString() );
	}

	/// <summary>
	/// Gets the list of party members whose order can change and hands the parsed reply to
	/// ChangeVanguard.Initialize.
	/// </summary>
	private IEnumerator vanguardChangeListFact() {
		RequestContainer vanguardChangeInitFactContainer = this.HTTPClient.CreateContainer ("http://"+this.host+"/gvg/change_party_list_fact", true);
		yield return StartCoroutine (vanguardChangeInitFactContainer.WaitForResponse ());
		WWW vanguardChangeInitFact = vanguardChangeInitFactContainer.GetWWW ();
		
		JSONObject json = JSONObject.Parse (vanguardChangeInitFact.text);
		this.uiRoot.GetComponent<ChangeVanguard> ().Initialize (json);
	}

	/// <summary>
	/// Asks the server to change the party order for target_uid, shows any error, and refreshes
	/// with after_action=0 in either case.
	/// </summary>
	private IEnumerator vanguardChangeFact(string uid) {
		Debug.Log (uid);
		RequestContainer vanguardChangeInitFactContainer = this.HTTPClient.CreateContainer ("http://"+this.host+"/gvg/change_party_sequence_fact?target_uid="+uid, true);
		yield return StartCoroutine (vanguardChangeInitFactContainer.WaitForResponse ());
		WWW vanguardChangeInitFact = vanguardChangeInitFactContainer.GetWWW ();
		JSONObject json = JSONObject.Parse (vanguardChangeInitFact.text);
		Debug.Log ("changed");
		if (json.GetString ("error") != string.Empty) {
			uiObjects.ErrorPopUpOpen (json.GetString ("error"));
			Debug.Log (json.GetString ("error"));
		}
		StartCoroutine (syncStatus (string.Empty, false));
	}

	/// <summary>
	/// Reads the whole file into memory. FileMode.Open throws when the file does not exist.
	/// </summary>
	private byte[] ReadPngFile(string path) {
		byte[] readBinary;
		
		using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read)) {
			System.IO.BinaryReader bin = new System.IO.BinaryReader(fileStream);
			readBinary = bin.ReadBytes((int)bin.BaseStream.Length);
			bin.Close();
			
			return readBinary;
		}
	}
	
	/// <summary>
	/// LoadImage resizes the texture to the decoded image, so callers build their sprite rects from
	/// png.width and png.height rather than the sizes passed here.
	/// </summary>
	private Texture2D ReadTexture(string path, int width, int height) {
		byte[] texBin = ReadPngFile(path);
		Texture2D tex = new Texture2D (width, height);
		
		tex.LoadImage(texBin);
		
		return tex;
	}

	void Update () {

	}
	
}
