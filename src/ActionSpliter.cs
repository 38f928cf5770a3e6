/*
 * Drives one battle fighter's on-screen state and action playback from shared JSON data. Each
 * frame, Update calls refreshData. If a delta is pending, the fighter whose object name matches
 * the delta's uid consumes jsonHolder.DeltaData: addDelta hands it to every fighter on both sides,
 * so that MyPlayList can flag who was hit, debuffed, buffed or recovered. deltaAnalyze then plays
 * up to three combo cut-ins and starts actionExe once they have run. actionExe branches on
 * action_type into attack, skill, art or siege playback, and EndFirstAction and PlaySelect play
 * the flagged reactions. MainClass.IsAnimation is the shared gate: actionExe raises it, MyState is
 * skipped while it is set, and deadOrAlive clears it through afterCare.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;  // For Observable
using UnityEngine.UI;
using Boomlagoon.JSON;
using DG.Tweening;
using Gemini;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// One instance sits on each fighter object, and that object's name is the fighter's uid. The uid
/// is how deltas, vanguard entries, attack targets and effect players are matched to this instance.
/// </summary>
public class ActionSpliter : MonoBehaviour {
	#region new_action_params
	/// <summary>
	/// Both AttackInfo and EfList are replaced with fresh instances in init, so any values assigned
	/// in the Inspector do not survive Start.
	/// </summary>
	public AttackParam AttackInfo;  // 攻撃の発生
	/// <summary>
	/// Holds the per-delta reaction flags: MyPlayList sets them and PlaySelect consumes them one at
	/// a time.
	/// </summary>
	public EffectList EfList;    // 発生するエフェクトのリスト
	#endregion

	#region from_script
	public GameObject Manager;
	#endregion
	public GameObject Status;
	protected Animator MyAnimation;
	/// <summary>
	/// Assigned by the consuming instance in addDelta. actionExe, the analyze methods, popupMessage
	/// and playArtScreen all read their fields from it.
	/// </summary>
	protected JSONObject currentContext;    // JSONData
	protected JSONObject currentDelta;
	/// <summary>
	/// The JSON holder.
	/// </summary>
	protected JsonHolder jsonHolder;

	/// <summary>
	/// My the UID. game object name.
	/// </summary>
	protected string myUID;

	protected Main MainClass;

	protected UIBtnObjects uiObjects;

	/// <summary>
	/// Starts at -1, which differs from any real HP or SP, so the first MyState call always writes
	/// the labels.
	/// </summary>
	protected int myHP=-1;
    protected int maxHP;
	protected int mySP=-1;

	/// <summary>
	/// Expected to be "lhs" or "rhs" and set from outside through AttackSide. While it is null,
	/// MyState does nothing and deadOrAlive finds no HP, so it plays knock_out.
	/// </summary>
	protected string attackSide;

	/// <summary>
	/// Built lazily by ActionSpliterSet in the same order as MainClass.LhsUserList and RhsUserList;
	/// addDelta indexes it with those lists' counts.
	/// </summary>
	protected List<ActionSpliter> lhsActionSpliter;
	protected List<ActionSpliter> rhsActionSpliter;

	protected CutinReceiver cutinR;
	
	#region attack and death 
	/// <summary>
	/// Cached so the name label is rewritten only when the vanguard entry's name changes.
	/// </summary>
	private string playerName = string.Empty;
	protected bool isDead;
	#endregion

    #region siege_action
    protected GameObject castlePac;
	protected CastleActionSpliter _CastleActionSpliter; // castle spliter
	#endregion

    /// <summary>
    /// The position. 左右0列1行目で0、左側0列2行目で1.. あるいは右1列2行目で1…
    /// 列はGameManagerのスクリプトでセット。
    /// </summary>
    protected int position;

    /// <summary>
    /// The damage score.
    /// </summary>
    protected GameObject damageScore;
	#region animation
	protected Animator damageAnimation;
	#endregion
	protected AttackEffectPlayer effectPlayer;
	#region skill
	/// <summary>
	/// The art name animation swing from screen left to right
	/// </summary>
	protected Animator artNameAnimation;
	/// <summary>
	/// The art screen flush
	/// </summary>
	protected Animator artScreen;
	/// <summary>
	/// The art name display object on art screen
	/// </summary>
	protected Text artNameText;
	#endregion
	#region hpbar
	GameObject hpBar;
	#endregion
	private ActionSpliter[] lhsSpliter;
	private ActionSpliter[] rhsSpliter;
	private string message;
	private GameObject comboCutin;
	/// <summary>
	/// Damage from the attacked_user_list entry whose uid matched this fighter; PlaySelect writes
	/// it into the damage label.
	/// </summary>
	private int attackDamage;
	/// <summary>
	/// Digit sprites loaded in Awake; cutinImagePathSend indexes the array directly by a parsed
	/// digit from 0 to 9.
	/// </summary>
	private Sprite[] combo_counts;
	protected CastleActionSpliter castleAction;
	/// <summary>
	/// Overwritten with every entry's uid while MyPlayList walks attacked_user_list, so it ends as
	/// the last listed uid whether or not that entry matches this fighter.
	/// </summary>
	public string AttackTarget;
	/// <summary>
	/// Captured at the end of init; attack movement later returns the fighter to this world
	/// position.
	/// </summary>
	private Vector3 DefaultPosition;
	/// <summary>
	/// Hawkeye through Hatsume4 must all be assigned, because DisactiveAllEffect deactivates each
	/// of them unconditionally.
	/// </summary>
	public GameObject Hawkeye;
	public GameObject Mustang;
	public GameObject Hatsume1;
	public GameObject Hatsume2;
	public GameObject Hatsume3;
	public GameObject Hatsume4;
	public GameObject Alphonse;
	#region setter_getter
	public JSONObject CurrentContext{
		get{return currentContext;}
		set{currentContext=value;}
	}

	public JSONObject CurrentDelta{
		get{return currentDelta;}
		set{currentDelta=value;}
	}

	public string AttackSide{
		get{return attackSide;}
		set{attackSide=value;}
	}

    public int Position
    {
        get { return position; }
        set { position = value; }
    }
    #endregion


    #region mono_behaviour_started
    /// <summary>
    /// Runs in order: init finds the scene objects, initOptional finds the HP bar, MyState needs
    /// both of them, and deadOrAlive picks the idle or knock_out pose. Awake has already loaded
    /// combo_counts by this point.
    /// </summary>
    void Start(){
		   myUID=gameObject.name.ToString ();  // name of UID, so you donn't need to generate name changer for new onitaiandesu
		init ();// 初期化
		initOptional ();
        MyState();
        deadOrAlive();
	}

    /// <summary>
    /// Repeats the tail of Start. Because deadOrAlive ends in afterCare, this also clears
    /// MainClass.IsAnimation.
    /// </summary>
    public void ForceDataRefresh() {
        MyState();
        deadOrAlive();
    }
	#region shortcut_from_start
	/// <summary>
	/// Inits the attack conditon and connected method. these are static member which initialized again and again
	/// </summary>
	protected void init(){
		// GameObject.Find returns null when no active object has the given name, so each name
		// looked up in init must exist in the scene, or the chained GetComponent calls fail.
		Manager = GameObject.Find ("GameManager").gameObject;
		jsonHolder=GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();
		// new action params
		AttackInfo = new AttackParam ();
		EfList = new EffectList ();
		//get main script
		MainClass=GameObject.Find("GameManager").GetComponent<Main>();
		//UI
		uiObjects=GameObject.Find ("UI_root_Canvas").GetComponent<UIBtnObjects>();
		MyAnimation=this.GetComponent<Animator>();
		cutinR=GameObject.Find("cutin_wrapper").GetComponent<CutinReceiver>();
		// This is for castle action pack.
		castlePac = MainClass.CastlePac;
		// Two castle spliter references are kept: _CastleActionSpliter comes from Main and is used
		// by endSiegeAttack, while castleAction is found by name and gates siege playback in
		// actionExe.
		_CastleActionSpliter = MainClass.CsSpliter;

		#region for_skill
		comboCutin=GameObject.Find("combo_cutin_wrapper");
		artNameAnimation=GameObject.Find("art_name_on_screen").GetComponent<Animator>();
		artScreen=GameObject.Find("art_screen_wrapper").GetComponent<Animator>();
		artNameText=GameObject.Find("art_name_on_screen_text").GetComponent<Text>();
		#endregion
		castleAction=GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>();
		// Recorded after the scene lookups, so it is the position the fighter holds at Start.
		DefaultPosition = transform.position;
		
	}
	/// <summary>
	/// Inits the optional. 優先度を付けるなら、こっちのメソッドは共通でやらない
	/// </summary>
	protected void initOptional(){

		// Requires the child path HP/HPbarPosition/hp_bar; MyState scales this object's x to show
		// remaining HP.
		hpBar=gameObject.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").gameObject;
	}
	#endregion
	#endregion

	#region mono_behaviour_update_methods
	
	/// <summary>
	/// Update this instance.  ターンが進んだ時
	/// </summary>
	void Update(){
        // The object named back_obj shares this component but never refreshes.
        if (myUID == "back_obj") {
            return;
        }
		refreshData();
	}
	
	/// <summary>
	/// Refreshs the data.  ゲッターで取得する機能
	/// </summary>
	protected void refreshData(){
        // Only the consuming instance clears DeltaData, so every fighter runs deltaAnalyze this
        // frame, and the non-matching ones return early.
        if(myUID == null) myUID = this.name.ToString();   // 差分とゲッターの双方で取得する
		//まずは、json_holderからのデータリフレッシュ
        if (jsonHolder.DeltaData != null)
        {
			deltaAnalyze();// 差分を更新
		}
		// ゲッターはアニメーションの再生中とかに止めなければならない。
        if (!MainClass.IsAnimation)
        {
            // The vanguard refresh needs a side; while MainClass.IsAnimation is true it is
            // skipped, so labels stay as they were during playback.
            if (attackSide == null) return;
            MyState();
        }
	}
	#region init_safe_functions  for init as Injector basic pattern
	/// <summary>
	/// My the state.  mystate はRefreshDataからしか起動しないようにべし。
	/// 死んだりするのは、UpdateMyStateObservableの方がいいかも知れぬ
	/// </summary>
	public virtual void MyState(){
        if (myUID == "back_obj") {
            return;
        }
        // Each value below stays 0 or empty if no vanguard entry on this side has a uid equal to
        // the object name.
        if (attackSide == null || myUID == null) return;
		string playerNameCurrent = string.Empty;
        int maxHpCurrent = 0;
        int hpCurrent = 0;
		int myspCurrent=0;
        if (attackSide == "lhs") { //HP更新を、差分とげtっさく両方で
            // Linear search of this side's vanguard list by uid string; the first match wins.
            for (int i = MainClass.LhsVangurd.Count, c = 0; c < i; c++) {
                var uid = MainClass.LhsVangurd[c].Uid;
                if (uid.ToString() == myUID) {
                    playerNameCurrent = MainClass.LhsVangurd[c].Name;
                    maxHpCurrent = MainClass.LhsVangurd[c].HpMax;
                    hpCurrent = MainClass.LhsVangurd[c].Hp;
					myspCurrent=MainClass.LhsVangurd[c].GvgSP;
                    break;
                }
            }
        }
        else if (attackSide == "rhs") {
            for (int i = MainClass.RhsVangurd.Count, c = 0; c < i; c++) {
                var uid = MainClass.RhsVangurd[c].Uid;
                if (uid.ToString() == myUID) {
                    playerNameCurrent = MainClass.RhsVangurd[c].Name;
                    maxHpCurrent = MainClass.RhsVangurd[c].HpMax;
                    hpCurrent = MainClass.RhsVangurd[c].Hp;
					myspCurrent=MainClass.RhsVangurd[c].GvgSP;
                    break;
                }
            }
        }
        if (playerName != playerNameCurrent) {
            playerName = playerNameCurrent;
            Status.transform.FindChild("PName").GetComponent<Text>().text = playerName;
            // The local player's own fighter gets a yellow name (RGB 251, 224, 0 scaled to 0–1);
            // every other fighter gets white.
            if (MainClass.PlayerID.ToString() == myUID) {
                Status.transform.FindChild("PName").GetComponent<Text>().color = new Color(251f / 255f, 224f / 255f, 0f / 255f, 1);
            }
            else {
                Status.transform.FindChild("PName").GetComponent<Text>().color = Color.white;
            }
        }
        // Rewrites HP while maxHP is still 0 or when HP or max HP changed. Example: 750 of 1000
        // gives a label like "750" and an x scale of 0.75. An HP of 1200 with a max of 1000 is
        // capped at scale 1.
        if (maxHP == 0 || myHP != hpCurrent || maxHP != maxHpCurrent) {
            maxHP = maxHpCurrent;
            //HP
            myHP = hpCurrent;
            var myHPdiff = (float)myHP / (float)maxHP;
			if(myHPdiff>1f)myHPdiff=1f;
            // "N0" formats with group separators and no decimals, for example 12345 as 12,345 in a
            // comma-grouping culture.
            Status.transform.FindChild("StatusHp").GetComponent<Text>().text = myHP.ToString("N0");
            hpBar.transform.localScale = new Vector3(myHPdiff, 1f, 0f);
        }
		if(mySP!=myspCurrent){
			mySP=myspCurrent;
			Status.transform.FindChild("StatusSp").GetComponent<Text>().text =  mySP.ToString();
		}
        // Called on every MyState pass, even when nothing changed.
        uiObjects.SetMaxHP();
	}

	/// <summary>
	/// Damages the object set.  from action spliter
	/// </summary>
	public void DamageObjectSet(){
        // Picks the damage label by side and position, for example lhs at position 2 uses
        // l_side_damage_2. PlaySelect relies on damageScore and damageAnimation being set here
        // first.
        if (attackSide == "lhs") {
            damageScore = GameObject.Find("l_side_damage_" + position.ToString());
            damageAnimation = damageScore.GetComponent<Animator>();
		}else if(attackSide=="rhs"){
            damageScore = GameObject.Find("r_side_damage_" + position.ToString());
            damageAnimation = damageScore.GetComponent<Animator>();
		}

	}
    /// <summary>
    /// 他のスクリプトをセットするために限界まで簡略化。
    /// </summary>
    public void ActionSpliterSet() {
        Debug.Log(MainClass);
        // Collects the ActionSpliter of each user object in list order; objects without the
        // component add null entries.
        var lhs = MainClass.LhsUserList;
        var rhs = MainClass.RhsUserList;
        lhsActionSpliter = new List<ActionSpliter>();
        rhsActionSpliter = new List<ActionSpliter>();
        for (int c = 0; c < lhs.Count; c++) {
            lhsActionSpliter.Add(lhs[c].GetComponent<ActionSpliter>());
        }
        for (int c = 0; c < rhs.Count; c++) {
            rhsActionSpliter.Add(rhs[c].GetComponent<ActionSpliter>());
        }
            
    }

    /// <summary>
    /// Plays the flagged reaction on every fighter except this one, on both sides.
    /// </summary>
    public void EndFirstAction()
    {
        Debug.Log("skill_out");
        if (lhsActionSpliter == null || rhsActionSpliter == null) { ActionSpliterSet(); }
        // ToObservable over a list emits each item synchronously and then completes, so the
        // grey-out overlay is hidden after each side has been walked.
        lhsActionSpliter
            .ToObservable()
                .Where(item => item.name != myUID)
                .Subscribe(
                    item => { item.PlaySelect(); },
                    () => {
                        if (uiObjects.GreyOutObject) {
                            uiObjects.GreyOutObject.SetActive(false);
                        }
                    });
        rhsActionSpliter
            .ToObservable()
                .Where(item => item.name != myUID)
                .Subscribe(
                    item => { item.PlaySelect(); },
                    () => {
                        if (uiObjects.GreyOutObject) {
                            uiObjects.GreyOutObject.SetActive(false);
                        }
                    });
    }
	#region attack_show
	/// <summary>
	/// Refreshes HP and pose first, then plays at most one reaction, in priority order: attacked,
	/// debuffed, buffed, recovered.
	/// </summary>
	public void PlaySelect(){
        ForceDataRefresh();
		if (EfList.IsAttacked) {
            Debug.Log("attack_play");
			MyAnimation.Play("knock_back");
            Debug.Log(damageAnimation);
			damageAnimation.Play("damage_jump");
            damageScore.transform.FindChild("damage_score").GetComponent<UnityEngine.UI.Text>().text=attackDamage.ToString();
            // Only the played flag is cleared. A fighter that was both attacked and buffed shows
            // the hit, and its buff flag stays set until MyPlayList's next AllReset.
            EfList.IsAttacked = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_02"));
		} 
		else if (EfList.IsDebuffed) {
            Debug.Log("debuff_play");
			MyAnimation.Play("status_down");
			EfList.IsDebuffed = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_04"));
		}
		else if (EfList.IsBuffed) {
            Debug.Log("buff_play");
			MyAnimation.Play("status_up");
			EfList.IsBuffed = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_03"));
		}
		else if (EfList.IsRecovered) {
            Debug.Log("recover_play");
			MyAnimation.Play("healing");
			EfList.IsRecovered = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_01"));
		}
		else{
			// With no flag set, the pose is reapplied from current HP; deadOrAlive also clears
			// MainClass.IsAnimation.
			deadOrAlive();
		}
	}
	#endregion
	#region delta_analyze
	/// <summary>
	/// Consumes the pending delta when this fighter is its actor. It hands the delta to every
	/// fighter, plays the cut-in slides, then starts actionExe after their duration.
	/// </summary>
	protected void deltaAnalyze(){
        myUID = gameObject.name.ToString();
		int cutinCount;
		// Fetched before the null check, so comboCutin must exist even on frames with no delta.
		Animator CutinAnimation=comboCutin.GetComponent<Animator>();
        if (jsonHolder.DeltaData == null) { return; }
        // An action_type of "15" returns without clearing DeltaData, so this script leaves that
        // delta in place.
        if (jsonHolder.DeltaData.GetString("action_type") == "15"){
        	//これはpisの武者モードなので、専用スクリプトへ送る
        	return;
        }
        if (myUID != jsonHolder.DeltaData.GetString("uid").ToString()) { return; }
        // addDelta must run before DeltaData is cleared, because it copies that same reference
        // into every fighter's CurrentDelta.
        addDelta();
		jsonHolder.DeltaData=null;
		JSONArray temp=CurrentDelta.GetArray("cutin_chain");
		if(temp==null){
			cutinCount=0;
		}else{
			cutinCount=temp.Length;
		} 
		float cutinPlayTime;
		// The cut-in count chooses slots and the wait: one entry uses top and 1.05 s, two use top
		// and middle and 1.2 s, three use all slots and 1.35 s. An empty chain or four or more
		// entries plays nothing and waits 0 s.
		switch (cutinCount) {
		case 0:
			cutinPlayTime=0f;
			break;
		case 1:
			cutinImagePathSend(temp[0].Obj.GetString("skill_cutin"),"top",temp[0].Obj.GetString("name"),temp[0].Obj.GetString("combo_count"));
			cutinPlayTime=1.05f;
			CutinAnimation.Play("cutin_slide_1");
			break;
		case 2:
			cutinImagePathSend(temp[0].Obj.GetString("skill_cutin"),"top",temp[0].Obj.GetString("name"),temp[0].Obj.GetString("combo_count"));
			cutinImagePathSend(temp[1].Obj.GetString("skill_cutin"),"middle",temp[1].Obj.GetString("name"),temp[1].Obj.GetString("combo_count"));
			cutinPlayTime=1.2f;
			CutinAnimation.Play("cutin_slide_2");
			break;
		case 3:
			cutinImagePathSend(temp[0].Obj.GetString("skill_cutin"),"top",temp[0].Obj.GetString("name"),temp[0].Obj.GetString("combo_count"));
			cutinImagePathSend(temp[1].Obj.GetString("skill_cutin"),"middle",temp[1].Obj.GetString("name"),temp[1].Obj.GetString("combo_count"));
			cutinImagePathSend(temp[2].Obj.GetString("skill_cutin"),"bottom",temp[2].Obj.GetString("name"),temp[2].Obj.GetString("combo_count"));
			cutinPlayTime=1.35f;
			CutinAnimation.Play("cutin_slide_3");
			break;
		default:
			cutinPlayTime=0f;
			break;
		}
		StartCoroutine(actionExe(cutinPlayTime));
	}

    #region atachment_method
    /// <summary>
    /// Fills one cut-in slot (top, middle or bottom): it sets the user name, shows combo_count as
    /// digit sprites, and passes the digits of img_path to jsonHolder.GetComboCutin.
    /// </summary>
    protected virtual void cutinImagePathSend(string img_path,string cutin_position,string name,string combo_count) {
		string number_string = string.Empty;
		int combo_length=combo_count.Length;

		var combo_number = 0;
        //find combo_num object
        string partern="[0-9]";
        GameObject ComboCutin = GameObject.Find("combo_cutin_" + cutin_position);
        // Every digit in the image path is concatenated in order; for example "cutin/a12_b3"
        // yields number_string "123".
        MatchCollection imagePattern=Regex.Matches(img_path,partern);
        ComboCutin.transform.FindChild("combo_user_name").GetComponent<Text>().text=name;
        // If the path contains no digit, only the user name is set. The digit sprites and
        // GetComboCutin are left untouched.
        if(imagePattern.Count > 0){
            for(int i=0;i<imagePattern.Count;i++){
            	number_string += imagePattern[i].Value;
            }
            // Digits are right-aligned into four slots, from combo_num_th down to combo_num_one,
            // and unused higher slots get alpha 0. Example: "27" hides th and hu, shows 2 in ten
            // and 7 in one. Lengths above 4 change no slot.
            switch (combo_length) {
                case 1:
                    ComboCutin.transform
                        .FindChild("combo_num_th").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                	// Each character is parsed on its own, so a non-digit throws FormatException,
                	// and a digit beyond combo_counts' length throws IndexOutOfRangeException.
                	combo_number=int.Parse(combo_count[0].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    break;
                case 2:
                    ComboCutin.transform
                        .FindChild("combo_num_th").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                	combo_number=int.Parse(combo_count[0].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                	combo_number=int.Parse(combo_count[1].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    break;
                case 3:
                    ComboCutin.transform
                        .FindChild("combo_num_th").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,0);
                	combo_number=int.Parse(combo_count[0].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                	combo_number=int.Parse(combo_count[1].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                	combo_number=int.Parse(combo_count[2].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    break;
                case 4:
                	combo_number=int.Parse(combo_count[0].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_th").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_th").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    combo_number=int.Parse(combo_count[1].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_hu").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    combo_number=int.Parse(combo_count[2].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_ten").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
             		combo_number=int.Parse(combo_count[3].ToString());
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .color=new Color(255,255,255,1);
                    ComboCutin.transform
                        .FindChild("combo_num_one").GetComponent<SpriteRenderer>()
                        .sprite=this.combo_counts[combo_number];
                    break;
            }
            jsonHolder.GetComboCutin(ComboCutin,number_string);
        }
    }
    #endregion
    /// <summary>
    /// Runs after the cut-in wait and dispatches on the delta's action_type string.
    /// </summary>
    protected virtual IEnumerator actionExe(float time) {
        // Raised first so that refreshData stops MyState while the action plays.
        MainClass.IsAnimation = true;
        yield return new WaitForSeconds(time);
        // Looked up by this fighter's own name the first time it is needed, then cached.
        if (effectPlayer == null) { effectPlayer = GameObject.Find(myUID).GetComponent<AttackEffectPlayer>(); }

        Debug.Log ("attack target:" + AttackTarget);

        Debug.Log ("special_charactor_effect:"+currentDelta.GetString("special_charactor_effect"));
        // special_charactor_effect "1" gives 1, "2" gives 2, and anything else, including a
        // missing key, gives 0. The attack and siege methods branch on this value.
        int attacktype = 0;
        if (currentDelta.GetString("special_charactor_effect") == "1") {
            attacktype = 1;
        }
        else if (currentDelta.GetString("special_charactor_effect") == "2") {
            attacktype = 2;
        }
		#region action_type_parsed
        // attack_effect picks the effect name; a value outside "1" to "3" leaves ef_val as it was.
        if (currentDelta.GetString("action_type")=="1") {
			if(currentDelta.GetString("attack_effect")=="1"){
				Debug.Log(gameObject.name);
				effectPlayer.ef_val="slash";
			}else if(currentDelta.GetString("attack_effect")=="2"){
				effectPlayer.ef_val="blow";
			}else if(currentDelta.GetString("attack_effect")=="3"){
				effectPlayer.ef_val="arrow";
			}
			StartCoroutine(analyzeAttackDelta(attacktype));
        }	
        else if (currentDelta.GetString("action_type")=="3") {
            EndFirstAction();
            PlaySelect();
        }
        else if (currentDelta.GetString("action_type") == "4") {
			analyzeArtEffectDelta();
        }
        else if (currentDelta.GetString("action_type") == "5") {
			if(currentDelta.GetString("attack_effect")=="1"){
				Debug.Log(gameObject.name);
				effectPlayer.ef_val="slash";
			}else if(currentDelta.GetString("attack_effect")=="2"){
				effectPlayer.ef_val="blow";
			}else if(currentDelta.GetString("attack_effect")=="3"){
				effectPlayer.ef_val="arrow";
			}else if(currentDelta.GetString("attack_effect")=="0"){
				effectPlayer.ef_val="none";
			}
            analyzeSkillDelta();
        }
        else if (currentDelta.GetString("action_type") == "6") {
            analyzeArtReadyDelta();
            // Types "6" and "11" without an active castle box, plus any unknown type, clear the
            // animation gate here. The other branches leave it set.
            MainClass.IsAnimation = false;
        }
        else if (currentDelta.GetString("action_type") == "11") {
            // need siege mode checking
            if (castleAction.CastleBox.activeSelf == false) {
                MainClass.IsAnimation = false;
            }
            else {
                Debug.Log("go_siege");
                if (currentDelta.GetString("attack_effect") == "1") {
                    Debug.Log(gameObject.name);
                    effectPlayer.ef_val = "slash";
                }
                else if (currentDelta.GetString("attack_effect") == "2") {
                    effectPlayer.ef_val = "blow";
                }
                else if (currentDelta.GetString("attack_effect") == "3") {
                    effectPlayer.ef_val = "arrow";
                }
                analyzeSiegeAttackDelta(attacktype);
            }
        }
        else if (currentDelta.GetString("action_type") == "13") {
            EndFirstAction();
            PlaySelect();
        }
        else {
            MainClass.IsAnimation = false;
        } 
		#endregion
    }
    #region add delta init after breaked
    /// <summary>
    /// Gives the current delta to every fighter on both sides, including this one, and has each
    /// compute its own reaction flags.
    /// </summary>
    protected virtual void addDelta() {
        var lhs = MainClass.LhsUserList;
        var rhs = MainClass.RhsUserList;
        Debug.Log(jsonHolder.DeltaData);
        if (lhsActionSpliter == null || rhsActionSpliter == null) { ActionSpliterSet(); }
        // Loops over the user lists' counts but indexes the cached spliter lists, so both must
        // hold the same number of entries.
        for (int c = 0; c < lhs.Count; c++) {
            var AnimTarget = lhsActionSpliter[c];
            AnimTarget.CurrentDelta = jsonHolder.DeltaData;
            AnimTarget.MyPlayList();
        }
        for (int c = 0; c < rhs.Count; c++) {
            var AnimTarget = rhsActionSpliter[c];// for json update 
            AnimTarget.CurrentDelta = jsonHolder.DeltaData;
            AnimTarget.MyPlayList();
        }
    }
    #endregion
    #region mylist
	/// <summary>
	/// Recomputes this fighter's reaction flags from CurrentDelta. It scans the attacked, debuff,
	/// buff and recovered user lists for its uid; a missing list leaves that flag cleared.
	/// </summary>
	public void MyPlayList(){
        if (myUID == null) myUID = this.name.ToString();   // 差分とゲッターの双方で取得する
		// Clears the flags from the previous delta first, so flags from an earlier action cannot
		// leak into this one.
		EfList.AllReset();
		//delta attack check
		if (currentDelta.GetObject("attacked_user_list") == null) { //no playlist
		} else {//attacked list start
			var atkuser=Main.AffectListGenerate(currentDelta.GetObject("attacked_user_list"));
			for(int i=0,c=atkuser.Count;i<c;i++){
				string atkuid;
				// An attacked uid may arrive as a string or a number; a number such as 1024
				// becomes "1024" through double.ToString.
				if(atkuser[i].GetString("uid")==null){
					double tempnum=(double)atkuser[i].GetNumber("uid");
					atkuid=tempnum.ToString();
				}else{
					atkuid=atkuser[i].GetString("uid");
				}
                AttackTarget = atkuid;
                Debug.Log(atkuid);
				if(atkuid.ToString()==myUID){
					Debug.Log("attk!:"+myUID);
					// The damage number is truncated to an int, for example 99.9 becomes 99.
					attackDamage=(int)(atkuser[i].GetNumber("damage"));
					EfList.IsAttacked=true;
					EfList.IsKill=atkuser[i].GetBoolean("is_kill");
				}
			}
		}//attacked list over	
		//debuff check
		if (currentDelta.GetObject("debuff_user_list") == null) { //no playlist
		} else {
			var dbfuser=Main.AffectListGenerate(currentDelta.GetObject("debuff_user_list"));
			for(int i=0,c=dbfuser.Count;i<c;i++){
				// Debuff uids are read only as numbers, and the buff list below is read the same
				// way.
				var dbfuid=dbfuser[i].GetNumber("uid");
				if(dbfuid.ToString()==myUID){
					Debug.Log("debuff!:"+myUID);
					EfList.IsDebuffed=true;
				}
			}
		}
		//hpbuf check
		if (currentDelta.GetObject("buff_user_list") == null) { //no playlist
		} else {//up-hp list start
			var buffd=Main.AffectListGenerate(currentDelta.GetObject("buff_user_list"));
			for(int i=0,c=buffd.Count;i<c;i++){
				var buffid=buffd[i].GetNumber("uid");
				if(buffid.ToString()==myUID){
					Debug.Log("buff!:"+myUID);
					EfList.IsBuffed=true;
				}
			}
		}
		//recoverd check
		if (currentDelta.GetObject("recovered_user_list") == null) { //no playlist
		} else {//up-hp list start
			var recoverd=Main.AffectListGenerate(currentDelta.GetObject("recovered_user_list"));
			for(int i=0,c=recoverd.Count;i<c;i++){
                // Recovered uids may arrive as a string or a number, so both forms are read.
                if ((recoverd[i].GetString("uid") ?? recoverd[i].GetNumber("uid").ToString())==myUID){
					Debug.Log("recover!:"+myUID);
					EfList.IsRecovered=true;
				}
			}
		}
	}
    #endregion
    /// <summary>
    /// Reads the message when the coroutine starts, so a later delta cannot change the text shown
    /// after the wait.
    /// </summary>
    protected virtual IEnumerator popupMessage(float time){
		message = this.currentDelta.GetString("message");
		yield return new WaitForSeconds (time);
		uiObjects.MessageOpen (message);
	}
    /// <summary>
    /// Plays this fighter's normal attack. Type 0 plays front_attack in place. Type 1 moves toward
    /// the target and shows a beam. Type 2 plays the out-of-range swing and spawns an effect prefab
    /// only for the job id handled in the switch.
    /// </summary>
    protected virtual IEnumerator analyzeAttackDelta(int attacktype) {
    	// int.Parse throws if job_mst_id is missing or not an integer string, which ends the
    	// coroutine before any animation plays.
    	var soludierID=int.Parse(currentDelta.GetString("job_mst_id"));
        Debug.Log("go_attack");
		yield return new WaitForSeconds(0.001f);
        StartCoroutine(popupMessage(3f));
        if (attacktype == 2) {
			MyAnimation.Play("front_attack_outrange");
        }else if(attacktype==1){
			// Keeps this fighter's own x and takes the target's y and z, moving there over 0.7 s
			// with iTween. The target object must exist under the AttackTarget name.
			GameObject AttackTargetObject=GameObject.Find(AttackTarget);
			Vector3 destination=AttackTargetObject.transform.position;
			iTween.MoveTo(this.transform.gameObject, new Vector3 (DefaultPosition.x, destination.y,destination.z) ,0.7f);
			MyAnimation.Play("front_attack_outrange");
		}else {
			MyAnimation.Play("front_attack");
		}

        // The effects start 0.5 s into the swing animation.
        yield return new WaitForSeconds(0.5f);
        if (attacktype == 1) {
            StartCoroutine(AppearBeamEffect(soludierID));
        }
        else if (attacktype == 2) {
        	switch(soludierID){
        		case 184:
        		    // The prefab appears three times under the target's parent: on for 0.167 s, on
        		    // again for 0.24 s, off for 0.22 s, then on for 0.4 s. That totals about 1.03
        		    // s.
        		    GameObject AlphonseEffect = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
					GameObject AttackTargetObject=GameObject.Find(AttackTarget);
					GameObject parentObj = AttackTargetObject.transform.parent.gameObject;
					AlphonseEffect.transform.parent = parentObj.transform;
					AlphonseEffect.transform.localPosition = new Vector3 (0.150f, -0.182f, 0f);
                	AlphonseEffect.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
					yield return new WaitForSeconds(0.167f);
					Destroy(AlphonseEffect);
					GameObject AlphonseEffect2 = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
					GameObject AttackTargetObject2=GameObject.Find(AttackTarget);
					GameObject parentObj2 = AttackTargetObject2.transform.parent.gameObject;
					AlphonseEffect2.transform.parent = parentObj2.transform;
					AlphonseEffect2.transform.localPosition = new Vector3 (0.150f, -0.182f, 0f);
                	AlphonseEffect2.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
					yield return new WaitForSeconds(0.240f);
					Destroy(AlphonseEffect2);
					yield return new WaitForSeconds(0.22f);
					GameObject AlphonseEffect3 = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
					GameObject AttackTargetObject3=GameObject.Find(AttackTarget);
					GameObject parentObj3 = AttackTargetObject3.transform.parent.gameObject;
					AlphonseEffect3.transform.parent = parentObj3.transform;
					AlphonseEffect3.transform.localPosition = new Vector3 (0.150f, -0.182f, 0f);
                	AlphonseEffect3.transform.localScale = new Vector3 (0.35f, 0.35f, 0.35f);
					yield return new WaitForSeconds(0.4f);
					Destroy(AlphonseEffect3);
        		break;

        	}
        }
    }
    /// <summary>
    /// Uses the same on/off timing as the prefab sequence, but toggles scene objects instead, then
    /// moves the fighter back to DefaultPosition over 0.7 s.
    /// </summary>
    private IEnumerator AppearBeamEffect(int solderID) {
    	ActiveEffect(solderID);
        yield return new WaitForSeconds(0.167f);
		DisactiveAllEffect();
		ActiveEffect(solderID);
		yield return new WaitForSeconds(0.240f);
		DisactiveAllEffect();
		yield return new WaitForSeconds(0.22f);
		ActiveEffect(solderID);
		yield return new WaitForSeconds(0.4f);
		DisactiveAllEffect();
		iTween.MoveTo(this.transform.gameObject, new Vector3 (DefaultPosition.x, DefaultPosition.y,DefaultPosition.z) ,0.7f);
    }
    
    /// <summary>
    /// Job ids without a case activate nothing, so the beam sequence then only waits.
    /// </summary>
    public void ActiveEffect(int solderID){
    	switch(solderID){
    	case 186:
    		Hawkeye.SetActive(true);
    		break;
		case 188:  
			Mustang.SetActive(true);
            break;
		case 189:
			Hatsume1.SetActive(true);
			break;
		case 190:
			Hatsume2.SetActive(true);
			break;
		case 191:
			Hatsume3.SetActive(true);
			break;
		case 192:
			Hatsume4.SetActive(true);
			break;
    	}
    }
    public void DisactiveAllEffect(){
		Hawkeye.SetActive(false);
        Mustang.SetActive(false);
		Hatsume1.SetActive(false);
		Hatsume2.SetActive(false);
		Hatsume3.SetActive(false);
		Hatsume4.SetActive(false);
    }
    /// <summary>
    /// Only schedules the delta's message after 0.1 s; actionExe clears the animation gate right
    /// after this call.
    /// </summary>
    protected virtual void analyzeArtReadyDelta() {
        Debug.Log("art_ready");
        StartCoroutine(popupMessage(0.1f));
    }
    protected virtual void analyzeArtEffectDelta() {
		MyAnimation.Play("art_start");
		StartCoroutine (popupMessage (3.2f));
    }
    /// <summary>
    /// The message appears after 4.5 s. Only the local player's own skill gets the full animation,
    /// the effect after 2.734 s, and registration as the cut-in receiver's SkillStarter.
    /// </summary>
    protected virtual void analyzeSkillDelta() {
        StartCoroutine(popupMessage(4.5f));
        if (currentDelta.GetString("uid")==MainClass.PlayerID.ToString ()) {
            MyAnimation.Play("front_skill");
            StartCoroutine(skillAttackEffect(2.734f));
            cutinR.SkillStarter = this.gameObject;
            // ok, this gameActio is self skill. 
        }
        else {
            MyAnimation.Play("front_skill_no_cutin");
        }
    }
    protected virtual void analyzeSiegeAttackDelta(int attacktype) {
        var damageText = GameObject.Find("r_side_damage_castle").transform.FindChild("damage_score").GetComponent<Text>();
        // Shows the damage of the entry keyed "0" in attacked_user_list on the castle's damage
        // label; that entry must exist.
        damageText.text = currentDelta.GetObject("attacked_user_list").GetObject("0").GetNumber("damage").ToString();
        int soludierID=int.Parse(currentDelta.GetString("job_mst_id"));
        // Types 1 and 2 share the out-of-range siege animation; type 0 plays the close-range one.
        if (attacktype == 2 || attacktype == 1) {
            MyAnimation.Play("front_siege_attack_outrange");
        }else {
            MyAnimation.Play("front_siege_attack");
        }
        StartCoroutine(popupMessage(3f));
        if (attacktype == 1) {
            StartCoroutine(AppearSiegeBeamEffect(soludierID));
        }else if(attacktype==2){
        	switch(soludierID){
        		case 184:
        		StartCoroutine(AppearSiegeAttackMeteor("Alphonse"));
        		break;
        	}
        }
    }

    /// <summary>
    /// Mirrors AppearBeamEffect with an extra 0.5 s lead-in, but it ends by zeroing the local
    /// position rather than returning to DefaultPosition.
    /// </summary>
    private IEnumerator AppearSiegeBeamEffect(int solderID) {
        yield return new WaitForSeconds(0.5f);
        ActiveEffect(solderID);
        yield return new WaitForSeconds(0.167f);
		DisactiveAllEffect();
		ActiveEffect(solderID);
		yield return new WaitForSeconds(0.240f);
		DisactiveAllEffect();
		yield return new WaitForSeconds(0.22f);
		ActiveEffect(solderID);
		yield return new WaitForSeconds(0.4f);
		DisactiveAllEffect();
        transform.localPosition = Vector3.zero;
    }
    /// <summary>
    /// Spawns the named prefab from Resources three times under LeftMeteorHock at half scale. It
    /// uses the same 0.167/0.24/0.22/0.4 s timing as the attack version.
    /// </summary>
    private IEnumerator AppearSiegeAttackMeteor(string effectname){
		yield return new WaitForSeconds(0.5f);
		GameObject SiegeAttackTarget = Instantiate(Resources.Load("Sprites/ex_attack/"+effectname)) as GameObject;
		GameObject EffectHock=GameObject.Find("LeftMeteorHock");
		SiegeAttackTarget.transform.parent=EffectHock.transform;
		SiegeAttackTarget.transform.localPosition = Vector3.zero;
		SiegeAttackTarget.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		yield return new WaitForSeconds(0.167f);
		Destroy(SiegeAttackTarget);
		GameObject SiegeAttackTarget2 = Instantiate(Resources.Load("Sprites/ex_attack/"+effectname)) as GameObject;
		SiegeAttackTarget2.transform.parent=EffectHock.transform;
		SiegeAttackTarget2.transform.localPosition = Vector3.zero;
		SiegeAttackTarget2.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		yield return new WaitForSeconds(0.240f);
		Destroy(SiegeAttackTarget2);
		yield return new WaitForSeconds(0.22f);
		GameObject SiegeAttackTarget3 = Instantiate(Resources.Load("Sprites/ex_attack/"+effectname)) as GameObject;
		SiegeAttackTarget3.transform.parent=EffectHock.transform;
		SiegeAttackTarget3.transform.localPosition = Vector3.zero;
		SiegeAttackTarget3.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		yield return new WaitForSeconds(0.4f);
		Destroy(SiegeAttackTarget3);
    }
    /// <summary>
    /// Forwards to the castle spliter obtained from MainClass in init.
    /// </summary>
    protected virtual void endSiegeAttack() {
        _CastleActionSpliter.CastleDamage();
    }

    #region life_safe_method
    /// <summary>
    /// Sets the pose from current HP and always ends by clearing the animation gate.
    /// </summary>
    protected virtual void deadOrAlive() {
        if (myUID == null) myUID = this.name.ToString();   // 差分とゲッターの双方で取得する
        if (myUID == "back_obj") {
            return;
        }
		int maxHpCurrent = 0;
        int hpCurrent = 0;
        if (attackSide == "lhs")
        { //HP更新を、差分とげtっさく両方で
            for (int i = MainClass.LhsVangurd.Count, c = 0; c < i; c++)
            {
                var uid = MainClass.LhsVangurd[c].Uid;
                if (uid.ToString () == myUID)
                {
                    maxHpCurrent = MainClass.LhsVangurd[c].HpMax;
                    hpCurrent = MainClass.LhsVangurd[c].Hp;
                    break;
                }
            }
        }
		else if (attackSide == "rhs") {
			for(int i=MainClass.RhsVangurd.Count,c=0;c<i;c++){
				if(MainClass.RhsVangurd[c].Uid.ToString()==myUID){
					maxHpCurrent=MainClass.RhsVangurd[c].HpMax;
					hpCurrent=MainClass.RhsVangurd[c].Hp;
                    break;
				}
			}
		}
		// HP is re-read on every call, so a fighter whose uid is missing from its side's vanguard
		// list gets 0 and plays knock_out.
		myHP = hpCurrent;
        // maxHP is filled here only while it is still 0; otherwise MyState keeps it current.
        if (maxHP == 0) maxHP = maxHpCurrent;

        if (myHP == 0) {
            isDead = true; // to utilize Main class
            MyAnimation.Play("knock_out");
            Debug.Log("knock_out");
        }
        else if (myHP > 0)
        {
            isDead = false;
            MyAnimation.Play("idle");
        }
        //↓たまにおかしくなってコントローラーが止まるので応急処置
        afterCare();
    }

    /// <summary>
    /// Clearing MainClass.IsAnimation re-enables MyState on every fighter in refreshData.
    /// </summary>
    protected void afterCare() {
        MainClass.IsAnimation = false;
    }
    #endregion
    #region skill_screen_control
    protected virtual void playArtScreen() {
        Debug.Log("playArtScreen "+myUID);
        Debug.Log(currentDelta);
		artNameText.text = currentDelta.GetString ("art_name");
		// Restarts art_start from time 0 on layer 0 even if it is already playing, while the name
		// banner animates across.
		artScreen.Play ("art_start", 0, 0f);
        artNameAnimation.Play("art_name_animation");
		StartCoroutine (afterArtScreen ());
    }
	/// <summary>
	/// スキルが暗転して始まる、らしい
	/// </summary>
    protected virtual IEnumerator afterArtScreen() {
        // After 1.09 s of the art screen, the other fighters' reactions play, then this fighter's
        // own.
        yield return new WaitForSeconds(1.09f);
        EndFirstAction();
        PlaySelect();
    }
    /// <summary>
    /// Requires effectPlayer, which actionExe sets before any skill path can schedule this.
    /// </summary>
    protected virtual IEnumerator skillAttackEffect(float time) {
        yield return new WaitForSeconds(time);
        effectPlayer.SelectEffect();
    }
    #endregion
    /// <summary>
    /// Runs before Start, so the digit sprites are ready for the first cut-in.
    /// </summary>
    private void Awake() {
        combo_counts = Resources.LoadAll<Sprite>("Sprites/combo_cutin/combo_number");
    }
	#endregion
	#endregion
	#endregion
}
