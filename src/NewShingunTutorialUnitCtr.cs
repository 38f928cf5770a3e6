/*
 * Drives one unit in the tutorial battle: it sets up the unit's name, role icon and gauges,
 * animates its attacks and, for the player's unit, applies scripted damage to the targeted enemy
 * based on how many attacks it has made. An attack moves the Job child to the enemy's TargetSight.
 * After 0.8 seconds it clears IsAnimating, and 0.3 seconds after that it plays an effect on the
 * enemy, subtracts damage from the enemy's fixHp, raises this unit's power and pushes the new
 * power to the manager's gauge. FirstStatusSet redraws the HP and power gauges from hp, maxHP and
 * power, and runs again after each power change and each hit received.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Gemini;
using UiEffect;
using UnityEngine.UI;


//// test 用
public class NewShingunTutorialUnitCtr : MonoBehaviour {
	private const  float WAIT_MULTI_ACTION = 0.3f;				// 一つの行動を３つに分けるので３分割秒数を配分

  public bool isPlayerUnit;							// F:CPU側

  public double jobId;
  public double maxHP;
  public double hp;
  public double maxSP;
  public double sp;
  public double power;
  public int    BattleDataId;
  public string setName;
  public NewShingunTutorialPlayerLoad playerLoad;
  public Texture2D unitImg;
  public List<SoldierRect> solRect;

  public int                setRoleIconID;
  public Image              RoleIcon;

  public Sprite[] roleIcons;

  public Animator          ActionAnimator;
  public Text              unitName;
  public Text              CpuLabel;
  public Text							HPNumerator;			// HP更新ゲージ
  public Text							HPDeno;				// HP更新ゲージ
  public GameObject        HPGuegeScale;		// HPゲージ
  public GameObject        HPSecond;			// HPゲージ
  public GameObject 			 PowGuegeScale;		// 撃破ゲージ
  public GradientColor     PowGuegeImage;
  public GameObject        AttackBuffIcon;
  public GameObject        AttackDeBuffIcon;
  public GameObject        DefenseBuffIcon;
  public GameObject        DefenseDeBuffIcon;
  private IEnumerator      attackBuffTimer;
  private IEnumerator      attackDebuffTimer;
  private IEnumerator      defBuffTimer;
  private IEnumerator      defDebuffTimer;


	// 仕様更新前（ dumpする可能性が高い )
	public GameObject		DamageValueWrapper;
	public Animator			DamageAnim;			// サム専
	public Text				DamageNum;
	private GameObject  Aura;
  public bool 				IsAnimating;

  public GameObject 	AttackIngition;

  public Vector3 			DefaultPosition;

  public GameObject   trgEnemy;

  /// <summary>
  /// Counts the player unit's attacks and is never reset here, so attacks 1, 2 and 3 each get their
  /// own scripted effect, and any later attack shows and applies 0 damage.
  /// </summary>
  private int playerAttackCnt;

  /** 以下新企画プレイ中のエフェクト */
  public GameObject       jobBackAuraEff   = null;    // JOB背面オーラ
  /// <summary>
  /// Instance of jobBackAuraEff created by samkinAttackBackEffCtr; while it is non-null, another
  /// show call creates nothing new.
  /// </summary>
  private  GameObject     jobBackAuraEff_ctr   = null;    // JOB背面オーラ
  /// <summary>
  /// 撃破ゲージの状態によって色が変わるための色指定
  /// </summary>
  private Color powGuegeColorNormalLeft = new Color(255 / 255f, 186 / 255f, 0 / 255f);
  /// <summary>
  /// Gradient ends for the power gauge: the Normal pair (orange to yellow) is used below 100 power,
  /// and the Fill pair (deep red to red) at 100 and above.
  /// </summary>
  private Color powGuegeColorNormalRight = new Color(255 / 255f, 252 / 255f, 0 / 255f);
  private Color powGuegeColorFillLeft = new Color(217 / 255f, 0 / 255f, 0 / 255f);
  private Color powGuegeColorFillRight = new Color(255 / 255f, 0 / 255f, 0 / 255f);

  NewShingunTutorialManager manager;

  public enum AnimParam {
    IsDead,
    IsFast,
    IsSlow,
  }

  void Start(){
    Init();
  }

  void Update(){

  }





  private void Init()
  {
    // The manager is found by the object name TutorialManager; EffectSelect uses it to reach
    // samkinAtkManager.
    manager = GameObject.Find("TutorialManager").gameObject.GetComponent<NewShingunTutorialManager>();
    playerLoad.unitImg = unitImg;
    playerLoad.solRect = solRect;
    // Overwrites any inspector value; BackToDefaultPosition tweens the Job child back to this
    // local x and y.
    DefaultPosition = new Vector3(0.179f , -0.333f , 0);
    // setRoleIconID is 1-based: ID 1 picks roleIcons[0] and ID 3 picks roleIcons[2].
    RoleIcon.sprite = roleIcons[setRoleIconID - 1];
    if (isPlayerUnit)
    {
      // The player unit's name is wrapped in a rich-text colour tag, and only a CPU unit shows
      // CpuLabel.
      unitName.text  = "<color=#FFD200FF>"+ setName +"</color>";
      CpuLabel.gameObject.SetActive(false);
    }
    else
    {
      unitName.text = ""+ setName;
      CpuLabel.gameObject.SetActive(true);
    }

    FirstStatusSet();
  }


  public void FirstStatusSet()
  {
    double restHP = maxHP - hp;
    HPDeno.text        = "";
    float time = 1f;

    //撃破ゲージの調整
    PowGuegeScale.transform.localScale = new Vector3((float)(1d - power / 100d ), 1, 1);
    updatePowGaugeBar();

    // HPバー処理
    if (HPGuegeScale.transform.localScale.x > (float)(hp / maxHP))
    {
      HPSecond.GetComponent<Image>().color     = new Color(205/255f , 0/255f, 0/255f);
      HPGuegeScale.transform.localScale        = new Vector3((float)(hp / maxHP) , 1, 1);
      iTween.ScaleTo(HPSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", time));
    }
    else
    {
      HPSecond.GetComponent<Image>().color     = new Color(88/255f , 242/255f, 0/255f);
      iTween.ScaleTo(HPSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", time));

      StartCoroutine(waitAnimation(time, ()=>{
        HPGuegeScale.transform.localScale        = new Vector3((float)(hp / maxHP) , 1, 1);
      }));
    }


    // HP 低下で体色変更
    if ((float)(hp / maxHP) < 0.2f && (float)(hp / maxHP) > 0)
    {
        ActionAnimator.Play("SC_life_alert");
    }
    else
    {
       ActionAnimator.Play("etc_normal");
    }

  }



  /// <summary>
  /// 撃破ゲージの状態によって色が変更するための処理
  /// </summary>
  void updatePowGaugeBar() {
    // Power of 100 or more clamps to 1 and selects the fill colours; power 95 gives 0.95 and keeps
    // the normal ones. Refresh then reapplies the gradient.
    float fillAmount = Mathf.Clamp01((float)power / 100f);

    if (1f <= fillAmount) {
      PowGuegeImage.colorLeft = powGuegeColorFillLeft;
      PowGuegeImage.colorRight = powGuegeColorFillRight;
    } else {
      PowGuegeImage.colorLeft = powGuegeColorNormalLeft;
      PowGuegeImage.colorRight = powGuegeColorNormalRight;
    }

    PowGuegeImage.Refresh();
  }


  private IEnumerator waitAnimation(float time, Action action)
  {
    yield return new WaitForSeconds(time);
    action();
  }



  public void AttackNormal()
  {
    // Stays true until endFirstAttack resumes 0.8 seconds later.
    IsAnimating = true;

    var TargetSight = trgEnemy.transform.FindChild("TargetSight").gameObject;

    if (TargetSight != null)
    {
      // 前
      iTween.MoveTo(transform.FindChild("Job").gameObject,   new Vector3(TargetSight.transform.position.x , TargetSight.transform.position.y, TargetSight.transform.position.z),0.5f);
    }


    GetComponent<Animator>().Play("SC_job_attack");

    StartCoroutine(endFirstAttack(0.8f));




    // Incremented before the coroutine resumes, so EffectSelect sees a count that includes this
    // attack.
    if(isPlayerUnit){
      playerAttackCnt += 1;
    }
  }

  private IEnumerator endFirstAttack(float time)
  {
      yield return new WaitForSeconds(time);
      NewShingunTutorialUnitCtr my_action = gameObject.GetComponent<NewShingunTutorialUnitCtr>();
      // ここから
      my_action.IsAnimating = false;

      EffectSelect();
  }

  public  void BackToDefaultPosition()
  {
    var tmpVec = GetComponent<NewShingunTutorialUnitCtr>().DefaultPosition;
    iTween.MoveTo(transform.FindChild("Job").gameObject, iTween.Hash("x",tmpVec.x,"y",tmpVec.y,"islocal",true,"easetype", "easeOutQuart", "time", 0.8f));
  }


  /// ////////////////////////////////////////////////////////////////////////////////
  /// [ＪＯＢ振り分け処理]
  /// 
  /// 攻撃回数によって再生するエフェクトを変更する
  /// /////////////////////////////////////////////////////////////////////////////////
  private void EffectSelect()
  {
    // CPU units get no effect and deal no damage here.
    if(isPlayerUnit)
    {
      NewShingunTutorialEnemyCtr enemyCtr = trgEnemy.GetComponent<NewShingunTutorialEnemyCtr>();
      Action action1 = () =>{
        int damageNum = 0;
        // With an enemy fixHp of 1000, attack 1 deals 250 and leaves 750, and attack 2 then deals
        // all of the remaining 750 and leaves 0. Attack 3 deals 5 percent of maxHP, for example 50
        // when maxHP is 1000. Power rises by 5, 10 and 5 across these three attacks.
        if (playerAttackCnt == 1){
          enemyCtr.PlayAttackEffect("1");
          damageNum = Mathf.FloorToInt(enemyCtr.fixHp * 0.25f);
          power += 5;
          FirstStatusSet();
          manager.samkinAtkManager.gaugeRenew(power);
        }else if (playerAttackCnt == 2){
          enemyCtr.PlaySkillEffect("001_001_003");
          damageNum = enemyCtr.fixHp;
          power += 10;
          FirstStatusSet();
          manager.samkinAtkManager.gaugeRenew(power);
        }else if (playerAttackCnt == 3){
          enemyCtr.PlaySkillEffect("001_003_003");
          damageNum = Mathf.FloorToInt((float)enemyCtr.maxHP * 0.05f);
          power += 5;
          FirstStatusSet();
          manager.samkinAtkManager.gaugeRenew(power);
        }
        // The damage number is written into the enemy's label before the enemy's PlayDamage is
        // called.
        enemyCtr.DamageNum.text = "" + damageNum;
        enemyCtr.fixHp -= damageNum;
        enemyCtr.PlayDamage(enemyCtr);
      };

      StartCoroutine(waitEffect(WAIT_MULTI_ACTION , action1));
    }
  }


  private IEnumerator waitEffect(float time, System.Action action)
  {
    yield return new WaitForSeconds(time);
    action();
  }

  //////////////////////////////////////////////////////////////
  // 攻撃を受けたときの処理
  //////////////////////////////////////////////////////////////
  public void PlayDamage( NewShingunTutorialUnitCtr unitCtr)
  {
    ActionAnimator.SetBool(AnimParam.IsDead.ToString() , false);
    // 受けたダメージに合わせてぐにっと動かす
    ActionAnimator.Play("SC_knock_back");
    ActionAnimator.Play("DamageEffect");
    DamageValueWrapper.SetActive(true);
    DamageAnim.Play("DamageValueEffect_Default");
    // Wraps the number the attacker wrote into DamageNum in a white colour tag; the wrapper is
    // hidden again after 1.5 seconds.
    DamageNum.text = "<color=#FFFFFF>" + DamageNum.text + "</color>";

    StartCoroutine(waitAnimation(
      1.5f,(()=>
      {
        DamageValueWrapper.SetActive(false);
      })));

    // Redraws the gauges from this unit's current hp, which this method does not change, so hp
    // must be lowered before the call for the bar to move.
    FirstStatusSet();
  }

  public void PlayAttackEffect(string code)
  {
    Debug.Log("PlayAttackEffect");
    // The code becomes part of the state name: code "1" plays SkillEffect_1.
    ActionAnimator.Play("SkillEffect_"+code);
  }

  /// <summary>
  /// 次の戦へつなげるアニメーション
  /// </summary>
  public void PlayNextStepDash()
  {
    ActionAnimator.Play("SC_job_WaveClear");
  }

  public void samkinAttackBackEffCtr(bool isDisp =true)
  {
    if(isDisp)
    {
      // This check keeps a single aura instance while it is shown; the instance is parented to
      // this unit at a fixed local position and scale.
      if(jobBackAuraEff_ctr == null)
      {
        jobBackAuraEff_ctr = GameObject.Instantiate(jobBackAuraEff) as GameObject;
        jobBackAuraEff_ctr.transform.parent = transform;
        Vector3 jobBackAuraPos = new Vector3(0.162f,-0.364f,0f);
        Vector3 jobBackAuraScale = new Vector3(0.002f,0.002f,0.002f);

        jobBackAuraEff_ctr.transform.localPosition = jobBackAuraPos;
        jobBackAuraEff_ctr.transform.localScale = jobBackAuraScale;
      }
    }else{
      if(jobBackAuraEff_ctr != null)
      {
        Destroy(jobBackAuraEff_ctr.gameObject);
      }
    }
  }

  public void motionRecovery()
  {
    ActionAnimator.Play("SC_job_recover");
    SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SkillEffect_002_000_001"));
  }

  public void motionBuff()
  {
    ActionAnimator.Play("SC_job_buff");
    SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVC_BUFF"));
  }

  public void PlayJoinTextAnim()
  {
  }
}
