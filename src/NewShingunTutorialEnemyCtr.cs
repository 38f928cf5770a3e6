/*
 * Drives one tutorial enemy, a minion or a boss depending on IsBoss. It plays attack, hit, defeat
 * and boss-entry animations with sounds, draws a two-layer HP gauge, and on a minion's defeat
 * spawns money and experience drops that fly to the header and update its counters. Timing is done
 * with coroutines that wait a fixed time or the length of the current animator state and then run
 * a callback; the float-timed wait refreshes the HP gauge before it waits. HP changes go through
 * fixHp, which HPUpdate copies into hp while animating the bars. The manager sets IsBoss and the
 * HP fields right after instantiating the prefab, before Start runs Init.
 */
using UnityEngine;
using System.Collections;
using Gemini;
using Battle;
using System.Collections.Generic;
using UnityEngine.UI;

public class NewShingunTutorialEnemyCtr : MonoBehaviour
{
    /// <summary>
    /// Delay in seconds used twice in a normal attack: from the attack animation to the hit effect,
    /// and again from the hit effect to the damage on the player unit, so the damage lands 0.6 s
    /// after AttackNormal starts.
    /// </summary>
    const float WAIT_MULTI_ACTION = 0.3f; /// マルチエフェクトの時間差（移行処理）

    private NewShingunTutorialManager manager;

    public UnityEngine.UI.Text DamageNum;
    public UnityEngine.UI.Text Name;
    public double maxHP;
    public double hp;
    /// <summary>
    /// Target HP: HPUpdate sets hp to this value and animates the bars, so a direct write to hp
    /// alone is overwritten on the next HPUpdate.
    /// </summary>
    public int fixHp;
    /// <summary>
    /// Zero skips the money drop on defeat; otherwise the header money text is set to this value
    /// when the drop finishes.
    /// </summary>
    public int moneyValue;      ///　売却基準値
    /// <summary>
    /// Zero skips the experience drop; otherwise it is truncated to int for the header.
    /// </summary>
    public double expValue;     ///　GET経験値
    public Animator playController;
    public bool IsFinal;                    /// 敵ユニットの交代連動用最後尾フラグ

    public GameObject TargetWrapper;     /// ターゲットサインオブジェクト
    public Text TargetNum;           /// ターゲットサインナンバーオブジェクト
    public GameObject TargetIcon;        ///標的サインマーク消去用オブジェクト
    public Button LockOnBtn;             /// 標的ロックオン
    public int BattleDataId;             /// Battleシーン標的読み込み subPrefab有無
    public GameObject TargetCursors;     /// 標的ロックオン表示オブジェクト
    public Animator LockOnAnimator;      /// 標的ロックオンアニメータ

    /// <summary>
    /// GuegeMask is the front HP bar, scaled on x by hp / maxHP; BarSecond is the trailing bar, red
    /// on a loss and green on a gain, tweened over one second.
    /// </summary>
    public GameObject GuegeMask;
    public GameObject BarSecond;                /// ゲージ管理用
    private System.Action<double> synchronizeTargetAction;

    public bool IsBoss = false;
    public GameObject DamageValueWrapper;

    public Animator DamageAnim;
    public GameObject AttackBuffIcon;       /// 標的攻撃力バフ
    public GameObject AttackDeBuffIcon;     /// 標的攻撃力デバフ
    public GameObject DefenseBuffIcon;      /// 標的防御力バフ
    public GameObject DefenseDeBuffIcon;    /// 標的防御力デバフ

    IEnumerator attackBuffTimer;
    IEnumerator attackDebuffTimer;
    IEnumerator defBuffTimer;
    IEnumerator defDebuffTimer;

    public Image imgEnemy;
    public Texture2D setEnemyImg;

	public GameObject prefabMoney; ///ドロップ演出
	public GameObject prefabExp;

    /// <summary>
    /// Start Method
    /// </summary>
    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Update Method
    /// </summary>
    private void Update()
    {

    }

    /// <summary>
    /// Reset Method
    /// </summary>
    private void Init()
    {
        // The scene must contain an object named TutorialManager, since the attack target and the
        // drop counters are reached through it.
        manager = GameObject.Find("TutorialManager").gameObject.GetComponent<NewShingunTutorialManager>();
        playController = GetComponent<Animator>();

        zakoImgSet();

        /// HP反映
        HPUpdate();

        // For a boss, HP, name and attribute icon stay hidden until BossAppearAnimeStart shows
        // them 4.5 s into the entry sequence.
        if (IsBoss) { bossUiCtr(false); } /// ボスUI表示切替
    }


    /// <summary>
    /// npcのimg反映
    /// </summary>
    private void zakoImgSet()
    {
        if(!IsBoss && setEnemyImg != null) { 
            // Builds the minion's sprite from the 256×256 region at the texture's lower-left
            // corner, pivot centred, at 512 pixels per unit; bosses keep their prefab image.
            imgEnemy.sprite = Sprite.Create(setEnemyImg, new Rect(0,0,256,256) ,new Vector2(0.5f,0.5f),512);
        }
    }

    /// <summary>
    /// hp反映
    /// </summary>
    public void HPUpdate()
    {
        // The bars are looked up by the paths HP/HPBG/hpGuage and HP/HPBG/SecondBar when
        // unassigned; for a boss the front bar is looked up again on every call.
        if (GuegeMask == null || IsBoss) { GuegeMask = this.gameObject.transform.FindChild("HP").FindChild("HPBG").FindChild("hpGuage").transform.gameObject; }
        if (BarSecond == null) { BarSecond = this.gameObject.transform.FindChild("HP").FindChild("HPBG").FindChild("SecondBar").transform.gameObject; }

        float duration = 1.0f;

        // Loss case: with maxHP 10000, hp 10000 and fixHp 4000, the front bar snaps to 0.4 at once
        // while the red trailing bar shrinks to 0.4 over one second, showing the lost part.
        if (hp > fixHp)
        {
            hp = fixHp;
            BarSecond.GetComponent<Image>().color = new Color(205f / 255f, 0, 0);
            GuegeMask.transform.localScale = new Vector3((float)(hp / maxHP), 1f, 1f);
            iTween.ScaleTo(BarSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", duration));
        }
        else if (hp < fixHp)
        {
            // Gain case: the green trailing bar grows first, and the front bar jumps to the new
            // ratio only after the one-second tween, so the healed part shows in green meanwhile.
            // When hp equals fixHp nothing changes.
            hp = fixHp;
            BarSecond.GetComponent<Image>().color = new Color(88f / 255f, 242f / 255f, 0);
            iTween.ScaleTo(BarSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", duration));
            StartCoroutine(
                waitAnimation(duration, () => {
                GuegeMask.transform.localScale = new Vector3((float)(hp / maxHP), 1f, 1f);
                
                })
            );
        }
    }

    /// <summary>
    /// エネミー　通常攻撃
    /// </summary>
    public void AttackNormal()
    {
        playController.Play("SC_enemy_attack");

        // The hit effect and its sound run 0.3 s after the attack animation starts.
        System.Action action = () =>
        {
            EffectSelect();
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_EnemyAttackEffect_Default"));
        };
        StartCoroutine(waitAnimation(WAIT_MULTI_ACTION, action));
    }


    /// <summary>
    /// 全志望の熱気演出
    /// </summary>
    private void EffectSelect()
    {
        // Only the first ally is hit, which the manager creates at index 0 as the player unit.
        NewShingunTutorialUnitCtr unitCtr = manager.allyUnit[0].GetComponent<NewShingunTutorialUnitCtr>();

        System.Action action = () =>
        {
            // Scripted near-lethal hit: from 10000 HP, 10000 × 0.99999 floors to 9999, which is
            // shown as the damage, but hp drops by only 9999 − 1000 = 8999. That leaves 1001, so
            // the unit survives behind a number that looks fatal.
            int Damage = Mathf.FloorToInt((float)unitCtr.hp * (0.99999f));
            unitCtr.DamageNum.text = (string.Empty) + Damage;
            unitCtr.hp -= (Damage - 1000);
            // The unit's own PlayDamage shows the number and reacts to the reduced hp.
            unitCtr.PlayDamage(unitCtr);
        };

        StartCoroutine(
            waitEffect(WAIT_MULTI_ACTION, action)
        );
    }

    /// <summary>
    /// wait effect time in with target func's action.
    /// </summary>
    /// <param name="action">func</param>
    /// <returns></returns>
    IEnumerator waitEffect(float time, System.Action action)
    {
        // Unlike waitAnimation, this waits without refreshing the HP gauge first.
        yield return new WaitForSeconds(time);
        action();
    }

    /// <summary>
    /// 攻撃演出（通常）
    /// </summary>
    /// <param name="effect_code">担当分岐</param>
    public void PlayAttackEffect(string effect_code)
    {
        // Bosses play no normal hit effect. For a minion, the code is appended to build the state
        // and sound names; code 1 gives AttackEffect001 and SE_CS_AttackEffect_001.
        if (IsBoss) { }
        else
        {
            this.playController.Play("AttackEffect00" + effect_code);
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_AttackEffect_00" + effect_code));
        }
    }

    /// <summary>
    /// 攻撃演出（奥義）movesetで利用
    /// </summary>
    /// <param name="effect_code">担当分岐</param>
    public void PlaySkillEffect(string effect_code)
    {
        GameObject skillEffect = null;

        // Only these two codes have an effect; any other code does nothing. Each enables a child
        // particle object, restarts it and plays a sound named after the code.
        switch (effect_code)
        {
            case "001_001_003": //　蒼炎（剣）
                skillEffect = this.transform.FindChild("tutorialHitEff_fire").gameObject;
                skillEffect.SetActive(true);
                skillEffect.GetComponent<ParticleSystem>().Play();
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SkillEffect_" + effect_code));
                break;
            case "001_003_003": //　神伐（槍）
                skillEffect = this.transform.FindChild("tutorialHitEff_wind").gameObject;
                skillEffect.SetActive(true);
                skillEffect.GetComponent<ParticleSystem>().Play();
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SkillEffect_" + effect_code));
                break;
        }
    }

    /// <summary>
    /// 奥義演出　デバフ系
    /// </summary>
    public void PlaySkillEffectDebuff()
    {
        // Only bosses show the debuff effect; on a minion the call does nothing.
        if (IsBoss)
        {
            GameObject SkillEffect = this.transform.FindChild("SkillEffect_061_000_001").gameObject;
            if (SkillEffect != null)
            {
                SkillEffect.SetActive(true);
                SkillEffect.GetComponent<ParticleSystem>().Play();
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVC_DEBUFF"));
            }
        }
    }

    /// <summary>
    /// DamageNumの反映とアニメーション管理
    /// </summary>
    public void PlayDamage(NewShingunTutorialEnemyCtr enemyCtr)
    {
        DamageValueWrapper.SetActive(true);
        // Wraps whatever text DamageNum already holds in a white colour tag, so the caller must
        // set the number first.
        DamageNum.text = "<color=#FFFFFF>" + DamageNum.text + "</color>";
        this.DamageAnim.Play("DamageValueEffect_Default");
        // The damage number is hidden again after 1.5 s.
        StartCoroutine(
            waitAnimation(1.5f, () =>
            {
                DamageValueWrapper.SetActive(false);
            })
        );
        // The hp checked belongs to the passed controller, while the animations play on this one.
        if (enemyCtr.hp > 0)
        {
            string animName = !IsBoss ? "DefeatMinionAnim_damage" : "BossKnockback";

            float waitTime = 0.733f; // ノックバックの短いほうの再生時間

            // Restarts the knockback from its first frame on layer 0, so repeated hits replay it
            // from the start.
            this.playController.Play(animName,0,0);

            if (IsFinal)
            {
            }
        }
        else
        {
            // At zero HP or below, the defeat sequence runs instead of the knockback.
            PlayDeadEnd();
        }
    }

    /// <summary>
    /// ユニット死亡
    /// </summary>
    public void PlayDeadEnd()
    {
        System.Action action = () =>
        {
           DisposeInformationUI();
        };

        // The lock-on cursor is hidden at once for both kinds of enemy.
        TargetCursors.SetActive(false);

        if (IsBoss)
        {
            // The boss defeat effect child is optional and is only shown when present.
            Transform defeatEffect = this.gameObject.transform.FindChild("DefeatBoss");
            if(defeatEffect != null)
            {
                defeatEffect.gameObject.SetActive(true);
            }

            this.playController.Play("DefeatBossAnim");
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_DefeatBossAnim"));
            if (IsFinal)
            {

            }
            // The boss info UI is hidden straight away, whereas a minion's info UI stays for 1.966
            // s while its defeat animation plays.
            bossUiCtr(false);
        }
        else
        {
            if (IsFinal)
            {
                StartCoroutine(waitAnimation(1.966f, action));
            }
            else
            {
                StartCoroutine(waitAnimation(1.966f, DisposeInformationUI));
            }

            this.playController.Play("DefeatMinionAnim");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_DefeatMinionAnim"));
			// The drops are created as children of this enemy, so the destroy five seconds later
			// also removes any drop still alive.
			generateMoney();
			generateExp();
            Destroy(this.transform.gameObject, 5);
        }
    }

	/// <summary>
	/// Spawns the money drop at the enemy's centre. After 1.4 s it plays the pickup sound and flies
	/// to DropArea/MoneyDrop in 0.6 s. Separately, once its current animator state has run its
	/// length, the drop is destroyed and the header money text is set to moneyValue. The two timers
	/// are independent, so their order depends on the drop animation's length.
	/// </summary>
	private void generateMoney() {
		if (moneyValue == 0) {
			return;
		}

		var eff = GameObject.Instantiate(prefabMoney) as GameObject;
		eff.transform.parent = this.transform;
		eff.transform.localPosition = Vector3.zero;
        eff.transform.localScale = new Vector3(1f,1f,1f);

		var anim = eff.GetComponent<Animator>();
		float delay = 1.4f;

		System.Action actionMoveTo = () => {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainGoldEffect"));
			var goal = GameObject.Find("DropArea/MoneyDrop");
			float time = 0.6f;
			iTween.MoveTo(eff, goal.transform.position, time);
		};
		System.Action actionDestroy = () => {
			GameObject.Destroy(eff);
			manager.menuCtr.HeaderTextMoneyRenew(moneyValue);
		};
		StartCoroutine(waitAnimation(delay, actionMoveTo));
		StartCoroutine(waitAnimation(anim, actionDestroy));
	}

	/// <summary>
	/// EXPパーティクル生成
	/// </summary>
	private void generateExp() 
	{
		if (expValue == 0f)
		{
			return;
		}

        var exps = GameObject.Instantiate(prefabExp) as GameObject;
        exps.transform.parent = this.transform;
        exps.transform.localScale = new Vector3(1f, 1f, 1f);

        // The boss offset is 100 times the minion's; the manager scales the minion prefab by 507
        // and the boss by 0.85.
        if (IsBoss) {
            exps.transform.localPosition = new Vector3(10f, -20f, 0);
        } else {
            exps.transform.localPosition = new Vector3(0.1f, -0.2f, 0);
        }

        var anim = exps.GetComponent<Animator>();
		float delay = 1.5f;

		// Same pattern as the money drop, but with a 1.5 s delay before flying to
		// DropArea/EXPDrop.
		System.Action actionMoveTo = () => {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainExPointEffect"));
			var goal = GameObject.Find("DropArea/EXPDrop");
			float time = 0.6f;
            iTween.MoveTo(exps, goal.transform.position, time);
		};
		System.Action actionDestroy = () =>
		{
            GameObject.Destroy(exps);
            manager.menuCtr.HeaderTextExpRenew((int)expValue);
		};

        StartCoroutine(waitAnimation(delay, actionMoveTo));
        StartCoroutine(waitAnimation(anim, actionDestroy));
    }

    /// <summary>
    /// to boss ui edit
    /// </summary>
    public void BossAppearAnimeStart()
    {
        // Only bosses have an entry sequence.
        if (!IsBoss) { return; }
        Transform start = this.gameObject.transform.Find("start");
        if(start != null)
        {
            // Disabling and then enabling the start child re-triggers its enable, so its content
            // starts again from the beginning.
            start.gameObject.SetActive(false);
            start.gameObject.SetActive(true);
        }
		// The entry animation starts 20 % into its length; the sound follows at 0.85 s and the
		// boss UI at 4.5 s.
		playController.Play("AppearBossAnim",0,0.2f);
        StartCoroutine(waitAnimation(4.5f, () => {
            bossUiCtr();
        }));
        StartCoroutine(waitAnimation(0.85f, () => {
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_AppearBossAnim"));
        }));
    }

    /// <summary>
    /// Shows, by default, or hides the boss's HP, name and attribute icon together.
    /// </summary>
    private void bossUiCtr(bool isDisp = true)
    {
        this.transform.FindChild("HP").gameObject.SetActive(isDisp);
        this.transform.FindChild("Name_boss").gameObject.SetActive(isDisp);
        this.transform.FindChild("AttrIcon").gameObject.SetActive(isDisp);
    }

    /// <summary>
    /// HP,Name,Targetの消去
    /// </summary>
    public void DisposeInformationUI()
    {
        // Hides the info children by name; they are disabled, not destroyed.
        this.transform.FindChild("HP").gameObject.SetActive(false);
        this.transform.FindChild("Name").gameObject.SetActive(false);
        this.transform.FindChild("Target").gameObject.SetActive(false);
        this.transform.FindChild("AttrIcon").gameObject.SetActive(false);
    }


    /// <summary>
    /// wait animation time in with target func's action.
    /// </summary>
    /// <param name="action">func</param>
    /// <returns></returns>
    IEnumerator waitAnimation(float time, System.Action action)
    {
        // Refreshes the gauge before waiting, so every delayed action started here also pushes any
        // pending fixHp change onto the bars.
        HPUpdate();
        yield return new WaitForSeconds(time);
        Debug.Log("enemy: and animation");
        action();
    }


    /// <summary>
    /// wait animation time in with target func's action.
    /// </summary>
    /// <param name="action">func</param>
    /// <returns></returns>
    IEnumerator waitAnimation(Animator anim, System.Action action)
    {
        // Waits one frame first so the animator has entered the state just played and reports its
        // length; only layer 0 is read.
        yield return new WaitForEndOfFrame();
        HPUpdate();
        yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
        Debug.Log("enemy: and animation");
        action();
    }
}
