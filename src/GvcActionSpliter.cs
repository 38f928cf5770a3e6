/*
 * Drives one battle character's on-screen state and action playback in a guild battle scene. Each
 * frame Update calls refreshData, which checks the shared GvcJsonHolder for a pending delta whose
 * uid matches this object's name. addDelta then gives that delta to every left-side member, and
 * each one's MyPlayList marks whether it was attacked, debuffed, buffed or recovered. Combo
 * cut-ins play next, and actionExe starts after a delay chosen from the cut-in count. actionExe
 * branches on the action type, and the recovery and art paths end in EndFirstAction and
 * PlaySelect, which play reaction animations on the members. MyState and deadOrAlive read name, HP
 * and SP from GvcMain's roster lists, and MainClass.IsAnimation is the shared flag that holds
 * MyState back while a sequence plays.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using Boomlagoon.JSON;
using System.Linq;
using System;
using Gemini;
using System.Text.RegularExpressions;

public class GvcActionSpliter : MonoBehaviour
{
    // メンバ変数の宣言や関数定義する

    protected Animator MyAnimation;
    protected JSONObject currentContext;
    /// <summary>
    /// The delta this object acts on. addDelta writes it into every left-side member, and
    /// actionExe, EndFirstAction, popupMessage and the analyze methods read it.
    /// </summary>
    protected JSONObject currentDelta;
    public AttackParam AttackInfo; // 攻撃情報クラスのインスタンスを作成
    public EffectList EfList;
    public GameObject Manager;
    public GameObject Status;
    protected GvcJsonHolder jsonHolder;
    /// <summary>
    /// The GameObject's name, re-read in Start, refreshData and deltaAnalyze. Delta uids are
    /// compared to it as strings, and the names "back_myself", "back_other" and "back_obj" switch
    /// on special handling.
    /// </summary>
    protected string myUID;
    protected GvcMain MainClass;
    protected GvcUIBtnObjects uiObjects;
    /// <summary>
    /// Zero means the maximum has not been loaded yet, which makes MyState redraw and lets
    /// deadOrAlive set it.
    /// </summary>
    protected int maxHP;

    /// <summary>
    /// Either "lhs" or "rhs". While it is null, MyState returns at once and refreshData skips the
    /// roster redraw.
    /// </summary>
    protected string attackSide;
    public const string ACTION_TYPE_ATTACK = "1";
    public const string ACTION_TYPE_RECOVERY = "3";
    public const string ACTION_TYPE_ART_INVOKE = "4";
    public const string ACTION_TYPE_SKILL = "5";
    public const string ACTION_TYPE_ART_READY = "6";
    public const string ATTACK_EFFECT_SLASH = "1";
    public const string ATTACK_EFFECT_BLOW = "2";
    public const string ATTACK_EFFECT_ARROW = "3";
    public const string ATTACK_EFFECT_NONE = "0";
    /// <summary>
    /// Built lazily by ActionSpliterSet in LhsUserList order, so index i here matches
    /// lhsActionList[i] in addDelta.
    /// </summary>
    protected List<GvcActionSpliter> lhsActionSpliter;

    /// <summary>
    /// Starting at -1 makes the first MyState comparison differ from any real SP value, so the SP
    /// text is written on the first pass.
    /// </summary>
    protected int myHP = -1;
    protected int mySP = -1;

    /// <summary>
    /// Found in initOptional. MyState scales it along x to the HP ratio.
    /// </summary>
    GameObject hpBar;
    private GvcActionSpliter[] lhsSpliter;
    private GvcActionSpliter[] rhsSpliter;
    protected GvcCutinReceiver cutinR;

    protected bool isDead = false;
    /// <summary>
    /// Appended to the damage object name in DamageObjectSet.
    /// </summary>
    protected int position; //配列の中位置

    /// <summary>
    /// Set by DamageObjectSet and used by PlaySelect for an attacked object, so DamageObjectSet
    /// must run before any attacked reaction plays.
    /// </summary>
    protected GameObject damageScore;
    protected Animator damageAnimation;
    /// <summary>
    /// Last name shown, so the name text and colour are rewritten only when the roster name
    /// changes.
    /// </summary>
    private string playerName = string.Empty;
    protected GvcAttackEffectPlayer effectPlayer;

    protected Animator artNameAnimation;
    protected Animator artScreen;
    protected UnityEngine.UI.Text artNameText;

    public JSONObject CurrentContext
    {
        get { return currentContext; }
        set { currentContext = value; }
    }
    public JSONObject CurrentDelta
    {
        get { return currentDelta; }
        set { currentDelta = value; }
    }
    public string AttackSide
    {
        get { return attackSide; }
        set { attackSide = value; }
    }
    public int Position
    {
        get { return position; }
        set { position = value; }
    }

    void Start()
    {
        // The name is read first because MyState and deadOrAlive compare against it. init must
        // precede initOptional and MyState, because they use the scene references it caches.
        myUID = this.name.ToString();
        init();
        initOptional();
        MyState();
        deadOrAlive();

    }

    /// <summary>
    /// Re-reads the roster at once, whatever the state of IsAnimation. PlaySelect calls it before
    /// choosing a reaction.
    /// </summary>
    public void ForceDataRefresh()
    {
        MyState();
        deadOrAlive();
    }

    protected void init()
    {

        // Each lookup goes by scene object name. If any of these objects is missing,
        // GameObject.Find returns null and init stops with a null reference.
        Manager = GameObject.Find("GameManager").gameObject;
        jsonHolder = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();
        AttackInfo = new AttackParam();
        // Holds the per-delta reaction flags that MyPlayList sets and PlaySelect consumes.
        EfList = new EffectList();
        MainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();
        uiObjects = GameObject.Find("UI_root_Canvas").GetComponent<GvcUIBtnObjects>();
        MyAnimation = this.GetComponent<Animator>();


        cutinR = GameObject.Find("cutin_wrapper").GetComponent<GvcCutinReceiver>();
        // Its Animator plays the cut-in slide in deltaAnalyze, and cutinImagePathSend fills the
        // slots beneath it.
        comboCutin = GameObject.Find("combo_cutin_wrapper");

        artNameAnimation = GameObject.Find("art_name_on_screen").GetComponent<Animator>();
        artScreen = GameObject.Find("art_screen_wrapper").GetComponent<Animator>();
        artNameText = GameObject.Find("art_name_on_screen_text").GetComponent<UnityEngine.UI.Text>();

    }

    protected void initOptional()
    {
        // Requires the path HP/HPbarPosition/hp_bar under this object, otherwise the chained
        // FindChild calls fail.
        hpBar = this.gameObject.transform.FindChild("HP").transform.FindChild("HPbarPosition").transform.FindChild("hp_bar").gameObject;
    }


    // Update is called once per frame
    void Update()
    {
        // The "back_obj" object never reads deltas or refreshes its status.
        if (myUID == "back_obj")
        {
            return;
        }
        refreshData();
    }

    /**
     * データ更新チェック
     */
    protected void refreshData()
    {
        myUID = this.name.ToString();
        // A delta stays pending in the holder until the object whose name matches its uid consumes
        // it in deltaAnalyze. It is not looked at during transition mode.
        if (jsonHolder.DeltaDataOfGuild != null && !MainClass.IsTransitionMode)
        {
            deltaAnalyze();
        }
        // Roster values are redrawn only when no action sequence is marked as playing, so the
        // displayed HP holds steady until the sequence ends.
        if (!MainClass.IsAnimation)
        {
            if (attackSide == null) return;

            MyState();
        }
    }
    /**
     * 受け取ったキャラクター情報を表示する
     */
    public virtual void MyState()
    {
        // These background objects show no status.
        if (myUID == "back_other" || myUID == "back_obj")
        {
            return;
        }

        if (attackSide == null || myUID == null)
        {
            return;
        }
        string tmpPlayerName = string.Empty;
        int tmpHpMax = 0;
        int tmpHp = 0;
        int tmpSP = 0;
        // The back-row copy of the player looks up the player's own entry in LhsBack by PlayerID
        // rather than by its own name.
        if (myUID == "back_myself")
        {
            for (int i = 0, l = MainClass.LhsBack.Count; i < l; i++)
            {
                int uid = MainClass.LhsBack[i].Uid;
                if (uid.ToString() == MainClass.PlayerID.ToString())
                {

                    tmpPlayerName = MainClass.LhsBack[i].Name;
                    tmpHpMax = MainClass.LhsBack[i].HpMax;
                    tmpHp = MainClass.LhsBack[i].Hp;
                    tmpSP = MainClass.LhsBack[i].GvgSP;
                    break;
                }
            }

        }
        else if (attackSide == "lhs")
        {
            for (int j = 0, l = MainClass.LhsVangurd.Count; j < l; j++)
            {
                int uid = MainClass.LhsVangurd[j].Uid;
                if (uid.ToString() == myUID)
                {
                    tmpPlayerName = MainClass.LhsVangurd[j].Name;
                    tmpHpMax = MainClass.LhsVangurd[j].HpMax;
                    tmpHp = MainClass.LhsVangurd[j].Hp;
                    tmpSP = MainClass.LhsVangurd[j].GvgSP;
                    break;
                }
            }
        }
        else if (attackSide == "rhs")
        {
        }
        // The own player's name, matched by PlayerID or by the back_myself object, is drawn in RGB
        // 251,224,0, and all others are drawn in white.
        if (playerName != tmpPlayerName)
        {
            playerName = tmpPlayerName;
            Status.transform.FindChild("PName").GetComponent<UnityEngine.UI.Text>().text = playerName;
            if (MainClass.PlayerID.ToString() == myUID || myUID == "back_myself")
            {
                Status.transform.FindChild("PName").GetComponent<UnityEngine.UI.Text>().color = new Color(251f / 255f, 224f / 255f, 0f / 255f, 1f);
            }
            else
            {
                Status.transform.FindChild("PName").GetComponent<UnityEngine.UI.Text>().color = Color.white;
            }
        }

        // While an attack reaction is pending, the displayed HP is beforeHp minus damage, clamped
        // at zero, instead of the roster value. For example, beforeHp 500 and damage 650 gives
        // -150, which is shown as 0. A beforeHp of 0 keeps the roster HP.
        if (EfList.IsAttacked && beforeHp > 0)
        {
            tmpHp = beforeHp - attackDamage;
            if (tmpHp < 0) tmpHp = 0;
        }

        // Redraws on the first pass or when HP or its maximum changes. The bar scale is HP over
        // max, capped at 1, so 300 of 1200 gives an x scale of 0.25. "N0" prints the number with
        // digit grouping for the current culture.
        if (this.maxHP == 0 || myHP != tmpHp || this.maxHP != tmpHpMax)
        {
            this.maxHP = tmpHpMax;
            this.myHP = tmpHp;
            float amount = (float)myHP / (float)maxHP;
            if (amount > 1)
            {
                amount = 1;
            }
            Status.transform.FindChild("StatusHp").GetComponent<UnityEngine.UI.Text>().text = myHP.ToString("N0");
            hpBar.transform.localScale = new Vector3(amount, 1, 0);
        }

        // The SP text is rewritten only when the value changes.
        if (mySP != tmpSP)
        {
            mySP = tmpSP;
            Status.transform.FindChild("StatusSp").GetComponent<UnityEngine.UI.Text>().text = mySP.ToString();
        }

        uiObjects.SetMaxHP();



    }
    /// <summary>
    /// Picks the damage display by side and position, so lhs at position 2 finds "l_side_damage_2".
    /// For any other side value, both fields are left as they were.
    /// </summary>
    public void DamageObjectSet()
    {
        if (attackSide == "lhs")
        {
            damageScore = GameObject.Find("l_side_damage_" + position);
            damageAnimation = damageScore.GetComponent<Animator>();
        }
        else if (attackSide == "rhs")
        {
            damageScore = GameObject.Find("r_side_damage_" + position);
            damageAnimation = damageScore.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Collects the GvcActionSpliter of each left-side user in list order. A user without the
    /// component adds a null entry.
    /// </summary>
    public void ActionSpliterSet()
    {
        Debug.Log(MainClass);
        List<GameObject> lhsActionList = MainClass.LhsUserList;
        List<GameObject> rhsActionList = MainClass.RhsUserList;
        lhsActionSpliter = new List<GvcActionSpliter>();
        for (int i = 0; i < lhsActionList.Count; i++)
        {
            lhsActionSpliter.Add(lhsActionList[i].GetComponent<GvcActionSpliter>());
        }
    }

   
    /// <summary>
    /// Every left-side member except the one named like this object plays its reaction. When that
    /// sequence completes, the grey-out overlay is hidden if it exists.
    /// </summary>
    public void EndFirstAction()
    {
        Debug.Log("skill_out");
        if (lhsActionSpliter == null) ActionSpliterSet();
        lhsActionSpliter.ToObservable().Where(item => item.name != myUID).Subscribe(item =>
            item.PlaySelect(), () =>
            {
                if (uiObjects.GreyOutObject)
                {
                    uiObjects.GreyOutObject.SetActive(false);
                }
            }
        );
        // An is_kill delta passes false to AffectToEnemy, and any other delta passes true.
        if (CurrentDelta.GetBoolean("is_kill"))
        {
            MainClass.EnemyManager.AffectToEnemy(CurrentDelta, false);
        }
        else
        {
            MainClass.EnemyManager.AffectToEnemy(CurrentDelta, true);
        }
    }


    /// <summary>
    /// Refreshes roster data first, then plays only one reaction, in the priority attacked,
    /// debuffed, buffed, recovered. Only the flag that was played is cleared. For example, an
    /// object both attacked and buffed plays knock_back, and IsBuffed stays set until the next
    /// MyPlayList calls EfList.AllReset. With no flag set, deadOrAlive runs, which picks knock_out
    /// or idle and clears IsAnimation.
    /// </summary>
    public void PlaySelect()
    {
        ForceDataRefresh();
        if (EfList.IsAttacked == true)
        {
            MyAnimation.Play("knock_back");
            damageAnimation.Play("damage_jump");
            // Shows the damage stored by MyPlayList for this object.
            damageScore.transform.FindChild("damage_score").GetComponent<UnityEngine.UI.Text>().text = attackDamage.ToString();
            EfList.IsAttacked = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_02"));
        }
        else if (EfList.IsDebuffed == true)
        {
            MyAnimation.Play("status_down");
            EfList.IsDebuffed = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_04"));
        }
        else if (EfList.IsBuffed == true)
        {
            MyAnimation.Play("status_up");
            EfList.IsBuffed = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_03"));
        }
        else if (EfList.IsRecovered == true)
        {
            MyAnimation.Play("healing");
            EfList.IsRecovered = false;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_SKILL_01"));
        }
        else
        {
            deadOrAlive();
        }
    }
    /*
     *更新されたときに差分を解析する
     */
    protected void deltaAnalyze()
    {
        myUID = this.name.ToString();
        // Fetched before the filters below; comboCutin is cached by init.
        Animator comboAnimator = comboCutin.GetComponent<Animator>();


        if (jsonHolder.DeltaDataOfGuild == null) return;
        // Deltas with action type "15" are never consumed here.
        if (jsonHolder.DeltaDataOfGuild.GetString("action_type") == "15") {
            return;
        }

        // The back_myself object takes a delta only when the player is not in the vanguard and the
        // delta's uid is the player's id. Every other object takes a delta only when the uid
        // equals its own name.
        if (this.gameObject.name == "back_myself")
        {
            if (MainClass.PlayerIsVangurad || MainClass.PlayerID.ToString() != jsonHolder.DeltaDataOfGuild.GetString("uid"))
            {
                return;
            }
        }
        else
        {
            if (myUID != jsonHolder.DeltaDataOfGuild.GetString("uid").ToString())
            {
                return;
            }
        }
        // Exact type check, so only GvcBackActionSpliter itself skips the player's own uid, not
        // classes derived from it.
        if (this.GetType() == typeof(GvcBackActionSpliter))
        {
            if (myUID == MainClass.PlayerID.ToString())
            {
                return;
            }
        }
        // addDelta reads DeltaDataOfGuild, so it must run before the holder is cleared. Clearing
        // it marks the delta as consumed, so no object or later frame replays it.
        addDelta();
        jsonHolder.DeltaDataOfGuild = null;

        // Up to three chain entries fill the top, middle and bottom slots, and the wait before
        // actionExe grows with them: 1.05 s, 1.2 s or 1.35 s. For example, two entries fill top
        // and middle, play cutin_slide_2 and wait 1.2 s. An empty, missing or longer chain shows
        // no cut-in and waits 0 s.
        JSONArray chain = this.CurrentDelta.GetArray("cutin_chain");
        int length;

        if (chain == null)
        {
            length = 0;
        }
        else
        {
            length = chain.Length;
        }
        float moveTime;
        switch (length)
        {
            case 0:
                moveTime = 0f;
                break;
            case 1:
                cutinImagePathSend(chain[0].Obj.GetString("skill_cutin"), "top", chain[0].Obj.GetString("name"), chain[0].Obj.GetString("combo_count"));
                moveTime = 1.05f;
                comboAnimator.Play("cutin_slide_1");
                break;
            case 2:
                cutinImagePathSend(chain[0].Obj.GetString("skill_cutin"), "top", chain[0].Obj.GetString("name"), chain[0].Obj.GetString("combo_count"));
                cutinImagePathSend(chain[1].Obj.GetString("skill_cutin"), "middle", chain[1].Obj.GetString("name"), chain[1].Obj.GetString("combo_count"));
                moveTime = 1.2f;
                comboAnimator.Play("cutin_slide_2");
                break;
            case 3:
                cutinImagePathSend(chain[0].Obj.GetString("skill_cutin"), "top", chain[0].Obj.GetString("name"), chain[0].Obj.GetString("combo_count"));
                cutinImagePathSend(chain[1].Obj.GetString("skill_cutin"), "middle", chain[1].Obj.GetString("name"), chain[1].Obj.GetString("combo_count"));
                cutinImagePathSend(chain[2].Obj.GetString("skill_cutin"), "bottom", chain[2].Obj.GetString("name"), chain[2].Obj.GetString("combo_count"));
                moveTime = 1.35f;
                comboAnimator.Play("cutin_slide_3");
                break;
            default:
                moveTime = 0f;
                break;
        }
        StartCoroutine(actionExe(moveTime));
    }

    GameObject comboCutin;

    /// <summary>
    /// Writes the user name into the named slot. The rest runs only when the image path contains
    /// digits, and all its digits are joined in order for GetComboCutin, so "a12_b3" gives "123".
    /// The combo count fills the digit sprites from the right, with higher places hidden through
    /// alpha 0. For example, "27" sets the tens digit to sprite 2 and the ones digit to sprite 7,
    /// and hides the hundreds and thousands digits. Counts longer than four digits leave the digit
    /// sprites unchanged. A non-digit character makes int.Parse throw.
    /// </summary>
    protected virtual void cutinImagePathSend(string img_path, string cutin_position, string name, string combo_count)
    {
        string combo_count_num = string.Empty;
        int combo_count_length = combo_count.Length;
        int combo_num;
        GameObject comboCutin = GameObject.Find("combo_cutin_" + cutin_position);
        MatchCollection matchCol = Regex.Matches(img_path, "[0-9]");

        comboCutin.transform.FindChild("combo_user_name").GetComponent<UnityEngine.UI.Text>().text = name;

        if (matchCol.Count > 0)
        {
            for (int j = 0; j < matchCol.Count; j++)
            {
                combo_count_num += matchCol[j].Value.ToString();
            }

            switch (combo_count_length)
            {
                case 1:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    combo_num = int.Parse(combo_count[0].ToString());
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    break;
                case 2:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    combo_num = int.Parse(combo_count[0].ToString());
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[1].ToString());
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];


                    break;
                case 3:
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 0);

                    combo_num = int.Parse(combo_count[0].ToString());
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[1].ToString());
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[2].ToString());
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];


                    break;
                case 4:

                    combo_num = int.Parse(combo_count[0].ToString());
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_th").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[1].ToString());
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_hu").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[2].ToString());
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_ten").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    combo_num = int.Parse(combo_count[3].ToString());
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().color = new Color(255, 255, 255, 1);
                    comboCutin.transform.FindChild("combo_num_one").GetComponent<SpriteRenderer>().sprite = combo_counts[combo_num];

                    break;
            }

            jsonHolder.GetComboCutin(comboCutin, combo_count_num);

        }

    }

    /// <summary>
    /// Marks the sequence as playing, waits out the cut-in delay, then caches the
    /// GvcAttackEffectPlayer found on the object named after myUID.
    /// </summary>
    protected virtual IEnumerator actionExe(float time)
    {
        MainClass.IsAnimation = true;
        yield return new WaitForSeconds(time);
        if (effectPlayer == null)
        {
            effectPlayer = GameObject.Find(myUID).GetComponent<GvcAttackEffectPlayer>();
        }
        //攻撃された対象を切り出す
        List<JSONObject> attacked_list = currentDelta.GetObject("attacked_user_list") == null ? new List<JSONObject>() : Main.AffectListGenerate(currentDelta.GetObject("attacked_user_list"));

        Debug.Log("special_charactor_effect:" + currentDelta.GetString("special_charactor_effect"));
        // Any special_charactor_effect other than "1" or "2" leaves the attack type at 0, which
        // means plain melee in analyzeAttackDelta.
        int attacktype = 0;
        if (currentDelta.GetString("special_charactor_effect") == "1"){
            // 火属性
            attacktype = 1; 
        }
        // 弾属性
        else if (currentDelta.GetString("special_charactor_effect") == "2") {
            attacktype = 2; 
        }


        int soldierID=0;
        // A missing job_mst_id leaves the id at 0. A value that is not an integer makes int.Parse
        // throw.
        if (currentDelta.GetString("job_mst_id") != null) {
            soldierID = int.Parse(currentDelta.GetString("job_mst_id"));
        }

        // Attack and skill types choose the effect name from attack_effect, and only skill accepts
        // "none". Recovery plays the reactions at once. Art-ready and unknown types clear
        // IsAnimation here because no later step does.
        if (currentDelta.GetString("action_type") == ACTION_TYPE_ATTACK)
        {
            if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_SLASH)
            {
                effectPlayer.ef_val = "slash";
            }
            else if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_BLOW)
            {
                effectPlayer.ef_val = "blow";
            }
            else if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_ARROW)
            {
                effectPlayer.ef_val = "arrow";
            }
            StartCoroutine(analyzeAttackDelta(attacktype,soldierID));
        }
        else if (currentDelta.GetString("action_type") == ACTION_TYPE_RECOVERY)
        {
            EndFirstAction();
            PlaySelect();

        }
        else if (currentDelta.GetString("action_type") == ACTION_TYPE_ART_INVOKE)
        {

            analyzeArtEffectDelta();
        }
        else if (currentDelta.GetString("action_type") == ACTION_TYPE_SKILL)
        {
            if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_SLASH)
            {
                Debug.Log(name);
                effectPlayer.ef_val = "slash";
            }
            else if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_BLOW)
            {
                effectPlayer.ef_val = "blow";
            }
            else if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_ARROW)
            {
                effectPlayer.ef_val = "arrow";
            }
            else if (currentDelta.GetString("attack_effect") == ATTACK_EFFECT_NONE)
            {
                effectPlayer.ef_val = "none";
            }
            analyzeSkillDelta();
        }
        else if (currentDelta.GetString("action_type") == ACTION_TYPE_ART_READY)
        {
            analyzeArtReadyDelta();
            MainClass.IsAnimation = false;
        }
        else
        {
            MainClass.IsAnimation = false;
        }
    }

    /**
     * deltaの値を仲間に渡し、それぞれのアクションを起こす
     * @call Delta
     */
    protected virtual void addDelta()
    {
        List<GameObject> lhsActionList = MainClass.LhsUserList;
        List<GameObject> rhsActionList = MainClass.RhsUserList;
        Debug.Log(jsonHolder.DeltaDataOfGuild);
        if (lhsActionSpliter == null) ActionSpliterSet();
        for (int i = 0; i < lhsActionList.Count; i++)
        {
            GvcActionSpliter gameObject = lhsActionSpliter[i];
            gameObject.CurrentDelta = jsonHolder.DeltaDataOfGuild;
            gameObject.MyPlayList();
        }
        if (MainClass.LhsBackMyself.activeSelf)
        {
            GvcActionSpliter gameObject = MainClass.LhsBackMyself.GetComponentInChildren<GvcActionSpliter>();
            gameObject.CurrentDelta = jsonHolder.DeltaDataOfGuild;
            gameObject.MyPlayList();
        }
    }
    /// <summary>
    /// Clears every reaction flag and defaults to currentDelta. Each affected-user list is then
    /// scanned for an entry whose uid equals this object's name.
    /// </summary>
    public void MyPlayList(JSONObject delta = null)
    {
        if (myUID == null)
        {
            myUID = this.name.ToString();
        }
        EfList.AllReset();
        if (delta == null)
        {
            delta = currentDelta;
        }
        if (delta.GetObject("attacked_user_list") == null)
        {
        }
        else
        {
            List<JSONObject> attackedList = Main.AffectListGenerate(delta.GetObject("attacked_user_list"));

            for (int i = 0; i < attackedList.Count; i++)
            {
                string attacked_uid;
                // The attacked list's uid may arrive as a string or a number. If several entries
                // match, the last one sets the damage.
                if (attackedList[i].GetString("uid") == null)
                {
                    attacked_uid = attackedList[i].GetNumber("uid").ToString();
                }
                else
                {
                    attacked_uid = attackedList[i].GetString("uid");
                }
                if (attacked_uid.ToString() == myUID)
                {
                    attackDamage = (int)attackedList[i].GetNumber("damage");

                    // もともと存在していたHPの取得処理
                    beforeHp = 0;
                    // A missing or non-integer before_hp leaves 0, so MyState shows roster HP
                    // instead of the damaged value.
                    int.TryParse(attackedList [i].GetString ("before_hp"), out beforeHp);

                    EfList.IsAttacked = true;
                    EfList.IsKill = attackedList[i].GetBoolean("is_kill");
                }


            }
        }
        if (delta.GetObject("debuff_user_list") == null)
        {
        }
        else
        {
            List<JSONObject> debuffedList = Main.AffectListGenerate(delta.GetObject("debuff_user_list"));

            for (int i = 0; i < debuffedList.Count; i++)
            {
                // A numeric uid such as 1024 becomes "1024" for the comparison.
                if (debuffedList[i].GetNumber("uid").ToString() == myUID)
                {
                    EfList.IsDebuffed = true;
                }
            }
        }
        if (delta.GetObject("buff_user_list") == null)
        {
        }
        else
        {
            List<JSONObject> buffedList = Main.AffectListGenerate(delta.GetObject("buff_user_list"));

            for (int i = 0; i < buffedList.Count; i++)
            {
                if (buffedList[i].GetNumber("uid").ToString() == myUID)
                {
                    EfList.IsBuffed = true;
                }
            }
        }
        if (delta.GetObject("recovered_user_list") == null)
        {
        }
        else
        {
            List<JSONObject> recoveredList = Main.AffectListGenerate(delta.GetObject("recovered_user_list"));

            for (int i = 0; i < recoveredList.Count; i++)
            {
                // Takes the string uid when present, otherwise the numeric one.
                if ((recoveredList[i].GetString("uid") ?? recoveredList[i].GetNumber("uid").ToString()) == myUID)
                {
                    EfList.IsRecovered = true;
                }
            }
        }
    }
    private string message;

    protected virtual IEnumerator popupMessage(float time)
    {
        // The message is read before the wait, so the text shown comes from the delta that was
        // current when the coroutine started.
        message = currentDelta.GetString("message");
        yield return new WaitForSeconds(time);
        uiObjects.MessageOpen(message, 0);
    }
    /// <summary>
    /// Both values are written by MyPlayList. MyState reads them to show post-damage HP, and
    /// PlaySelect reads the damage to show its number.
    /// </summary>
    private int attackDamage;
    private int beforeHp;

    /// <summary>
    /// Queues the message 3 s ahead. Attack type 2 plays the out-of-range animation, and all other
    /// types play front_attack. For types 1 and 2, the job ids listed below each flash one assigned
    /// effect object. Any other id adds no extra effect.
    /// </summary>
    protected virtual IEnumerator analyzeAttackDelta(int attacktype, int soldierID)
    {
        Debug.Log("go_attack");
        yield return new WaitForSeconds(0.001f);
        StartCoroutine(popupMessage(3));

        if (attacktype == 2)
        {
            // 遠距離攻撃はアウトレンジのアニメーションのみを立てる
            MyAnimation.Play("front_attack_outrange");
        }
        else
        {
            // 近距離攻撃は通常の攻撃アニメーションを立てる
            MyAnimation.Play("front_attack");
        }

        if (attacktype == 1)
        {
            switch (soldierID)
            {
                case 186: // Hawkeya_Roy
                    StartCoroutine(AppearEffect(Hawkeye));
                    break;
                case 188: // Mustang_Roy
                    StartCoroutine(AppearEffect(Mustang));
                    break;
                case 189: // Hatsume_Izumi1
                    StartCoroutine(AppearEffect(Hatsume1));
                    break;
                case 190: // Hatsume_Izumi2
                    StartCoroutine(AppearEffect(Hatsume2));
                    break;
                case 191: // Hatsume_Izumi_ADV
                    StartCoroutine(AppearEffect(Hatsume3));
                    break;
                case 192: // Araki_Hatsume_Izumi
                    StartCoroutine(AppearEffect(Hatsume4));
                    break;
            }
        }
        else if (attacktype == 2)
        {
            switch (soldierID)
            {
                case 184: // Alphonsu_Elric
                    StartCoroutine(AppearEffect(Alphonse));
                    break;
            }
        }

    }

    public GameObject Mustang;
    public GameObject Hatsume1;
    public GameObject Hatsume2;
    public GameObject Hatsume3;
    public GameObject Hatsume4;
    public GameObject Alphonse;
    public GameObject Hawkeye;

    /// <summary>
    /// Flashes the object three times: after 0.5 s it is on for 0.167 s, on again at once for 0.24
    /// s, then after 0.22 s on for 0.4 s. The sequence lasts about 1.527 s in total.
    /// </summary>
    IEnumerator AppearEffect(GameObject effect)
    {
        yield return new WaitForSeconds(0.5f);
        effect.SetActive(true);
        yield return new WaitForSeconds(0.167f);
        effect.SetActive(false);

        effect.SetActive(true);
        yield return new WaitForSeconds(0.24f);
        effect.SetActive(false);

        yield return new WaitForSeconds(0.22f);
        effect.SetActive(true);
        yield return new WaitForSeconds(0.4f);
        effect.SetActive(false);
    }

    /// <summary>
    /// Only shows the delta's message after 0.1 s.
    /// </summary>
    protected virtual void analyzeArtReadyDelta()
    {
        Debug.Log("art_ready");
        StartCoroutine(popupMessage(0.1f));
    }
    protected virtual void analyzeArtEffectDelta()
    {


        MyAnimation.Play("art_start");
        StartCoroutine(popupMessage(3.2f));
    }
    /// <summary>
    /// Always shows the message after 2.5 s. When the acting uid is the local player, the cut-in
    /// animation plays, the effect fires after 2.734 s, and this object is registered with the
    /// cut-in receiver. Other players' skills play the variant without a cut-in.
    /// </summary>
    protected virtual void analyzeSkillDelta()
    {
        StartCoroutine(popupMessage(2.5f));
        if (currentDelta.GetString("uid") == MainClass.PlayerID.ToString())
        {
            MyAnimation.Play("front_skill");
            StartCoroutine(skillAttackEffect(2.734f));
            cutinR.SkillStarter = this.gameObject;
        }
        else
        {
            MyAnimation.Play("front_skill_no_cutin");
        }
    }

    /// <summary>
    /// Takes the damage from entry "0" of the attacked list and writes it to the castle's damage
    /// text, so that list and entry must exist.
    /// </summary>
    protected virtual void analyzeSiegeAttackDelta()
    {
        UnityEngine.UI.Text sd;
        sd = GameObject.Find("r_side_damage_castle").transform.FindChild("damage_score").GetComponent<UnityEngine.UI.Text>();
        sd.text = currentDelta.GetObject("attacked_user_list").GetObject("0").GetNumber("damage").ToString();
        MyAnimation.Play("front_siege_attack");
        StartCoroutine(popupMessage(3));
    }

    /*
     * HPの値から生死を判定する関数
     */
    protected virtual void deadOrAlive()
    {
        // Repeats MyState's roster lookup without SP. "rhs" objects read nothing, so they reach
        // the checks below with HP 0 unless a derived class overrides this.
        if (myUID == null)
        {
            myUID = this.name.ToString();
        }
        if (myUID == "back_other" || myUID == "back_obj")
        {
            return;
        }
        int tmpHpMax = 0;
        int tmpHp = 0;
        if (attackSide == "lhs")
        {
            for (int i = 0, l = MainClass.LhsVangurd.Count; i < l; i++)
            {
                int uid = MainClass.LhsVangurd[i].Uid;
                if (uid.ToString() == myUID)
                {
                    tmpHpMax = MainClass.LhsVangurd[i].HpMax;
                    tmpHp = MainClass.LhsVangurd[i].Hp;
                    break;
                }
            }
        }
        else if (attackSide == "rhs")
        {
            /**
             * 敵はクライアント側でステータスを管理するのでここまで
             */

        }

        if (myUID == "back_myself")
        {
            for (int i = 0, l = MainClass.LhsBack.Count; i < l; i++)
            {
                int uid = MainClass.LhsBack[i].Uid;
                if (uid.ToString() == MainClass.PlayerID.ToString())
                {
                    tmpHpMax = MainClass.LhsBack[i].HpMax;
                    tmpHp = MainClass.LhsBack[i].Hp;
                    break;
                }
            }

        }
        // Unlike MyState, the maximum is taken here only if still unset.
        this.myHP = tmpHp;
        if (this.maxHP == 0)
        {
            this.maxHP = tmpHpMax;
        }

        // HP 0 plays knock_out and positive HP plays idle. A negative value plays neither and
        // leaves isDead as it was. afterCare runs in every case that gets this far, ending the
        // sequence.
        if (myHP == 0)
        {
            this.isDead = true;
            MyAnimation.Play("knock_out");
        }
        else if (myHP > 0)
        {
            this.isDead = false;
            MyAnimation.Play("idle");
        }
        afterCare();
    }

    /*
     * ターンを終えた後、クライアント側で行うUIの処理（表示調整)
     */
    protected void afterCare()
    {
        this.MainClass.IsAnimation = false;
    }

    /// <summary>
    /// Sets the art name, then restarts art_start from time 0 on layer 0 so it replays even if it
    /// already finished. After 1.09 s it runs the reactions.
    /// </summary>
    protected virtual void playArtScreen()
    {
        Debug.Log("playArtScreen " + myUID);
        Debug.Log(currentDelta);
        artNameText.text = currentDelta.GetString("art_name");
        artScreen.Play("art_start",0,0);
        artNameAnimation.Play("art_name_animation");
        StartCoroutine(afterArtScreen());
    }

    protected virtual IEnumerator afterArtScreen()
    {
        yield return new WaitForSeconds(1.09f);
        EndFirstAction();
        PlaySelect();
    }

    /// <summary>
    /// Relies on effectPlayer having been cached by actionExe.
    /// </summary>
    protected virtual IEnumerator skillAttackEffect(float time)
    {
        yield return new WaitForSeconds(time);
        effectPlayer.SelectEffect();

    }

    /// <summary>
    /// Awake runs before Start, so the digit sprites are loaded before any cut-in.
    /// cutinImagePathSend uses each digit's value as the index into this array.
    /// </summary>
    private void Awake()
    {
        combo_counts = Resources.LoadAll<Sprite>("Sprites/combo_cutin/combo_number");
    }

    private Sprite[] combo_counts;

}
