/*
 * Runs a tap-to-run minigame: taps raise a speed gauge that decays over time, the gauge picks a
 * speed level, and each frame Update moves the chest markers left, scrolls the background and
 * refreshes the meters. Awake fetches the run settings from the server (slip count, tap interval,
 * distances, coin settings) and lays out the markers. When the current marker reaches x = 0, a
 * slip is counted, everything freezes through `waiting`, and the result is posted. The game then
 * resumes, or returns to the GVG scene once every slip is taken. curPosition indexes
 * getPointTimes, GetPointObjs, GetPointIcons and bgs in step.
 */
using Boomlagoon.JSON;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using Gemini;
using Aries.Common;

public class OmikujiCollect : MonoBehaviour
{
	public Camera MainCamera;
	public Camera UguiCamera;
	public GameObject CanvasObj;

	public GameObject LoadingObj;
	public Image LoadingBg;
	
	public GameObject[] SpeedGraduationObjs;
	public Slider RunMeter;
	public Slider RunMeterLast;

	public OmikujiKunaiIconWork kunaiIconWork;

	public GameObject[] bgs = new GameObject[6];
	public GameObject[] GetPointObjs;
	public GameObject[] GetPointIcons;
	public GameObject[] OmikujiNumObjs;
	public Text TimeTxt;

	public GameObject btGo;
	public GameObject TalkCloudObj;
	public Text nextGetDistance;
	public Text nextGetDistanceMax;
	public GameObject omikujiNumBox;
	
	public bool isHatsumeRun = true;
	private GameObject bgNormal;
	private SpriteRenderer StationarySpr0;
	private SpriteRenderer StationarySpr1;
	private GameObject bgFront;
	private SpriteRenderer bgFront0;
	private SpriteRenderer bgFront1;

	public GameObject errorPopup;
	public Text errorText;
	
	public bool waiting = false;//海と速度ゲージ移動を止める判定
	public bool isBgSpeedy = false;//背景スクロールスピードを3倍にする判定

	private float autoSlowdownPassTime = 0f;
	private float touchtime = 0f;//直前のタッチからの時間
	private float touchbeforetime = 0f;//直前タッチ時時間一時保存
	private bool touchWait = false;//touchWaitを入れる

	[SerializeField]
	private float touchWaitTime = 0.0625f;//タッチしてから次のタッチを受け付けるまでの時間
	[SerializeField]
	private float oneTapAddSpeed = 1f;//１回タッチで上がる速度
	[SerializeField]
	private float getOmikujiSlowdownPt = 100f;//おみくじ取った時減速量
	[SerializeField]
	private float autoSlowdownTime = 0.25f;//この時間ごとに減速
	[SerializeField]
	private float autoSlowdownPt = 1f;//減速量

	/// <summary>
	/// Kept within 0..100 by speedAdd, speedSlowdown and speedDownOmikujiGet.
	/// </summary>
	public float speedPt1 = 0f;//速度ゲージ
	public float speedMovePt1 = 0f;//速度ゲージ（移動反映値）

	/// <summary>
	/// Converts server distances to world units and back: a distance of 300 is 3 units of x.
	/// </summary>
	private float speedScaleAdjust = 0.01f;//スピードスケール調整値

	public int speedLv = 0;//速度レベル

	private float omikujiTotalDis = 0f;
	private bool isDebug = false;

	public OmikujiCoinGenerator ocg;
	[SerializeField]
	public float coinMoveSpeed = 0.5f;
	[SerializeField]
	public int coinGetNum = 10000;
	private int getCoinType = 0;
	
	public Animator HatsumeAnimt;
	private Animator takaraAnimt;

	public GameObject GetBallPref;

	public ParticleSystem effWhiteFlash;

	private GameObject destPointIcon;

	[SerializeField]
	private int curPosition = 0;
	[SerializeField]
	private int omikujiNum = 0;
	[SerializeField]
	public float speedMoveAdjust = 1f;
	
	/// <summary>
	/// Distances from the server's "distance" array, one per stretch. Its length is the number of
	/// slips in the run.
	/// </summary>
	[SerializeField]
	private float[] getPointTimes;
	[SerializeField]
	private bool isCoinAppear = false;
	[SerializeField]
	private int coinType = 0;

	IEnumerator backHigh, backLow;

	GameObject omikujiNumOnObj;
	GameObject omikujiNumOffObj;

	private bool isStartedTimer = false;
	private long infoTime;
	private DateTime startTime;
	/// <summary>
	/// Milliseconds since the Unix epoch, as updateLimitTimer divides it by 1000 before comparing
	/// with seconds.
	/// </summary>
	private long infoLimitTime;

	System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

	private WWWClient webClient = null;
	private DateTime EpochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	
	void Awake()
	{
		init ();
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {

		// The level is computed before anything moves, so this frame's movement uses it.
		// getOmikuji runs after takarabakoMove, so a marker that crosses zero is caught in the
		// same frame.
		speedLvCheck();
		speedMeter();
		runMeter();
		takarabakoMove();
		bgScroll();

		running();

		speedSlowdown();
		dispGetOmikujiDistance();
		getOmikuji();

		coinGetCheck();
	}

	void init()
	{
		adjustForAspectRatio ();

		PopupHide();

		// Nothing moves and taps are ignored until initOmikujiAnimation clears this, after the
		// settings arrive.
		waiting = true;

		if (!isDebug)
		{
			webClient = new WWWClient(null, null, null);
			StartCoroutine(waitConnect(webClient.CreateContainer(GlobalDefine.CreateConnectionUrl("gvg/collect_gvg_fortune_info"), true), initFact));
		}
		else
		{
			// The debug path skips the server and runs on the serialized defaults after half a
			// second.
			StartCoroutine(waitConnect(0.5f, () =>
			{
				initOmikujiAnimation();
			}));
			return;
		}
	}
	
	/// <summary>
	/// Waits for the response and parses it as JSON. On a parse failure or a non-empty "err", the
	/// callback is skipped, so `waiting` keeps whatever value it had.
	/// </summary>
	IEnumerator waitConnect(RequestContainer targetRequest, Action<JSONObject> act)
	{
		yield return StartCoroutine(targetRequest.WaitForResponse());

		var targetWWW = targetRequest.GetWWW();
		var responseString = targetWWW.text;
		var responseJson = JSONObject.Parse (responseString);
		if (responseJson == null)
		{
			Debug.LogError(string.Format("json parse error url({0}): {1}", targetWWW.url, responseString));
			yield break;
		}
		if (responseJson.ContainsKey("err") &&
		    !string.IsNullOrEmpty (responseJson.GetString("err")))
		{
			popupDisp(responseJson.GetString("err"));
			// An explicit is_gvg of false leaves this scene for the webview.
			if(responseJson.ContainsKey("is_gvg") && !responseJson.GetBoolean("is_gvg")){
				WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("gvg/"));
				Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
			}
			yield break;
		}
		act(responseJson);
	}

	//初回通信
	void initFact(JSONObject responseData)
	{
		// A count already above zero resumes a run in progress from that slip.
		omikujiNum = (int)responseData.GetNumber ("gvg_fortune_num");
		// Both counters start equal; getOmikuji advances them together.
		curPosition = omikujiNum;
		touchWaitTime = (float)responseData.GetNumber ("tap_interval");

		startTime = DateTime.Now;
		infoTime = (long)responseData.GetNumber ("time");
		infoLimitTime = (long)responseData.GetNumber ("time_limit");
		// Called once now so the text shows at once. The flag keeps a second initFact from
		// stacking a second one-second repeat.
		updateLimitTimer ();
		if (!isStartedTimer) {
			InvokeRepeating ("updateLimitTimer", 1.0f, 1.0f);
			isStartedTimer = true;
		}

		JSONArray arrayDis = responseData.GetArray ("distance");
		getPointTimes = new float[arrayDis.Length];
		for (int i=0; i<arrayDis.Length; i++) {
			// Each element is parsed from its string form.
			getPointTimes [i] = float.Parse(arrayDis [i].ToString ());
		}
		oneTapAddSpeed = (float)responseData.GetNumber ("tap_add_speed_rate");
		getOmikujiSlowdownPt = (float)responseData.GetNumber ("decrease_speed_by_get_fortune");
		autoSlowdownPt = (float)responseData.GetNumber ("decrease_speed_by_second");

		coinMoveSpeed = (float)responseData.GetNumber ("gold_coin_speed");
		isCoinAppear = responseData.GetBoolean ("is_appear_gold_coin");
		coinType = (int)responseData.GetNumber ("appear_gold_coin_type");
		coinGetNum = (int)responseData.GetNumber ("appear_gold_coin_value");

		// A NaN from GetNumber leaves the serialized speedMoveAdjust in place.
		if (!Double.IsNaN (responseData.GetNumber ("speed_adjust"))) {
			speedMoveAdjust = (float)responseData.GetNumber ("speed_adjust");
		}

		initOmikujiAnimation ();
	}

	IEnumerator waitConnect(float wait, Action act)
	{
		yield return new WaitForSeconds(wait);
		act();
	}

	/// <summary>
	/// A tap counts only while the run is live and touchWaitTime has passed since the last accepted
	/// tap.
	/// </summary>
	public void TouchRun()
	{
		if (!waiting && !touchWait) {
			touchtime = Time.time - touchbeforetime;
			touchbeforetime = Time.time;
			StartCoroutine (touchwaiting ());//タッチのスパムを少し防ぐためのいやがらせフラグ
			speedAdd ();
			btScaleAnimation ();
			hiddenComment ();
		}
	}

	IEnumerator touchwaiting(){
		touchWait = true;
		yield return new WaitForSeconds(touchWaitTime);
		touchWait = false;
	}

	void hiddenComment()
	{
		if (TalkCloudObj.activeSelf) {
			TalkCloudObj.SetActive (false);
		}
	}

	void btScaleAnimation()
	{
		float smallScale = 0.98f;
		StopCoroutine (touchBtAnimation());
		btGo.transform.localScale = new Vector3 (smallScale, smallScale, smallScale);
		StartCoroutine (touchBtAnimation ());
	}

	public void btBattleTapSE()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_03"));
	}

	/// <summary>
	/// Shrinks 0.02 per frame from the 0.98 set by btScaleAnimation (0.96, 0.94, 0.92, 0.90), then
	/// snaps to exactly 0.90 to absorb float drift.
	/// </summary>
	IEnumerator touchBtAnimation()
	{
		float getNowScale = btGo.transform.localScale.x;
		while (getNowScale > 0.90f)
		{
			getNowScale -= 0.02f;
			btGo.transform.localScale = new Vector3 (getNowScale, getNowScale, getNowScale);
			yield return null;
		}
		btGo.transform.localScale = new Vector3 (0.90f, 0.90f, 0.90f);
	}

	/// <summary>
	/// Example: with a tap_add_speed_rate of 5, a gauge at 98 becomes 103 and is clamped to 100.
	/// </summary>
	void speedAdd()
	{
		speedPt1 += oneTapAddSpeed;
		if (speedPt1 > 100f) {
			speedPt1 = 100f;
		}
	}

	/// <summary>
	/// Every autoSlowdownTime seconds the gauge drops by autoSlowdownPt. The timer resets to zero
	/// rather than subtracting, so any leftover time is dropped. With the defaults, the drop is 1
	/// point per 0.25 s, which is 4 per second.
	/// </summary>
	void speedSlowdown()
	{
		if (!waiting) {
			autoSlowdownPassTime += Time.deltaTime;
			if(autoSlowdownPassTime >= autoSlowdownTime){
				autoSlowdownPassTime = 0f;
				speedPt1 -= autoSlowdownPt;
				if (speedPt1 < 0f) {
					speedPt1 = 0f;
				}
			}
		}
	}

	void speedDownOmikujiGet()
	{
		speedPt1 -= getOmikujiSlowdownPt;
		if (speedPt1 < 0f) {
			speedPt1 = 0f;
		}
	}

	/// <summary>
	/// Bands: 0 gives level 0; up to 40, level 1; up to 70, level 2; up to 90, level 3; above 90,
	/// level 4. The move value is the band's upper bound times speedMoveAdjust. Example: a gauge of
	/// 55 with an adjust of 1.2 gives level 2 and a move value of 84.
	/// </summary>
	void speedLvCheck()
	{
		if (speedPt1 <= 0f) {
			speedLv = 0;
			speedMovePt1 = 0f;
		} else if (speedPt1 <= 40f) {
			speedLv = 1;
			speedMovePt1 = 40f;
		} else if (speedPt1 <= 70f) {
			speedLv = 2;
			speedMovePt1 = 70f;
		} else if (speedPt1 <= 90f) {
			speedLv = 3;
			speedMovePt1 = 90f;
		} else {
			speedLv = 4;
			speedMovePt1 = 100f;
		}

		//背景スクロールスピードを３倍にする
		if (speedLv >= 4) {
			isBgSpeedy = true;
		} else {
			isBgSpeedy = false;
		}

		speedMovePt1 *= speedMoveAdjust;//再調整
	}

	/// <summary>
	/// Shows only the digit object at index omikujiNum; a count of OmikujiNumObjs.Length or more
	/// shows none. OmikujiGetBall passes true when its ball lands, which plays the get animation
	/// and sound. Otherwise the animator is disabled.
	/// </summary>
	public void takeOmikujiNumDisp(bool isGetAnimePlay=false)
	{
		int i;
		for (i=0; i<OmikujiNumObjs.Length; i++)
		{
			if (omikujiNum == i) {
				OmikujiNumObjs [i].SetActive (true);
			} else {
				OmikujiNumObjs [i].SetActive (false);
			}
		}
		Animator anime;
		anime = omikujiNumBox.GetComponent<Animator> ();
		if (isGetAnimePlay)
		{
			anime.enabled = true;
			anime.Play("getAni",0,0);
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GACHA_16"));
		}
		else
		{
			anime.enabled = false;
		}
	}

	/// <summary>
	/// bgNormal becomes bgs[curPosition], and bgFront becomes the next one, ready for a crossfade.
	/// At the last position bgFront is bgs[0], and bgFront0/1 keep their earlier references. Only
	/// bgNormal is left active, so bgs needs at least getPointTimes.Length entries.
	/// </summary>
	void bgRedraw()
	{
		if (curPosition < getPointTimes.Length)
		{
			bgNormal = bgs [curPosition];
			StationarySpr0 = bgNormal.transform.FindChild("spr0").gameObject.GetComponent<SpriteRenderer>();
			StationarySpr1 = bgNormal.transform.FindChild("spr1").gameObject.GetComponent<SpriteRenderer>();
			
			if (curPosition + 1 < getPointTimes.Length) {
				bgFront = bgs [curPosition + 1];
				bgFront0 = bgFront.transform.FindChild ("spr0").gameObject.GetComponent<SpriteRenderer> ();
				bgFront1 = bgFront.transform.FindChild ("spr1").gameObject.GetComponent<SpriteRenderer> ();
			} else {
				bgFront = bgs [0];
			}
			foreach (GameObject bggo in bgs)
			{
				bggo.SetActive (false);
			}
			bgNormal.SetActive (true);
		}
	}
	
	/// <summary>
	/// Shows the half-transparent loading cover and removes this scene from the history stack
	/// before loading GVG.
	/// </summary>
	public void BackToGVG(){
		loadingCtr ("disp_jumpScene");
		SingletonMonoBehaviour<HistoryManager>.Instance.PopRemoveInHistoryStack (Application.loadedLevelName);
		var newUrl = GlobalDefine.CreateConnectionUrl("gvg/");
		WebviewController.SetVisitSceduleUrl(newUrl);
		Application.LoadLevel(GlobalDefine.ESceneNames.GVG.ToString());
	}

	/// <summary>
	/// Places the current marker at its distance from x = 0 and each later one relative to the
	/// previous marker. For example, with curPosition 0 and distances 300 and 500, the markers sit
	/// at x 3 and 8. Markers already taken are hidden and their icons shown.
	/// </summary>
	void initOmikujiAnimation()
	{
		for (int i=0; i<getPointTimes.Length; i++) {
			if(i >= curPosition){
				float x=0;
				if (i > 0 && i > curPosition) {
					x = GetPointObjs [i - 1].transform.position.x;
				}
				GetPointObjs [i].transform.position = new Vector3 (getPointTimes [i] * speedScaleAdjust + x, GetPointObjs [i].transform.position.y, GetPointObjs [i].transform.position.z);
				omikujiTotalDis += getPointTimes [i] * speedScaleAdjust;
			} else {
				GetPointObjs [i].SetActive (false);
				GetPointIcons [i].SetActive (true);
			}
		}
		//取ったおみくじ数表示
		takeOmikujiNumDisp();
		//タイミングを見て背景を入れ替える
		bgRedraw();
		// A run that resumes with every slip already taken goes straight back. Otherwise `waiting`
		// is cleared only after bgRedraw has set bgNormal and bgFront, which bgScroll needs.
		if (omikujiNum < getPointTimes.Length) {
			//iconアンカー対応
			kunaiIconWork.SetGoalPosX(GetPointObjs[curPosition].transform.localPosition.x);
			//速度ゲージ・走行メーター調整
			loadingCtr("hide");
			waiting = false;
			//おみくじコインを生成開始
			coinGererateON();
		} else {
			BackToGVG();
		}
	}

	/// <summary>
	/// Lights one graduation per 2.5 points: a gauge of 37 lights floor(14.8) = 14, and a gauge of
	/// 100 lights 40.
	/// </summary>
	void speedMeter()
	{
		int targetNum = Mathf.FloorToInt(speedPt1 / 2.5f);
		for (int i=0; i < SpeedGraduationObjs.Length; i++)
		{
			if(i < targetNum){
				SpeedGraduationObjs [i].SetActive (true);
			} else {
				SpeedGraduationObjs [i].SetActive (false);
			}
		}
	}

	/// <summary>
	/// Markers move left at speedMovePt1 × 0.01 units per second. At a move value of 70 that is 0.7
	/// units/s, so a 300-distance stretch takes about 4.3 s. All markers move, including hidden
	/// ones.
	/// </summary>
	void takarabakoMove()
	{
		if (!waiting) {
			float moveSpeed = ((float)speedMovePt1 * speedScaleAdjust) * Time.deltaTime;
			for (int i=0; i<GetPointObjs.Length; i++) {
				GetPointObjs [i].transform.position += Vector3.left * moveSpeed;
			}
		}
	}

	/// <summary>
	/// Scroll speeds are 0.6, 1.2 and 1.8 units/s for levels 1 to 3, and 4 units/s for level 4. The
	/// scroll pauses while the runner is not running, for example during the jump after a slip.
	/// </summary>
	void bgScroll()
	{
		float bgScrollEndPosX = 1.279f;
		if (isHatsumeRun && !waiting) {
			switch (speedLv) {
			case 0:
				break;
			case 1:
				bgNormal.transform.position += Vector3.left * 1f * Time.deltaTime * 0.6f;
				bgFront.transform.position += Vector3.left * 1f * Time.deltaTime * 0.6f;
				break;
			case 2:
				bgNormal.transform.position += Vector3.left * 2f * Time.deltaTime * 0.6f;
				bgFront.transform.position += Vector3.left * 2f * Time.deltaTime * 0.6f;
				break;
			case 3:
				bgNormal.transform.position += Vector3.left * 3f * Time.deltaTime * 0.6f;
				bgFront.transform.position += Vector3.left * 3f * Time.deltaTime * 0.6f;
				break;
			case 4:
				bgNormal.transform.position += Vector3.left * 4f * Time.deltaTime;
				bgFront.transform.position += Vector3.left * 4f * Time.deltaTime;
				break;
			default:
				break;
			}
			
			//-1.279すぎたら+1.279足して端同士をくっつける
			if (bgNormal.transform.position.x <= -bgScrollEndPosX) {
				bgNormal.transform.position += new Vector3 (bgScrollEndPosX, 0f, 0f);
				bgFront.transform.position += new Vector3 (bgScrollEndPosX, 0f, 0f);
			}
		}
	}

	/// <summary>
	/// curPosition has already advanced when this runs from resumeOmikujiRun, so bgFront is the
	/// background of the new stretch. It is laid over bgNormal fully transparent, and backChange
	/// fades it in.
	/// </summary>
	void bgRenewAnimationON()
	{
		bgFront.SetActive (true);
		bgFront.transform.position = bgNormal.transform.position;
		bgFront0.color = new Color (bgFront0.color.r, bgFront0.color.g, bgFront0.color.b, 0f);
		bgFront1.color = new Color (bgFront1.color.r, bgFront1.color.g, bgFront1.color.b, 0f);
		StartCoroutine (backChange ());
	}

	/// <summary>
	/// Alpha rises 2 per second, so the fade takes about 0.5 s. Afterwards bgRedraw promotes the
	/// faded-in background to bgNormal and hides the rest.
	/// </summary>
	IEnumerator backChange()
	{
		while (bgFront0.color.a < 1) {
			bgFront0.color += new Color(0, 0, 0, Time.deltaTime*2); 
			bgFront1.color += new Color(0, 0, 0, Time.deltaTime*2);
			yield return null;
		}
		bgFront0.color = new Color (bgFront0.color.r, bgFront0.color.g, bgFront0.color.b, 1f);
		bgFront1.color = new Color (bgFront1.color.r, bgFront1.color.g, bgFront1.color.b, 1f);
		bgRedraw ();
	}

	/// <summary>
	/// Every stretch but the last fills 0.2 of RunMeter, so six distances fill it exactly. The last
	/// stretch fills RunMeterLast while RunMeter is held at 1. Example: at curPosition 2 with
	/// distance 400, allDis is 4; a marker at x 1 gives runDiv 0.75 and a value of 0.15 + 0.4 =
	/// 0.55.
	/// </summary>
	void runMeter()
	{
		if (curPosition < (getPointTimes.Length -1)) {
			float allDis = getPointTimes [curPosition] * speedScaleAdjust;
			float nowDis = allDis - GetPointObjs [curPosition].transform.position.x;
			float runDiv = nowDis / allDis;
			float barMeter = runDiv * 0.2f + 0.2f * curPosition;
			RunMeter.value = barMeter;
			RunMeterLast.value = 0;
		} else if (curPosition < getPointTimes.Length) {
			float allDis = getPointTimes [curPosition] * speedScaleAdjust;
			float nowDis = allDis - GetPointObjs [curPosition].transform.position.x;
			float runDiv = nowDis / allDis;
			RunMeter.value = 1;
			RunMeterLast.value = runDiv;
		}
	}

	/// <summary>
	/// Converts the marker's x back to distance units: x 2.345 shows 234, and a negative x shows 0.
	/// While `waiting` is set, the last text is left as is.
	/// </summary>
	void dispGetOmikujiDistance()
	{
		if (curPosition < getPointTimes.Length) {
			if (!waiting) {//リザルトではTextをからにする
				int dispText = Mathf.FloorToInt (GetPointObjs [curPosition].transform.position.x / speedScaleAdjust);
				if (dispText < 0) {
					dispText = 0;
				}
				nextGetDistance.text = string.Empty + dispText;
				nextGetDistanceMax.text = "/" + getPointTimes [curPosition];
			}
		} else {
			nextGetDistance.text = string.Empty;
			nextGetDistanceMax.text = string.Empty;
		}
	}

	/// <summary>
	/// Coins start only when the server enabled them with a type above 0; the generator receives
	/// that type and value.
	/// </summary>
	void coinGererateON()
	{
		//おみくじコイン生成スタート
		if (isCoinAppear && coinType > 0) {
			ocg.coinType = coinType;
			ocg.getCoinNum = coinGetNum;
			ocg.CoinGenerateON ();
		}
	}

	/// <summary>
	/// Any press casts a 2D ray, up to 10 units long, along the camera ray. A hit on an object
	/// named "coin_obj" records its type, which goes out with the next slip request, and sends the
	/// coin to the current slip's icon.
	/// </summary>
	void coinGetCheck()
	{
		if (Input.GetMouseButtonDown (0)) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			RaycastHit2D hit2d = Physics2D.Raycast(ray.origin, ray.direction, 10);
			if(hit2d.collider && hit2d.transform.name == "coin_obj"){
				OmikujiCoinCtr occ = hit2d.transform.GetComponent<OmikujiCoinCtr> ();
				getCoinType = occ.coinType;
				occ.trgMoveObj = GetPointIcons [curPosition];
				occ.CoinGet ();

				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CARD_MERG_11"));
			}
		}
	}

	/// <summary>
	/// Runs after getOmikuji has advanced curPosition, so curPosition - 1 is the slip just taken.
	/// Its coin icon is shown only if a coin was caught and the icon is not already visible.
	/// </summary>
	public void CoinDelete()
	{
		ocg.CoinDelete ();
		if (getCoinType > 0 && !ocg.iconCoin.gameObject.activeSelf) {
			ocg.CoinGetIconDisp (GetPointIcons [curPosition - 1]);
		}
	}

	void getOmikuji()
	{
		//おみくじを取ったかどうかの判定する
		if (curPosition < getPointTimes.Length) {
			Vector3 boxPos = GetPointObjs [curPosition].transform.position;
			// The marker has reached x = 0; it is pinned there so any overshoot does not show.
			if (boxPos.x <= 0) {
				GetPointObjs [curPosition].transform.position = new Vector3 (0, GetPointObjs [curPosition].transform.position.y, GetPointObjs [curPosition].transform.position.z);
				// These are kept for TakaraBreak and AppearBall, which run later from outside.
				takaraAnimt = GetPointObjs [curPosition].transform.GetChild (0).GetComponent<Animator> ();
				destPointIcon = GetPointIcons [curPosition]; 
				curPosition += 1;
				omikujiNum += 1;
				HatsumeAnimt.SetBool ("isJump", true);
				SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_ATTACK_S_01"));
				isHatsumeRun = false;
				speedDownOmikujiGet ();
				// Beyond six markers there is no next goal to hand to the icon.
				if(curPosition < 6){
					//iconアンカー対応
					kunaiIconWork.SetGoalPosX(GetPointObjs[curPosition].transform.localPosition.x);
				}

				//最後以外のおみくじ位置補強する
				int i;
				// Remaining markers are re-placed from the origin, so the next stretch always
				// starts at its full distance, whatever the overshoot. The new current marker gets
				// x = 0 as its base.
				for (i=0; i<getPointTimes.Length; i++) {
					if (i >= curPosition) {
						float x=0;
						if (i > 0 && i > curPosition) {
							x = GetPointObjs [i - 1].transform.position.x;
						}
						GetPointObjs [i].transform.position = new Vector3 (getPointTimes [i] * speedScaleAdjust + x, GetPointObjs [i].transform.position.y, GetPointObjs [i].transform.position.z);
					}
				}
				//おみくじコインを１体消しておく
				CoinDelete ();
				//速度ゲージ停止
				waiting = true;
				if (!isDebug)
				{
					// coin_type is 0 when no coin was caught during this stretch.
					string url = string.Format("gvg/collect_gvg_fortune_fact?coin_type={0}", getCoinType);

					StartCoroutine(waitConnect(webClient.CreateContainer(GlobalDefine.CreateConnectionUrl(url), true), resumeFact));
				}
				else
				{
					StartCoroutine(waitConnect(1.5f, () =>
					{
						resumeOmikujiRun();
					}));
					return;
				}
			}
		}
	}

	/// <summary>
	/// The reply carries the coin settings for the next stretch.
	/// </summary>
	void resumeFact(JSONObject obj)
	{
		isCoinAppear = obj.GetBoolean("is_appear_gold_coin");
		coinType = (int)obj.GetNumber("appear_gold_coin_type");
		coinGetNum = (int)obj.GetNumber("appear_gold_coin_value");
		resumeOmikujiRun ();
	}

	/// <summary>
	/// With every slip taken, it returns after one second. Otherwise it unfreezes, clears the
	/// caught coin type so it is not resent, restarts coins and starts the background crossfade.
	/// </summary>
	void resumeOmikujiRun()
	{
		//通信後の処理
		if (getCoinType > 0) {
			ocg.GetCoinNumDisp (curPosition);
		}
		ocg.CoinGetIconHide ();
		if (omikujiNum >= getPointTimes.Length) {
			StartCoroutine (waitMinuteBackToGvG (1f));
		} else {
			waiting = false;
			getCoinType = 0;//あとかたずけ
			//おみくじコインを生成開始
			coinGererateON();
			bgRenewAnimationON ();
		}
	}

	IEnumerator waitMinuteBackToGvG(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		BackToGVG ();
	}

	/// <summary>
	/// takaraAnimt and destPointIcon come from the last getOmikuji, so this call must follow one.
	/// The ball starts at the chest's position mapped from the main camera to the UI camera, and
	/// flies to the icon of the slip just taken.
	/// </summary>
	public void AppearBall(GameObject boxObj)
	{
		GameObject obj;
		obj = Instantiate (GetBallPref) as GameObject;
		obj.transform.SetParent(CanvasObj.transform, false);
		obj.transform.position = ExchangeCamera.Exchange(takaraAnimt.transform.position, 0.5f, MainCamera, UguiCamera);
		obj.transform.localScale = GetBallPref.transform.localScale;
		obj.GetComponent<OmikujiGetBall>().Init (new Vector3(destPointIcon.transform.position.x,destPointIcon.transform.position.y, obj.transform.position.z), CanvasObj, GetPointIcons[curPosition-1], GetComponent<OmikujiCollect>());
	}

	public void TakaraBreak()
	{
		takaraAnimt.Play ("ani_takara_break");
	}

	/// <summary>
	/// Ignored while `waiting` is set, so the jump state ends only once the server reply has
	/// unfrozen the run.
	/// </summary>
	public void RunResumeCheck()
	{
		if (!waiting) {
			HatsumeAnimt.SetBool ("isJump", false);
			isHatsumeRun = true;
		}
	}

	public void EffectWhiteFlash()
	{
		effWhiteFlash.gameObject.SetActive (true);
		effWhiteFlash.Play ();
	}

	public int ResNowTakeOmikuji(){
		return omikujiNum;
	}

	/// <summary>
	/// OmikujiKunaiIconWork reads this every frame.
	/// </summary>
	public int ResNowCurPosition(){
		return curPosition;
	}

	/// <summary>
	/// Maps level 0 to animator level 0, level 1 to 1, levels 2–3 to 2 and level 4 to 3. Playback
	/// speed is 1 in every case.
	/// </summary>
	void running()
	{
		if (speedLv <= 0)
		{
			HatsumeAnimt.SetInteger("SpeedLevel",0);
			HatsumeAnimt.speed = 1;
		}else if (speedLv < 2) {
			HatsumeAnimt.SetInteger("SpeedLevel",1);
			HatsumeAnimt.speed = 1;
		} else if (speedLv < 4) {
			HatsumeAnimt.SetInteger("SpeedLevel",2);
			HatsumeAnimt.speed = 1;
		} else {
			HatsumeAnimt.SetInteger("SpeedLevel",3);
			HatsumeAnimt.speed = 1;
		}
		if (!isHatsumeRun) {
			HatsumeAnimt.speed = 1;
		}
	}

	/// <summary>
	/// Example: a 1536×2048 screen (ratio 1.33) matches the canvas to height, and a 1080×1920
	/// screen (1.78) matches it to width.
	/// </summary>
	void adjustForAspectRatio()
	{
		int width = Screen.width;
		int height = Screen.height;
		float aspectRatio;
		
		UnityEngine.UI.CanvasScaler cs = GameObject.Find("UI_root_Canvas").GetComponent<UnityEngine.UI.CanvasScaler>();
		
		aspectRatio = (float)height/(float)width;
		if (aspectRatio < 1.6f) {
			cs.matchWidthOrHeight = 1f;
		}else{
			cs.matchWidthOrHeight = 0f;
		}
	}

	private void popupDisp(string setText)
	{
		errorPopup.SetActive(true);
		errorText.text = setText;
	}

	public void PopupHide()
	{
		errorPopup.SetActive(false);
	}

	/// <summary>
	/// IDs not listed here do nothing.
	/// </summary>
	private void loadingCtr(string animeID)
	{
		switch(animeID)
		{
		case "disp":
			LoadingObj.SetActive(true);
			break;
		case "hide":
			LoadingObj.SetActive(false);
			break;
		case "disp_jumpScene":
			LoadingObj.SetActive(true);
			LoadingBg.color = new UnityEngine.Color(1,1,1,0.5f);
			break;
		}
	}

	/// <summary>
	/// Remaining time is the limit in seconds minus the current UTC epoch seconds, floored at 0.
	/// The text shows seconds / 60 and seconds % 60, so 3725 s reads "62:05".
	/// </summary>
	private void updateLimitTimer(){
		long ntime;
		long remainTime;
		long time = infoLimitTime;
		DateTime date = Timecop.UtcNow;
		ntime = (long)(date - EpochTime).TotalSeconds;
		remainTime = time / 1000L - ntime < 0 ? 0 : time / 1000L - ntime;
		
		int showRemainTimeSec = (int)remainTime;
		int hour = (int)Mathf.Floor (showRemainTimeSec / 60);
		int min = (int)Mathf.Floor (showRemainTimeSec % 60);
		
		var remainTimeStr = string.Format ("{0:0}:{1:00}", hour, min);
		
		TimeTxt.text = remainTimeStr;
	}

}
