/*
 * Drives one character's on-screen part in a two-sided guild battle: it shows that member's HP, SP
 * and name from the shared battle context, and plays that member's actions and reactions from
 * delta records. Each frame, Update checks the delta held by the JSON holder. The one object whose
 * name equals the delta's uid takes the delta and hands it to every character on both sides, and
 * each marks its own attacked, debuffed, buffed and recovered flags. That object then shows up to
 * three combo cut-ins and, after a delay set by their count, runs the action handler chosen by
 * action_type. EndFirstAction later makes the other characters play their reactions through
 * PlaySelect. MainClass.IsAnimation is set while an action plays, and refreshData reads no new
 * state while it is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Boomlagoon.JSON;

/// <summary>
/// Goes on each character object, whose GameObject name serves as its uid: the key into the
/// context's member map, compared against delta and affected-list uids. Objects named back_obj skip
/// state reading, life checks and delta polling.
/// </summary>
public class PVActionSpliter : MonoBehaviour {

    //컨텍스트(배틀횟수에 맞춤)
    protected Boomlagoon.JSON.JSONObject currentContext = null;

    //델타 데이터
    protected Boomlagoon.JSON.JSONObject currentDelta = null;

    /// <summary>
    /// Replaced with a new instance in init, so a value set in the Inspector does not survive
    /// Start.
    /// </summary>
    public AttackParam AttackInfo;
    /// <summary>
    /// Per-delta reaction flags: cleared and set by MyPlayList, and consumed one at a time by
    /// PlaySelect.
    /// </summary>
    public EffectList EfList;
    public GameObject Manager;
    public GameObject Status;
    protected Animator MyAnimation;
    protected PVJsonHolder jsonHolder;

    protected string myUID;

    protected PVMain MainClass;
    protected PVBtnReceiver uiManager;

    /// <summary>
    /// Starts at -1 so the first HP comparison in MyState differs from any real value.
    /// </summary>
    protected int myHP = -1;
    protected int maxHP;

    /// <summary>
    /// Starts at -1 so the first MyState call always writes the SP label.
    /// </summary>
    protected int mySP = -1;

    /// <summary>
    /// Holds lhs or rhs; it is the top-level key into the context and chooses the damage-number
    /// object name in DamageObjectSet.
    /// </summary>
    protected string attackSide;


    /// <summary>
    /// Built lazily by ActionSpliterSet in the same order as MainClass.LhsUserList; addDelta
    /// indexes it with that list's count, so both must have the same length.
    /// </summary>
    protected List<PVActionSpliter> lhsActionSpliter;
    protected List<PVActionSpliter> rhsActionSpliter;

    private PVActionSpliter[] lhsSpliter;
    private PVActionSpliter[] rhsSpliter;

    protected CutinReceiver cutinR;

    protected bool isDead = false;

    protected GameObject castlePac;
    protected CastleActionSpliter _CastleActionSpliter;
    /// <summary>
    /// Slot index joined into the damage object name, for example lhs with position 2 finds
    /// l_side_damage_2.
    /// </summary>
    protected int position = 0;


    protected GameObject damageScore = null;
    protected Animator damageAnimation = null;

    protected PVAttackEffectPlayer effectPlayer = null;

    protected Animator artNameAnimation;
    protected Animator artScreen;
    protected Text artNameText;

    /// <summary>
    /// プロパティ
    /// てゆーかC#冷たくない?ｗ
    /// </summary>
    public Boomlagoon.JSON.JSONObject CurrentContext
    {
        get
        {
            return this.currentContext;
        }
        set
        {
            this.currentContext = value;
        }
    }
    /// <summary>
    /// Set on every spliter by addDelta when a delta arrives.
    /// </summary>
    public Boomlagoon.JSON.JSONObject CurrentDelta
    {
        get
        {
            return this.currentDelta;
        }
        set
        {
            this.currentDelta = value;
        }
    }
    /// <summary>
    /// Must be set from outside before refreshData will call MyState.
    /// </summary>
    public string AttackSide
    {
        get
        {
            return this.attackSide;
        }
        set
        {
            this.attackSide = value;
        }
    }
    public int Position
    {
        get
        {
            return this.position;
        }
        set
        {
            this.position = value;
        }
    }   



    #region winter

    GameObject hpBar;
    /// <summary>
    /// World position captured in init; attack tweens keep this x, and AppearBeam tweens back to
    /// it.
    /// </summary>
    private Vector3 DefaultPosition;
    public GameObject Hawkeye;
    public GameObject Mustang;
    public GameObject Hatsume1;
    public GameObject Hatsume2;
    public GameObject Hatsume3;
    public GameObject Hatsume4;
    public GameObject Meteor;
    /// <summary>
    /// Name of the GameObject hit first, cut from the attacked list in actionExe and looked up by
    /// analyzeAttackDelta and AppearMeteor.
    /// </summary>
    public string AttackTarget;
    #endregion

    /// <summary>
    /// Digit sprites loaded in Awake and indexed by one decimal digit value (0 to 9) in
    /// cutinImagePathSend.
    /// </summary>
    protected Sprite[] combo_counts;

    //selection
    protected CastleActionSpliter castleAction;

    #region OVERRIDE
    /// <summary>
    /// Order matters: init finds MainClass, uiManager and the Animator, and initOptional finds
    /// hpBar; MyState and deadOrAlive use all of them.
    /// </summary>
    private void Start()
    {
        this.myUID = this.name.ToString();
        init();
        initOptional();
        MyState();
        deadOrAlive();
    }
    #endregion

    /// <summary>
    /// Rereads HP and SP, then plays idle or knock_out. Through deadOrAlive's afterCare it also
    /// clears MainClass.IsAnimation.
    /// </summary>
    public void ForceDataRefresh()
    {

        this.MyState();
        this.deadOrAlive();
    }

    /// <summary>
    /// Each lookup uses a fixed scene object name; if one is absent, Find returns null and the
    /// chained GetComponent throws. castleAction and _CastleActionSpliter end up as the same
    /// component.
    /// </summary>
    protected void init()
    {
        this.Manager = GameObject.Find("GameManager").gameObject;
        this.jsonHolder = GameObject.Find("JsonDataHolder").GetComponent<PVJsonHolder>();

        this.AttackInfo = new AttackParam();
        this.EfList = new EffectList();
        this.MainClass = GameObject.Find("GameManager").GetComponent<PVMain>();
        this.uiManager = GameObject.Find("UIManager").GetComponent<PVBtnReceiver>();


        this.MyAnimation = this.GetComponent<Animator>();
        this.cutinR = GameObject.Find("cutin_wrapper").GetComponent<CutinReceiver>();

        this.comboCutin = GameObject.Find("combo_cutin_wrapper");

        this.artNameAnimation = GameObject.Find("art_name_on_screen").GetComponent<Animator>();
        this.artScreen = GameObject.Find("art_screen_wrapper").GetComponent<Animator>();
        this.artNameText = GameObject.Find("art_name_on_screen_text").GetComponent<Text>();
        this.castleAction = GameObject.Find("Castle_mode").GetComponent<CastleActionSpliter>();
        this._CastleActionSpliter = this.castleAction;

        DefaultPosition = transform.position;

    }

    protected void initOptional()
    {
        // The bar is scaled on x by MyState to show the HP ratio.
        this.hpBar = this.gameObject.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").gameObject;
    }


    /// <summary>
    /// Polls for deltas every frame; back_obj objects never take part.
    /// </summary>
    private void Update()
    {
        if (this.myUID == "back_obj")
        {
            return;
        }
        this.refreshData();
    }

    /// <summary>
    /// The delta is handled first. StartCoroutine runs actionExe up to its first yield at once, so
    /// IsAnimation is already true on the frame a delta is taken and the state refresh below is
    /// skipped.
    /// </summary>
    protected void refreshData()
    {
        if (this.myUID == null)
        {
            this.myUID = this.name.ToString();
        }

        // まッ くそ 激しく汚くない？ 
        if (this.jsonHolder.DeltaData != null)
        {
            this.deltaAnalyze();
        }

        // 自分の状態データ
        if (!this.MainClass.IsAnimation)
        {
            // attackSide stays null until set from outside, and MyState cannot build its context
            // path without it.
            if (this.attackSide != null)
            {
                this.MyState();
            }
        }
    }



    // ここでプレイヤーステートをキーから取得
    public virtual void MyState()
    {
        if (this.myUID == "back_obj")
        {
            return;
        }

        //CurrentContext
        currentContext = MainClass.Context;

        Boomlagoon.JSON.JSONObject actionL = currentContext.GetObject(this.attackSide).GetObject("guild").GetObject("member");

        Boomlagoon.JSON.JSONObject actionEach;
        actionEach = actionL.GetObject(this.myUID);

        // The name is read from user_data only while it is still unset, so the p_name label is
        // written once.
        if (this.playerName == string.Empty)
        {
            this.playerName = actionEach.GetObject("user_data").GetString("name");
            this.Status.transform.FindChild("p_name").GetComponent<UILabel>().text = this.playerName;
        }
        
        // Runs on the first call (maxHP still 0) or whenever hp or hp_max differs from the cached
        // values.
        if (((this.maxHP == 0) || (!(this.myHP == ((int)actionEach.GetObject("gvg_user_data").GetNumber("hp"))))) || 
            (!(this.maxHP == ((int)actionEach.GetObject("gvg_user_data").GetNumber("hp_max")))))
        {
            this.maxHP = ((int)actionEach.GetObject("gvg_user_data").GetNumber("hp_max"));
            this.myHP = ((int)actionEach.GetObject("gvg_user_data").GetNumber("hp"));

            // Example: hp 750 of hp_max 1000 gives 0.75, so the bar's x scale is 0.75; hp above
            // hp_max is capped at 1 so the bar never exceeds full width.
            float hpRatio = ((float)this.myHP / (float)this.maxHP);
            if (hpRatio > 1)
            {
                hpRatio = 1;
            }
            this.Status.transform.FindChild("status_hp").GetComponent<UILabel>().text = this.myHP.ToString();
            this.hpBar.transform.localScale = new Vector3((float)hpRatio, 1f, 0f);
        }

        // Caches gvg_sp and rewrites the SP label when it differs from the cached value.
        if ((this.mySP != ((int)actionEach.GetObject("gvg_user_data").GetNumber("gvg_sp")))
            || !(this.mySP == ((int)actionEach.GetObject("gvg_user_data").GetNumber("gvg_sp"))))
        {
            this.mySP = ((int)actionEach.GetObject("gvg_user_data").GetNumber("gvg_sp"));
            this.Status.transform.FindChild("status_sp").GetComponent<UILabel>().text = this.mySP.ToString();
        }

        this.uiManager.SetMaxHP();
        this.uiManager.SetMaxSP();

    }
    string playerName = string.Empty;





    /// <summary>
    /// Must run before PlaySelect shows damage, because PlaySelect uses damageScore and
    /// damageAnimation. Any attackSide other than lhs or rhs leaves both fields unchanged.
    /// </summary>
    public void DamageObjectSet()
    {
        if (this.attackSide == "lhs")
        {
            this.damageScore = GameObject.Find("l_side_damage_" + this.position.ToString());
            this.damageAnimation = this.damageScore.GetComponent<Animator>();
        }
        else if (this.attackSide == "rhs")
        {
            this.damageScore = GameObject.Find("r_side_damage_" + this.position.ToString());
            this.damageAnimation = this.damageScore.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Collects the PVActionSpliter of each user object on both sides, in list order, into fresh
    /// lists.
    /// </summary>
    public void ActionSpliterSet()
    {
        Debug.Log(MainClass);

        List<GameObject> lhsList = MainClass.LhsUserList;
        List<GameObject> rhsList = MainClass.RhsUserList;
        lhsActionSpliter = new List<PVActionSpliter>();
        rhsActionSpliter = new List<PVActionSpliter>();

        for (int i = 0; i < lhsList.Count; i++)
        {
            this.lhsActionSpliter.Add(lhsList[i].GetComponent<PVActionSpliter>());
        }

        for (int i = 0; i < rhsList.Count; i++)
        {
            this.rhsActionSpliter.Add(rhsList[i].GetComponent<PVActionSpliter>());
        }


    }


    //攻撃開始時の行動分岐
    public void EndFirstAction()
    {
        Debug.Log("skill_out");
        

        // Spliter lists are built on first use only.
        if (this.lhsActionSpliter == null || this.rhsActionSpliter == null)
        {
            this.ActionSpliterSet();
        }
        


        this.lhsActionSpliter.ToObservable().Where(item => item.name != this.myUID).Subscribe(item =>
        {
            item.PlaySelect();
        } , () => {
            if (PVBtnReceiver.GreyOutBackObjectGlobal)
            {
                PVBtnReceiver.GreyOutBackObjectGlobal.SetActive(false);
            }
            
        });
        this.rhsActionSpliter.ToObservable().Subscribe(item =>
        {
            item.PlaySelect();
        });
        

    }


    /// <summary>
    /// 델타 데이터에 따라서 캐릭터 애니메이션등을
    /// 재생하는듯 합니다.
    /// </summary>
    public void PlaySelect()
    {

        this.ForceDataRefresh();
        if (this.EfList.IsAttacked)
        {
            Debug.Log("attack_play");
            this.MyAnimation.Play("knock_back");
            Debug.Log(damageAnimation);
            // Needs DamageObjectSet to have run; the number shown is the damage MyPlayList stored
            // for this uid.
            damageAnimation.Play("damage_jump");
            this.damageScore.transform.FindChild("damage_score").GetComponent<Text>().text = this.attackDamage.ToString();
            this.EfList.IsAttacked = false;
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_02"));

        }
        else if (this.EfList.IsDebuffed)
        {
            Debug.Log("debuff_play");
            this.MyAnimation.Play("status_down");
            this.EfList.IsDebuffed = false;
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_04"));
        }
        else if (this.EfList.IsBuffed)
        {
            
            Debug.Log("buff_play");
            this.MyAnimation.Play("status_up");
            this.EfList.IsBuffed = false;
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_03"));
        }
        else if (this.EfList.IsRecovered)
        {
            Debug.Log("recover_play");
            this.MyAnimation.Play("healing");
            this.EfList.IsRecovered = false;
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_SKILL_01"));
        }
        else
        {
            this.deadOrAlive();
        }

    }

    /// <summary>
    /// The combo cut-in wrapper found in init; deltaAnalyze plays its slide animation.
    /// </summary>
    GameObject comboCutin;
    /// <summary>
    /// Damage from the attacked-list entry whose uid equals this one; if the uid appears more than
    /// once, the last entry wins.
    /// </summary>
    private int attackDamage;
    private string message;

    /// <summary>
    /// 델타 분석을 수행합니다.
    /// </summary>
    protected void deltaAnalyze()
    {
        this.myUID = this.name.ToString();
        if (this.jsonHolder.DeltaData != null)
        {
            // Deltas of action type 15 are ignored here, and the holder is left as it is.
            if (this.jsonHolder.DeltaData.GetString("action_type") == "15")
            {
                return;
            }
            if(this.myUID != this.jsonHolder.DeltaData.GetString("uid").ToString())
            {
                return;
            }
            this.addDelta();
            this.jsonHolder.DeltaData = null;

            // CurrentDelta was set during addDelta, either by the loop over the side lists or by
            // the back_obj branch.
            JSONArray cutinArr = CurrentDelta.GetArray("cutin_chain");

            int cutinArrLength;
            if(cutinArr == null)
            {
                cutinArrLength = 0;
            }
            else
            {
                cutinArrLength = cutinArr.Length;
            }

            float actionStartDelay;


            Animator ANM_comboCutin = comboCutin.GetComponent<Animator>();
            // The cut-in count sets the action delay: 0 gives 0 s, 1 gives 1.05 s, 2 gives 1.2 s,
            // 3 gives 1.35 s. Rows fill top, middle and bottom in array order. More than three
            // entries show no cut-in and start at once.
            switch (cutinArrLength)
            {
                case 0:
                    actionStartDelay = 0f;
                    break;
                case 1:
                    cutinImagePathSend(cutinArr[0].Obj.GetString("skill_cutin"), "top", cutinArr[0].Obj.GetString("name"), cutinArr[0].Obj.GetString("combo_count"));
                    actionStartDelay = 1.05f;

                    ANM_comboCutin.Play("solo_cutin_slide_1");

                    break;
                case 2:
                    cutinImagePathSend(cutinArr[0].Obj.GetString("skill_cutin"), "top", cutinArr[0].Obj.GetString("name"), cutinArr[0].Obj.GetString("combo_count"));
                    cutinImagePathSend(cutinArr[1].Obj.GetString("skill_cutin"), "middle", cutinArr[1].Obj.GetString("name"), cutinArr[1].Obj.GetString("combo_count"));
                    actionStartDelay = 1.2f;

                    ANM_comboCutin.Play("solo_cutin_slide_2");
                    break;
                case 3:
                    cutinImagePathSend(cutinArr[0].Obj.GetString("skill_cutin"), "top", cutinArr[0].Obj.GetString("name"), cutinArr[0].Obj.GetString("combo_count"));
                    cutinImagePathSend(cutinArr[1].Obj.GetString("skill_cutin"), "middle", cutinArr[1].Obj.GetString("name"), cutinArr[1].Obj.GetString("combo_count"));
                    cutinImagePathSend(cutinArr[2].Obj.GetString("skill_cutin"), "bottom", cutinArr[2].Obj.GetString("name"), cutinArr[2].Obj.GetString("combo_count"));
                    actionStartDelay = 1.35f;

                    ANM_comboCutin.Play("solo_cutin_slide_3");
                    break;
                default:
                    actionStartDelay = 0f;
                    break;

            }

            this.StartCoroutine(this.actionExe(actionStartDelay));
        }
    }

    /// <summary>
    /// 컷인에 유저 이름과 콤보 숫자를 설정한다.
    /// </summary>
    protected virtual void cutinImagePathSend(string img_path, string cutin_position, string name, string combo_count)
    {
        string num = string.Empty;
        int stampNum = combo_count.Length;

        int count;

        GameObject comboCutin = GameObject.Find("combo_cutin_" + cutin_position);
        comboCutin.transform.FindChild("Canvas/combo_user_name").GetComponent<Text>().text = name;


        // Every digit in img_path is joined in order, for example cutin_012_a3 yields 0123; a path
        // with no digit skips all the sprite work and the GetComboCutin call.
        MatchCollection mc = Regex.Matches(img_path, @"[0-9]");

        if (mc.Count > 0)
        {
            for (int i = 0; i < mc.Count; i++)
            {
                num += mc[i].Value;
            }

            // The string length chooses the places used and hides the leading ones. Example:
            // combo_count 57 hides thousands and hundreds, sets tens to combo_counts[5] and ones
            // to combo_counts[7]. Lengths outside 1 to 4 change no digit sprite.
            switch (stampNum)
            {
                case 1:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    count = int.Parse(combo_count[0].ToString());


                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[count];

                    break;

                case 2:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    count = int.Parse(combo_count[0].ToString());

                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[1].ToString());

                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[count];

                    break;

                case 3:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);
                    count = int.Parse(combo_count[0].ToString());

                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[1].ToString());

                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[2].ToString());

                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[count];


                    break;

            case 4:
                    count = int.Parse(combo_count[0].ToString());
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[1].ToString());

                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[2].ToString());

                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    count = int.Parse(combo_count[3].ToString());

                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[count];
                    break;

        }


           // Hands the cut-in row and the joined digit string to the holder.
           jsonHolder.GetComboCutin(comboCutin, num);
        }
    }// 필살기 본스탬프 유저 정보 컷인 설정

    /// <summary>
    /// Marks the battle as animating before the cut-in delay, so state refreshes wait, then
    /// dispatches on action_type. Types 6 and 13, type 11 with the castle box hidden, and unlisted
    /// types clear IsAnimation here (types 3 and 13 through PlaySelect). Types 1, 4, 5 and 11 with
    /// the castle shown do not clear it in these handlers.
    /// </summary>
    protected virtual System.Collections.IEnumerator actionExe(float time)
    {
        
        this.MainClass.IsAnimation = true;
        yield return new WaitForSeconds(time);

        // Used only when addDelta has not already pointed effectPlayer at the back object;
        // otherwise it is found on the object named by this uid.
        if (this.effectPlayer == null)
        {
            effectPlayer = GameObject.Find(this.myUID).GetComponent<PVAttackEffectPlayer>();
        }

        Debug.Log("special_charactor_effect:" + currentDelta.GetString("special_charactor_effect"));
        // An absent attacked_user_list gives an empty list, so AttackTarget keeps its previous
        // value.
        List<Boomlagoon.JSON.JSONObject> attacked_list = this.currentDelta.GetObject("attacked_user_list") == null ? new List<Boomlagoon.JSON.JSONObject>() : Main.AffectListGenerate(this.currentDelta.GetObject("attacked_user_list"));

       
        // AttackTarget is cut from the text of the first attacked entry, at characters 8 to 12. It
        // is later used as a GameObject name by analyzeAttackDelta and AppearMeteor. It is only
        // set when the attacked list has an entry whose text is at least 13 characters long.
        string TargetData = attacked_list.Count > 0 ? attacked_list[0].ToString() : string.Empty;
        if (TargetData.Length >= 13)
        {
            AttackTarget = TargetData.Substring(8, 5);
        }
        


        // Maps special_charactor_effect 1 or 2 to attack types 1 and 2; any other value gives the
        // plain attack type 0.
        var attacktype = 0;
        if (this.currentDelta.GetString("special_charactor_effect") == "1")
        {
            attacktype = 1;
        }else if (this.currentDelta.GetString("special_charactor_effect") == "2")
        {
            attacktype = 2;
        }

        var soldierID = 0;
        // job_mst_id must be numeric when present, or int.Parse throws; when absent the id stays 0
        // and no job-specific effect is chosen.
        if(this.currentDelta.GetString("job_mst_id") != null)
        {
            soldierID = int.Parse(currentDelta.GetString("job_mst_id"));
        }


        //일반 공격
        if (this.currentDelta.GetString("action_type") == "1")
        {
            
            // attack_effect 1, 2 and 3 set the effect player to slash, blow and arrow; any other
            // value leaves ef_val as it was.
            if (this.currentDelta.GetString("attack_effect") == "1")
            {
                Debug.Log(this.name);
                this.effectPlayer.ef_val = "slash";
                
            }
            else if (this.currentDelta.GetString("attack_effect") == "2")
            {
                this.effectPlayer.ef_val = "blow";
            }
            else if (this.currentDelta.GetString("attack_effect") == "3")
            {
                this.effectPlayer.ef_val = "arrow";
            }

            this.StartCoroutine(this.analyzeAttackDelta(attacktype, soldierID));
            yield break;
        }
        //naked defense
        else if (this.currentDelta.GetString("action_type") == "3")
        {
            this.EndFirstAction();
            this.PlaySelect();
            yield break;
        }
        //아트 이펙트
        else if (this.currentDelta.GetString("action_type") == "4")
        {
            this.analyzeArtEffectDelta();
            yield break;
        }
        //스킬 공격
        else if (this.currentDelta.GetString("action_type") == "5")
        {
            if (this.currentDelta.GetString("attack_effect") == "1")
            {
                Debug.Log(this.name);
                this.effectPlayer.ef_val = "slash";

            }
            else if (this.currentDelta.GetString("attack_effect") == "2")
            {
                this.effectPlayer.ef_val = "blow";
            }
            else if (this.currentDelta.GetString("attack_effect") == "3")
            {
                this.effectPlayer.ef_val = "arrow";
            }
            else if (this.currentDelta.GetString("attack_effect") == "0")
            {
                this.effectPlayer.ef_val = "none";
            }

            this.analyzeSkillDelta();
            yield break;
        }
        //아트 발동
        else if (this.currentDelta.GetString("action_type") == "6")
        {
            this.analyzeArtReadyDelta();
            this.MainClass.IsAnimation = false;
            yield break;
        }
        //금치공격
        else if (this.currentDelta.GetString("action_type") == "11")
        {
            // A siege attack with the castle box hidden plays nothing and releases the animation
            // lock at once.
            if(this.castleAction.CastleBox.activeSelf == false)
            {
                this.MainClass.IsAnimation = false;
                yield break;
            }
            Debug.Log("go_siege");
            if (this.currentDelta.GetString("attack_effect") == "1")
            {
                Debug.Log(this.name);
                this.effectPlayer.ef_val = "slash";

            }
            else if (this.currentDelta.GetString("attack_effect") == "2")
            {
                this.effectPlayer.ef_val = "blow";
            }
            else if (this.currentDelta.GetString("attack_effect") == "3")
            {
                this.effectPlayer.ef_val = "arrow";
            }
            this.analyzeSiegeAttackDelta();
            
            yield break;
        }
        //疫病?? 11월대응으로 추가
        else if (this.currentDelta.GetString("action_type") == "13")
        {
            this.EndFirstAction();
            this.PlaySelect();
            yield break;
        }

        this.MainClass.IsAnimation = false;
        yield break;
    }

    /// <summary>
    /// Spreads the current delta to every spliter on both sides, and each one recomputes its
    /// reaction flags from it. When this object is in neither side's user list, the side's back_obj
    /// child takes the delta, loads the job sprite named by job_mst_id, and this spliter's Animator
    /// and effect player are pointed at it, so the action plays on that object.
    /// </summary>
    protected virtual void addDelta()
    {

        List<GameObject> lhsList = MainClass.LhsUserList;
        List<GameObject> rhsList = MainClass.RhsUserList;

        Debug.Log(jsonHolder.DeltaData);
        
        if (this.lhsActionSpliter == null || this.rhsActionSpliter == null)
        {
            this.ActionSpliterSet();
        }

        if (!lhsList.Contains(this.gameObject) && !rhsList.Contains(this.gameObject))
        {
            GameObject playObj = (this.attackSide == "lhs" ? MainClass.LhsBackObj : MainClass.RhsBackObj).transform.FindChild("back_obj").gameObject;
            playObj.GetComponent<PVActionSpliter>().CurrentDelta = this.CurrentDelta = jsonHolder.DeltaData;
            playObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<PVSolderLoad>().Initialize(jsonHolder.DeltaData.GetString("job_mst_id"), jsonHolder, false);
            this.MyAnimation = playObj.GetComponent<Animator>();
            this.effectPlayer = playObj.GetComponent<PVAttackEffectPlayer>();
        }

        // Uses the MainClass list counts to index the cached spliter lists, so the two must match
        // in length.
        for (int i = 0; i < lhsList.Count; i++ )
        {
            PVActionSpliter temp = this.lhsActionSpliter[i];
            temp.CurrentDelta = jsonHolder.DeltaData;
            temp.MyPlayList();
        }
        for (int i = 0; i < rhsList.Count; i++)
        {
            PVActionSpliter temp = this.rhsActionSpliter[i];
            temp.CurrentDelta = jsonHolder.DeltaData;
            temp.MyPlayList();
        }
    }

    /// <summary>
    ///  delta 데이터에 따라 EffectList를 설정합니다.
    /// </summary>
    public void MyPlayList()
    {
        if (this.myUID == null)
        {
            this.myUID = this.name.ToString();
        }


        this.EfList.AllReset();
        if (this.currentDelta.GetObject("attacked_user_list") == null) { }
        else
        {
            List<Boomlagoon.JSON.JSONObject> attacked_list = PVMain.AffectListGenerate(this.currentDelta.GetObject("attacked_user_list"));

            for (int i = 0; i < attacked_list.Count; i++)
            {
                string uid = "";
                // Attacked entries may carry uid as a string or a number; the number form is used
                // when no string is present.
                if (attacked_list[i].GetString("uid") == null)
                {
                    uid = attacked_list[i].GetNumber("uid").ToString();
                }
                else
                {
                    uid = attacked_list[i].GetString("uid");
                }
                Debug.Log(uid);

                if (uid.ToString() == this.myUID)
                {
                    Debug.Log("attk!:" + myUID);
                    this.attackDamage = (int)attacked_list[i].GetNumber("damage");
                    this.EfList.IsAttacked = true;
                    this.EfList.IsKill = attacked_list[i].GetBoolean("is_kill");
                }
            }
        }

        if (this.currentDelta.GetObject("debuff_user_list") == null) { }
        else
        {
            List<Boomlagoon.JSON.JSONObject> debuff_list = PVMain.AffectListGenerate(this.currentDelta.GetObject("debuff_user_list"));
            for (int i = 0; i < debuff_list.Count; i++)
            {
                // Debuff and buff entries are compared through their numeric uid only.
                if (debuff_list[i].GetNumber("uid").ToString() == this.myUID)
                {
                    Debug.Log("debuff!:" + this.myUID);
                    this.EfList.IsDebuffed = true;
                }
            }
        }

        if (this.currentDelta.GetObject("buff_user_list") == null) { }
        else
        {

            List<Boomlagoon.JSON.JSONObject> buff_list = PVMain.AffectListGenerate(this.currentDelta.GetObject("buff_user_list"));
            for (int i = 0; i < buff_list.Count; i++)
            {
                if (buff_list[i].GetNumber("uid").ToString() == this.myUID)
                {
                    Debug.Log("buff!:" + this.myUID);
                    this.EfList.IsBuffed = true;
                }
            }
        }

        if (this.currentDelta.GetObject("recovered_user_list") == null) { }
        else
        {
            List<Boomlagoon.JSON.JSONObject> recover_list = PVMain.AffectListGenerate(this.currentDelta.GetObject("recovered_user_list"));
            for (int i = 0; i < recover_list.Count; i++)
            {
                // Recovered entries accept a string uid and fall back to the numeric uid.
                if ((recover_list[i].GetString("uid") ?? recover_list[i].GetNumber("uid").ToString()) == this.myUID)
                {
                    Debug.Log("recover!:" + this.myUID);
                    this.EfList.IsRecovered = true;
                }
            }
        }
        
    }

    /// <summary>
    /// time 초 후에 메시지를 표시합니다.
    /// </summary>
    /// <param name="time">Time.</param>
    protected virtual IEnumerator popupMessage(float time)
    {
        PVBtnReceiver ui = GameObject.Find("UIManager").GetComponent<PVBtnReceiver>();
        this.message = this.currentDelta.GetString("message");
        yield return new WaitForSeconds(time);

        ui.MessageOpen(this.message);
    }


    #region winter
    //総攻撃
    protected virtual IEnumerator analyzeAttackDelta(int attacktype,int soldierID)
    {
        Debug.Log("go_attack");
        yield return new WaitForSeconds(0.001f);
        this.StartCoroutine(this.popupMessage(3.0f));
        if (attacktype == 2)
        {
            MyAnimation.Play("front_attack_outrange");
          

        }
        else if (attacktype == 1)
        {
           
            var at = GameObject.Find(this.AttackTarget);
            Vector3 destination = at.transform.position;
            iTween.MoveTo(this.transform.gameObject, new Vector3(DefaultPosition.x,destination.y,destination.z),0.7f);


            MyAnimation.Play("front_attack_outrange");

            // Only the job ids listed pick a beam object; every other id plays the animation
            // without one.
            switch (soldierID)
            {
                case 186:
                    StartCoroutine(AppearBeam(Hawkeye));
                    break;
                case 188:
                    StartCoroutine(AppearBeam(Mustang));
                    break;
                case 189:
                    StartCoroutine(AppearBeam(Hatsume1));
                    break;
                case 190:
                    StartCoroutine(AppearBeam(Hatsume2));
                    break;
                case 191:
                    StartCoroutine(AppearBeam(Hatsume3));
                    break;
                case 192:
                    StartCoroutine(AppearBeam(Hatsume4));
                    break;
                default:
                    break;
            }


        }
        else
        {
            MyAnimation.Play("front_attack");
        }
        
        // A type 2 attack by job id 184 also spawns the Alphonse meteor effect on the target.
        if (attacktype == 2)
        {
            switch (soldierID)
            {
                case 184:

                    StartCoroutine(AppearMeteor("Alphonse"));

                    break;

                default:
                    break;
            }
        }
        

        yield break;
    }

    /// <summary>
    /// Flash timeline: wait 0.5 s, show 0.167 s, hide and show again, keep it 0.24 s, hide 0.22 s,
    /// show 0.4 s, hide. That is about 1.527 s in all, after which a 0.4 s tween returns the
    /// character to DefaultPosition.
    /// </summary>
    IEnumerator AppearBeam(GameObject beam)
    {
        yield return new WaitForSeconds(0.5f);
        beam.SetActive(true);
        yield return new WaitForSeconds(0.167f);
        beam.SetActive(false);
        beam.SetActive(true);
        yield return new WaitForSeconds(0.24f);
        beam.SetActive(false);
        yield return new WaitForSeconds(0.22f);
        beam.SetActive(true);
        yield return new WaitForSeconds(0.4f);
        beam.SetActive(false);

        iTween.MoveTo(this.transform.gameObject, new Vector3(DefaultPosition.x, DefaultPosition.y, DefaultPosition.z), 0.4f);

    }

    /// <summary>
    /// Uses the same 0.5/0.167/0.24/0.22/0.4 s timeline as AppearBeam, but makes and destroys three
    /// instances of the Sprites/ex_attack prefab. Each is placed under the target's parent at a
    /// fixed local offset and 0.35 scale.
    /// </summary>
    IEnumerator AppearMeteor(string effectname)
    {
        yield return new WaitForSeconds(0.5f);

        //이펙트 출력
        GameObject Effect = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        var at = GameObject.Find(this.AttackTarget);

        var parentObj = at.transform.parent.gameObject;

        Effect.transform.parent = parentObj.transform;
        Effect.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);
        
        yield return new WaitForSeconds(0.167f);
        Destroy(Effect);


        GameObject Effect2 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        Effect2.transform.parent = parentObj.transform;
        Effect2.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect2.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);

        yield return new WaitForSeconds(0.24f);
        Destroy(Effect2);


        yield return new WaitForSeconds(0.22f);
        GameObject Effect3 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
        Effect3.transform.parent = parentObj.transform;
        Effect3.transform.localPosition = new Vector3(0.15f, -0.182f, 0);
        Effect3.transform.localScale = new Vector3(0.35f, 0.35f, 0.35f);

        yield return new WaitForSeconds(0.4f);
        Destroy(Effect3);

        yield break;
    }
    
    /// <summary>
    /// Art activation only shows the delta's message after 0.1 s.
    /// </summary>
    protected virtual void analyzeArtReadyDelta()
    {
        Debug.Log("art_ready");
        this.StartCoroutine(this.popupMessage(0.1f));
    }

    /// <summary>
    /// Plays the art start animation and shows the message after 3.2 s.
    /// </summary>
    protected virtual void analyzeArtEffectDelta()
    {
        //アートエフェクト
        this.MyAnimation.Play("art_start");
        this.StartCoroutine(this.popupMessage(3.2f));
    }

    //攻撃
    protected virtual void analyzeSkillDelta()
    {
        this.StartCoroutine(this.popupMessage(4.5f));

        if (currentDelta.GetString("uid") == MainClass.PlayerID.ToString())
        {
            this.MyAnimation.Play("front_skill");
            // 2.734 s after the skill animation starts, the effect player plays the effect chosen
            // by ef_val.
            StartCoroutine(skillAttackEffect(2.734f));
            this.cutinR.SkillStarter = this.gameObject;

        }
        else
        {
            this.MyAnimation.Play("front_skill_no_cutin");
        }
    }

    /// <summary>
    /// //금치
    /// </summary>
    protected virtual void analyzeSiegeAttackDelta()
    {
        Text scoreObj = GameObject.Find("r_side_damage_castle").transform.FindChild("damage_score").GetComponent<Text>();
        scoreObj.text = this.currentDelta.GetObject("attacked_user_list").GetObject("0").GetNumber("damage").ToString();

        this.MyAnimation.Play("front_siege_attack");
        StartCoroutine(this.popupMessage(3.0f));
        return;
    }

    //공성전 어택 종료
    protected virtual void endSiegeAttack()
    {
        this._CastleActionSpliter.CastleDamage();
    }
    #endregion

    /// <summary>
    /// バトルして、キルされたかそうでないかの判定
    /// </summary>
    /// 
    protected virtual void deadOrAlive()
    {
        if (this.myUID == null)
        {
            this.myUID = this.name.ToString();
        }
        if (this.myUID == "back_obj")
        {
            return;
        }

        // コンテキストを受ける
        currentContext = MainClass.Context;

        Boomlagoon.JSON.JSONObject actionL = currentContext.GetObject(this.attackSide).GetObject("guild").GetObject("member");

        Boomlagoon.JSON.JSONObject actionEach;
        actionEach = actionL.GetObject(this.myUID);
        this.myHP = (int)actionEach.GetObject("gvg_user_data").GetNumber("hp");
        // hp_max is read only while maxHP is still 0; later changes are picked up by MyState.
        if (this.maxHP == 0)
        {
            this.maxHP = (int)actionEach.GetObject("gvg_user_data").GetNumber("hp_max");
        }

        if (this.myHP == 0)
        {
            this.isDead = true;


            this.MyAnimation.Play("knock_out");
            Debug.Log("knock_out");
        }
        else if (this.myHP > 0)
        {
            this.isDead = false;
            this.MyAnimation.Play("idle");
        }


        this.afterCare();
    }



    /// <summary>
    /// 次のアクション値のセット
    /// </summary>
    protected void afterCare()
    {
        //おわり
        this.MainClass.IsAnimation = false;
    }

    /// <summary>
    /// Sets the art name text, restarts the art screen animation from time 0 on layer 0, and shows
    /// the global grey-out. After 1.09 s the reactions play; EndFirstAction's lhs completion hides
    /// the grey-out again.
    /// </summary>
    protected virtual void playArtScreen()
    {
        Debug.Log("playArtScreen " + this.myUID);
        Debug.Log(this.currentDelta);
        this.artNameText.text = this.currentDelta.GetString("art_name");
        
        this.artScreen.Play("art_start", 0, 0);

        this.artNameAnimation.Play("art_name_animation");

        PVBtnReceiver.GreyOutBackObjectGlobal.SetActive(true);

        this.StartCoroutine(this.afterArtScreen());
    }

    protected virtual IEnumerator afterArtScreen()
    {
        yield return new WaitForSeconds(1.09f);
        this.EndFirstAction();
        this.PlaySelect();
    }

    /// <summary>
    /// Effect playback is delayed to line up with the skill animation started by analyzeSkillDelta.
    /// </summary>
    protected virtual IEnumerator skillAttackEffect(float time)
    {
        yield return new WaitForSeconds(time);
        effectPlayer.SelectEffect();
    }

    /// <summary>
    /// Awake runs before Start, so the digit sprites are loaded before any cut-in can be shown.
    /// </summary>
    void Awake()
    {
        combo_counts = Resources.LoadAll<Sprite>("Sprites/combo_cutin/combo_number");
    }
}
