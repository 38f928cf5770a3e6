/*
 * Runs a scripted tutorial as a fixed list of steps, each a timed action (ActionMovie) or a Mika
 * dialogue line (CommentDisp). Init builds the list and may take the exit URL from persisted
 * parameters, and NextTutorial dispatches the step at nowTutorialCnt. Action steps trigger a scene
 * event and advance themselves through watiAnimation after their time, while dialogue steps only
 * unlock tapping and tapWork advances them. nowTutorialCnt indexes tutorialData, while nowTalkCnt
 * rises only on taps and indexes serifuData and faceData, so the 30 dialogue steps use talk
 * indices 0 to 29. Effects are keyed to hard-coded counter values, so inserting a step shifts
 * every later case.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Gemini;
using Aries.Common;
using SingleCampaign;

public class NewShingunTutorialTalkCtr : MonoBehaviour
{
	/// <summary>
	/// アニメーション所属タイプ
	/// </summary>
	public enum AnimeType
	{
		ActionMovie,		//キャラクター、背景のアクションあり
		CommentDisp			//ミカのチュートリアルのコメント
	}

    /// <summary>
    /// mikaFaceChange maps each value to a fixed mikaImages index (Smile_normal 0, Worry 1,
    /// Smile_big 2, Cry 3, Serious 4, Smile_strong 5), so the array needs six sprites.
    /// </summary>
    public enum MikaFaceType
    {
		Worry,
        Smile_normal,
		Serious,
		Cry,
		Smile_strong,
		Smile_big,
		/// <summary>
		/// Has no case in mikaFaceChange, so the previous sprite stays on screen.
		/// </summary>
		None
    }

	//チュートリアル動作管理
	public NewShingunTutorialManager manager;
	//会話用テキスト
	public UnityEngine.UI.Text txtSerifu;
	//ミカ画像
	public UnityEngine.UI.Image imgMika;
	//注目物画像
	public UnityEngine.UI.Image imgFocus;
	//台詞ふきだしの画像
	public UnityEngine.UI.Image imgFukidasi;
	//全ての会話関連
	public GameObject objTalkAll;
	//チュートリアル終了アニメーション
	public GameObject animeWin;
	//会話用ウインドウのアニメーション
	public Animator animator_textWindow;
	//ミカのアニメーションアニメーター
	public Animator animator_mika;

	//会話進行管轄の数値
	private int nowTalkCnt = 0;
	private int maxTalkCnt = 0;
	//チュートリアル動作進行管轄の数値
	private int nowTutorialCnt = 0;
	/// <summary>
	/// Filled from tutorialData.Count in Init (40 with the current list); once nowTutorialCnt
	/// reaches it, tutorialCntUpAndNext stops dispatching.
	/// </summary>
	private int maxTutorialCnt = 0;
	//タップの管轄
	[SerializeField]
	private bool isTapNext = false;
	//操作キャラクターのコントローラー
	public	NewShingunTutorialUnitCtr userUnit;
	//ミカの表情一覧
	public Sprite[] mikaImages;
	//ふきだし一覧
	public Sprite[] fukidasiImages;
	//注目物の前面化管轄用オブジェクト
	public GameObject[] focusFrontObj;
	//各台詞内容
	[Multiline]
	public string[] serifuData;
	//ミカの表情とふきだしの表示動作を設定する
	public MikaFaceType[] faceData;
	//注目アイコンのゲームオブジェクト
	public GameObject[] focusMarkers = new GameObject[1];
	//ミカの一部ゲームオブジェクト
	public GameObject[] mikaParts = new GameObject[1];
	//画面の説明に使うボタン達
	public GameObject[] bts = new GameObject[1];
	//戦闘画面の操作説明に使うボタン達
	public GameObject[] skillBts = new GameObject[1];

	//チュートリアル終了後の遷移URL
	public string nextUrl = "/tutorial/index";

	//チュートリアルの動作一覧
	public List<NewShingunTutorialTalkData> tutorialData = new List<NewShingunTutorialTalkData>();

	// Use this for initialization
	void Start ()
	{
		Init();
	}

	// Update is called once per frame
	void Update ()
	{
	}

	/// <summary>
	/// tutorialDataSetting has to run first, because maxTutorialCnt is read from tutorialData.Count
	/// afterwards.
	/// </summary>
	private	void		Init()
	{
		tutorialDataSetting();

		// Optional parameters stored under "ReceivedParameter"; a next_url entry overrides the
		// default exit URL.
		var param = SingletonMonoBehaviour<PersistentDataManager>.Instance.FindData<System.Collections.Generic.Dictionary<string, string>>("ReceivedParameter");
        if ((param != null) && param.ContainsKey("next_url"))
        {
            nextUrl = param["next_url"];
            // Removed after reading, so later readers of the shared dictionary no longer find it.
            param.Remove("next_url");
        }

		maxTalkCnt		= serifuData.Length;
		maxTutorialCnt	= tutorialData.Count;
		txtSerifu.text	= string.Empty;
		// Every tutorial overlay starts hidden, and the first NextTutorial call decides what
		// appears.
		imgFocus.gameObject.SetActive(false);
		objTalkAll.SetActive(false);
		animeWin.SetActive(false);

		//ミカパーツ初期化
		for(int i = 0; i< mikaParts.Length; i++)
		{
			mikaParts[i].SetActive(false);
		}
		//注目アイコン初期化
		for(int i = 0 ; i < focusMarkers.Length ; i++)
		{
			focusMarkers[i].SetActive(false);
		}
	}

	//チュートリアル動作のセット
	private	void		tutorialDataSetting()
	{
		// Call order defines the step indices used by playAnimation, btActiveControll and
		// skillBtRecastAnime: steps 0, 3, 5, 11, 14, 18, 19, 22, 31 and 39 are actions and the
		// rest are dialogue. Times are seconds: for an action, the delay before the next step; for
		// dialogue, the delay before a tap is accepted.
		inputTutorialData( AnimeType.ActionMovie, 2.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 1.5f);

		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 3.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 4.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 7.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 2.5f);

		inputTutorialData( AnimeType.ActionMovie, 2.5f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.ActionMovie, 6.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.CommentDisp, 0.5f);
		inputTutorialData( AnimeType.CommentDisp, 1.0f);
		inputTutorialData( AnimeType.CommentDisp, 0.5f);

		inputTutorialData( AnimeType.CommentDisp, 0f);

		// Step 31 starts the summon attack animation and waits 45 seconds before the next step.
		inputTutorialData( AnimeType.ActionMovie, 45.0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);
		
		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		inputTutorialData( AnimeType.CommentDisp, 0f);
		inputTutorialData( AnimeType.CommentDisp, 0f);

		// Step 39 is the last; playAnimation ends the tutorial here with its own 4.5-second delay.
		inputTutorialData( AnimeType.ActionMovie, 50.0f);

	}

	//チュートリアル動作をセットする関数
	private	void		inputTutorialData(AnimeType setType , float setTime = 1.0f)
	{
		NewShingunTutorialTalkData inputData = new NewShingunTutorialTalkData();
		inputData.type = setType;
		inputData.animePlayTime = setTime;
		tutorialData.Add(inputData);
	}

	private	void		serifuDataSetting()
	{

	}

	//次のチュートリアル動作開始
	public	void		NextTutorial()
	{
		// Runs for every step, action or dialogue, so any step not listed in btActiveControll
		// resets the buttons to bts[0].
		btActiveControll();

		// Neither branch advances by itself: playAnimation schedules the next step, and
		// playMikaComment waits for tapWork.
		if(tutorialData[nowTutorialCnt].type == AnimeType.ActionMovie)
		{
			playAnimation();
		}
		else if(tutorialData[nowTutorialCnt].type == AnimeType.CommentDisp)
		{
			playMikaComment();
		}
	}

	//ミカのコメント再生
	private	void		playMikaComment()
	{
		// Clears the previous line's focus, balloon and text first, so the helpers below only
		// switch on what the current line needs.
		objTalkAll.SetActive(true);
		imgFocus.gameObject.SetActive(false);
		imgFukidasi.gameObject.SetActive(false);
		txtSerifu.text = string.Empty;
		//ミカのグラフィックを再表示するタイミング
		if(nowTalkCnt == 13 || nowTalkCnt == 23)
		{
			talkObjHide(false);
		}
		// Talk 19, 20 and 22 drive the summon attack in the manager alongside the dialogue.
		if(nowTalkCnt == 19)
		{
			samkinAtkFull();	//攻撃がMAXまで溜まる
		}
		if(nowTalkCnt == 20)
		{
			samkinAtkNext();	//次の攻撃準備が始まる
		}
		if(nowTalkCnt == 22)
		{
			samkinAtkIconSelect();	//召喚石のアイコンが選択状態になる
		}

		if(nowTalkCnt == 13)
		{
			playerHinshiComment();
		}

		// The talk index must stay below the lengths of serifuData and faceData; the thirty
		// dialogue steps read indices 0 to 29.
		txtSerifu.text = string.Empty + serifuData[nowTalkCnt];
		//ミカの表情
		mikaFaceChange(faceData[nowTalkCnt]);
		//ふきだしの出現
		fukidasiDisp();
		//注目物の場所
		focusDisp();
		//台詞再生にあたって動かすオブジェクトの動き
		talkAnimationWork();

		// Must run last: it clears isTapNext, so a tap cannot advance until this line's wait has
		// elapsed.
		talkWaitCtr();
	}

	private	void		mikaFaceChange(MikaFaceType faceID)
	{
		switch(faceID)
		{
			case MikaFaceType.Worry:		imgMika.sprite = mikaImages[1];	break;
			case MikaFaceType.Serious:		imgMika.sprite = mikaImages[4];	break;
			case MikaFaceType.Cry:			imgMika.sprite = mikaImages[3];	break;
			case MikaFaceType.Smile_normal:	imgMika.sprite = mikaImages[0];	break;
			case MikaFaceType.Smile_strong:	imgMika.sprite = mikaImages[5];	break;
			case MikaFaceType.Smile_big:	imgMika.sprite = mikaImages[2];	break;
		}

		imgMika.preserveAspect = true;

		// Both parts are hidden on every line; part 0 is shown only at talk 13 and 14, and part 1
		// only at talk 15.
		mikaParts[0].SetActive(false);
		mikaParts[1].SetActive(false);

		if(nowTalkCnt == 13 || nowTalkCnt == 14)
		{
			mikaParts[0].SetActive(true);
		}
		if(nowTalkCnt == 15)
		{
			mikaParts[1].SetActive(true);
		}
	}

	private	void		fukidasiDisp()
	{
		// A balloon appears only at talk 4, 5, 10 and 19, each with its own fukidasiImages index;
		// on other lines it stays hidden, as playMikaComment left it.
		int setImgId = 0;
		switch(nowTalkCnt)
		{
			case 4:
				setImgId = 1;
				imgFukidasi.gameObject.SetActive(true);
				imgFukidasi.sprite = fukidasiImages[setImgId];
				imgFukidasi.preserveAspect = true;
				break;
			case 5:
				setImgId = 2;
				imgFukidasi.gameObject.SetActive(true);
				imgFukidasi.sprite = fukidasiImages[setImgId];
				imgFukidasi.preserveAspect = true;
				break;
			case 10:
				setImgId = 4;
				imgFukidasi.gameObject.SetActive(true);
				imgFukidasi.sprite = fukidasiImages[setImgId];
				imgFukidasi.preserveAspect = true;
				break;
			case 19:
				setImgId = 3;
				imgFukidasi.gameObject.SetActive(true);
				imgFukidasi.sprite = fukidasiImages[setImgId];
				imgFukidasi.preserveAspect = true;
				break;
		}
	}

	private	void		focusDisp()
	{

		// Every marker is hidden first, so only those enabled below show for this line.
		for(int i = 0 ; i < focusMarkers.Length ; i++)
		{
			focusMarkers[i].SetActive(false);
		}


		switch(nowTalkCnt)
		{
			case 2:
				imgFocus.gameObject.SetActive(true);
				imgFocus.transform.localPosition = new Vector3(0 , 4 , 0);
				focusMarkers[0].SetActive(true);
				focusMarkers[0].transform.localPosition = new Vector3(-250 , -400 , 0);
				focusFrontReplace(0);
				break;
			case 7:
				imgFocus.gameObject.SetActive(true);
				imgFocus.transform.localPosition = new Vector3(0 , 4 , 0);
				focusMarkers[0].SetActive(true);
				focusMarkers[0].transform.localPosition = new Vector3(5 , -370 , 0);
				focusFrontReplace(1);
				break;
			case 12:
				imgFocus.gameObject.SetActive(true);
				// Talk 12, 21 and 22 hide Mika and the frame while the area is shown;
				// playMikaComment restores them at talk 13 and 23.
				talkObjHide(true);
				imgFocus.transform.localPosition = new Vector3(0 , 4 , 0);
				focusMarkers[0].SetActive(true);
				focusMarkers[0].transform.localPosition = new Vector3(132 , -382 , 0);
				focusFrontReplace(2);
				break;
			case 17:
				imgFocus.gameObject.SetActive(true);
				imgFocus.transform.localPosition = new Vector3(0 , 12f , 0);
				focusMarkers[1].SetActive(true);
				focusFrontReplace(3);
				focusFrontReplace(4);
				break;
			case 19:
			case 20:
				break;
			case 21:
				imgFocus.gameObject.SetActive(true);
				talkObjHide(true);
				imgFocus.transform.localPosition = new Vector3(0 , 10f , 0);
				focusMarkers[2].SetActive(true);
				focusFrontReplace(5);
				focusFrontReplace(6);
				break;
			case 22:
				imgFocus.gameObject.SetActive(true);
				talkObjHide(true);
				imgFocus.transform.localPosition = new Vector3(0 , 12f , 0);
				focusMarkers[0].SetActive(true);
				focusMarkers[0].transform.localPosition = new Vector3(180 , -396 , 0);
				break;
		}
	}

	private	void		focusFrontReplace(int setIndex = 0)
	{
		// Gives the target its own Canvas with overrideSorting, so it draws in sorting layer
		// plus_ui at order 210 regardless of its parent canvas; focusFrontReplaceRelease removes
		// it.
		focusFrontObj[setIndex].AddComponent<Canvas>();
		Canvas cas = focusFrontObj[setIndex].GetComponent<Canvas>();
		cas.overrideSorting = true;
		cas.sortingLayerName = "plus_ui";
		cas.sortingOrder = 210;
	}

	private	void		focusFrontReplaceRelease(int setIndex = 0)
	{
		// Removing the added Canvas returns the object to its parent's sorting; Unity finishes
		// Destroy at the end of the frame.
		Destroy(focusFrontObj[setIndex].GetComponent<Canvas>());
	}

	private	void		talkObjHide(bool isHide = true)
	{
		if(isHide)
		{
			imgMika.gameObject.SetActive(false);
			// The child named "waku" is looked up on each call; if it is missing, FindChild
			// returns null and this line throws.
			objTalkAll.transform.FindChild("waku").gameObject.SetActive(false);
		}
		else
		{
			imgMika.gameObject.SetActive(true);
			objTalkAll.transform.FindChild("waku").gameObject.SetActive(true);
		}
	}

	private	void		samkinAtkFull()
	{
		manager.SamkinAttackFull();
	}

	private	void		samkinAtkNext()
	{
		manager.SamkinAttackReady();
	}

	private	void		samkinAtkIconSelect()
	{
		manager.SamkinAttackBusyouSelect();
	}

	private	void		talkAnimationWork()
	{
		// Talk 10 and 13 shake the text window for 0.3 s, then force it back to the idle state,
		// whether or not the player taps.
		if(nowTalkCnt == 10 || nowTalkCnt == 13)
		{
			animator_textWindow.Play("SC_tutorial_waku_bure" , 0 , 0);
			StartCoroutine(waitAnimation(0.3f , () => {
				animator_textWindow.Play("SC_tutorial_waku_none" , 0 , 0);
			}));
		}
		// Talk 19, 23 and 25 play Mika's jump for 1 s, then return her to the idle state.
		if(nowTalkCnt == 19 || nowTalkCnt == 23 || nowTalkCnt == 25)
		{
			animator_mika.Play("SC_tutorial_mika_jump" , 0 , 0);
			StartCoroutine(waitAnimation(1f , () => {
				animator_mika.Play("SC_tutorial_mika_none" , 0 , 0);
			}));
		}
	}

	private	void		playerHinshiComment()
	{
		// Shows a fixed balloon above the first ally unit, reached through the children
		// ChatBalloonCommentEffect001 and Canvas; it is called only at talk 13.
		GameObject targetObj = manager.allyUnit[0].transform.FindChild("ChatBalloonCommentEffect001").gameObject;
		string txtCommentData = "はぁはぁ…";
		int fontSize = 16;
		ChatBalloon ct = targetObj.transform.FindChild("Canvas").GetComponent<ChatBalloon>();
		UnityEngine.UI.Text sampleText = ct.TargetText;
		ct.TargetText.fontSize = fontSize;
		// sampleText is the same Text as ct.TargetText, so best-fit resizing is capped at 16 and
		// the text cannot grow past the set size.
		sampleText.resizeTextMaxSize = fontSize;
		ct.TargetText.text = string.Empty + txtCommentData;
		targetObj.SetActive(true);
		targetObj.GetComponent<Animator>().Play("ChatBalloonCommentEffect001");
	}

	private	void		talkWaitCtr()
	{
		// Example: talk 20 is step 28 with 1.0 s, so taps are ignored for one second; for the
		// 0-second entries the flag is set as soon as the coroutine resumes.
		isTapNext = false;
		StartCoroutine(waitAnimation(tutorialData[nowTutorialCnt].animePlayTime , () => {
			isTapNext = true;
		}));
	}

	private	void		playAnimation()
	{
		// Hides the dialogue and blocks taps, so only the timer scheduled below moves an action
		// step on.
		objTalkAll.SetActive(false);
		isTapNext = false;
		switch(nowTutorialCnt)
		{
			case 0:				
				// Step 0 picks the first ally as userUnit; the attack steps 5, 11 and 18 depend on
				// this assignment.
				userUnit = manager.allyUnit[0].GetComponent<NewShingunTutorialUnitCtr>();
				userUnit.transform.localPosition = new Vector3(-5 , 113 , 0);
				userUnit.transform.GetComponent<NewShingunTutorialUnitCtr>().ActionAnimator.Play("SC_job_PlayerJoinAnim");

				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 3:
				manager.playNewWave(1);
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 5:
				// The target is looked up by GameObject name; if no active object has that name,
				// Find returns null and this access throws.
				userUnit.trgEnemy
				= GameObject.Find("enemy_zako_test").gameObject;
				userUnit.AttackNormal();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 11:
				userUnit.trgEnemy = GameObject.Find("enemy_zako_test").gameObject;
				userUnit.AttackNormal();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 14:
				manager.playNewWave(2);
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 18:
				userUnit.trgEnemy = GameObject.Find("enemy_boss_test").gameObject;
				userUnit.AttackNormal();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 19:
				manager.enemyBossUnit.GetComponent<NewShingunTutorialEnemyCtr>().AttackNormal();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 22:
				manager.AllAllyUnitFrmIN();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 31:
				manager.SamkinAttackAnimeStart();
				StartCoroutine(watiAnimation(tutorialData[nowTutorialCnt].animePlayTime));
				break;
			case 39:
				// Final step: plays the win animation and clear sound, then after 4.5 s loads the
				// Webview scene with nextUrl; the step counter is not advanced again.
				animeWin.SetActive(true);
				manager.StopBGM();
				Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_QuestClearAnim"));
                StartCoroutine(
                    waitAnimation(4.5f,
                                  () => {
		                            // Leading slashes are trimmed, so the default
		                            // "/tutorial/index" becomes "tutorial/index" before
		                            // CreateConnectionUrl builds the address.
		                            WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl(nextUrl.TrimStart(new char[]{'/'})));
		                            Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
                                  }
                                 )
                );
				break;
		}
	}

	/// <summary>
	/// Delay for action steps: after waitTime seconds it advances to the next step, and every
	/// caller passes the step's animePlayTime.
	/// </summary>
	private	IEnumerator	watiAnimation(float waitTime = 10)
	{
		yield return new WaitForSeconds( waitTime );
		//チュートリアル回数カウントアップ
		tutorialCntUpAndNext();
	}

	//チュートリアル回数のカウントアップと最大数チェックを行う関数
	private	void		tutorialCntUpAndNext()
	{
		// Shared by both paths, the action timers and taps.
		nowTutorialCnt++;//チュートリアル回数カウントアップ
		// Once the counter reaches maxTutorialCnt nothing more is dispatched, and the screen keeps
		// its last state.
		if(nowTutorialCnt < maxTutorialCnt)
		{
			NextTutorial();	//次の動作を読み込む
		}
	}

	//プレイヤーがタップを行ったらここ
	public	void		tapWork()
	{
		// isTapNext is false during action steps and during a dialogue line's wait, so taps made
		// then are dropped.
		if(isTapNext)
		{
			// Both run before the counters rise, because they switch on the indices of the line
			// being closed.
			skillBtRecastAnime();
			focusReplaceReleaseWork();
			Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve ("SE_CS_tap_001") );
			// The line index rises only here, so action steps never consume serifuData entries.
			nowTalkCnt++;//会話カウントアップ
			isTapNext = false;
			tutorialCntUpAndNext();
		}
	}

	//ミカの台詞に合わせて必要なボタンを起動させる動作
	private	void		btActiveControll()
	{
		// Shows exactly one button from bts per step (bts[1] to bts[5] at steps 4, 10, 17, 29 and
		// 30, bts[0] otherwise), so bts needs at least six entries.
		switch(nowTutorialCnt)
		{
			//基本攻撃の説明
			case 4:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[1].SetActive(true);
				break;
			//武装ボタンの説明
			case 10:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[2].SetActive(true);
				break;
			//召喚石ボタンの説明
			case 17:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[3].SetActive(true);
				break;
			case 29:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[4].SetActive(true);
				break;
			case 30:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[5].SetActive(true);
				break;
			default:
				foreach(GameObject go in bts)
				{
					go.SetActive(false);
				}
				bts[0].SetActive(true);
				break;
		}
	}

	private	void		skillBtRecastAnime()
	{
		// Keyed by the step being left on a tap: leaving steps 4, 10 and 17 starts the recast
		// timer of skillBts 0, 1 and 2.
		switch(nowTutorialCnt)
		{
			//ブレジ武装のリキャスト始まり
			case 4:
				skillBts[0].GetComponent<NewShingunTutorialSkillBt>().StartTimer();
				break;
			//ランス武装のリキャスト始まり
			case 10:
				skillBts[1].GetComponent<NewShingunTutorialSkillBt>().StartTimer();
				break;
			//ウーシャ召喚のリキャスト始まり
			case 17:
				skillBts[2].GetComponent<NewShingunTutorialSkillBt>().StartTimer();
				break;
		}
	}

	private	void		focusReplaceReleaseWork()
	{
		switch(nowTalkCnt)
		{
			case 2:
				focusFrontReplaceRelease(0);
				break;
			case 7:
				focusFrontReplaceRelease(1);
				break;
			case 12:
				focusFrontReplaceRelease(2);
				break;
			case 19:
				focusFrontReplaceRelease(3);
				focusFrontReplaceRelease(4);
				break;
			case 20:
				break;
			case 21:
				focusFrontReplaceRelease(5);
				focusFrontReplaceRelease(6);
				break;
			case 22:
				break;

		}
	}

	private	void		skillBtTapSePlay()
	{
		// Plays the tap sound at steps 4, 10 and 17; steps 29, 30 and all others stay silent.
		switch(nowTutorialCnt)
		{
			case 29:
				break;
			case 30:
				break;
			case 4:
				Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001") );
				break;
			case 10:
				Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001") );
				break;
			case 17:
				Gemini.SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_tap_001") );
				break;
		}
	}

	/// <summary>
	/// Generic delay helper: waits time seconds of scaled game time, then runs action once.
	/// </summary>
	private IEnumerator waitAnimation(float time, System.Action action)
	{
        yield return new WaitForSeconds(time);
        action();
	}
}
