/*
 * Drives one enemy on the campaign battle screen. It binds the enemy's data record to its scene
 * objects and animates the HP gauge, lock-on count, buff and debuff icons and status effects. It
 * also plays the hit, death and drop sequences. It runs this enemy's own attack as well:
 * AttackSetUp copies the attack's effects into a queue, and EffectSelect sends the head of the
 * queue to allies or enemies. Each target whose IsFinal flag is set calls SpliceEffects when its
 * animation ends, which drops the head and dispatches the next effect. Live battle state is read
 * from UsoloDataStore models, and status changes arrive through the listener callbacks that
 * Prepare registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Gemini;
using SingleCampaign.Structure;
using NowUtility;

namespace SingleCampaign
{
    /// <summary>
    /// The three listener interfaces let the abnormal-status actions call OnPossession, OnRelease,
    /// OnPoisonDamage and OnHealHP on this enemy. That only happens once Prepare has registered it
    /// under its battle enemy id.
    /// </summary>
    public class EnemyActionPlayer : MonoBehaviour, IHealingStateAction, IAbnormalStateEventListener, IPoisonStateEventListener
    {
        /// <summary>
        /// For a minion this is the Animator on this object. For a boss, bossPrepare replaces it
        /// with the Animator of the Character child, so boss body animations and the Animator-based
        /// waitAnimation timings use that child.
        /// </summary>
        private Animator playController;
        /// <summary>
        /// Whichever instance dispatches an effect sets this. When it is true, this enemy invokes
        /// the continuation passed to PlayDamage, PlayBuff, PlayDebuff, PlayRecover or
        /// PlayAbnormalRecover after its animation, and that advances the attacker's effect queue.
        /// </summary>
        public bool IsFinal;																//最後のエフェクトが終了したか判定するためのフラグ
        public GameObject TargetWrapper;
        public Text TargetNum;
        public GameObject TargetIcon;
        public Button LockOnBtn;
        /// <summary>
        /// Key for every lookup in ActiveEnemiesInfo and TargetEnemyInfo, and the id sent when
        /// locking on. These lookups use this field, not the id inside EnemyParam, so the two must
        /// agree.
        /// </summary>
        public int BattleDataId;																//MoWikiのビューの敵テーブルに登録されているID
        public GameObject TargetCursors;
        public Animator LockOnAnimator;
        public ViewManager Manager;
        public GameObject GuegeMask;
        public GameObject BarSecond;
        /// <summary>
        /// maxHP and hp hold what the gauge currently shows. HPUpdate compares hp with
        /// EnemyParam.hp to choose between a trailing and an instant change. hp starts at 0, so the
        /// first update with positive HP snaps both bars straight to the value.
        /// </summary>
        private double maxHP;
        private double hp;
        /// <summary>
        /// Set in Prepare and merged in place by PlayDamage. The poison and healing callbacks
        /// overwrite its hp directly before refreshing the gauge.
        /// </summary>
        public SingleCampaign.Structure.EnemyInfo EnemyParam;												//このクラスが所有している実際の敵パラメータ情報
        /// <summary>
        /// Bound in Awake to the controller's enemy-target sync method. LockOn calls it with
        /// BattleDataId.
        /// </summary>
        private System.Action<double> synchronizeTargetAction;
        /// <summary>
        /// Normal HP gradient pair, restored by releasePoison. The two poison colours below replace
        /// this pair in onPoison.
        /// </summary>
        private Color hpGuageLeftColor = new Color(0xaf / 255.0f, 0x00 / 255.0f, 0x00 / 255.0f);
        private Color hpGuageRightColor = new Color(0xfe / 255.0f, 0x00 / 255.0f, 0x00 / 255.0f);
        private Color hpGuagePoisonColorLeft = new Color(0x78 / 255.0f, 0x00 / 255.0f, 0xff / 255.0f);
        private Color hpGuagePoisonColorRight = new Color(0xaf / 255.0f, 0x00 / 255.0f, 0xd5 / 255.0f);

        public bool IsBoss;
        /// <summary>
        /// Queue of the current attack's effects. Index 0 is always the effect being played, and
        /// SpliceEffects removes it once a final target finishes.
        /// </summary>
        private List<EffectInfo> effects;
        private SkillAttackFactInfo attackInfo;
        /// <summary>
        /// Rewards are copied here in Prepare. After spawning, setDropObjects nulls the arrays and
        /// generateMoney and generateExp zero the amounts, so a repeated PlayDeadEnd spawns nothing
        /// more.
        /// </summary>
        private DropCardInfo[] dropcards;
        private DropItemInfo[] dropitems;
        private int moneyValue;
        private double expValue;

        public GameObject DamageValueWrapper;
        public Animator DamageAnim;
        public Text DamageNum;
        public Text Name;

        public GameObject RecoverValueWrapper;
        public Animator RecoverAnim;
        public Text RecoverNum;

        public GameObject AttackBuffIcon;
        public GameObject AttackDeBuffIcon;
        public GameObject DefenseBuffIcon;
        public GameObject DefenseDeBuffIcon;
        /// <summary>
        /// Running icon-expiry coroutines, one per icon. StatusChange and statusChangeStart stop
        /// the stored coroutine before starting another, so each icon has at most one live timer.
        /// </summary>
        private IEnumerator attackBuffTimer;
        private IEnumerator attackDebuffTimer;
        private IEnumerator defBuffTimer;
        private IEnumerator defDebuffTimer;

        public Animator BossEffectAnimator;
        /// <summary>
        /// Set at the end of PlayDeadEnd. It stops a boss's defeat animation and sound from
        /// replaying, and it stops releasePoison from returning a dead minion to its idle state.
        /// </summary>
        private bool isDead = false;

        /// <summary>
        /// Last rounded value seen for each buff kind. sendBuffCommand compares new status values
        /// against these to decide whether the animation plays again, then stores the new value.
        /// </summary>
        public double AtkBuffValue;												// 攻撃上昇の値.
        public double AtkDebuffValue;                                           // 攻撃減少の値.
        public double DefBuffValue;                                             // 防御上昇の値.
        public double DefDebuffValue;                                           // 防御減少の値.

        public GameObject ConfuseEffect;                                        // 混乱エフェクト.
        public GameObject PoisonEffect;                                         // 毒エフェクト.
        public GameObject HealingEffect;                                        // 回復エフェクト.
        public GameObject BlindEffect;                                          // 暗闇エフェクト.
        public GameObject SpeedUpEffect;                                        // 行動速度上昇エフェクト.
        public GameObject SpeedDownEffect;                                      // 行動速度減少エフェクト.
        public GameObject ParalysisEffect;                                      // 麻痺エフェクト.
        /// <summary>
        /// false means the effect is pending display. selectNegativeEffect and selectPositiveEffect
        /// show pending effects, and each on* method sets its flag back to true. All flags start
        /// true, so nothing is pending at first.
        /// </summary>
        private bool playedPoison = true;                                       // 毒エフェクト再生フラグ.
        private bool playedConfuse = true;                                      // 混乱エフェクト再生フラグ.
        private bool playedHealing = true;                                      // 回復再生フラグ.
        private bool playedBlind = true;                                        // 暗闇再生フラグ.
        private bool playedSpeedUp = true;                                      // 行動速度上昇再生フラグ.
        private bool playedSpeedDown = true;                                    // 行動速度減少再生フラグ.
        private bool playedParalysis = true;                                    // 麻痺再生フラグ.

        /// <summary>
        /// EffectSelect raises this with the effect about to be dispatched, before any target is
        /// told about it.
        /// </summary>
        public event Action<EnemyActionPlayer, EffectInfo> OnShowEffect;		//エフェクトの再生時に割り込み可能にする

        // Use this for initialization
        private void Start()
        {
            // Awake has already set Manager by this point. If another enemy under Manager.Right
            // has the same object name, this instance destroys itself and leaves the other in
            // place. That keeps names unique for the name-based GameObject.Find lookups in the
            // send methods.
            var enemies = this.Manager.Right.GetComponentsInChildren<EnemyActionPlayer>();
            foreach (var enemy in enemies)
            {
                if (enemy.gameObject.name == this.gameObject.name && enemy.gameObject != this.gameObject)
                {
                    Debug.LogError("既に同じ敵[" + this.gameObject.name + "]のオブジェクトが存在しています");
                    DestroyImmediate(this.gameObject);
                    break;
                }
            }
        }
        private void Awake()
        {
            // Runs before Start and before any Prepare call. The manager is found by the object
            // name GameManager; without that object the GetComponent call throws and nothing else
            // in this class can work.
            playController = gameObject.GetComponent<Animator>();
            Manager = GameObject.Find("GameManager").GetComponent<ViewManager>();
            var controller = Manager.GetComponent<BehaviourController>();
            synchronizeTargetAction = controller.SendSynchronizeEnemyTargetData;
            // Keeps the lock-on number in step whenever the controller reports a change in target
            // counts. Prepare also calls the same method once for the initial value.
            controller.OnChangedEnemyTargetCounts += this.updateTargetEnemyCount;
        }

        // Update is called once per frame
        private void Update()
        {
        }

        //このスクリプトのインスタンスが持つ、敵のパラメータ情報をセット
        public void Prepare(EnemyInfo info, string _name, bool isFirstAppeare = false)
        {
            // Must run before combat. It stores the record and copies the drop cards, drop items,
            // money and exp out of it for use by PlayDeadEnd.
            this.EnemyParam = info;
            this.dropcards = this.EnemyParam.drop_cards;
            this.dropitems = this.EnemyParam.drop_items;
            this.moneyValue = this.EnemyParam.drop_virtual_money;
            this.expValue = this.EnemyParam.drop_exp;

            // Registers this object with each of the six state actions under the enemy's data id.
            // That is how their callbacks reach OnPossession, OnRelease, OnPoisonDamage and
            // OnHealHP.
            AbnormalStatusManager.Instance.GetStateAction<ConfusionStateAction>().AddEnemyEventListener(info.usolo_battle_enemy_data_id, this);
            AbnormalStatusManager.Instance.GetStateAction<ParalysisStateAction>().AddEnemyEventListener(info.usolo_battle_enemy_data_id, this);
            AbnormalStatusManager.Instance.GetStateAction<PoisonStateAction>().AddEnemyPoisonEventListener(info.usolo_battle_enemy_data_id, this);
            AbnormalStatusManager.Instance.GetStateAction<HealingStateAction>().AddEnemyHealEventListener(info.usolo_battle_enemy_data_id, this);
            AbnormalStatusManager.Instance.GetStateAction<BlindnessStateAction>().AddEnemyEventListener(info.usolo_battle_enemy_data_id, this);
            AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>().AddEnemyEventListener(info.usolo_battle_enemy_data_id, this);

            //全体攻撃時示すバフ・デバフの値
            foreach (var status in info.statuses)
            {
                // Seeds the compare-against values used by sendBuffCommand. Codes 50, 51, 60 and
                // 62 fill attack up, attack down, defence up and defence down. Values are rounded
                // to three places away from zero, so 1.2345 becomes 1.235, the same rounding
                // sendBuffCommand applies before comparing.
                if (status.status_effect == 50) this.AtkBuffValue = Math.Round(status.value, 3, MidpointRounding.AwayFromZero);
                else if (status.status_effect == 51) this.AtkDebuffValue = Math.Round(status.value, 3, MidpointRounding.AwayFromZero);
                else if (status.status_effect == 60) this.DefBuffValue = Math.Round(status.value, 3, MidpointRounding.AwayFromZero);
                else if (status.status_effect == 62) this.DefDebuffValue = Math.Round(status.value, 3, MidpointRounding.AwayFromZero);
            }
            //雑魚敵専用処理
            if (!this.IsBoss)
            {
                // Minions use the UI references already held in the public fields and set
                // everything up now. Bosses look theirs up in bossPrepare instead.
                this.Name.text = this.EnemyParam.name;
                this.LockOnBtn.onClick.AddListener(this.LockOn);
                updateTargetEnemyCount();
                this.textScaler(this.Name);
                this.HPUpdate();
                // Raises the damage number canvas to sorting order 90. bossPrepare does the same
                // for bosses.
                this.DamageValueWrapper.transform.FindChild("UICanvas").gameObject.GetComponent<Canvas>().sortingOrder = 90;
                // setStatusEffects must run before FirstStatusEffectSet. It finds and hides the
                // effect objects that the initial statuses then switch back on.
                this.setStatusEffects();
                this.FirstStatusEffectSet(info.statuses);
            }
            else
            {
                // Bosses are prepared in a coroutine that resumes at the end of this frame. Until
                // then the boss UI fields, BossEffectAnimator and the boss playController are not
                // yet bound.
                StartCoroutine(this.bossPrepare(info, _name, isFirstAppeare));
            }
        }
        //GameObjectを直接指定してバフ・デバフアイコンを取得する。
        private void getBossStatusIcon()
        {
            // Looks up the four buff and debuff icons by name under BossUI/StatusIcons(Clone).
            // StatusChange also calls this for minions whenever an icon is missing, and that needs
            // the same children to exist.
            GameObject go = this.transform.FindChild("BossUI").gameObject;
            this.AttackBuffIcon = go.transform.FindChild("StatusIcons(Clone)").FindChild("AtkUp").transform.gameObject;  // アタックアップの場合
            this.AttackDeBuffIcon = go.transform.FindChild("StatusIcons(Clone)").FindChild("AtkDown").transform.gameObject; // アタックダウンの場合
            this.DefenseBuffIcon = go.transform.FindChild("StatusIcons(Clone)").FindChild("DefUp").transform.gameObject; // デフェンスアップの場合
            this.DefenseDeBuffIcon = go.transform.FindChild("StatusIcons(Clone)").FindChild("DefDown").transform.gameObject; // デフェンスダウンの場合
        }
        //GameObjectを直接指定してステータスエフェクトアイコンを取得する。
        private void setStatusEffects()
        {
            GameObject go;
            if (this.IsBoss)
            {
                // Boss effect objects live under BossEffects, while minion effect objects are
                // direct children of this object.
                go = this.transform.FindChild("BossEffects").gameObject;
            }
            else
            {
                go = this.gameObject;
            }

            // Every effect object starts hidden. The on* methods switch them on and the release*
            // methods switch them off.
            this.ConfuseEffect = go.transform.FindChild("CharStatusEffect_004").gameObject;       // 混乱エフェクトの場合
            this.ConfuseEffect.SetActive(false);

            this.PoisonEffect = go.transform.FindChild("CharStatusEffect_001").gameObject;        // 毒エフェクトの場合
            this.PoisonEffect.SetActive(false);

            this.HealingEffect = go.transform.FindChild("CharStatusEffect_005").gameObject;       // 回復エフェクトの場合
            this.HealingEffect.SetActive(false);

            this.BlindEffect = go.transform.FindChild("CharStatusEffect_003").gameObject;         // 暗闇エフェクトの場合
            this.BlindEffect.SetActive(false);

            this.SpeedUpEffect = go.transform.FindChild("CharStatusEffect_020").gameObject;       // 行動速度上昇エフェクトの場合
            this.SpeedUpEffect.SetActive(false);

            this.SpeedDownEffect = go.transform.FindChild("CharStatusEffect_021").gameObject;     // 行動速度減少エフェクトの場合
            this.SpeedDownEffect.SetActive(false);

            this.ParalysisEffect = go.transform.FindChild("CharStatusEffect_002").gameObject;     // 麻痺エフェクトの場合
            this.ParalysisEffect.SetActive(false);
        }
        //ボス専用準備処理
        private IEnumerator bossPrepare(EnemyInfo info, string _name, bool isFirstAppeare = false)
        {
            // Waits for the end of the frame before searching children. After that, every boss UI
            // reference is bound by name from BossUI, replacing any earlier values in those
            // fields.
            yield return new WaitForEndOfFrame();

            GameObject ui = this.transform.FindChild("BossUI").gameObject;
            GameObject ef = this.transform.FindChild("BossEffects").gameObject;
            // From here on playController is the Character child's Animator. Knockback, defeat and
            // poison-colour animations for the boss play on it.
            this.playController = this.transform.FindChild("Character").GetComponent<Animator>();

            this.BossEffectAnimator = ef.GetComponent<Animator>();
            this.getBossStatusIcon();
            this.AttackBuffIcon.SetActive(false);
            this.AttackDeBuffIcon.SetActive(false);
            this.DefenseBuffIcon.SetActive(false);
            this.DefenseDeBuffIcon.SetActive(false);

            this.TargetWrapper = ui.transform.FindChild("Target").gameObject;
            this.TargetNum = this.TargetWrapper.transform.FindChild("targetNum").GetComponent<Text>();
            this.TargetIcon = this.TargetWrapper.transform.FindChild("TargetIcon").gameObject;
            this.LockOnBtn = this.TargetWrapper.transform.FindChild("LockButton").GetComponent<Button>();
            this.TargetCursors = ui.transform.FindChild("TargetCursorForEnemy").gameObject;
            this.LockOnAnimator = this.TargetCursors.GetComponent<Animator>();
            this.TargetCursors.SetActive(false);
            this.GuegeMask = ui.transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("hpGuage").gameObject;
            this.BarSecond = ui.transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("SecondBar").gameObject;
            this.DamageValueWrapper = ui.transform.FindChild("EnemyDamageValueEffect_Default").gameObject;
            this.DamageAnim = this.DamageValueWrapper.GetComponent<Animator>();
            this.DamageNum = this.DamageValueWrapper.transform.FindChild("UICanvas").transform.FindChild("number").GetComponent<Text>();
            this.DamageValueWrapper.SetActive(false);
            this.RecoverValueWrapper = ui.transform.FindChild("EnemyRecoverValueEffect_Default").gameObject;
            this.RecoverAnim = this.RecoverValueWrapper.GetComponent<Animator>();
            this.RecoverNum = this.RecoverValueWrapper.transform.FindChild("UICanvas").transform.FindChild("number").GetComponent<Text>();
            this.RecoverValueWrapper.SetActive(false);
            this.Name = ui.transform.FindChild("Name").GetComponent<Text>();
            var attrIcon = ui.transform.FindChild("AttrIcon").GetComponent<Image>();
            // Attributes count from 1: attribute 1 picks AttributeIcons[0] and attribute 3 picks
            // AttributeIcons[2].
            attrIcon.sprite = Manager.AttributeIcons[info.attribute - 1];

            this.LockOnBtn.onClick.AddListener(this.LockOn);
            updateTargetEnemyCount();
            this.Name.text = info.name;

            //BarSecondのサイズ設定
            this.BarSecond.GetComponent<RectTransform>().sizeDelta = new Vector2(107.0f, 9.0f);
            // Both bars get the same size, so the ratios HPUpdate writes into their X scale line
            // up.
            this.GuegeMask.GetComponent<RectTransform>().sizeDelta = new Vector2(107.0f, 9.0f);

            this.textScaler(this.Name);
            this.HPUpdate();

            this.DamageValueWrapper.transform.FindChild("UICanvas").gameObject.GetComponent<Canvas>().sortingOrder = 90;

            //登場イベント以外では登場時エフェクトやデフォルトアニメーションをキャンセルする
            if (!isFirstAppeare || !info.is_big_boss)
            {
                // Only the first appearance of a big boss keeps its entrance effect, played below.
                // Every other call hides the DefeatBoss and start effects. It also jumps the
                // Character animator to the state named _name if layer 0 has it.
                this.transform.FindChild("BossEffects").transform.FindChild("DefeatBoss").gameObject.SetActive(false);
                this.transform.FindChild("BossEffects").transform.FindChild("start").gameObject.SetActive(false);

                var characterAnimator = this.transform.FindChild("Character").transform.GetComponent<Animator>();
                if (characterAnimator != null && characterAnimator.HasState(0, Animator.StringToHash(_name)))
                {
                    this.transform.FindChild("Character").transform.GetComponent<Animator>().Play(_name);
                }
            }
            else
            {
                this.BossEffectAnimator.Play("AppearBossAnimEffect");
            }

            this.setStatusEffects();
            // StatusChange shows buff icons from the live battle data. FirstStatusEffectSet then
            // shows status effects from the statuses passed in.
            this.StatusChange();
            this.FirstStatusEffectSet(info.statuses);
        }
        //一つのテキストのスケールを調整する。
        private void textScaler(Text txt)
        {
            // Shrinks the text so its preferred width fits the rect. A rect width of 100 and a
            // preferred width of 125 give 0.8, which multiplies the current X and Y scale. A ratio
            // of 1 or more leaves the text alone, so it is never enlarged. Each call multiplies
            // the current scale again.
            RectTransform targetRect = txt.gameObject.GetComponent<RectTransform>();

            float width = targetRect.rect.width;
            float textWidth = txt.preferredWidth;
            float changeScale = width / textWidth;

            if (changeScale < 1f)
            {
                targetRect.localScale = new Vector3(targetRect.localScale.x * changeScale, targetRect.localScale.y * changeScale, targetRect.localScale.z);
            }
        }

        //敵情報がまだ取得されていない状態で初回起動時呼び出される。invokeで呼び出す。
        public void Initialize(EnemyInfo info)
        {
            // Runs the full Prepare with no boss state name and no entrance flag. It then plays
            // the rare entrance animation on playController when the record is marked rare.
            Prepare(info, string.Empty);

            if (EnemyParam.is_rare)
            {
                playController.Play("AppearRareAnim");
            }
        }

        public void PlayDamage(Action action, SingleCampaign.Structure.EnemyInfo info, int attr)
        {
            // Merges the new record into EnemyParam, then shows the damage number for 1.5 seconds.
            // PlayDamageValueAnim colours it by comparing the attack attribute with the enemy's
            // own.
            EnemyParam.Merge(info);
            DamageValueWrapper.SetActive(true);
            PlayDamageValueAnim(attr, EnemyParam.attribute);
            StartCoroutine(waitAnimation(1.5f, () =>
            {
                DamageValueWrapper.SetActive(false);
            }));

            // Life or death is decided by the live model, not EnemyParam. With no model, only a
            // final target continues the chain, and it does so at once. An enemy absent from the
            // model, or at 0 HP or below, goes to PlayDeadEnd. Otherwise a knockback plays and a
            // final target continues after 0.733 seconds.
            ActiveEnemiesInfo enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if (enemies == null)
            {
                if (IsFinal)
                    action();
                return;
            }

            SingleCampaign.Structure.EnemyInfo nowInfo = enemies.GetEnemyInfoById(BattleDataId);
            if (nowInfo == null)
            {
                PlayDeadEnd(action);
                return;
            }
            else if (nowInfo.hp > 0)
            {
                string attackType = IsBoss ? "BossKnockback" : "DefeatMinionAnim_damage";
                float animationTime = 0.733f;
                playController.Play(attackType);
                if (IsFinal)
                    StartCoroutine(waitAnimation(animationTime, action));
            }
            else
            {
                PlayDeadEnd(action);
            }
        }

        //スキルと自身の属性に基づいてダメージエフェクトを切り変える
        private void PlayDamageValueAnim(int skill_attr, int my_attr)
        {
            // Three attributes form a cycle. A None skill is resisted by Fly and is strong against
            // Party. A Fly skill is resisted by Party and is strong against None. A Party skill is
            // resisted by None and is strong against Fly. Matching attributes, or any other value,
            // leave both flags false. Example: a Fly skill on a None enemy sets weak and plays the
            // Weak animation.
            bool weak = false;
            bool resistance = false;
            //スキル属性が無属性
            if (skill_attr == (int)SkillAttribute.None)
            {
                if (my_attr == (int)SkillAttribute.None)
                {
                    weak = false;
                    resistance = false;
                }
                else if (my_attr == (int)SkillAttribute.Fly)
                {
                    weak = false;
                    resistance = true;
                }
                else if (my_attr == (int)SkillAttribute.Party)
                {
                    weak = true;
                    resistance = false;
                }
            }
            //スキル属性が飛行型
            if (skill_attr == (int)SkillAttribute.Fly)
            {
                if (my_attr == (int)SkillAttribute.Fly)
                {
                    weak = false;
                    resistance = false;
                }
                else if (my_attr == (int)SkillAttribute.Party)
                {
                    weak = false;
                    resistance = true;
                }
                else if (my_attr == (int)SkillAttribute.None)
                {
                    weak = true;
                    resistance = false;
                }
            }
            //スキル属性がパーティー型
            if (skill_attr == (int)SkillAttribute.Party)
            {
                if (my_attr == (int)SkillAttribute.Party)
                {
                    weak = false;
                    resistance = false;
                }
                else if (my_attr == (int)SkillAttribute.None)
                {
                    weak = false;
                    resistance = true;
                }
                else if (my_attr == (int)SkillAttribute.Fly)
                {
                    weak = true;
                    resistance = false;
                }
            }

            // The current DamageNum text gets wrapped in a rich-text colour tag, so the caller
            // must set the plain number before this runs.
            if (weak && !resistance)
            {
                DamageNum.text = "<color=#e71818>" + DamageNum.text + "</color>";
                DamageAnim.Play("DamageValueEffect_Weak");
                return;
            }
            else if (!weak && resistance)
            {
                DamageNum.text = "<color=#1372ff>" + DamageNum.text + "</color>";
                DamageAnim.Play("DamageValueEffect_Resistance");
                return;
            }
            DamageNum.text = "<color=#FFFFFF>" + DamageNum.text + "</color>";
            DamageAnim.Play("DamageValueEffect_Default");
        }

        //文字列を送ると再生してくれるやつ
        public void PlaySkillEffect(string effect_code)
        {
            // State names get the SkillEffect_ prefix. Bosses play them on BossEffectAnimator,
            // which stays null until bossPrepare runs, so a boss call before then is ignored.
            if (this.IsBoss)
            {
                if (this.BossEffectAnimator == null) return;
                this.BossEffectAnimator.Play("SkillEffect_" + effect_code);
            }
            else
            {
                Debug.Log("effect_code: " + effect_code);
                this.playController.Play("SkillEffect_" + effect_code);
            }
        }

        //攻撃が命中してダメージを与えるエフェクトを再生する
        public void PlayAttackEffect(string effect_code)
        {
            // The code is appended to AttackEffect00, so sendDamageCommand's code 001_002_003
            // plays the state AttackEffect00001_002_003.
            if (this.IsBoss)
            {
                if (this.BossEffectAnimator == null)
                {
                    Debug.LogError("ボスのエフェクト無いよ");
                    return;
                }
                this.BossEffectAnimator.Play("AttackEffect00" + effect_code);
            }
            else
            {
                this.playController.Play("AttackEffect00" + effect_code);
            }
        }

        //情報UIをふっとばす
        public void DisposeInformationUI()
        {
            // Hides the HP, name, lock-on target and attribute icon. PlayDeadEnd appends this to
            // the continuation, and for a minion that is not final it schedules this alone after
            // the defeat animation.
            if (this.IsBoss)
            {
                this.transform.FindChild("BossUI").transform.FindChild("HP").gameObject.SetActive(false);
                this.transform.FindChild("BossUI").transform.FindChild("Name").gameObject.SetActive(false);
                this.transform.FindChild("BossUI").transform.FindChild("Target").gameObject.SetActive(false);
                this.transform.FindChild("BossUI").transform.FindChild("AttrIcon").gameObject.SetActive(false);
            }
            else
            {
                this.transform.FindChild("HP").gameObject.SetActive(false);
                this.transform.FindChild("Name").gameObject.SetActive(false);
                this.transform.FindChild("Target").gameObject.SetActive(false);
                this.transform.FindChild("AttrIcon").gameObject.SetActive(false);
            }
        }

        //やられちゃったり
        public void PlayDeadEnd(System.Action action)
        {
            // For card-attack enemy records nothing happens until the last card attack. On that
            // early return the action passed in is not invoked.
            var cardInfo = this.EnemyParam as SamkinCardAttackEnemyInfo;
            if (cardInfo != null && !cardInfo.IsLastCardAttack)
            {
                return;
            }

            // += builds a multicast delegate. Invoking action later runs the caller's continuation
            // first and then hides this enemy's UI.
            action += this.DisposeInformationUI;
            this.TargetCursors.SetActive(false);
            this.AttackBuffIcon.SetActive(false);
            this.AttackDeBuffIcon.SetActive(false);
            this.DefenseBuffIcon.SetActive(false);
            this.DefenseDeBuffIcon.SetActive(false);
            this.releaseConfusion();
            this.releasePoison();
            this.releaseHealing();
            this.releaseBlind();
            this.releaseParalysis();
            this.releaseSpeedDown();
            this.releaseSpeedUp();

            // Removes this enemy from the lock-on targets and notifies the manager before any
            // animation plays.
            var enemyTarget = UsoloDataStore.Instance.GetModel<TargetEnemyInfo>();
            enemyTarget.RemoveByTargetId(this.BattleDataId);
            this.Manager.OnDefeatEnemy();

            if (this.IsBoss)
            {
                var defeatBossObject = base.gameObject.transform.FindChild("DefeatBoss");

                if (defeatBossObject != null)
                {
                    defeatBossObject.gameObject.SetActive(true);
                }

                // The isDead guard means a second PlayDeadEnd on a dead boss skips the defeat
                // animation and sound.
                if (!this.isDead)
                {
                    this.playController.Play("DefeatBossAnim");
                    this.BossEffectAnimator.Play("DefeatBossAnimEffect");
                    Debug.Log("_______________ボス死亡");
                    SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_SC_DefeatBossAnim_transform"));
                }

                // A boss continues the chain when the Character animator's current state ends, and
                // spawns rewards only when it is final. A minion always spawns rewards and waits a
                // fixed 1.966 seconds. A final minion then continues the chain, while any other
                // minion only hides its UI.
                if (IsFinal)
                {
                    StartCoroutine(waitAnimation(this.playController, action));
                    this.setDropObjects();
                    this.generateMoney();
                    this.generateExp();
                }
            }
            else
            {
                if (IsFinal)
                {
                    StartCoroutine(waitAnimation(1.966f, action));
                }
                else
                {
                    StartCoroutine(waitAnimation(1.966f, this.DisposeInformationUI));
                }
                this.playController.Play("DefeatMinionAnim");
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_DefeatMinionAnim"));
                this.setDropObjects();
                this.generateMoney();
                this.generateExp();
            }
            this.isDead = true;
        }
        //ドロップ品を生成する
        private void setDropObjects()
        {
            // Spawns one drop box per dropped item, then one per dropped card, each chosen by
            // rarity. Items also play a rarity sound. Rarities outside the three ranks spawn
            // nothing. A null item array returns here, before the cards are looked at.
            if (this.dropitems == null)
            {
                Debug.Log("アイテム配列自体無し");
                return;
            }
            for (int i = 0; i < this.dropitems.Length; i++)
            {
                var item = this.dropitems[i];
                GameObject dropbox = null;
                GameObject createdObject = this.gameObject;
                switch ((int)item.drop_rarity)
                {
                    case (int)ItemRank.Common:
                        this.generateDropObjects("ObtainItemEffect_R", (int)ItemRank.Common, i);
                        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainItemEffect_R"));
                        break;
                    case (int)ItemRank.Rare:
                        this.generateDropObjects("ObtainItemEffect_SR", (int)ItemRank.Rare, i);
                        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainItemEffect_SR"));
                        break;
                    case (int)ItemRank.SuperRare:
                        this.generateDropObjects("ObtainItemEffect_SSR", (int)ItemRank.SuperRare, i);
                        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainItemEffect_SSR"));
                        break;
                }
            }
            // Clearing the arrays keeps a repeated death from dropping again.
            this.dropitems = null;
            if (this.dropcards == null)
            {
                Debug.Log("dropcard is null");
                return;
            }
            for (int i = 0; i < this.dropcards.Length; i++)
            {
                var item = this.dropcards[i];
                GameObject dropbox = null;
                GameObject createdObject = this.gameObject;
                switch ((int)item.drop_rarity)
                {
                    case (int)ItemRank.Common:
                        this.generateDropObjects("ObtainItemEffect_R", (int)ItemRank.Common, i);
                        break;
                    case (int)ItemRank.Rare:
                        this.generateDropObjects("ObtainItemEffect_SR", (int)ItemRank.Rare, i);
                        break;
                    case (int)ItemRank.SuperRare:
                        this.generateDropObjects("ObtainItemEffect_SSR", (int)ItemRank.SuperRare, i);
                        break;
                }
            }
            this.dropcards = null;
        }

        private float createRandomDropboxPosition(int idx)
        {
            // The first drop sits at the centre. Later drops get Random.Range(-10, 10) times
            // 0.018, which lies between -0.18 and 0.18 on each axis; a roll of 5 gives 0.09.
            if (idx == 0) return 0f;
            float res = UnityEngine.Random.Range(-10f, 10f);
            return res * 0.018f;
        }
        //ドロップボックスを生成
        private void generateDropObjects(string name, int reality, int idx)
        {
            // Drops are staggered 0.3 seconds apart by index, so the third one (idx 2) spawns
            // after 0.6 seconds. Each box places its child named after the prefab plus _c at a
            // random offset.
            CoroutineUtil.InvokeWaitDelay(this, idx * 0.3f, () =>
            {
                var box = this.loadobject(name);
                if (box == null)
                {
                    Debug.Log("箱なし");
                    return;
                }
                var cell = box.transform.FindChild(name + "_c").gameObject;
                if (cell == null || cell.GetComponent<RectTransform>() == null)
                {
                    return;
                }
                var cell_t = cell.GetComponent<RectTransform>();
                // Every rank, for both bosses and minions, uses the same random offset rule, and
                // idx 0 stays at the centre.
                if (reality == (int)ItemRank.Common)
                {
                    cell_t.localPosition = new Vector3(this.createRandomDropboxPosition(idx), this.createRandomDropboxPosition(idx), 0f);
                }
                else if (reality == (int)ItemRank.Rare)
                {
                    if (this.IsBoss)
                    {
                        cell_t.localPosition = new Vector3(this.createRandomDropboxPosition(idx), this.createRandomDropboxPosition(idx), 0f);
                    }
                    else
                    {
                        cell_t.localPosition = new Vector3(this.createRandomDropboxPosition(idx), this.createRandomDropboxPosition(idx), 0f);
                    }
                }
                else if (reality == (int)ItemRank.SuperRare)
                {
                    if (this.IsBoss)
                    {
                        cell_t.localPosition = new Vector3(this.createRandomDropboxPosition(idx), this.createRandomDropboxPosition(idx), 0f);
                    }
                    else
                    {
                        cell_t.localPosition = new Vector3(this.createRandomDropboxPosition(idx), this.createRandomDropboxPosition(idx), 0f);
                    }
                }

                var anim = box.GetComponent<Animator>();
                GameObject target = null;

                //ドロップボックス移動
                var moveanim = new System.Action(() =>
                {
                    // 1.3 seconds after spawning, the box flies to the scene object ToDrop_
                    // followed by the rank number, over 0.5 seconds.
                    target = GameObject.Find("ToDrop_" + reality.ToString());
                    float timer = 0.5f;
                    iTween.MoveTo(box, target.transform.position, timer);
                });

                //移動後の削除処理
                var destroyprc = new System.Action(() =>
                {
                    // When the box's own animation ends, the box is destroyed, the UI counter for
                    // that rank goes up and the obtained-item list is synced. If either manager
                    // object is missing, the counts stay as they were.
                    UnityEngine.GameObject.Destroy(box);
                    MainUI ui = NullSafeUtil.GetComponent<MainUI>(GameObject.Find("UIManager"),false);
                    BehaviourController behave = NullSafeUtil.GetComponent<BehaviourController>(GameObject.Find("GameManager"),false);
                    if( ui!=null && behave!=null)
                    {
                        ui.SetItemNum(reality);
                        behave.SendSynchronizeObtainedItems(ui.ObtainedItems);
                    }
                });

                // Both coroutines start together. The move fires on a fixed 1.3 second delay,
                // while destruction waits for the length of the box Animator's current state.
                StartCoroutine(this.waitAnimation(1.3f, moveanim));
                StartCoroutine(this.waitAnimation(anim, destroyprc));

            });
        }
        //おらおらオブジェクトよ生成しやがれ
        private GameObject loadobject(string prefabName)
        {
            // Instantiates the named prefab from the obtain-effect bundle and parents it to this
            // enemy at the local origin. It is scaled 507 for bosses and 1 for minions. Drop
            // boxes, coins and exp all come through here.
            UnityEngine.GameObject res =
                (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(AssetLoader.Instance.GetAsset("singlecampaign_obtain_effect", prefabName, true));

            GameObject parent = this.gameObject;

            res.transform.parent = parent.transform;

            res.transform.localPosition = new Vector3(0, 0, 0);

            if (this.IsBoss)
            {
                res.transform.localScale = new Vector3(507, 507, 507);
            }
            else
            {
                res.transform.localScale = new Vector3(1, 1, 1);
            }

            return res;
        }
        //貨幣を生成
        private void generateMoney()
        {
            // Zero money spawns nothing. The amount is copied into moneyToGain before moneyValue
            // is cleared, so the delayed callback adds the right sum while a repeat call adds
            // nothing.
            if (this.moneyValue == 0) return;
            var coins = this.loadobject("ObtainGoldEffect");
            var coin_anim = coins.GetComponent<Animator>();

            // After 1.4 seconds the coins play a sound and fly to DropArea/MoneyDrop over 0.6
            // seconds. When the coin Animator's current state ends, the coins are destroyed and
            // the money is added to the battle totals and shown.
            float animationTime = 1.4f;
            int moneyToGain = this.moneyValue;
            var a = new System.Action(delegate()
            {
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainGoldEffect"));
                
                var target = GameObject.Find("DropArea/MoneyDrop");
                float timer = 0.6f;

                iTween.MoveTo(coins, target.transform.position, timer);
                var action = new System.Action(() =>
                {
                    UnityEngine.GameObject.Destroy(coins);
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().AddMoney(moneyToGain);
                    GameObject.Find("UIManager").GetComponent<MainUI>().UpdateMoney();
                });
                StartCoroutine(waitAnimation(coin_anim, action));
            });

            this.moneyValue = 0;

            StartCoroutine(waitAnimation(animationTime, a));
        }
        //経験値を生成
        private void generateExp()
        {
            // Follows the same pattern as generateMoney, with a 1.5 second delay and
            // DropArea/EXPDrop as the target. The amount is cut to an int, so 12.9 adds 12.
            if (this.expValue == 0) return;
            var exps = this.loadobject("ObtainExPointEffect");
            if (this.IsBoss)
            {
                // Bosses and minions get different spawn offsets under this enemy.
                exps.transform.localPosition = new Vector3(10, -20, 0);
            }
            else
            {
                exps.transform.localPosition = new Vector3(0.1f, -0.2f, 0);
            }

            var exp_anim = exps.GetComponent<Animator>();

            float animationTime = 1.5f;
            int expToGain = (int)this.expValue;

            var a = new System.Action(delegate()
            {
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_ObtainExPointEffect"));
                
                var target = GameObject.Find("DropArea/EXPDrop");
                float timer = 0.6f;

                iTween.MoveTo(exps, target.transform.position, timer);
                var action = new System.Action(() =>
                {
                    UnityEngine.GameObject.Destroy(exps);
                    UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().AddExp(expToGain);
                    GameObject.Find("UIManager").GetComponent<MainUI>().UpdateExp();
                });
                StartCoroutine(waitAnimation(exp_anim, action));
            });
            this.expValue = 0;

            StartCoroutine(waitAnimation(animationTime, a));
        }

        //Debuffアニメーション プレイ
        public void PlayDebuff(System.Action action, string _type)
        {
            // Refreshes the icons first. The animation plays only while the live record shows HP
            // above 0. A missing record counts as 0 HP, and in that case only a final target
            // continues the chain, at once.
            double hp = 0;
            this.StatusChange();

            var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if (enemies != null)
            {
                SingleCampaign.Structure.EnemyInfo info = enemies.GetEnemyInfoById(this.BattleDataId);
                if (info != null)
                {
                    hp = info.hp;
                }
            }

            if (hp > 0)
            {
                if (IsBoss)
                {
                    // A boss with no BossEffectAnimator returns before the continuation, so the
                    // chain does not advance from this target.
                    if (!this.BossEffectAnimator)
                    {
                        return;
                    }

                    if (_type == "atk")
                    {
                        this.BossEffectAnimator.Play("AtkDebuff");    // 攻撃デバフの場合
                    }
                    else if (_type == "def")
                    {
                        this.BossEffectAnimator.Play("DefDebuff");    // 防御デバフの場合
                    }
                    else
                    {
                        // Any type other than atk or def plays the generic animation and shows the
                        // negative status effects marked as pending.
                        this.BossEffectAnimator.Play("Debuff");   // 深度不明（デバッグ用）
                        this.selectNegativeEffect();
                    }
                }
                else
                {
                    if (_type == "atk")
                    {
                        this.playController.Play("AtkDebuff");    // 攻撃デバフの場合
                    }
                    else if (_type == "def")
                    {
                        this.playController.Play("DefDebuff");    // 防御デバフの場合
                    }
                    else
                    {
                        this.playController.Play("Debuff");   // 深度不明（デバッグ用）
                        this.selectNegativeEffect();
                    }
                }
                // Continues after playController's current state ends.
                if (IsFinal)
                    StartCoroutine(waitAnimation(this.playController, action));
            }
            else
            {
                if (IsFinal)
                    action();
            }
        }

        //Buffアニメーション プレイ
        public void PlayBuff(System.Action action, string _type)
        {
            // Same flow as PlayDebuff but without the HP check. Its untyped branch shows the
            // pending positive effects, healing and speed up.
            this.StatusChange();
            if (IsBoss)
            {
                if (!this.BossEffectAnimator)
                {
                    return;
                }

                if (_type == "atk")
                {
                    this.BossEffectAnimator.Play("AtkBuff");  // 攻撃バフの場合
                }
                else if (_type == "def")
                {
                    this.BossEffectAnimator.Play("DefBuff");  // 防御バフの場合
                }
                else
                {
                    this.BossEffectAnimator.Play("Buff"); // 深度不明（デバッグ用）
                    this.selectPositiveEffect();
                }
            }
            else
            {
                if (_type == "atk")
                {
                    this.playController.Play("AtkBuff");  // 攻撃バフの場合
                }
                else if (_type == "def")
                {
                    this.playController.Play("DefBuff");  // 防御バフの場合
                }
                else
                {
                    this.playController.Play("Buff"); // 深度不明（デバッグ用）
                    this.selectPositiveEffect();
                }
            }

            if (IsFinal)
            {
                StartCoroutine(waitAnimation(this.playController, action));
            }
        }

        //回復
        public void PlayRecover(System.Action action)
        {
            // The recovery number shows for 1.5 seconds only when RecoverNum holds something other
            // than empty or 0. sendRecoverCommand sets it just before calling here.
            if (!string.IsNullOrEmpty(this.RecoverNum.text) && !this.RecoverNum.text.Equals("0"))
            {
                this.RecoverValueWrapper.SetActive(true);
                this.RecoverAnim.Play("DamageValueEffect_Default");
                CoroutineUtil.InvokeWaitDelay(this, 1.5f, () =>
                {
                    this.RecoverValueWrapper.SetActive(false);
                });
            }
            if (IsBoss)
            {
                if (!this.BossEffectAnimator)
                {
                    return;
                }

                this.BossEffectAnimator.Play("Recover");
            }
            else
            {
                this.playController.Play("Recover");
            }

            if (IsFinal)
            {
                StartCoroutine(waitAnimation(this.playController, action));
            }
        }

        //異常回復
        public void PlayAbnormalRecover(System.Action action)
        {
            // Plays the cure animation on the boss effect animator or the minion animator. A final
            // target continues after playController's current state ends.
            if (IsBoss)
            {
                if (!this.BossEffectAnimator)
                {
                    return;
                }

                this.BossEffectAnimator.Play("AbnormalRecover");
            }
            else
            {
                this.playController.Play("AbnormalRecover");
            }

            if (IsFinal)
            {
                StartCoroutine(waitAnimation(this.playController, action));
            }
        }

        //ターゲット選択されている数値に変更があったよーという
        private void updateTargetEnemyCount()
        {
            // Called from Prepare and from the controller's count-change event. Without a
            // TargetEnemyInfo model the display keeps its current value.
            var targets = UsoloDataStore.Instance.GetModel<TargetEnemyInfo>();
            if (targets != null)
            {
                SetLockOnNumber(targets.GetCount(this.BattleDataId));
            }
        }

        //アニメーションの終了を待ってから、特定のコードブロックを実行する。
        private IEnumerator waitAnimation(Animator anim, System.Action action)
        {
            // Waiting for the end of the frame gives a just-issued Animator.Play time to apply, so
            // the length read below belongs to the new state. The HP gauge is refreshed at the
            // same point.
            yield return new WaitForEndOfFrame();
            this.HPUpdate();
            yield return new WaitForSeconds(anim.GetCurrentAnimatorStateInfo(0).length);
            Debug.Log("enemy: and animation");
            action();
        }
        private IEnumerator waitAnimation(float time, System.Action action)
        {
            // Refreshes the HP gauge at once, then runs action after the given seconds.
            // statusChangeStart also uses this as the icon expiry timer, so starting a timer
            // refreshes the gauge too.
            this.HPUpdate();
            yield return new WaitForSeconds(time);
            Debug.Log("enemy: and animation");
            action();
        }

        //LOCK ON ボタン(通常は非表示状態)
        private void LockOn()
        {
            // A dead enemy cannot be locked. Otherwise AllEnemyLockOff runs on the manager before
            // this cursor and its scale animation show. The id is then sent for syncing and the
            // lock sound plays.
            if (this.EnemyParam.hp <= 0)
            {
                return;
            }
            this.Manager.AllEnemyLockOff();
            this.TargetCursors.SetActive(true);
            this.LockOnAnimator.Play("GvcBossTargeScale");
            Debug.Log("LOCK ON: " + this.BattleDataId);
            synchronizeTargetAction(this.BattleDataId);
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_TargetCursorForEnemy"));
        }

        //HPゲージを外部から直接更新するときに叩いて！！
        public void HPUpdate()
        {
            // For bosses the gauge references are looked up again under BossUI on every call.
            if (this.GuegeMask == null || this.IsBoss)
            {
                this.GuegeMask = this.gameObject.transform.FindChild("BossUI").transform.FindChild("HP").FindChild("HPBG").FindChild("hpGuage").transform.gameObject;
            }
            if (this.BarSecond == null || this.IsBoss)
            {
                this.BarSecond = this.gameObject.transform.FindChild("BossUI").transform.FindChild("HP").FindChild("HPBG").FindChild("SecondBar").transform.gameObject;
            }
            if (this.EnemyParam == null)
            {
                Debug.Log("敵情報なし");
                return;
            }
            //HPGuageをアニメーションさせるFloat
            float time = 1.0f;
            //HPGuage
            if (this.EnemyParam != null)
            {
                // max_hp is floored at 1 so the ratio never divides by zero. With max_hp 200 and
                // hp 150, both bars target 0.75.
                maxHP = Mathf.Max((float)EnemyParam.max_hp, 1f);
            }
            // When HP falls, the main bar snaps to the new ratio while the second bar tweens down
            // over one second, leaving a trailing segment. When HP rises, both bars snap. Equal
            // values change nothing.
            if (this.hp > EnemyParam.hp)
            {
                this.hp = EnemyParam.hp;
                this.BarSecond.GetComponent<Image>().color = new Color(0.8039216f, 0f, 0f);
                this.GuegeMask.transform.localScale = new Vector3((float)(hp / maxHP), 1, 1);
                iTween.ScaleTo(BarSecond, iTween.Hash("x", (float)(hp / maxHP), "islocal", true, "time", time));
            }
            else if (this.hp < EnemyParam.hp)
            {
                this.hp = EnemyParam.hp;
                this.BarSecond.GetComponent<Image>().color = new Color(0.8039216f, 0f, 0f);
                this.BarSecond.transform.localScale = new Vector3((float)(hp / maxHP), 1, 1);
                this.GuegeMask.transform.localScale = new Vector3((float)(hp / maxHP), 1, 1);
            }
        }

        //ターゲットナンバーを外部から直接更新するときに叩いて！！
        public void SetLockOnNumber(int num)
        {
            if (this.TargetNum == null)
            {
                return;
            }
            // A count of 0 hides the icon and the number, while a count of 2 shows both with the
            // text 2. With TargetNum null, nothing happens.
            bool isShow = num > 0;
            this.TargetIcon.SetActive(isShow);
            this.TargetNum.gameObject.SetActive(isShow);
            this.TargetNum.text = "" + num;
        }

        //エフェクト再生の準備
        public void AttackSetUp(SkillAttackFactInfo _attackInfo)
        {
            // Starts this enemy's attack. It replaces the effect queue with a copy of the attack's
            // effects and resets the manager's status-effect play state before AttackStart. An
            // attack with no effects plays the attack animation but dispatches nothing.
            this.attackInfo = _attackInfo;
            this.effects = new List<EffectInfo>();
            this.Manager.StatusEffectPlayStateReset();

            for (int i = 0; i < attackInfo.effects.Length; ++i)
            {
                effects.Add(attackInfo.effects[i]);
            }
            this.AttackStart();
        }

        //ミス表示（現在貧弱）
        public void MissAttack()
        {
            // A miss skips the effect queue. After the attack animation and miss sound, the
            // manager checks for the next wave 0.3 seconds later.
            playController.Play("SC_enemy_attack");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_DamageValueEffect_Miss"));
            CoroutineUtil.InvokeWaitDelay(this, 0.3f, () =>
            {
                Manager.CheckNextWave();
            });
        }

        //エフェクト再生の導入
        private void AttackStart()
        {
            // The first effect is dispatched 0.3 seconds into the attack animation, together with
            // the default attack sound.
            playController.Play("SC_enemy_attack");
            Action action = () =>
            {
                EffectSelect();
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_EnemyAttackEffect_Default"));
            };
            this.StartCoroutine(this.waitAnimation(0.3f, action));
        }

        //エフェクトの再生を分解 Ver1.0
        public void EffectSelect()
        {
            // Dispatches only the head of the queue, which stays there until a final target calls
            // SpliceEffects. A category outside the five handled below dispatches nothing, so no
            // target calls SpliceEffects and the queue stops there.
            if (effects.Count == 0)
            {
                return;                 //すでにエフェクト情報が無い場合は再生しない。
            }

            var currentEffect = effects[0];
            if (OnShowEffect != null)
            {
                OnShowEffect(this, currentEffect);
            }

            if (currentEffect.category == (int)EffectCategory.Damage)
            {
                this.sendDamageCommand(currentEffect);
            }
            else if (currentEffect.category == (int)EffectCategory.Buff)
            {
                this.sendBuffCommand(currentEffect);
            }
            else if (currentEffect.category == (int)EffectCategory.Debuff)
            {
                this.sendDebuffCommand(currentEffect);
            }
            else if (currentEffect.category == (int)EffectCategory.Recover)
            {
                this.sendRecoverCommand(currentEffect);
            }
            else if (currentEffect.category == (int)EffectCategory.AbnormalRecover)
            {
                this.sendAbnormalRecoverCommand(currentEffect);
            }
        }

        //ダメージ表示部
        private
        void sendDamageCommand(EffectInfo effect)
        {
            var members = effect.members;

            //巨大エフェクト含むかは判定
            if (effect.level >= (int)EffectLevel.All)
            {
                // Effects at the whole-party level also spawn a big effect named from zero-padded
                // numbers: attribute 2 and level 3 give SkillAttackEffect_001_002_003. It is
                // parented to the object named Left and destroyed after 2 seconds. If the asset is
                // not found, this step is skipped.
                string num = "001";
                num += "_" + effect.attribute.ToString("D" + 3);
                num += "_" + effect.level.ToString("D" + 3);
                string name = "SkillAttackEffect_" + num;
                UnityEngine.Object go = AssetLoader.Instance.GetLoadedAssetBundle("singlecampaign_big_effects").LoadAsset(name);
                if (go != null)
                {
                    GameObject parent = GameObject.Find("Left");
                    GameObject ef_clone = GameObject.Instantiate(go as GameObject);
                    ef_clone.transform.SetParent(parent.transform);
                    ef_clone.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                    StartCoroutine(waitAnimation(2f, () =>
                    {
                        GameObject.Destroy(ef_clone);
                    }));
                }
            }
            // The last member whose object is found is final and continues the chain.
            int last_idx = members.Length - 1;
            while (last_idx > 0 && GameObject.Find(members[last_idx].uuid) == null) last_idx--;
            // Example: with three members where the third has no scene object, last_idx is 1 and
            // the second member is final. Index 0 is never skipped by that scan, so the first
            // member is the fallback.
            for (int member_idx = 0; member_idx < members.Length; member_idx++)
            {
                var left = GameObject.Find(effect.members[member_idx].uuid);
                if (left == null)
                {
                    continue;
                }
                var one = left.GetComponent<SoldierAction>();
                // Each found ally gets its damage text. IsFinal is reset before the final one is
                // marked, which clears any flag left over from an earlier effect.
                one.DamageNum.text = members[member_idx].damage.ToString();
                one.IsFinal = false;
                if (member_idx == last_idx)
                {
                    one.IsFinal = true;
                }

                //必殺技エフェクトじゃなければエフェクトを再生する
                string num2 = "001";
                // Per-target hit effects play only for a non-zero attribute below the whole-party
                // level, since those higher levels already got the big effect.
                if (effect.attribute != 0 && effect.level < (int)EffectLevel.All)
                {
                    num2 += "_" + effect.attribute.ToString("D" + 3);
                    num2 += "_" + effect.level.ToString("D" + 3);
                    one.PlayAttackEffect(num2);
                }

                one.PlayDamage(this.SpliceEffects);
            }
        }

        // バフのエフェクト再生 Ver1.1
        private void sendBuffCommand(EffectInfo effect)
        {
            // Buff effects target enemies. Each is found by the object name enemy_ plus its id and
            // by its live record, and entries missing either are skipped.
            var enemies = UsoloDataStore.Instance.GetModel<SingleCampaign.Structure.ActiveEnemiesInfo>();
            if (enemies == null)
            {
                return;
            }

            int target_enemy_id = 0;
            int cnt = 0;
            foreach (var enemy in effect.enemies)
            {
                target_enemy_id = enemy.usolo_battle_enemy_data_id;
                var target_enemy = GameObject.Find("enemy_" + target_enemy_id.ToString());
                var instance = enemies.GetEnemyInfoById(target_enemy_id);
                if (target_enemy == null || instance == null) continue;
                SingleCampaign.Structure.StatusInfo[] statuses = instance.statuses;
                EnemyActionPlayer target_action = target_enemy.GetComponent<EnemyActionPlayer>();
                if (target_action == null)
                {
                    continue;
                }
                if (enemy.damage > 0)
                {
                    target_action.DamageNum.text = enemy.damage.ToString();
                }
                // cnt counts only the entries that got this far. The last listed entry is
                // therefore marked final only when none before it were skipped.
                target_action.IsFinal = false;
                if (cnt + 1 == effect.enemies.Length)
                {
                    target_action.IsFinal = true;
                }
                ++cnt;

                // Icons are refreshed one second later, after the buff animation has started.
                this.StartCoroutine(this.waitAnimation(1.0f, () =>
                {
                    target_action.StatusChange();
                }));

                // At most one animation plays per target. The first not-yet-played status whose
                // rounded value differs from the stored one, or equals 1.0 for 50 and 60 or 0.0
                // for 51 and 62, is marked played. It is then animated with SpliceEffects, its
                // value is stored, and the loop stops. Example: a stored AtkBuffValue of 1.2 and a
                // new value of 1.2004 round equal, so that status is skipped.
                for (int i = 0; i < statuses.Length; i++)
                {
                    var status_eff = statuses[i].status_effect;
                    var status_val = Math.Round(statuses[i].value, 3, MidpointRounding.AwayFromZero);
                    if (status_eff == 50 && !statuses[i].IsPlayed)   // 攻撃アップ.
                    {
                        if (status_val != target_action.AtkBuffValue || status_val == 1.0d)
                        {
                            statuses[i].IsPlayed = true;
                            target_action.PlayBuff(this.SpliceEffects, "atk");
                            target_action.AtkBuffValue = status_val;
                            break;
                        }
                        else
                        {
                            // When the final target's last status is skipped as unchanged, the
                            // chain is advanced directly here.
                            if (target_action.IsFinal && i == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 60 && !statuses[i].IsPlayed)   // 防御アップ.
                    {
                        if (status_val != target_action.DefBuffValue || status_val == 1.0d)
                        {
                            statuses[i].IsPlayed = true;
                            target_action.PlayBuff(this.SpliceEffects, "def");
                            target_action.DefBuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (target_action.IsFinal && i == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 62 && !statuses[i].IsPlayed)   // 防御ダウン.
                    {
                        if (status_val != target_action.DefDebuffValue || status_val == 0.0d)
                        {
                            statuses[i].IsPlayed = true;
                            target_action.PlayBuff(this.SpliceEffects, "def");
                            target_action.DefDebuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (target_action.IsFinal && i == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 51 && !statuses[i].IsPlayed)   // 攻撃ダウン
                    {
                        if (status_val != target_action.AtkDebuffValue || status_val == 0.0d)
                        {
                            statuses[i].IsPlayed = true;
                            target_action.PlayBuff(this.SpliceEffects, "atk");
                            target_action.AtkDebuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (target_action.IsFinal && i == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (i == statuses.Length - 1)
                    {
                        // A last status with any other code, or one already played, falls back to
                        // the generic buff. That fallback shows the pending positive effects.
                        target_action.PlayBuff(this.SpliceEffects, string.Empty);
                    }
                }
            }
        }

        //デバフのエフェクト再生部 Ver1.1
        private void sendDebuffCommand(EffectInfo effect)
        {
            // Debuff effects target allies. Each member's scene object is found by uuid, and its
            // statuses come from ActiveMembersInfo by user data id.
            var members = effect.members;

            // The last member whose object is found is final and continues the chain.
            int last_idx = members.Length - 1;
            while (last_idx > 0 && GameObject.Find(members[last_idx].uuid) == null) last_idx--;
            // 影響を受けたキャラごとの処理.
            for (int member_idx = 0; member_idx < members.Length; member_idx++)
            {
                var own = GameObject.Find(effect.members[member_idx].uuid);
                var statuses = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetMemberInfoById(effect.members[member_idx].usolo_battle_user_data_id).statuses;
                if (own == null || statuses == null)
                {
                    continue;
                }
                var speaker = own.GetComponent<SoldierAction>();
                speaker.DamageNum.text = effect.members[member_idx].damage.ToString();
                // Final marking uses last_idx, as in sendDamageCommand.
                speaker.IsFinal = false;
                if (member_idx == last_idx)
                {
                    speaker.IsFinal = true;
                }
                //もってるステータスを条件分岐で再生
                for (int status_idx = 0; status_idx < statuses.Length; status_idx++)
                {
                    // Uses the same selection as sendBuffCommand, applied to the ally. Here 1.0
                    // forces a replay for 51 and 62, and 0.0 for 60 and 50. Each match calls
                    // PlayDebuff with SpliceEffects and stores the rounded value on the ally.
                    var status_eff = statuses[status_idx].status_effect;
                    SingleCampaign.Structure.StatusInfo status_inf = statuses[status_idx];
                    var status_val = Math.Round(status_inf.value, 3, MidpointRounding.AwayFromZero);

                    // 攻撃力ダウン.
                    if (status_eff == 51 && !status_inf.IsPlayed)
                    {
                        if (status_val != speaker.AtkDebuffValue || status_val == 1.0d)
                        {
                            status_inf.IsPlayed = true;
                            speaker.PlayDebuff(this.SpliceEffects, "atk");
                            speaker.AtkDebuffValue = status_val;
                            break;
                        }
                        else
                        {
                            // An unchanged last status on the final ally advances the chain
                            // directly.
                            if (speaker.IsFinal && status_idx == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 62 && !status_inf.IsPlayed)   // 防御力ダウン.
                    {
                        if (status_val != speaker.DefDebuffValue || status_val == 1.0d)
                        {
                            status_inf.IsPlayed = true;
                            speaker.PlayDebuff(this.SpliceEffects, "def");
                            speaker.DefDebuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (speaker.IsFinal && status_idx == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 60 && !status_inf.IsPlayed)   // 防御力up.
                    {
                        if (status_val != speaker.DefBuffValue || status_val == 0.0d)
                        {
                            status_inf.IsPlayed = true;
                            speaker.PlayDebuff(this.SpliceEffects, "def");
                            speaker.DefBuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (speaker.IsFinal && status_idx == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_eff == 50 && !status_inf.IsPlayed)   // 攻撃力up.
                    {
                        if (status_val != speaker.AtkBuffValue || status_val == 0.0d)
                        {
                            status_inf.IsPlayed = true;
                            speaker.PlayDebuff(this.SpliceEffects, "atk");
                            speaker.AtkBuffValue = status_val;
                            break;
                        }
                        else
                        {
                            if (speaker.IsFinal && status_idx == statuses.Length - 1)
                            {
                                this.SpliceEffects();
                            }
                            continue;
                        }
                    }
                    else if (status_idx == statuses.Length - 1)
                    {
                        // A last status with any other code, or one already played, falls back to
                        // PlayDebuff with an empty type.
                        speaker.PlayDebuff(this.SpliceEffects, string.Empty);
                    }
                }
            }
        }

        //HP回復エフェクト
        private void sendRecoverCommand(EffectInfo effect)
        {
            // The final target is the last listed enemy by index, whether or not earlier ones were
            // found. If that last one is not in the scene, no target is marked final.
            var enemys = effect.enemies;

            for (int i = 0; i < enemys.Length; i++)
            {
                var target_enemy = GameObject.Find("enemy_" + effect.enemies[i].usolo_battle_enemy_data_id.ToString());
                if (target_enemy == null)
                {
                    continue;
                }
                EnemyActionPlayer target_action = target_enemy.GetComponent<EnemyActionPlayer>();
                target_action.IsFinal = false;
                if (i + 1 == enemys.Length)
                {
                    target_action.IsFinal = true;
                }
                if (effect.enemies[i].damage > 0)
                {
                    target_action.DamageNum.text = effect.enemies[i].damage.ToString();
                }
                // RecoverNum is set before PlayRecover, which leaves the number hidden when it is
                // 0.
                target_action.RecoverNum.text = effect.enemies[i].recovery_hp.ToString();
                target_action.PlayRecover(this.SpliceEffects);
            }
        }

        //異常回復エフェクト
        private void sendAbnormalRecoverCommand(EffectInfo effect)
        {
            // Same targeting and final marking as sendRecoverCommand, but without a recovery
            // number.
            var enemys = effect.enemies;

            for (int i = 0; i < enemys.Length; i++)
            {
                var target_enemy = GameObject.Find("enemy_" + effect.enemies[i].usolo_battle_enemy_data_id.ToString());
                if (target_enemy == null)
                {
                    continue;
                }
                EnemyActionPlayer target_action = target_enemy.GetComponent<EnemyActionPlayer>();
                target_action.IsFinal = false;
                if (i + 1 == enemys.Length)
                {
                    target_action.IsFinal = true;
                }
                if (effect.enemies[i].damage > 0)
                {
                    target_action.DamageNum.text = effect.enemies[i].damage.ToString();
                }
                target_action.PlayAbnormalRecover(this.SpliceEffects);
            }
        }

        //かきのこから先頭配列を乗せたり、再生終了時処理をつないだり。
        public void SpliceEffects()
        {
            // This is the continuation passed to every target. It drops the finished head and
            // dispatches the next effect, so each queued effect starts after the previous final
            // target ends. On an empty queue it returns, which ends the attack.
            if (this.effects.Count > 0)
            {
                this.effects.RemoveAt(0);
            }
            else
            {
                return;
            }
            this.EffectSelect();
        }

        //ステータス変化時、終了時、バフ、デバフアイコン表示処理。
        public void StatusChange()
        {
            // Rebuilds the icons from the live record. For each buff or debuff, the opposite
            // icon's timer is stopped and that icon hidden before this one starts. Statuses 50 and
            // 62 show attack up and defence down and hide attack down and defence up. If both 50
            // and 51 are listed, the later one wins.
            var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if (enemies == null)
            {
                return;
            }
            //バフ・デバフアイコンのオブジェクトがなかったら再取得。
            if (!this.AttackBuffIcon || !this.AttackDeBuffIcon || !this.DefenseBuffIcon || !this.DefenseDeBuffIcon)
            {
                // Missing icons are fetched by name from BossUI's children.
                this.getBossStatusIcon();
            }
            SingleCampaign.Structure.EnemyInfo status = enemies.GetEnemyInfoById(this.BattleDataId);
            if (status == null || status.statuses == null)
            {
                return;
            }
            if (status.statuses.Length == 0)
            {
                return;
            }
            for (int i = 0; i < status.statuses.Length; i++)
            {
                var statuses = status.statuses[i];
                if (statuses.status_effect == 50) //アタックバフ
                {
                    if (this.attackDebuffTimer != null)
                    {
                        this.StopCoroutine(this.attackDebuffTimer);
                        this.attackDebuffTimer = null;
                    }
                    this.stopTimer(this.AttackDeBuffIcon);

                    this.attackBuffStart(statuses);
                }
                else if (statuses.status_effect == 51) //アタックデバフ
                {
                    if (this.attackBuffTimer != null)
                    {
                        this.StopCoroutine(this.attackBuffTimer);
                        this.attackBuffTimer = null;
                    }
                    this.stopTimer(this.AttackBuffIcon);

                    this.attackDebuffStart(statuses);
                }
                else if (statuses.status_effect == 60) //防御バフ
                {
                    if (this.defDebuffTimer != null)
                    {
                        this.StopCoroutine(this.defDebuffTimer);
                        this.defDebuffTimer = null;
                    }
                    this.stopTimer(this.DefenseDeBuffIcon);

                    this.defenseBuffStart(statuses);
                }
                else if (statuses.status_effect == 62) //防御デバフ
                {
                    if (this.defBuffTimer != null)
                    {
                        this.StopCoroutine(this.defBuffTimer);
                        this.defBuffTimer = null;
                    }
                    this.stopTimer(this.DefenseBuffIcon);

                    this.defenseDebuffStart(statuses);
                }
            }
        }

        //攻撃アップスタート
        private void attackBuffStart(SingleCampaign.Structure.StatusInfo info)
        {
            this.buffStart(this.AttackBuffIcon, info, "attackBuffTimer");
        }
        //攻撃ダウンスタート
        private void attackDebuffStart(SingleCampaign.Structure.StatusInfo info)
        {
            this.debuffStart(this.AttackDeBuffIcon, info, "attackDebuffTimer");
        }
        //防御アップスタート
        private void defenseBuffStart(SingleCampaign.Structure.StatusInfo info)
        {
            this.buffStart(this.DefenseBuffIcon, info, "defBuffTimer");
        }

        //防御ダウンスタート
        private void defenseDebuffStart(SingleCampaign.Structure.StatusInfo info)
        {
            this.debuffStart(this.DefenseDeBuffIcon, info, "defDebuffTimer");
        }

        //アイコンPlayの終了
        private void stopTimer(GameObject icon)
        {
            icon.SetActive(false);
        }

        private void buffStart(GameObject icon, SingleCampaign.Structure.StatusInfo info, string timer)
        {
            // The icon is switched on with its expiry timer first. setupStatusIcon may then hide
            // it again for level 0 or an out-of-range level.
            this.statusChangeStart(icon, info, timer);
            Debug.Log("(buffStart) info.status_effect ... " + info.status_effect);
            if (info.status_effect == 50)
            {
                this.setupStatusIcon("attack_buff_icon", icon, info);
            }
            else if (info.status_effect == 60)
            {
                this.setupStatusIcon("defence_buff_icon", icon, info);
            }
        }

        private void debuffStart(GameObject icon, SingleCampaign.Structure.StatusInfo info, string timer)
        {
            this.statusChangeStart(icon, info, timer);
            Debug.Log("(debuffStart) info.status_effect ... " + info.status_effect);//debug
            if (info.status_effect == 51)
            {
                this.setupStatusIcon("attack_debuff_icon", icon, info);  //ステータス名は特定してないので適当な名前で進めている
            }
            else if (info.status_effect == 62)
            {
                this.setupStatusIcon("defence_debuff_icon", icon, info);  //ステータス名は特定してないので適当な名前で進めている
            }
        }

        //バフ・デバフの終了時処理と再生。
        private void statusChangeStart(GameObject icon, SingleCampaign.Structure.StatusInfo info, string _timer)
        {
            var behaviour = GameObject.Find("GameManager").GetComponent<BehaviourController>();
            // The icon hides when the status runs out, after duration_date minus the server time
            // in seconds. A duration 30 seconds ahead hides it after 30 seconds. The timer name
            // picks the field that holds the coroutine, and any name other than the first three
            // uses defDebuffTimer.
            double sec = this.timeCalc(behaviour.timer.GetServerCurrentTime(), info.duration_date);

            var action = new System.Action(() =>
            {
                icon.SetActive(false);
                _timer = null;
            });

            icon.SetActive(true);

            if (_timer == "attackBuffTimer")
            {
                if (this.attackBuffTimer != null)
                {
                    this.StopCoroutine(this.attackBuffTimer);
                    this.attackBuffTimer = null;
                }
                // Storing the enumerator lets StatusChange and later calls stop this exact
                // coroutine.
                this.attackBuffTimer = this.waitAnimation((float)sec, action);
                this.StartCoroutine(this.attackBuffTimer);
            }
            else if (_timer == "attackDebuffTimer")
            {
                if (this.attackDebuffTimer != null)
                {
                    this.StopCoroutine(this.attackDebuffTimer);
                    this.attackDebuffTimer = null;
                }
                this.attackDebuffTimer = this.waitAnimation((float)sec, action);
                this.StartCoroutine(this.attackDebuffTimer);
            }
            else if (_timer == "defBuffTimer")
            {
                if (this.defBuffTimer != null)
                {
                    this.StopCoroutine(this.defBuffTimer);
                    this.defBuffTimer = null;
                }
                this.defBuffTimer = this.waitAnimation((float)sec, action);
                this.StartCoroutine(this.defBuffTimer);
            }
            else
            {
                if (this.defDebuffTimer != null)
                {
                    this.StopCoroutine(this.defDebuffTimer);
                    this.defDebuffTimer = null;
                }
                this.defDebuffTimer = this.waitAnimation((float)sec, action);
                this.StartCoroutine(this.defDebuffTimer);
            }
        }

        private double timeCalc(DateTime now, DateTime duration)
        {
            // Positive while duration is after now, and negative once it has passed.
            var g = (duration - now).TotalSeconds;
            return g;
        }

        private void setupStatusIcon(string prefabName, GameObject targetObject, SingleCampaign.Structure.StatusInfo info)
        {
            // Picks the icon sprite by status level from an ImagePack prefab in the image bundle.
            // Level 1 uses Images[0] and level 3 uses Images[2]. Level 0 hides the icon, and a
            // level below 0 or above the image count logs an error and hides it.
            var targetPack = AssetLoader.Instance.GetLoadedAssetBundle("singlecampaign_image_pack");
            GameObject targetObj = targetPack.LoadAsset<GameObject>(prefabName);
            ImagePack targetImgPack = targetObj.GetComponent<ImagePack>();

            if (targetImgPack == null)
            {
                Debug.LogError("asset bundle load error: " + prefabName);
                return;
            }

            if (info.level > targetImgPack.Images.Length || info.level < 0)
            {
                Debug.LogError("out of range info.level is " + info.level);
                targetObject.SetActive(false);
                return;
            }

            if (info.level <= 0)
            {
                targetObject.SetActive(false);
                return;
            }
            else
            {
                targetObject.SetActive(true);
            }
            var transform = targetObject.GetComponent<Image>();
            if (transform == null)
            {
                Debug.LogError(targetObject.name + " has not Image Component");
                return;
            }
            transform.sprite = targetImgPack.Images[info.level - 1];
            // 数値は表示しない.
            var imageTransform = targetObject.transform.FindChild("value");
            // The numeric value child is always hidden.
            imageTransform.gameObject.SetActive(false);
        }

        //---------------------------状態異常関係部---------------------------
        /// <summary>
        /// 特定のコールバックで、ネガティブステータスエフェクトを選択して表示する
        /// </summary>
        private void selectNegativeEffect()
        {
            // Shows every pending negative effect. A flag stays pending when its effect object is
            // null.
            if (!this.playedConfuse)
            {
                this.onConfusion();
            }
            if (!this.playedPoison)
            {
                this.onPoison();
            }
            if (!this.playedBlind)
            {
                this.onBlind();
            }
            if (!this.playedParalysis)
            {
                this.onParalysis();
            }
            if (!this.playedSpeedDown)
            {
                this.onSpeedDown();
            }
        }

        /// <summary>
        /// 特殊なコールバックで、ポジティブステータスエフェクトを選択して表示する
        /// </summary>
        private void selectPositiveEffect()
        {
            // Shows the pending positive effects, healing and speed up.
            if (!this.playedHealing)
            {
                this.onHealing();
            }
            if (!this.playedSpeedUp)
            {
                this.onSpeedUp();
            }
        }

        /// <summary>
        /// すべてのエフェクト状態フラグを初期化する
        /// </summary>
        private void allEffectFlagReset()
        {
            // Marks every effect as shown, so only what the next caller flags is pending.
            this.playedPoison = true;
            this.playedConfuse = true;
            this.playedHealing = true;
            this.playedBlind = true;
            this.playedSpeedUp = true;
            this.playedSpeedDown = true;
            this.playedParalysis = true;
        }

        /// <summary>
        /// 初回にステータスエフェクトをセット
        /// </summary>
        /// <param name="st">ステータス情報</param>
        public void FirstStatusEffectSet(StatusInfo[] st)
        {
            // Marks each initial status code as pending, then shows them all at once. An enemy
            // that enters already poisoned therefore shows its poison effect immediately.
            for (int i = 0; i < st.Length; i++)
            {
                int status_eff = st[i].status_effect;
                if (status_eff == 1) // 毒
                {
                    this.playedPoison = false;
                }
                else if (status_eff == 4) // 混乱
                {
                    this.playedConfuse = false;
                }
                else if (status_eff == 2) // 麻痺
                {
                    this.playedParalysis = false;
                }
                else if (status_eff == 3) // 暗闇
                {
                    this.playedBlind = false;
                }
                else if (status_eff == 20) // 行動速度アップ
                {
                    this.playedSpeedUp = false;
                }
                else if (status_eff == 21) // 行動速度ダウン
                {
                    this.playedSpeedDown = false;
                }
                else if (status_eff == 5) // 回復
                {
                    this.playedHealing = false;
                }
            }
            this.selectNegativeEffect();
            this.selectPositiveEffect();
        }

        public void OnPossession(AbstractStateAction kickAction,StatusInfo lastestStatus)
        {
            // A new status clears all pending flags first, so only the newly inflicted effect
            // waits. It is shown the next time PlayDebuff or PlayBuff takes its untyped branch.
            // For action-speed changes, latest status code 20 or 21 decides between up and down.
            this.allEffectFlagReset();
            
            if (kickAction.GetType() == typeof(ConfusionStateAction))
            {
                Debug.Log("混乱した！" + this.BattleDataId);
                this.playedConfuse = false;
            }
            if (kickAction.GetType() == typeof(ParalysisStateAction))
            {
                Debug.Log("麻痺した！" + this.BattleDataId);
                this.playedParalysis = false;
            }
            if (kickAction.GetType() == typeof(PoisonStateAction))
            {
                Debug.Log("毒！" + this.BattleDataId);
                this.playedPoison = false;
            }
            if (kickAction.GetType() == typeof(HealingStateAction))
            {
                Debug.Log("回復!" + this.BattleDataId);
                this.playedHealing = false;
            }
            if (kickAction.GetType() == typeof(BlindnessStateAction))
            {
                Debug.Log("暗闇!" + this.BattleDataId);
                this.playedBlind = false;
            }
            if (kickAction.GetType() == typeof(ActionSpeedStateAction))
            {
                Debug.Log("行動速度変更!" + this.BattleDataId);
                if (lastestStatus.status_effect == 20)
                {
                    Debug.Log("UP!!!");
                    this.playedSpeedUp = false;
                }
                else if (lastestStatus.status_effect == 21)
                {
                    Debug.Log("DOWN!!!");
                    this.playedSpeedDown = false;
                }
            }
        }
        public void OnRelease(AbstractStateAction kickAction, StatusInfo lastestStatus, bool isTimeout)
        {
            // Hides the matching effect at once. For speed changes, the latest status code decides
            // which effect is released.
            if (kickAction.GetType() == typeof(ConfusionStateAction))
            {
                Debug.Log("混乱がなおった！" + this.BattleDataId);
                this.releaseConfusion();
            }
            if (kickAction.GetType() == typeof(ParalysisStateAction))
            {
                Debug.Log("麻痺がなおった！" + this.BattleDataId);
                this.releaseParalysis();
            }
            if (kickAction.GetType() == typeof(PoisonStateAction))
            {
                Debug.Log("毒なおった！" + this.BattleDataId);
                this.releasePoison();
            }
            if (kickAction.GetType() == typeof(HealingStateAction))
            {
                Debug.Log("回復なおった!" + this.BattleDataId);
                this.releaseHealing();
            }
            if (kickAction.GetType() == typeof(BlindnessStateAction))
            {
                Debug.Log("暗闇なおった!" + this.BattleDataId);
                this.releaseBlind();
            }
            if (kickAction.GetType() == typeof(ActionSpeedStateAction))
            {
                Debug.Log("行動速度変更なおった!" + this.BattleDataId);
                if (lastestStatus.status_effect == 20)
                {
                    Debug.Log("UP!!!");
                    this.releaseSpeedUp();
                }
                else if (lastestStatus.status_effect == 21)
                {
                    Debug.Log("DOWN!!!");
                    this.releaseSpeedDown();
                }
            }
        }

        public void OnPoisonDamage(PoisonStateAction actionTarget, double subtrahend, double oldhp, double nowhp)
        {
            Debug.Log("毒でHPが減少！" + nowhp);
            // nowhp is cut to an int in EnemyParam.hp, so 57.8 becomes 57. The gauge then animates
            // from its old value.
            this.EnemyParam.hp = (int)nowhp;
            this.HPUpdate();
        }
        //ステータスが変わったときの再生部 ここから下にてエフェクトのオンオフ/回復もする
        private void onConfusion()
        {
            // Each on* method clears its pending flag, plays its sound and shows the effect. With
            // no effect object it does nothing, and the flag stays pending.
            if (this.ConfuseEffect == null) return;
            this.playedConfuse = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_004"));
            this.ConfuseEffect.SetActive(true);
        }

        private void releaseConfusion()
        {
            if (this.ConfuseEffect == null) return;
            this.ConfuseEffect.SetActive(false);
        }

        private void onPoison()
        {
            if (this.PoisonEffect == null) return;
            this.playedPoison = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_001"));
            this.PoisonEffect.SetActive(true);

            // Besides the effect object, poison plays BossColorPoison on the body animator and
            // switches the HP gradient to the poison colours. Toggling GradientColor off and on
            // makes Unity run its disable and enable callbacks after the colours change.
            if (this.IsBoss)
            {
                this.playController.Play("BossColorPoison");
                var g = this.transform.FindChild("BossUI").transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("hpGuage");
                g.GetComponent<UiEffect.GradientColor>().colorLeft = this.hpGuagePoisonColorLeft;
                g.GetComponent<UiEffect.GradientColor>().colorRight = this.hpGuagePoisonColorRight;
                g.GetComponent<UiEffect.GradientColor>().enabled = false;
                g.GetComponent<UiEffect.GradientColor>().enabled = true;
            }
            else
            {
                // Minions also set the IsPoison animator bool, which releasePoison clears again.
                this.playController.SetBool("IsPoison", true);
                this.playController.Play("NowMinionIsPoison");
                var g = this.transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("hpGuage");
                g.GetComponent<UiEffect.GradientColor>().colorLeft = this.hpGuagePoisonColorLeft;
                g.GetComponent<UiEffect.GradientColor>().colorRight = this.hpGuagePoisonColorRight;
                g.GetComponent<UiEffect.GradientColor>().enabled = false;
                g.GetComponent<UiEffect.GradientColor>().enabled = true;
            }
        }

        private void releasePoison()
        {
            if (this.PoisonEffect == null) return;
            this.PoisonEffect.SetActive(false);

            // Bosses return to the no_color state. Minions clear IsPoison and go back to Idol
            // unless already dead, so a defeat animation is not replaced.
            if (this.IsBoss)
            {
                this.playController.Play("no_color");
                var g = this.transform.FindChild("BossUI").transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("hpGuage");
                g.GetComponent<UiEffect.GradientColor>().colorLeft = this.hpGuageLeftColor;
                g.GetComponent<UiEffect.GradientColor>().colorRight = this.hpGuageRightColor;
                g.GetComponent<UiEffect.GradientColor>().enabled = false;
                g.GetComponent<UiEffect.GradientColor>().enabled = true;
            }
            else
            {
                this.playController.SetBool("IsPoison", false);
                var g = this.transform.FindChild("HP").transform.FindChild("HPBG").transform.FindChild("hpGuage");
                g.GetComponent<UiEffect.GradientColor>().colorLeft = this.hpGuageLeftColor;
                g.GetComponent<UiEffect.GradientColor>().colorRight = this.hpGuageRightColor;
                g.GetComponent<UiEffect.GradientColor>().enabled = false;
                g.GetComponent<UiEffect.GradientColor>().enabled = true;
                if (this.isDead) return;
                this.playController.Play("Idol");
            }
        }

        private void onHealing()
        {
            if (this.HealingEffect == null) return;
            this.playedHealing = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_005"));
            this.HealingEffect.SetActive(true);
        }

        private void releaseHealing()
        {
            if (this.HealingEffect == null) return;
            this.HealingEffect.SetActive(false);
        }

        public void OnHealHP(HealingStateAction actionTarget, double subtrahend, double oldhp, double nowhp)
        {
            // nowhp is cut to an int in EnemyParam.hp before the gauge animates, the same as in
            // OnPoisonDamage.
            this.EnemyParam.hp = (int)nowhp;
            this.HPUpdate();
            Debug.Log("自動回復！");
        }

        private void onBlind()
        {
            if (this.BlindEffect == null) return;
            this.playedBlind = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_003"));
            this.BlindEffect.SetActive(true);
        }

        private void releaseBlind()
        {
            if (this.BlindEffect == null) return;
            this.BlindEffect.SetActive(false);
        }

        private void onSpeedUp()
        {
            if (this.SpeedUpEffect == null) return;
            this.playedSpeedUp = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_020"));
            this.SpeedUpEffect.SetActive(true);
        }

        private void releaseSpeedUp()
        {
            if (this.SpeedUpEffect == null) return;
            this.SpeedUpEffect.SetActive(false);
        }

        private void onSpeedDown()
        {
            if (this.SpeedDownEffect == null) return;
            this.playedSpeedDown = true;
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_021"));
            this.SpeedDownEffect.SetActive(true);
        }

        private void releaseSpeedDown()
        {
            if (this.SpeedDownEffect == null) return;
            this.SpeedDownEffect.SetActive(false);
        }

        private void onParalysis()
        {
            if (this.ParalysisEffect == null) return;
            this.playedParalysis = true;
            // Paralysis plays a priority sound in addition to the regular effect sound.
            this.ParalysisEffect.SetActive(true);
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_SC_SC_job_paralysis"));
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_CharStatusEffect_002"));
        }

        private void releaseParalysis()
        {
            if (this.ParalysisEffect == null) return;
            this.ParalysisEffect.SetActive(false);
        }
    }
}
