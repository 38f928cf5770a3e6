/*
 * Runs a scripted tutorial sequence. A UI gauge tweens its width toward nowGaugePt, two card
 * buttons show their icons, and a long timed cut-in and attack sequence plays. AnimeStart
 * schedules five member cut-ins on delayed coroutines and calls AnimeJobAttack at 10 s.
 * AnimeJobAttack runs AnimeJobAttack_oneMethod five times, three seconds apart, then
 * AnimeFinalAttack at 17 s. Each step reads nowAktJobCnt to index the allies and the name,
 * caption, icon and card arrays, and bumps it afterwards. The final attack removes the boss's
 * remaining fixHp, then resets allies and the gauge; every delay is a fixed wait from
 * waitAnimation, not an animation-end callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ShingunEnum;
using UnityEngine;
using UnityEngine.UI;




public class NewShingunTutorialSamkinAtkManger : MonoBehaviour {

    /// <summary>
    /// Divisor that turns points into a fraction of the full gauge width, so 50 points gives half
    /// of defaultGaugeSize.x.
    /// </summary>
    public const int GAUGE_MAX = 100;

	public NewShingunTutorialManager manager;

	/// <summary>
	/// Not clamped: gaugeRenew(150) would tween the bar to 1.5 times its default width.
	/// </summary>
	public float nowGaugePt;

	Animator gaugeAnimator;
    public GameObject gaugeContainer;
    public GameObject gauge;
    RectTransform gaugeMask;
    /// <summary>
    /// Full-size bar captured once in setupSamkinGauge; it is the reference width for GAUGE_MAX
    /// points.
    /// </summary>
    Vector2 defaultGaugeSize;

	// 全力解放まわり

	[Header("全力解放_メーターまわり")]
	// 全力解放まわり
	public GameObject[] diamonds;
	public GameObject iconsAll;
	public Sprite imgIconR;
	public Sprite imgIconL;
	public Sprite imgIconR_gender;
	public Sprite imgIconL_gender;
	public GameObject cardButtonA;
	public GameObject cardButtonIconA;
	public GameObject cardButtonGuardA;
	public GameObject cardAuraA;
	public GameObject cardButtonB;
	public GameObject cardButtonIconB;
	public GameObject cardButtonGuardB;
	public GameObject cardAuraB;

	[Header("全力解放_演出まわり")]
	public GameObject joinInContainer;
	public GameObject joinInBackground;
	public GameObject[] joinedMembers;
	public GameObject joinInReady;
	public GameObject joinInFilled;

	[Header("全力解放_序盤カットインの白フラ関連")]
	public GameObject transitContainer;
	public GameObject joinCompletedEnter;
	public GameObject joinCompletedTransit;
	public GameObject joinCompletedLeave;

	[Header("全力解放_カード全身カットインと兵種アクション")]
	public GameObject backgroundContainer;
	public GameObject cardAwakingContainer;
	public GameObject cardAwakingImage;
	public GameObject cardAwakingDescriptionContainer;
	public GameObject cardAwakingIcon;
	public GameObject cardAwakingEffectText;
	public GameObject cardAwakingNameText;
	public Texture2D[] busyouAllCards;
	public Sprite[] genderInfor;
	/// <summary>
	/// Index of the member whose attack step is running; values 0 to 2 take the damage branch and 3
	/// and up the recovery branch.
	/// </summary>
	public int nowAktJobCnt = 0;
	/// <summary>
	/// Indexed by nowAktJobCnt in the same order as skillCaptions, genderInfor and busyouAllCards;
	/// the first three captions match the damage action and the last two the recovery action.
	/// </summary>
	string[] busyouNames = {"[酒豪]修羅の鬼・前田慶次", "唯我独尊の独眼竜・伊達政宗", "[友情]紅蓮の嵐・真田幸村", "英傑たる姫・甲斐姫", "[乱舞]お騒がせくノ一・望月千代女"};
	string[] skillCaptions = {"敵全体ダメージ＆味方攻撃力上昇","敵全体ダメージ＆味方攻撃力上昇","敵全体ダメージ＆味方攻撃力上昇","味方全体回復＆敵防御力低下","味方全体回復＆敵防御力低下"};

	[Header("全力解放_武心共撃まわり")]
	public GameObject unisonAttackSplashContainer;
	public GameObject unisonAttackContainer;
	public GameObject unisonAttackText;
	public GameObject samkinAttackBigEffect;
	GameObject samkinAttackBigEffect_clone;
	/// <summary>
	/// One target per ally index in fixPosition, stacked 0.3 apart on y, so at most five allies can
	/// be moved.
	/// </summary>
	Vector3[] samkinAttackPosition = new Vector3[]{new Vector3(-0.5594907f,0.9f,59.83273f),new Vector3(-0.5594907f,0.6f,59.83273f),new Vector3(-0.5594907f,0.3f,59.83273f),new Vector3(-0.5594907f,0.0f,59.83273f),new Vector3(-0.5594907f,-0.3f,59.83273f)};



	void Start () {
		Init();
	}
	
	void Update () {
	}




	/// <summary>
	/// The animator must be fetched here before any gaugeAnimeRenew or AnimeStart call, and the
	/// gauge size must be captured before the first tween.
	/// </summary>
	void Init(){
		gaugeAnimator = gaugeContainer.transform.GetComponent<Animator>();
        setupSamkinGauge();
		BusyouIconSetting();
	}
    void setupSamkinGauge()
    {
        // Early returns leave gaugeMask null, which turns every later width update into a no-op.
        if (this.gauge == null) { return; }

        gaugeMask = this.gauge.GetComponent<RectTransform>();
        if (gaugeMask == null) { return; }

        defaultGaugeSize = gaugeMask.sizeDelta;
        updateSamkinGauge();
    }

    void updateSamkinGauge()
    {
        if (gaugeMask == null) { return; }

        // Example: nowGaugePt 30 with a default width of 400 gives 30 / 100 * 400 = 120; the
        // height is kept from the current size.
        var to = nowGaugePt / GAUGE_MAX * defaultGaugeSize.x;
        var from = gaugeMask.sizeDelta;
        var toSize = new Vector2(to, from.y);
        // The tween starts from the bar's current size, so repeated renewals continue from where
        // the bar is, and each frame iTween sends the interpolated Vector2 to stepSamkinGauge by
        // name.
        iTween.ValueTo(this.gameObject, new Hashtable() {
            { "from", from  },
            { "to"  , toSize},
            { "time", 0.5f  },
            { "onupdate", "stepSamkinGauge"},
        });
    }
    /// <summary>
    /// Receives the tween's value by message name, so it must keep the name given under "onupdate".
    /// </summary>
    void stepSamkinGauge(Vector2 size)
    {
        gaugeMask.sizeDelta = size;
    }

	/// <summary>
	/// Narrows the double to float, stores it and tweens the bar toward the new width.
	/// </summary>
	public void gaugeRenew(double setNowPt){
		nowGaugePt = (float)setNowPt;
        updateSamkinGauge();
	}
	
	/// <summary>
	/// A null ID is ignored; otherwise the state restarts on layer 0 from normalized time 0.
	/// </summary>
	public void gaugeAnimeRenew(string animeID){
		if(animeID == null){
			return;
		}else{
			gaugeAnimator.Play(animeID, 0, 0f);
		}
	}

	/// <summary>
	/// Shows or hides every diamond together; with no argument they are shown.
	/// </summary>
	public void DiamondDispCtr(bool isDisp = true){
		for (int i = 0; i < diamonds.Length; i++) {
			if (isDisp) {
				diamonds [i].SetActive (true);
			} else {
				diamonds [i].SetActive (false);
			}
		}
	}

	/// <summary>
	/// Button A gets the left sprites and button B the right ones; preserveAspect keeps each
	/// sprite's proportions inside the button.
	/// </summary>
	void BusyouIconSetting(){
		Image imgL = cardButtonA.GetComponent<Image> ();
		imgL.GetComponent<Image> ().sprite = imgIconL;
		imgL.preserveAspect = true;
		Image imgL_gender = NullSafeUtil.GetComponent<Image> (cardButtonIconA, true);
		imgL_gender.sprite = imgIconL_gender;

		Image imgR = cardButtonB.GetComponent<Image> ();
		imgR.GetComponent<Image> ().sprite = imgIconR;
		imgR.preserveAspect = true;
		Image imgR_gender = NullSafeUtil.GetComponent<Image> (cardButtonIconB, true);
		imgR_gender.sprite = imgIconR_gender;
	}
	/// <summary>
	/// Hides the whole icon group, then re-enables it 0.1 s later.
	/// </summary>
	public void BugRecovery_selectIcon(){
		iconsAll.SetActive (false);
		StartCoroutine (waitAnimation (0.1f, () => {
			iconsAll.SetActive (true);
		}));
	}

	/// <summary>
	/// Loops over joinedMembers.Length but also indexes manager.allyUnit, so the ally list needs at
	/// least as many entries.
	/// </summary>
	public void jobImgSetting(){


		for (int i = 0; i < joinedMembers.Length; i++) {
			GameObject currentPlayerLoad = manager.allyUnit [i].transform.GetComponent<NewShingunTutorialUnitCtr>().playerLoad.gameObject;

			// Maps slot to prefab number: 0→3, 1→2, 2→4, 3→1, 4→5.
			int jobNo = 0;
			if(i == 0){
				jobNo = 3;
			}else if(i == 1){
				jobNo = 2;
			}else if(i == 2){
				jobNo = 4;
			}else if(i == 3){
				jobNo = 1;
			}else if(i == 4){
				jobNo = 5;
			}

			// Example: slot 0 builds "SamkinAttackStartGeneralCutinAnim03_A/Canvas/" and then
			// looks up "job" and "job2" under it.
			string nameBase = "SamkinAttackStartGeneralCutinAnim0" + jobNo + "_A/Canvas/";
			GameObject job = joinedMembers[i].transform.FindChild (nameBase + "job").gameObject;
			GameObject job2 = joinedMembers[i].transform.FindChild (nameBase + "job2").gameObject;
			job.GetComponent<Image> ().sprite = currentPlayerLoad.GetComponent<FrameOrder>().Sol[9];
			job2.GetComponent<Image> ().sprite = currentPlayerLoad.GetComponent<FrameOrder>().Sol[10];
		}

	}


	/// <summary>
	/// All coroutines start now, so each delay counts from this call: members appear at 0.2, 1.0,
	/// 1.8, 2.6 and 3.4 s, the filled state at 5 s, the flash at 9.4 s, the transit at 9.8 s and
	/// the job attacks at 10 s.
	/// </summary>
	public void AnimeStart(){
		gaugeAnimator.Play ("SamkinAttackReadyGeneralSelectedAnim");
		Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackReadyGeneralSelectedAnim"));
		cardAuraA.SetActive (false);
		cardAuraB.SetActive (false);
		// Hides the gauge 0.6 s later, after the selected animation has started.
		StartCoroutine (waitAnimation (0.6f, () => {
			gaugeContainer.SetActive(false);
		}));

		joinInContainer.SetActive (true);
		Gemini.SoundManager.Instance.PlayPriorSE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartBackgroundAnim"));
		// Hides every member first so each one reappears on its own timer; indices 0 to 4 are
		// hard-coded, so five members are required.
		for (int i = 0; i < joinedMembers.Length; i++) {
			joinedMembers [i].SetActive (false);
		}

		StartCoroutine (waitAnimation (0.2f, () => {
			joinedMembers [0].SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartGeneralCutinAnim"));
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));
		}));
		StartCoroutine (waitAnimation (1.0f, () => {
			joinedMembers [1].SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartGeneralCutinAnim"));
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));
		}));
		StartCoroutine (waitAnimation (1.8f, () => {
			joinedMembers [2].SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartGeneralCutinAnim"));
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));
		}));
		StartCoroutine (waitAnimation (2.6f, () => {
			joinedMembers [3].SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartGeneralCutinAnim"));
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));
		}));
		StartCoroutine (waitAnimation (3.4f, () => {
			joinedMembers [4].SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartGeneralCutinAnim"));
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));
		}));


		joinInReady.SetActive (false);
		joinInFilled.SetActive (false);
		StartCoroutine (waitAnimation (5f, () => {
			joinInFilled.SetActive (true);
		}));
		StartCoroutine (waitAnimation (9.4f, () => {
			transitContainer.SetActive (true);
			joinCompletedEnter.SetActive (true);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarFlashAnim"));
		}));

		StartCoroutine (waitAnimation (9.8f, () => {
			joinCompletedTransit.SetActive (true);
		}));

		StartCoroutine(waitAnimation(10f, () =>{
			AnimeJobAttack();
		}));
	}
		

	/// <summary>
	/// Times count from this call: member steps at 0.1, 3, 6, 9 and 12 s, colours restored and BGM
	/// stopped at 15.5 s, and the final attack at 17 s.
	/// </summary>
	void AnimeJobAttack(){
		joinCompletedLeave.SetActive(true);
		StartCoroutine (waitAnimation (2f, () => {
			transitContainer.SetActive (false);
		}));

		joinInContainer.SetActive (false);
		backgroundContainer.SetActive (true);
		// With no index every ally is dimmed, and each step then highlights its own member.
		allyBlackDisp ();

		StartCoroutine(waitAnimation(0.1f, () =>{
			AnimeJobAttack_oneMethod();
		}));
		StartCoroutine(waitAnimation(3f, () =>{
			AnimeJobAttack_oneMethod();
		}));
		StartCoroutine(waitAnimation(6f, () =>{
			AnimeJobAttack_oneMethod();
		}));
		StartCoroutine(waitAnimation(9f, () =>{
			AnimeJobAttack_oneMethod();
		}));
		StartCoroutine(waitAnimation(12f, () =>{
			AnimeJobAttack_oneMethod();
		}));

		StartCoroutine(waitAnimation(15.5f, () =>{
			allyBlackDispRelease();
			manager.StopBGM();
		}));

		StartCoroutine(waitAnimation(17f, () =>{
			AnimeFinalAttack();
		}));
	}

	/// <summary>
	/// The step shows the member's name, caption and icon, the card cut-in at 0.75 s and the skill
	/// effect at 2 s, then advances the counter at 2.5 s.
	/// </summary>
	void AnimeJobAttack_oneMethod(){
		allyBlackDisp (nowAktJobCnt);

		NewShingunTutorialUnitCtr currentUnit = manager.allyUnit[nowAktJobCnt].GetComponent<NewShingunTutorialUnitCtr>();
		currentUnit.ActionAnimator.Play ("SC_job_SamkinAttack");
		Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackGeneralAttackStartAnim"));
		currentUnit.samkinAttackBackEffCtr (true);
		Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackStartAvatarAirAnim_001"));

        
		cardAwakingDescriptionContainer.SetActive (true);
		cardAwakingDescriptionContainer.GetComponent<Animator> ().Play ("SamkinAttackGeneralAttackSkillNameEffect",  0, 0.0f);
		cardAwakingIcon.GetComponent<Image> ().sprite = genderInfor [nowAktJobCnt];
		cardAwakingEffectText.GetComponent<Text> ().text = skillCaptions [nowAktJobCnt];
		cardAwakingNameText.GetComponent<Text> ().text = busyouNames [nowAktJobCnt];

		// This lambda reads nowAktJobCnt when it runs, which is still before that step's 2.5 s
		// increment, so it gets the same member.
		StartCoroutine(waitAnimation(0.75f, () =>{
			Texture2D busyouAllCard = busyouAllCards [nowAktJobCnt];
			// Builds a new sprite from the whole texture with a centred pivot each time.
			cardAwakingImage.GetComponent<Image> ().sprite = Sprite.Create (busyouAllCard, new Rect(0f,0f, busyouAllCard.width, busyouAllCard.height), new Vector2 (0.5f, 0.5f));
			cardAwakingContainer.SetActive(true);
			cardAwakingContainer.transform.FindChild ("SamkinAttackGeneralAttackCutinEffect").GetComponent<Animator> ().Play ("SamkinAttackGeneralAttackCutinEffect",  0, 0.0f);
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackGeneralAttackCutinEffect"));
		}));

		Action skillEffectAction = () =>{
			NewShingunTutorialEnemyCtr enemyCtrl = manager.enemyBossUnit.GetComponent<NewShingunTutorialEnemyCtr> ();

			// ダメージ計算
			int Damage = 0;
			
			// 演出処理
			enemyCtrl.PlaySkillEffect("001_001_003");
			// Example: maxHP 12345 gives floor(1234.5) = 1234, and three damage steps together
			// remove about 30% of maxHP.
			Damage = Mathf.FloorToInt((float)enemyCtrl.maxHP * 0.1f);
			
			// ダメージ表示
			enemyCtrl.DamageNum.text = string.Empty + Damage;
			// 削り処理
			enemyCtrl.fixHp -= Damage;
			enemyCtrl.PlayDamage(enemyCtrl);

			for(int i = 0; i < manager.allyUnit.Count; i++){
				manager.allyUnit[i].transform.GetComponent<NewShingunTutorialUnitCtr>().motionBuff();
			}
		};

		Action skillEffectAction2 = () =>
        {
			NewShingunTutorialEnemyCtr currentEnemy = manager.enemyBossUnit.GetComponent<NewShingunTutorialEnemyCtr>();
				// 演出処理
				currentEnemy.PlaySkillEffectDebuff();

			for(int i = 0; i < manager.allyUnit.Count; i++){
				manager.allyUnit[i].transform.GetComponent<NewShingunTutorialUnitCtr>().motionRecovery();
			}
		};

		// The branch is chosen now from the current index; neither action reads nowAktJobCnt
		// itself.
		if (nowAktJobCnt < 3) {
			StartCoroutine (waitAnimation (2f, skillEffectAction));
		} else {
			StartCoroutine (waitAnimation (2f, skillEffectAction2));
		}

		// The increment waits until after the 0.75 s read and must land before the next step
		// starts 3 s after this one.
		StartCoroutine(waitAnimation(2.5f, () =>{
			nowAktJobCnt ++;
		}));
	}

	/// <summary>
	/// -1 dims every ally to 0.6 grey; any other value leaves only that index at full white. Each
	/// ally needs a child at "Job/JobPosition/Job".
	/// </summary>
	void allyBlackDisp(int onlyActiveDispIndex = -1){
		for(int i = 0;i < manager.allyUnit.Count; i ++){
			GameObject job = manager.allyUnit[i].transform.FindChild ("Job/JobPosition/Job").gameObject;
			if (onlyActiveDispIndex != -1 && i == onlyActiveDispIndex) {
				job.GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
			} else {
				job.GetComponent<SpriteRenderer> ().color = new Color (0.6f, 0.6f, 0.6f, 1f);
			}
		}
	}
	/// <summary>
	/// Sets every ally's job sprite back to full white.
	/// </summary>
	void allyBlackDispRelease(){
		for(int i = 0;i < manager.allyUnit.Count; i ++){
			GameObject job = manager.allyUnit[i].transform.FindChild ("Job/JobPosition/Job").gameObject;
			job.GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
		}
	}

	/// <summary>
	/// Times count from this call: splash from 0 to 5 s, BGM at 2.5 s, member effect at 3 s, move
	/// into place at 3.5 s, unison effect at 4.2 s, finishing damage at 14.25 s and reset at 17 s.
	/// </summary>
	void AnimeFinalAttack(){
		unisonAttackSplashContainer.SetActive (true);
		StartCoroutine(waitAnimation(5f, () =>{
			unisonAttackSplashContainer.SetActive (false);
		}));

		StartCoroutine(waitAnimation(2.5f, () =>{
			Gemini.SoundManager.Instance.PlayBGM (Gemini.SoundMapper.Solve ("BGM_SC_SAMKIN_ATTACK"));
		}));


		Action playMemberEffect = () =>{
			// 演出
			for (int i = 0; i < manager.allyUnit.Count; i++) {
				manager.allyUnit [i].GetComponent<NewShingunTutorialUnitCtr> ().ActionAnimator.Play ("SamkinAttackAssignMemberEffect");
			}
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackAssignMemberEffect"));
		};
		StartCoroutine(waitAnimation(3f, playMemberEffect));


		Action fixPosition = () =>{
			float time = 0.5f;
			for (int i = 0; i < manager.allyUnit.Count; i++) {
				// Moves each ally over 0.5 s to the target position for its index.
				iTween.MoveTo(manager.allyUnit[i], samkinAttackPosition[i], time);
			}
		};
		StartCoroutine(waitAnimation(3.5f, fixPosition));


		Action samkinAttack = () =>{
			unisonAttackContainer.SetActive (true);
			unisonAttackText.GetComponent<Text>().text = "紅皇流星撃";
			samkinAttackEffectPlay();
			Gemini.SoundManager.Instance.PlaySE (Gemini.SoundMapper.Solve ("SE_CS_SamkinAttackEffect_XXL_001"));
		};
		StartCoroutine (waitAnimation (4.2f, samkinAttack));

		Action damageTextAction = () =>{
            NewShingunTutorialEnemyCtr enemyCtrl = manager.enemyBossUnit.GetComponent<NewShingunTutorialEnemyCtr> ();

			// ダメージ計算
			int Damage = enemyCtrl.fixHp;

			// 演出処理
			enemyCtrl.PlaySkillEffect("001_001_003");
			
			// ダメージ表示
			enemyCtrl.DamageNum.text = "99999";
			// 削り処理
			enemyCtrl.fixHp -= Damage;
			enemyCtrl.PlayDamage(enemyCtrl);


			// Destroys the clone made at 4.2 s by samkinAttackEffectPlay, so it depends on that
			// action having run first.
			Destroy(samkinAttackBigEffect_clone.gameObject);
		};
		StartCoroutine(waitAnimation(14.25f, damageTextAction));


		Action backToStartPosition = () =>{
			for (int i = 0; i < manager.allyUnit.Count; i++) {

				// Every ally gets the same local position.
				manager.allyUnit[i].transform.localPosition = new Vector3(-5f,113f,0f);

				NewShingunTutorialUnitCtr currentPlayer = manager.allyUnit[i].transform.GetComponent<NewShingunTutorialUnitCtr>();

				currentPlayer.samkinAttackBackEffCtr (false);

				// The gauge is refreshed from the first ally's power as it stands after
				// FirstStatusSet.
				currentPlayer.power = 0;
				currentPlayer.FirstStatusSet();
				if(i == 0){
					gaugeContainer.SetActive(true);
					gaugeAnimator.Play("SamkinAttackGaugeAnim");
					gaugeRenew(currentPlayer.power);

					cardAuraA.SetActive (false);
					cardAuraB.SetActive (false);
				}

			}

			Gemini.SoundManager.Instance.PlayBGM (Gemini.SoundMapper.Solve ("BGM_SC_BATTLE_MAP_1"));

			// Fades the background out, then disables its container one second later.
			Animator back2ResultAnimator = backgroundContainer.transform.FindChild ("SamkinAttackBackgroundAnim").GetComponent<Animator> ();
			back2ResultAnimator.Play ("SamkinAttackBackgroundAnimFadeOut");
			float time = 1f;
			StartCoroutine(waitAnimation(time, () =>{
				backgroundContainer.SetActive(false);
			}));
		};
		StartCoroutine(waitAnimation(17f, backToStartPosition));
	}
		


	/// <summary>
	/// worldPositionStays false makes the local position relative to unisonAttackContainer; the
	/// field keeps only the latest clone.
	/// </summary>
	void samkinAttackEffectPlay()
    {
		samkinAttackBigEffect_clone = Instantiate(samkinAttackBigEffect).gameObject;
		samkinAttackBigEffect_clone.transform.SetParent (unisonAttackContainer.transform, false);
		samkinAttackBigEffect_clone.transform.localPosition = new Vector3(160f,140f,0f);
    }
    /// <summary>
    /// Runs the action once after the delay; WaitForSeconds uses scaled time, and the coroutine
    /// stops if this object is disabled.
    /// </summary>
    IEnumerator waitAnimation(float time, Action action)
    {
        yield return new WaitForSeconds(time);
        action();
    }
}
