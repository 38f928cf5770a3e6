/*
 * Plays a fighter's skill on the battle screen, then works through the skill's effects one at a
 * time as a queue. SkillSetUp copies the skill's effects into effectList and starts an approach or
 * card animation. After that animation's fixed delay, endFirstAttack calls EffectSelect, which
 * peeks at the head effect and sends it by category to one of the send*Command methods. Those play
 * damage, buff, debuff or recovery animations on the enemy and party objects they find, each given
 * SpliceEffectList as its finish callback; SpliceEffectList drops the head and calls EffectSelect
 * again. When the queue is empty, EffectSelect checks for a knockout, may call the view's
 * CheckNextWave, and starts any skill parked in reserveSkillData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gemini;
using System;
using SingleCampaign.Structure;
using System.Collections.Generic;

namespace SingleCampaign
{
	public class SkillAction : MonoBehaviour {

        /// <summary>
        /// Used in three ways: as the per-target stagger in seconds (target index 2 fires after 2 *
        /// 0.3 = 0.6 s), as the x offset that stops a beam attacker short of its target, and as the
        /// uniform scale of beam prefabs.
        /// </summary>
        private const float WAIT_MULTI_ACTION = 0.3f;
        //スキルパラメーター情報
        private SkillAttackFactInfo skillInfo;
        /// <summary>
        /// The pending-effect queue, whose head is effectList[0]. EffectSelect treats null and
        /// empty differently: null (after DeleteEffectList) means there is nothing to do, while an
        /// empty list means the running skill has just finished and triggers the end-of-skill
        /// handling.
        /// </summary>
        private List<EffectInfo> effectList;
        //スキル中
        private bool isSkillActivating = false;
        //view
        private ViewManager view;
        /// <summary>
        /// Public, but Start overwrites it with a scene lookup by name. MissAttack uses it as the
        /// point the Job child moves to.
        /// </summary>
        public GameObject TargetMultiAttack;
        /// <summary>
        /// Set only by EndRearWave and cleared by SkillSetUp. While it is true, an empty queue
        /// makes EffectSelect return at once, skipping the knockout check, CheckNextWave and the
        /// reserved-skill replay.
        /// </summary>
        private bool isLastEffect = false;
        //２回以上押されないように調整する変数
        private int pushCount;
        //シーン終了フラグ
        private static bool isQuitting = false;

        /// <summary>
        /// Holds the latest skill that arrived while effects were still queued. EffectSelect passes
        /// it back into SkillSetUp once the queue drains, but only while isSkillActivating is true.
        /// </summary>
        private SkillAttackFactInfo reserveSkillData;

        private List<StatusInfo> statusList;

        /// <summary>
        /// Raised by EffectSelect with this component and the head effect each time an effect is
        /// about to be dispatched, before the category handler runs.
        /// </summary>
        public event Action<SkillAction, EffectInfo> OnShowEffect;

        // Use this for initialization
        void Start () {
			// view must be found here before any skill, miss or effect call, because MissAttack,
			// SkillSetUp, playSkillAction and EffectSelect all dereference it without a null
			// check.
			view = GameObject.Find ("GameManager").GetComponent<ViewManager> ();
            // Replaces any value assigned in the inspector, so the scene object's name is the only
            // source of the miss target.
            TargetMultiAttack = GameObject.Find("TargetMultiAttack");
		}
		
		// Update is called once per frame
		void Update () {
		}

        /// <summary>
        /// スキルカード攻撃するときの処理
        /// </summary>
        public void ReleaseSkillwaiting()
        {
            // Clears only the parked-skill flag. pushCount and reserveSkillData are left as they
            // are; EffectSelect resets pushCount itself right after calling this.
            isSkillActivating = false;
        }

		// ミス攻撃
        public void MissAttack()
        {
            // A miss bypasses the effect queue entirely: the Job child slides to the shared
            // multi-attack point over 0.5 s and the attack animation plays.
            Vector3 targetPos = TargetMultiAttack.transform.position;
            SoldierAction my_action = gameObject.GetComponent<SoldierAction>();
            my_action.IsAnimating = true;
            iTween.MoveTo(transform.FindChild("Job").gameObject, new Vector3(targetPos.x, targetPos.y, targetPos.z), 0.5f);

            GetComponent<Animator>().Play("SC_job_attack");

            // The 0.5 s delay matches the tween time, so the miss sound plays on arrival.
            // CheckNextWave is called directly here because no queue exists to reach
            // EffectSelect's end-of-skill call.
            CoroutineUtil.InvokeWaitDelay(this, 0.5f, () =>
                {
                    SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_DamageValueEffect_Miss"));

                    view.CheckNextWave();
                });
        }

        /// <summary>
        /// Plays only the paralysis animation and sound. It neither touches the effect queue nor
        /// calls CheckNextWave.
        /// </summary>
        public void MissAttackParalysis()
        {
            GetComponent<Animator>().Play("SC_job_paralysis");
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_SC_SC_job_paralysis"));
        }
	    
		/// <summary>
		/// Entry point for every skill, including the replay of a reserved one (which arrives
		/// without a context). A non-empty queue means an earlier skill is still running, and the
		/// branch below decides between parking this call and discarding the old one.
		/// </summary>
		public void SkillSetUp(SkillAttackFactInfo skillinfo, SamkinAttackContext context = null)
        {
            //　スキル直前のスプライス数が残っていた場合（前のスキルが途中で終わっていないとき）
            if (this.effectList != null && this.effectList.Count > 0)
            {
                //この場合、スキルカードの発動だとすれば、次の次のターンのスキルアニメーションを発動させずに次にとっておく
                Debug.Log("matemate");
                // Up to two overlapping set-ups are parked in reserveSkillData, with the latest
                // one winning, and played once the current queue drains, which starts the count
                // again. A third call while effects remain discards both the running queue and
                // the reservation and starts this skill fresh.
                if (this.pushCount < 2) {
                    // Setting the flag here is what makes EffectSelect replay reserveSkillData
                    // when the running queue empties; the running skill's queue is not touched.
                    this.isSkillActivating = true;
                    this.reserveSkillData = skillinfo;
                    pushCount += 1;
                    return;
                } else {
                    this.isSkillActivating = false;
                    // The old queue is dropped before this call's queue is built below, so the new
                    // skill starts from its own first effect.
                    this.DeleteEffectList();
                    this.reserveSkillData = null;
                    pushCount = 0;
                }
            }

            // Stored for the whole run. The staggered callbacks in the send*Command methods read
            // skillInfo.enemies, skillInfo.attribute and skillInfo.use_skill when they fire, not
            // when they are scheduled.
            this.skillInfo = skillinfo;

            this.view.StatusEffectPlayStateReset();

            // A separate list, so that SpliceEffectList's removals never alter skillInfo.effects.
            this.effectList = new List<EffectInfo>();


            this.isLastEffect = false;
			
			// Order is preserved, so effects[0] is dispatched first. With effects [damage, buff],
			// the damage runs first and the buff starts only after a splice removes the damage
			// entry.
			for(int i=0;i<this.skillInfo.effects.Length;i++) {
				this.effectList.Add(this.skillInfo.effects[i]);
			}
            gameObject.GetComponent<SoldierAction>().ChangeTheSortingLayer();



            // SE再生
			if( this.skillInfo.enemies.Length > 0 )
			{
	        	// With at least one enemy listed, SkillAttackStart either plays the card animation
	        	// or approaches the first enemy.
	        	this.SkillAttackStart(context);	
			}
			else
			{
	            // With no enemies, for example a party-only heal, a context still plays its card
	            // animation. Without one, playSkillAction runs with no target, so no movement
	            // toward an enemy and no special beam or meteor is spawned.
	            if (context != null)
	            {
	                // 技名を表示する
	                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackGeneralAttackStartAnim"));
	                GetComponent<Animator>().Play(context.CardAttackAnimation);
	                // After CardAttackDuration seconds, endFirstAttack runs CardAttackOnComplete
	                // and then EffectSelect, which starts the queue.
	                StartCoroutine(this.endFirstAttack(context.CardAttackDuration, context));

	                // The starter callback runs right away, in the same call, while the completion
	                // callback waits for the coroutine.
	                if (context.CardAttackStarter != null)
	                {
	                    context.CardAttackStarter();
	                }
	            }
	            else
	            {
	                // コールバックのみ
	    			this.playSkillAction(this.skillInfo.effects[0]);
				}
			}
        }

        /// <summary>
        /// Public so it can be called on its own, but it reads this.skillInfo, so SkillSetUp must
        /// have stored a skill first.
        /// </summary>
        public void SkillAttackStart(SamkinAttackContext context = null)
        {
			// With no enemies left, nothing is animated and EffectSelect is never reached from
			// here, so the queue stays untouched.
			if (this.skillInfo.enemies.Length <= 0) {
				Debug.LogError("もう敵がいないよorz");
				return;
			}

            // This context branch is the same as the no-enemy branch in SkillSetUp; the return
            // skips the enemy targeting below.
            if (context != null)
            {
                // 技名を表示する
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackGeneralAttackStartAnim"));
                GetComponent<Animator>().Play(context.CardAttackAnimation);
                StartCoroutine(this.endFirstAttack(context.CardAttackDuration, context));

                if (context.CardAttackStarter != null)
                {
                    context.CardAttackStarter();
                }
                return;
            }

            // Only the first listed enemy is approached. Its aim point is the "TargetSight" child
            // of the object named "enemy_" plus its id, so an id of 12 looks for "enemy_12".
            GameObject targetEnemy = NullSafeUtil.FindByPath("enemy_" + skillInfo.enemies[0].usolo_battle_enemy_data_id, "TargetSight");
            // If no aim point is found, no animation or endFirstAttack is started here, so the
            // queue is not started by this call.
            if (targetEnemy != null)
			    this.playSkillAction(this.skillInfo.effects[0], targetEnemy);
        }

        /// <summary>
        /// Chooses the attack animation from view.SkillActionJson, keyed first by "category_N" and
        /// then by "level_N". An effect with category 1 and level 2 reads
        /// GetObject("category_1").GetString("level_2").
        /// </summary>
        private void playSkillAction(EffectInfo effectInfo, GameObject targetEnemy = null) {
            SoldierAction my_action = gameObject.GetComponent<SoldierAction>();
            
            string effectCategoryKey = string.Format("category_{0}", effectInfo.category);
            string effectLevelKey = string.Format("level_{0}", effectInfo.level);

            string actionName = view.SkillActionJson.GetObject(effectCategoryKey).GetString(effectLevelKey);

            // Both values stay 0 when the member store or the member record is missing, which
            // routes "SC_job_attack" to the plain approach branch.
            int specialAttackID = 0; //主人公の技（ビーム、隕石）の判定
            int charID = 0;
            ////buttleIDからVIEW中のjobを探す。
            int ID = this.GetComponent<SoldierAction>().BattleDataId;
            // The fighter's own record is looked up by its BattleDataId to read its special effect
            // kind and its job id.
            ActiveMembersInfo member = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            MemberInfo info;
            if(member != null){
                info = member.GetMemberInfoById(ID);
                if (info != null)
                {
                    specialAttackID = info.special_charactor_effect;
                    charID = info.job_mst_id;
                }

            }


			// Only these three action names are handled. Any other string plays nothing and starts
			// no endFirstAttack, so the queue does not advance from here.
			switch (actionName)
			{
			case "SC_job_attack":
                // IsAnimating stays true until endFirstAttack clears it 0.8 s later, whichever
                // branch runs.
                my_action.IsAnimating = true;
                // Kind 1 is the beam attack. The fighter stops WAIT_MULTI_ACTION short of the
                // target on x: a target at x = 2.0 gives a stop at 1.7.
                if (specialAttackID == 1)
                {
                    if (targetEnemy != null)
                    {
                        iTween.MoveTo(transform.FindChild("Job").gameObject, new Vector3(targetEnemy.transform.position.x - WAIT_MULTI_ACTION, targetEnemy.transform.position.y, targetEnemy.transform.position.z), 0.5f);
						// Started only when there is a target, so a targetless beam attack plays
						// the animation without beam sprites.
						StartCoroutine(BeamEffectCreate(charID));
                    }
                    GetComponent<Animator>().Play("SC_job_attack");
                    this.StartCoroutine(this.endFirstAttack(0.8f));
                }
                else if(specialAttackID == 2)
                {
                    if (targetEnemy != null)
                    {
                        // The meteor is placed relative to the target, so without a target there
                        // is none, and unlike the other branches the fighter does not move.
                        this.StartCoroutine(MeteorEffectCreate(targetEnemy, charID));
                    }
                    // This ranged animation plays whether or not a target exists, and the queue
                    // still starts after 0.8 s.
                    GetComponent<Animator>().Play("SC_job_attack_outrange");

                    this.StartCoroutine(this.endFirstAttack(0.8f));
                }
                else
                {
                    if (targetEnemy != null)
                    {
                        // The plain melee case moves the Job child onto the target's exact world
                        // position over 0.5 s.
                        iTween.MoveTo(transform.FindChild("Job").gameObject, new Vector3(targetEnemy.transform.position.x, targetEnemy.transform.position.y, targetEnemy.transform.position.z), 0.5f);
                    }
                    GetComponent<Animator>().Play("SC_job_attack");
                    this.StartCoroutine(this.endFirstAttack(0.8f));
                }
                break;
			// Same approach as the melee attack but with a longer 2 s wait before the queue
			// starts.
			case "SC_job_skill_back":
                my_action.IsAnimating = true;
                if (targetEnemy != null)
                {
                    iTween.MoveTo(transform.FindChild("Job").gameObject, new Vector3(targetEnemy.transform.position.x, targetEnemy.transform.position.y, targetEnemy.transform.position.z), 0.5f);
                }
                GetComponent<Animator>().Play("SC_job_skill_back");
				this.StartCoroutine(this.endFirstAttack(2f));
				break;
			case "SC_job_skill":
                // Snaps the Job child back to its default local position first, so a skill cast in
                // place never starts from a spot left by an earlier tween.
                this.transform.FindChild("Job").gameObject.transform.localPosition = this.GetComponent<SoldierAction>().DefaultPosition;
                my_action.IsAnimating = true;
                GetComponent<Animator>().Play("SC_job_skill");
				this.StartCoroutine(this.endFirstAttack(2f));
				break;
			}
		}
	
        //主人公専用エフェクト@エフェクト生成パターン１　射撃
		private IEnumerator BeamEffectCreate(int solderID)
        {
			// The 0.5 s wait matches the approach tween, so the beams appear once the fighter has
			// arrived.
			yield return new WaitForSeconds(0.5f);
            // Beams are parented to the Job child, so they follow it during any later tween and
            // are positioned in its local space.
            var Root = transform.FindChild("Job").gameObject;
			// The listed job ids each pick their own prefab name and get the three-shot sequence
			// from BeamEffectCreater. Any other id gets one "Beam4" instance at a slightly lower
			// local offset.
			switch (solderID){
				case 186:
				{
						this.StartCoroutine(BeamEffectCreater("Hawkeye",Root));
						break;
					}
                //ロイ
				case 188:
					{
                        this.StartCoroutine(BeamEffectCreater("Mustang", Root));
                        break;
					}
                //ネームレス１
				case 189:
					{
                        this.StartCoroutine(BeamEffectCreater("Hatsume1", Root));
						break;
					}
                //ネームレス２
				case 190:
					{
                        this.StartCoroutine(BeamEffectCreater("Hatsume2", Root));
						break;
					}
                //ネームレス３
				case 191:
					{
                        this.StartCoroutine(BeamEffectCreater("Hatsume3", Root));
						break;
					}
                //ネームレス４
				case 192:
					{
                        this.StartCoroutine(BeamEffectCreater("Hatsume4", Root));
						break;
					}
				default:
					{
						GameObject Effect = Instantiate(Resources.Load("Sprites/ex_attack/Beam4")) as GameObject;
                        Effect.transform.parent = Root.transform;
                        Effect.transform.localPosition = new Vector3(0.1f, 0.1f, -1f);
                        Effect.transform.localScale = new Vector3(WAIT_MULTI_ACTION, WAIT_MULTI_ACTION, WAIT_MULTI_ACTION);
						Effect.transform.SetAsLastSibling();
                        break;
					}
			}
		}

        /// <summary>
        /// Shows the named prefab three times in a row. Counting the caller's 0.5 s, the shots span
        /// 0.5–0.667 s, 0.667–0.907 s and 1.127–1.527 s, so the last shot is still on screen after
        /// endFirstAttack has started the queue at 0.8 s.
        /// </summary>
        private IEnumerator BeamEffectCreater(string effectname, GameObject Root)
        {
            GameObject Effect = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
            Effect.transform.parent = Root.transform;
            // Local offset from the Job root, so the muzzle flash sits at the same spot on the
            // fighter wherever it stands.
            Effect.transform.localPosition = new Vector3(0.1f, 0.13f, -1f);
            Effect.transform.localScale = new Vector3(WAIT_MULTI_ACTION, WAIT_MULTI_ACTION, WAIT_MULTI_ACTION);
            Effect.transform.SetAsLastSibling();
            // Each shot is a fresh instance: the previous one is destroyed before the next is
            // loaded and placed.
            yield return new WaitForSeconds(0.167f);
            Destroy(Effect);
            GameObject Effect2 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
            Effect2.transform.parent = Root.transform;
            Effect2.transform.localPosition = new Vector3(0.1f, 0.13f, -1f);
            Effect2.transform.localScale = new Vector3(WAIT_MULTI_ACTION, WAIT_MULTI_ACTION, WAIT_MULTI_ACTION);
            Effect2.transform.SetAsLastSibling();
            yield return new WaitForSeconds(0.24f);
            Destroy(Effect2);
            yield return new WaitForSeconds(0.22f);
            GameObject Effect3 = Instantiate(Resources.Load("Sprites/ex_attack/" + effectname)) as GameObject;
            Effect3.transform.parent = Root.transform;
            Effect3.transform.localPosition = new Vector3(0.1f, 0.13f, -1f);
            Effect3.transform.localScale = new Vector3(WAIT_MULTI_ACTION, WAIT_MULTI_ACTION, WAIT_MULTI_ACTION);
            Effect3.transform.SetAsLastSibling();
            yield return new WaitForSeconds(0.4f);
            Destroy(Effect3);
        }

        //主人公専用エフェクト@エフェクト生成パターン2　爆発系
        private IEnumerator MeteorEffectCreate(GameObject targetEnemy, int solderID)
        {
            // The same 0.5 s lead-in as the beam, even though the attacker does not move in this
            // branch.
            yield return new WaitForSeconds(0.5f);
            switch (solderID)
            {
                // Job id 184 gets a three-shot sequence with the same timings as
                // BeamEffectCreater. Its shots are placed in world space at 0.2 right of and 0.2
                // above the target, scale 0.4, with z forced to 0.
                case 184:
                    GameObject Effect = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
                    Effect.transform.position = new Vector3(targetEnemy.transform.position.x + 0.2f, targetEnemy.transform.position.y + 0.2f, 0);
                    Effect.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    yield return new WaitForSeconds(0.167f);
                    Destroy(Effect);
                    GameObject Effect2 = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
                    Effect2.transform.position = new Vector3(targetEnemy.transform.position.x + 0.2f, targetEnemy.transform.position.y +0.2f, 0);
                    Effect2.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    yield return new WaitForSeconds(0.24f);
                    Destroy(Effect2);
                    yield return new WaitForSeconds(0.22f);
                    GameObject Effect3 = Instantiate(Resources.Load("Sprites/ex_attack/Alphonse")) as GameObject;
                    Effect3.transform.position = new Vector3(targetEnemy.transform.position.x + 0.2f, targetEnemy.transform.position.y +0.2f, 0);
                    Effect3.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    yield return new WaitForSeconds(0.4f);
                    Destroy(Effect3);
                    break;
                default:
                    // Every other id gets a single "Meteor2" instance, placed 0.4 above the
                    // target; this coroutine does not destroy it.
                    GameObject Meteor = Instantiate(Resources.Load("Sprites/ex_attack/Meteor2")) as GameObject;
                    Meteor.transform.position = new Vector3(targetEnemy.transform.position.x + 0.2f, targetEnemy.transform.position.y +0.4f, 0);
                    Meteor.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
                    break;
            }
            // Returns the fighter to idle after the effects: about 1.53 s after the attack starts
            // for id 184, and right after the 0.5 s lead-in otherwise.
            GetComponent<Animator>().Play("idle");
        }

        /// <summary>
        /// Links the attack animation to the effect queue, in a fixed order: wait, clear
        /// IsAnimating, run the card completion callback, then call EffectSelect.
        /// </summary>
        private IEnumerator endFirstAttack(float time, SamkinAttackContext context = null)
		{
			yield return new WaitForSeconds(time);
            SoldierAction my_action = gameObject.GetComponent<SoldierAction>();
            my_action.IsAnimating = false;

            if (context != null && context.CardAttackOnComplete != null)
            {
                context.CardAttackOnComplete();
            }
			// EffectSelect peeks at the head of the queue that SkillSetUp built.
			this.EffectSelect();
		}

        //ダメージを受けたあと定位置に戻る（攻撃中に吹っ飛ばされた敵）
        public void BackToDefaultPosition() {
            // The target is the fighter's stored default position, in the Job child's local space.
            var dp = this.GetComponent<SoldierAction>().DefaultPosition;
            Debug.Log(dp);
            // islocal is set because DefaultPosition is local, while the approach tweens use world
            // positions. Only x and y are tweened, over 0.8 s with easeOutQuart.
            iTween.MoveTo(this.transform.FindChild("Job").gameObject,iTween.Hash("x", dp.x, "y", dp.y, "islocal", true,"easetype","easeOutQuart","time",0.8f));
        }

        /// <summary>
        /// Runs a queue handed in from outside. The caller's list object itself becomes the queue,
        /// so SpliceEffectList's removals are visible through the caller's reference.
        /// </summary>
        public void EndRearWave(List<EffectInfo> effect)
        {
            this.effectList = effect;
            // Marks this as the final batch: when it drains, EffectSelect returns without the
            // knockout, CheckNextWave or replay steps. An empty list passed here returns
            // immediately.
            this.isLastEffect = true;
            this.EffectSelect();
        }

        public void DeleteEffectList()
        {
            // With a null queue, both EffectSelect and SpliceEffectList do nothing until
            // SkillSetUp or EndRearWave supplies a list.
            this.effectList = null;
        }

        /// <summary>
        /// Has three outcomes: an empty queue runs the end-of-skill steps, a null queue does
        /// nothing, and otherwise the head effect is dispatched without being removed.
        /// </summary>
        private void EffectSelect()
        {
			// Reached when the last splice empties the list, or when a skill is set up with no
			// effects and its animation finishes.
			if (this.effectList != null && this.effectList.Count < 1) {
				Debug.Log("____SKILL END");

                if (this.isLastEffect) {
                    return;
                }
                // Reads the fighter's current hp from the shared store. Any value of zero or below
                // plays the knockout animation directly on the ActionAnimator.
                ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                if (members != null)
                {
                    int ID = this.GetComponent<SoldierAction>().BattleDataId;
                    var info = members.GetMemberInfoById(ID);
                    if (info != null)
                    {
                        if (info.hp <= 0)
                        {
                            gameObject.GetComponent<SoldierAction>().ActionAnimator.Play("SC_job_Knockout");
                        }
                    }
                }
				
                //スキルカードはスキル終了後に次のターンに行かないので
                //ターン終了時に呼ばれるCheckNextWaveを別で呼ぶ
                if (this.skillInfo.GetType() != typeof(SamkinCardAttackFactInfo)) {
                    // The check is on the exact runtime type, so only objects that are exactly
                    // SamkinCardAttackFactInfo skip this call; other skill types advance the wave
                    // here.
                    this.view.CheckNextWave();
                }

                //詠唱スキルカードで次の次のターンを終えたあと、ここに攻撃順番が来たら詠唱していたスキルカードを発動させる
                if (isSkillActivating) {
                    // The flag and pushCount are reset before the replay. Since the queue is empty
                    // at this point, SkillSetUp takes its fresh-start path rather than parking the
                    // skill again.
                    this.ReleaseSkillwaiting();
                    pushCount = 0;
                    if (reserveSkillData != null) {
                        // The replay passes no context, so a reserved skill always uses the plain
                        // animation path, not the card animation.
                        this.SkillSetUp(reserveSkillData);
                    }
                }
                return;
            }else if (this.effectList == null) {
                return;
            }

            // Only read here. The entry is removed later by SpliceEffectList, usually from a
            // target's animation callback.
            EffectInfo effect = this.effectList[0];

            // Subscribers see each effect before its handler runs, including effects whose
            // category matches no handler.
            if (OnShowEffect != null) {
                OnShowEffect(this, effect);
            }

			// Categories outside 1 to 5 call no handler and no splice, so the head stays in place
			// and nothing moves the queue on by itself.
			if (effect.category == 1) {
				this.sendDamageCommand(effect);
			
			}else if (effect.category == 2) {
				this.sendBuffCommand(effect);
			
			}else if (effect.category == 3) {
				this.sendDebuffCommand(effect);
			
			}else if (effect.category == 4) {
				this.sendRecoverCommand(effect);
				
			}else if (effect.category == 5) {
				this.sendAbnormalEffectRecoverCommand(effect);
			}
				
		}
			
		//------------------------------------------

		/// <summary>
		/// ダメージカテゴリー
		/// </summary>
		private void sendDamageCommand(EffectInfo info) {
			// Damage plays on enemies in staggered callbacks and on party members immediately.
			// Each target's animation is given SpliceEffectList as its completion.
			Debug.Log("Attack!!!!!");
			EnemyInfo[] targets = info.enemies;
            MemberInfo[]  members = info.members;
            // The effect code has the form "001_attribute_level", each padded to three digits:
            // attribute 2 with level 5 gives "001_002_005". It names the skill sound and the asset
            // resources.
            string code = "001";
            code += "_" + info.attribute.ToString("D3");
            code += "_" + info.level.ToString("D3");

            //ダメージ受けるターゲットがいない時
            if (targets.Length == 0 && members.Length == 0)
            {
                //その場合には、残りのスプライス数分飛ばす
                SpliceEffectList();
            }

            // From level 4 up, one large effect from the "singlecampaign_big_effects" bundle
            // covers a whole side. The per-target small effects below are skipped for the same
            // levels, since they check level < 4.
            if (info.level >= 4)
            {
                string resourceName = "SkillEffect_" + code;
                System.Object obj = AssetLoader.Instance.GetLoadedAssetBundle("singlecampaign_big_effects").LoadAsset(resourceName);

                if (targets.Length > 0)
                {
                    Debug.Log("ef is ... " + obj);
                    Debug.Log("skill_name is ... " + resourceName);
                    // Enemies take priority: the big effect goes to the right side when any enemy
                    // is hit, and to the left side only for party-only damage.
                    GameObject RootObj = GameObject.Find("Right/BigEffects");
                    GameObject ef_clone = GameObject.Instantiate(obj as GameObject) as GameObject;
                    ef_clone.transform.SetParent(RootObj.transform);
                    ef_clone.transform.localPosition = new Vector3(0f, 0f, 0f);
                    ef_clone.transform.localScale = Vector3.one;
                    // The big effect is removed after a fixed 2 s, whatever the length of the
                    // per-target animations.
                    StartCoroutine(waitEffect(2.0f, () =>
                    {
                        Destroy(ef_clone);
                    }));
                }
                else if (members.Length > 0)
                {
                    GameObject RootObj = GameObject.Find("Left/BigEffects");
                    GameObject ef_clone = GameObject.Instantiate(obj as GameObject) as GameObject;
                    ef_clone.transform.SetParent(RootObj.transform);
                    ef_clone.transform.localPosition = new Vector3(0f, 0f, 0f);
                    ef_clone.transform.localScale = Vector3.one;
                    StartCoroutine(waitEffect(2.0f, () =>
                    {
                        Destroy(ef_clone);
                    }));
                }
            }

            // One callback per enemy, fired at index * WAIT_MULTI_ACTION. Three enemies are hit at
            // 0, 0.3 and 0.6 s.
            for (int i = 0; i < targets.Length; i++)
            {
                // The loop variable is shared by every closure made in this loop, so each callback
                // needs this copy; otherwise all of them would see the final value of i.
                var index = i;
                //コールバックを作ります
                var callBack = new System.Action(() => {

                    EnemyInfo enemy = targets[index];

                    // The object is looked up when the callback fires, so an enemy removed during
                    // the stagger is skipped, and no damage animation or splice happens for it.
                    GameObject enemyItem = GameObject.Find("enemy_" + enemy.usolo_battle_enemy_data_id.ToString());
                    if (enemyItem == null) {
                        return;
                    }

                    Debug.Log("target length:  " + targets.Length);

                    //最後のパスかどうかを格納するための変数
                    EnemyActionPlayer ActionPlayer = enemyItem.GetComponent<EnemyActionPlayer>();
                    // Only the last listed target gets IsFinal set. With three targets, the one at
                    // index 2 is flagged.
                    ActionPlayer.IsFinal = false;
                    if (index + 1 == targets.Length) {
                        ActionPlayer.IsFinal = true;
                    }

					// Compares the whole skill's enemy count with this effect's target list. On a
					// mismatch the callback stops before any damage animation, so that target
					// hands no splice callback on.
					if(skillInfo.enemies.Length != targets.Length)
					{
						Debug.Log("攻撃を食らった敵の数が合わない");
						return;
					}

					// The number shown comes from this effect's entry, while the animation below
					// takes the matching entry of skillInfo.enemies and the skill-level attribute.
					ActionPlayer.DamageNum.text = targets[index].damage.ToString();

					//ダメージ演出
					ActionPlayer.PlayDamage(this.SpliceEffectList, skillInfo.enemies[index], skillInfo.attribute);

					// Normal-attribute hits use the attacking member's job_attack_effect for both
					// sound and effect: an id of 7 becomes "SE_CS_AttackEffect_007". Other
					// attributes use the effect code.
					if (info.attribute == (int)AttributeKind.Normal) {
						int memberId = this.GetComponent<SoldierAction>().BattleDataId;
                        ActiveMembersInfo member = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                        if (member != null)
                        {
                            var memberInfo = member.GetMemberInfoById(memberId);
                            if (memberInfo != null)
                            {
                                int effect_id = memberInfo.job_attack_effect;
                                // The flag passed to SolveIf is true only for the first target of
                                // the volley.
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf(string.Format("SE_CS_AttackEffect_{0:000}", effect_id), index == 0));
                                if (info.level < 4)
                                {
                                    ActionPlayer.PlayAttackEffect(effect_id.ToString());
                                }
                            }
                        }
						
					} else {
						// The skill sound is named from the effect code, for example
						// "SE_CS_SkillEffect_001_002_003", again flagged only for index 0.
						SoundManager.Instance.PlaySE(SoundMapper.SolveIf(string.Format("SE_CS_SkillEffect_{0}", code), index == 0));

	                    if (info.level < 4)
						{
							//エフェクト演出
                    		enemyItem.GetComponent<EnemyActionPlayer>().PlaySkillEffect(code);
	                    }
					}
            	});
                //実際に食らうターゲットの数だけ呼びます
                StartCoroutine(waitEffect(WAIT_MULTI_ACTION * index, callBack));
            }

            //パーティ全員を食らう場合の処理
            for (int i = 0; i < members.Length; i++) {
                // Party damage is not staggered: every member found is hit in the same frame, and
                // members missing from the scene are skipped.
                MemberInfo member = members[i];

                GameObject selected = GameObject.Find(member.uuid);
                if (selected == null)
                {
                    continue;
                }

                SoldierAction soldier = selected.GetComponent<SoldierAction>();
                soldier.IsFinal = false;

                if (i + 1 == members.Length) {
                    soldier.IsFinal = true;
                }

                // The last member found can only be flagged when it is also the last in the array,
                // because the flag is set from the array index.
                soldier.PlayDamage(this.SpliceEffectList);
            }
		}

		/// <summary>
		/// 攻撃力を上げるカテゴリー
		/// </summary>
		private void sendBuffCommand(EffectInfo info) {
			// Buffs are applied to party members in staggered callbacks and to enemies
			// immediately. Each target plays at most one status change per call.
			Debug.Log("Buff!!!!!");
            MemberInfo[] targets = info.members;
            EnemyInfo[] enemies = info.enemies;
            string code = "003";
            code += "_" + info.attribute.ToString("D3");
            code += "_" + info.level.ToString("D3");
            
            // Filled by the member callbacks and read by the shout coroutine scheduled below. That
            // coroutine fires at WAIT_MULTI_ACTION * targets.Length, so for three members the
            // callbacks run at 0, 0.3 and 0.6 s and the shout at 0.9 s.
            List<double> buffTarget = new List<double>();

            //バフ受けるターゲットがいない場合
            if (targets.Length == 0 && enemies.Length == 0) {
                // With no targets at all, the head is removed right away so the queue moves on.
                // The loops below then do nothing, but the shout is still scheduled.
                this.SpliceEffectList();
            }


			//まずはターゲットが人間の時の処理-----------------------------------------------
			for (int i = 0; i < targets.Length; i++) {
                var index = i;
                //コールバックを作ります
                var callBack = new System.Action(() => {

                    MemberInfo target = targets[index];

                    GameObject selected = GameObject.Find(target.uuid);
                    if (selected == null) {
                        return;
                    }

                    SoldierAction soldier = selected.GetComponent<SoldierAction>();
                    // Any missing piece of data ends this callback before IsFinal, any animation
                    // or the buffTarget entry.
                    ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                    if (members == null)
                    {
                        return;
                    }
                    var member = members.GetMemberInfoById(target.usolo_battle_user_data_id);
                    if (member == null)
                    {
                        return;
                    }
                    StatusInfo[] status = member.statuses;

                    if (status == null) {
                        return;
                    }

                    soldier.IsFinal = false;
                    //ここが最後の場合には
                    if (index + 1 == targets.Length) {
                        //フラグを　true
                        soldier.IsFinal = true;
                    }


                    // Takes the first unplayed status whose rounded value differs from the
                    // soldier's stored value, plays it, marks it played, stores the value and
                    // stops. A matching status whose value is unchanged calls SpliceEffectList
                    // instead of animating.
                    for (int j = 0; j < status.Length; j++) {
                        int effect = status[j].status_effect;
                        //小数点3位以下切り捨て
                        double value = System.Math.Round(status[j].value, 3, System.MidpointRounding.AwayFromZero);

                        //statusのステートが５０の時はアタックバフ
                        if (effect == 50 && ((status[j].IsPlayed == false))) {
                            //ダメージバフで状態異常付与時、turn中に最初かつ変化があるとき、初回のみ内包タイプだからワンダムステータスが全部一致するのを防ぐために
                            if ((value != soldier.AtkBuffValue) || value == 1)  {  //または値が最初だった場合
                                status[j].IsPlayed = true;
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                                // Example: with AtkBuffValue 1.2, a new value of 1.5 plays and
                                // stores 1.5, while a repeat of 1.2 splices. A value of exactly 1
                                // always plays.
                                soldier.PlayBuff(this.SpliceEffectList, "atk");
                                soldier.AtkBuffValue = value;
                                break;
                            } else {
                                this.SpliceEffectList();
                            }


                            //ステータスがディフェンスバフの場合
                        } else if (effect == 60 && ((status[j].IsPlayed == false))) {
                            if ((value != soldier.DefBuffValue) || value == 1) {
                                status[j].IsPlayed = true;
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                                soldier.PlayBuff(this.SpliceEffectList, "def");
                                soldier.DefBuffValue = value;
                                break;
                            } else {
                                this.SpliceEffectList();
                            }

                        //ステータスがディフェンスデバフの場合
                        } else if (effect == 62 && (status[j].IsPlayed == false)) {
                            // The two debuff kinds always play when the value is 0, where the two
                            // buff kinds use 1.
                            if ((value != soldier.DefDebuffValue) || value == 0) {
                                status[j].IsPlayed = true;
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                                soldier.PlayBuff(this.SpliceEffectList, "def");
                                soldier.DefDebuffValue = value;
                                break;
                            } else {
                                this.SpliceEffectList();
                            }

                        //ステータスがアタックデバフの場合
                        } else if (effect == 51 && ((status[j].IsPlayed == false))) {
                            if ((value != soldier.AtkDebuffValue) || value == 0) {
                                status[j].IsPlayed = true;
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                                soldier.PlayBuff(this.SpliceEffectList, "atk");
                                soldier.AtkDebuffValue = value;
                                break;
                            } else {
                                this.SpliceEffectList();
                            }

                        //バフの状態異常のワンダムステータスが一致するのでチェックに弾かれ、処理が走っていないとき、
                        //データマートの影響を受けない状態異常のsendCommandを実行
                        } else if (j == status.Length - 1) {
                            // Reached only when the last status matches none of the handled kinds
                            // unplayed and no earlier status broke out. It plays a generic buff
                            // with an empty kind. An empty status array plays nothing and splices
                            // nothing.
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            selected.GetComponent<SoldierAction>().PlayBuff(this.SpliceEffectList, string.Empty);

                        }
                    }
                    // Records members actually reached, so the chat message excludes those skipped
                    // or not found.
                    buffTarget.Add(target.usolo_battle_user_data_id);
                });
                //実際に食らうターゲットの数だけ呼びます
                StartCoroutine(waitEffect(WAIT_MULTI_ACTION * index, callBack));
            }

			//相手が敵の場合
			for(int i=0; i < enemies.Length; i++)
			{
                // The enemy side is not staggered, and index is used only for the first-target
                // sound flag.
                var index = i;
                EnemyInfo target = enemies[i];

				GameObject selected = GameObject.Find("enemy_" + target.usolo_battle_enemy_data_id);
                if (selected == null)
                {
                    continue;
                }
                EnemyActionPlayer enemy = selected.GetComponent<EnemyActionPlayer>();
				enemy.IsFinal = false;
				if (i + 1 == enemies.Length)
				{
					enemy.IsFinal = true;
				}
			  // The enemy's statuses are read from the active-enemies store, not from this
			  // effect's entry.
			  StatusInfo[] status = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().GetEnemyInfoById(target.usolo_battle_enemy_data_id).statuses;

				for(int j = 0;j < status.Length; j++)
				{
					int effect = status[j].status_effect;
					double value = System.Math.Round(status[j].value,3, System.MidpointRounding.AwayFromZero);

					// Unlike the member side, enemy buffs have no exemption for a value of 1, so
					// an unchanged value always splices.
					if(effect == (int)StatusEffect.ATTACK_BUFF && status[j].IsPlayed == false)
					{
                        //ダメージバフで状態異常付与時、turn中に最初かつ変化があるとき、
                        //初回のみ内包タイプだからワンダムステータスが全部一致するのを防ぐために
                        if ((value != enemy.AtkBuffValue))
                        {
                            status[j].IsPlayed = true;
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            enemy.PlayBuff(this.SpliceEffectList, "atk");
                            enemy.AtkBuffValue = value;
                            break;
                        } else {
                            this.SpliceEffectList();
                        }

					}
					else if(effect == (int)StatusEffect.DEFENSE_BUFF && status[j].IsPlayed == false)
					{
                        if ((value != enemy.DefBuffValue))
                        {
                            status[j].IsPlayed = true;
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            enemy.PlayBuff(this.SpliceEffectList, "def");
                            enemy.DefBuffValue = value;
                            break;
                        } else {
                            this.SpliceEffectList();
                        }

					}
                    else if (effect == (int)StatusEffect.DEFENSE_DEBUFF && status[j].IsPlayed == false)
                    {
                        if ((value != enemy.DefDebuffValue))
                        {
                            status[j].IsPlayed = true;
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            enemy.PlayBuff(this.SpliceEffectList, "def");
                            enemy.DefDebuffValue = value;
                            break;
                        } else {
                            this.SpliceEffectList();
                        }

                    }
					else if(effect == (int)StatusEffect.ATTACK_DEBUFF && status[j].IsPlayed == false)
					{
                        if ((value != enemy.AtkDebuffValue))
                        {
                            status[j].IsPlayed = true;
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            enemy.PlayBuff(this.SpliceEffectList, "atk");
                            enemy.AtkDebuffValue = value;
                            break;
                        } else {
                            this.SpliceEffectList();
                        }

					}
					else if(j == status.Length-1)
					{
						SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
						enemy.PlayBuff(this.SpliceEffectList, string.Empty);
					}
				}
			}

			// シャウトメッセージ
            StartCoroutine(waitEffect(WAIT_MULTI_ACTION * targets.Length, () => {
            // Posts message kind 8 for the members reached, leaving out the skill's user. With
            // user id 10 and reached ids [10, 11], only [11] is sent, and a list left empty by
            // that filter is still posted.
            if (buffTarget.Count > 0)
            {
                var list = new List<double>();
                foreach (var x in buffTarget)
                {
                    if (this.skillInfo.use_skill.usolo_battle_user_data_id != x)
                        list.Add(x);
                }
                ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                if (members != null)
                {
                    members.PostAutoChatMessage(8, list.ToArray());
                }
			}
            }));
		}
			
		/// <summary>
		/// ディバフ発動カテゴリー
		/// </summary>
		private void sendDebuffCommand(EffectInfo info) {

			// Debuffs are applied to enemies in staggered callbacks and to party members
			// immediately. The branch structure mirrors sendBuffCommand, with PlayDebuff as the
			// animation.
			Debug.Log("Debuff!!!!!");
            EnemyInfo[]targets = info.enemies;
            MemberInfo[] member = info.members;
            // The "004" prefix gives debuff sounds their own names, for example
            // "SE_CS_SkillEffect_004_001_002".
            string code = "004";//コード（作品名_属性_効果レベル）
            code += "_" + info.attribute.ToString("D3");
            code += "_" + info.level.ToString("D3");

			Debug.Log("ターゲットの数："  + targets.Length);

            //デバフうけるターゲットがいないとき
            if (targets.Length == 0 && member.Length == 0)
            {
                //その場合には、残りのスプライス数分飛ばす
                SpliceEffectList();
            }
            // Enemy callbacks fire at index * WAIT_MULTI_ACTION, like the damage volley.
            for (int i = 0; i < targets.Length; i++)
            {
                //コールバックを作ります
                var index = i;
                var callBack = new System.Action(() => {

                    EnemyInfo enemy = targets[index];

                    GameObject selected = GameObject.Find("enemy_" + enemy.usolo_battle_enemy_data_id.ToString());

                    Debug.Log ("デバフコールバック開始");

                    // Store data is checked before the scene object, and a miss at any step
                    // returns before IsFinal or any animation.
                    ActiveEnemiesInfo active = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
                    if (active == null)
                    {
                        return;
                    }
                    var enemyInfo = active.GetEnemyInfoById(enemy.usolo_battle_enemy_data_id);
                    if (enemyInfo == null)
                    {
                        Debug.Log ("ターゲットを取得できない");
                        return;
                    }
                    StatusInfo[] status = enemyInfo.statuses;

                    if (selected == null)
                    {
                        Debug.Log ("同じくターゲットを取得できていない");
                        return;
                    }


                    EnemyActionPlayer ActionPlayer = selected.GetComponent<EnemyActionPlayer>();
                    ActionPlayer.IsFinal = false;
                    if (index + 1 == targets.Length)
                    {
                        ActionPlayer.IsFinal = true;
                    }

                    // Only the sound depends on the enemy being alive. A defeated enemy still
                    // plays the debuff animation and has its stored values updated.
                    bool isEnemyAlive = false;
                    EnemyInfo enemyData = active.GetEnemyInfoById(enemy.usolo_battle_enemy_data_id);
                    if (enemyData != null && enemyData.hp > 0)
                    {
                        isEnemyAlive = true;
                    }
                for(int j = 0;j < status.Length; j++){
                    int effect = status[j].status_effect;
                    double value = System.Math.Round(status[j].value,3, System.MidpointRounding.AwayFromZero);

                    if (effect == (int)StatusEffect.ATTACK_DEBUFF && status[j].IsPlayed == false)
                    {
                        Debug.Log("小さくしてからグッドの処理をして・・・");

                        // On enemies, a value of 1 always plays for the debuff kinds, and a value
                        // of 0 always plays for the buff kinds below.
                        if ((value != ActionPlayer.AtkDebuffValue) || value == 1)
                        {
                            status[j].IsPlayed = true;
                            ActionPlayer.PlayDebuff(this.SpliceEffectList, "atk");
                            if (isEnemyAlive){
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            }
                            ActionPlayer.AtkDebuffValue = value;
                            break;
                        }else{
                            this.SpliceEffectList();
                        }



					}
                    else if (effect == (int)StatusEffect.DEFENSE_DEBUFF && status[j].IsPlayed == false)
                    {

                        if ((value != ActionPlayer.DefDebuffValue) || value == 1)
                        {
                            status[j].IsPlayed = true;
                            ActionPlayer.PlayDebuff(this.SpliceEffectList, "def");
                            if (isEnemyAlive){
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            }
                            ActionPlayer.DefDebuffValue = value;
                            break;
                        }else{
                            this.SpliceEffectList();
                        }



                    }

                    else if (effect == (int)StatusEffect.DEFENSE_BUFF && status[j].IsPlayed == false)
                    {
                        // Lowered buffs on an enemy are shown with the debuff animation, using the
                        // same compare-and-store rule.
                        if ((value != ActionPlayer.DefBuffValue) || value == 0)
                        {
                            status[j].IsPlayed = true;
                            ActionPlayer.PlayDebuff(this.SpliceEffectList, "def");
                            if (isEnemyAlive){
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            }
                            ActionPlayer.DefBuffValue = value;
                            break;
                        }else{
                            this.SpliceEffectList();
                        }


                    }

                    else if (effect == (int)StatusEffect.ATTACK_BUFF && status[j].IsPlayed == false)
                    {
                        if ((value != ActionPlayer.AtkBuffValue) || value == 0)
                        {
                            status[j].IsPlayed = true;
                            ActionPlayer.PlayDebuff(this.SpliceEffectList, "atk");
                            if (isEnemyAlive){
                                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                            }
                            ActionPlayer.AtkBuffValue = value;
                            break;
                        }else{
                            this.SpliceEffectList();
                        }
                    }

                    else if (j == status.Length - 1)
                    {
                        // The last status falls back to a generic debuff when nothing earlier
                        // played.
                        Debug.Log("_____その他のデバフ");
                        ActionPlayer.PlayDebuff(this.SpliceEffectList, string.Empty);
                        if (isEnemyAlive){
                            SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                        }
                    }
                }
                });
                //実際に食らうターゲットの数だけ呼びます
                StartCoroutine(waitEffect(index * WAIT_MULTI_ACTION, callBack));
            }

            // Members are processed at once, with no stagger. The debuff sound plays once for each
            // member found, before any status is checked.
            for (int i = 0; i < member.Length; i++)
            {
                MemberInfo target = member[i];
                // The member's statuses come from the store and are read before the scene check,
                // so they are fetched even for members not found in the scene.
                StatusInfo[] status = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetMemberInfoById(target.usolo_battle_user_data_id).statuses;

                GameObject selected = GameObject.Find(target.uuid);
                if (selected == null)
                {
                    continue;
                }

                SoldierAction soldier = selected.GetComponent<SoldierAction>();
                soldier.IsFinal = false;
                if (i + 1 == member.Length)
                {
                    soldier.IsFinal = true;
                }
                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, i == 0));

                for (int j = 0; j < status.Length; j++)
                {
                    int effect = status[j].status_effect;
                    double value = System.Math.Round(status[j].value, 3, System.MidpointRounding.AwayFromZero);

                    //attack_debuffのstatus
                    if (effect == (int)StatusEffect.ATTACK_DEBUFF)
                    {
                        // Here the played check sits inside the inner test, so an already-played
                        // status of a handled kind splices instead of being skipped the way the
                        // other loops skip it.
                        if (value != soldier.AtkDebuffValue && status[j].IsPlayed == false)
                        {
                            status[j].IsPlayed = true;
                            soldier.PlayDebuff(this.SpliceEffectList, "atk");
                            soldier.AtkDebuffValue = value;
                            break;
                        }
                        else
                        {
                            this.SpliceEffectList();
                        }

                    }
                    else if (effect == (int)StatusEffect.DEFENSE_DEBUFF)
                    {
                        if (value != soldier.DefDebuffValue && status[j].IsPlayed == false)
                        {
                            status[j].IsPlayed = true;
                            soldier.PlayDebuff(this.SpliceEffectList, "def");
                            soldier.DefDebuffValue = value;
                            break;
                        }
                        else
                        {
                            this.SpliceEffectList();
                        }

                    }
                    else if (effect == (int)StatusEffect.DEFENSE_BUFF)
                    {
                        if (value != soldier.DefBuffValue && status[j].IsPlayed == false)
                        {
                            status[j].IsPlayed = true;
                            soldier.PlayDebuff(this.SpliceEffectList, "def");
                            soldier.DefBuffValue = value;
                            break;
                        }
                        else
                        {
                            this.SpliceEffectList();
                        }

                    }
                    else if (effect == (int)StatusEffect.ATTACK_BUFF)
                    {
                        if (value != soldier.AtkBuffValue && status[j].IsPlayed == false)
                        {
                            status[j].IsPlayed = true;
                            soldier.PlayDebuff(this.SpliceEffectList, "atk");
                            soldier.AtkBuffValue = value;
                            break;
                        }
                        else
                        {
                            this.SpliceEffectList();
                        }
                    }
                    else if (j == status.Length - 1)
                    {
                        // Plays a generic debuff when the last status is of none of the four
                        // handled kinds.
                        soldier.PlayDebuff(this.SpliceEffectList, string.Empty);
                    }
                }
            }
		}


		/// <summary>
		/// 回復カテゴリー
		/// </summary>
		private void sendRecoverCommand(EffectInfo info) {
			// Healing plays on party members in staggered callbacks and on enemies immediately.
			// Each target is given SpliceEffectList as its completion.
			Debug.Log("Recover!!!!!");
            MemberInfo[] targets = info.members;
            EnemyInfo[] enemies = info.enemies;
            // Recovery and status-cure effects share the "002" prefix, so they share sound names
            // when attribute and level match.
            string code = "002";//コード（作品名_属性_効果レベル）
            code += "_" + info.attribute.ToString("D3");
            code += "_" + info.level.ToString("D3");

            // The ids of members actually healed, read by the shout coroutine once the last
            // callback has fired.
            List<double> recoverHitMember = new List<double>();

            //ターゲットがいないとき
            if (targets.Length == 0 && enemies.Length == 0)
            {
                //その場合には、残りのスプライス数分飛ばす
                SpliceEffectList();
            }

			//回復対象が人である場合の処理
            for (int i = 0; i < targets.Length; i++) {
                var index = i;
                //コールバックを作ります
                var callBack = new System.Action(() => {

                    MemberInfo target = targets[index];

                    GameObject selected = GameObject.Find(target.uuid);
                    if (selected == null)
                    {
                        return;
                    }
                    SoldierAction soldier = selected.GetComponent<SoldierAction>();
                    soldier.IsFinal = false;
                    //ここが最後の場合には
                    if (index + 1 == targets.Length) {
                        //フラグを　true
                        soldier.IsFinal = true;
                    }
                    SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                    // The number shown is this effect's recovery_hp for that member.
                    soldier.RecoverNum.text = targets[index].recovery_hp.ToString();
                    soldier.PlayRecover(this.SpliceEffectList);
                    recoverHitMember.Add(target.usolo_battle_user_data_id);
                });
                //実際に食らうターゲットの数だけ呼びます
                StartCoroutine(waitEffect(WAIT_MULTI_ACTION * i, callBack));
            }

			//回復対象が敵の場合
			for(int i=0; i < enemies.Length; i++)
			{
                // Enemy heals are immediate, and enemies missing from the scene are skipped.
                EnemyInfo target = enemies[i];

				GameObject selected = GameObject.Find("enemy_" + target.usolo_battle_enemy_data_id.ToString());
				if(selected == null)
				{
					continue;
				}

				EnemyActionPlayer	enemy	=	selected.GetComponent<EnemyActionPlayer>();
				enemy.IsFinal = false;
				if(i + 1 == enemies.Length)
				{
					enemy.IsFinal = true;
				}
                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, i == 0));
				enemy.PlayRecover(this.SpliceEffectList);


			}

            // シャウトメッセージ
            StartCoroutine(waitEffect(WAIT_MULTI_ACTION * targets.Length, () => {
            // Same filtering as the buff shout, but with message kind 7.
            if (recoverHitMember.Count > 0)
            {
                var list = new List<double>();
                foreach (var x in recoverHitMember)
                {
                    if(this.skillInfo.use_skill.usolo_battle_user_data_id != x)
                        list.Add(x);
                }
                ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                if (members != null)
                {
                    members.PostAutoChatMessage(7, list.ToArray());
                }
            }
            }));
		}
			
		/// <summary>
		/// 状態異常回復カテゴリー
		/// </summary>
		private void sendAbnormalEffectRecoverCommand(EffectInfo info) {
			// The same structure as sendRecoverCommand, with PlayAbnormalEffectRecover on members.
			Debug.Log("Effect Recover!!");
			MemberInfo[] targets = info.members;
            EnemyInfo[] enemies = info.enemies;
            // Shares the "002" code with HP recovery, so the sound names can coincide.
            string code = "002";//コード（作品名_属性_効果レベル）
            code += "_" + info.attribute.ToString("D3");
            code += "_" + info.level.ToString("D3");

            List<double> recoverHitMember = new List<double>();

            //ターゲットがいないとき
            if (targets.Length == 0 && enemies.Length == 0)
            {
                SpliceEffectList();
            }

            //人が状態異常を回復するパターン
            for (int i = 0; i < targets.Length; i++) {
                var index = i;
                //コールバックを作ります
                var callBack = new System.Action(() => {

                    MemberInfo target = targets[index];

                    GameObject selected = GameObject.Find(target.uuid);
                    if (selected == null)
                    {
                        return;
                    }
                    SoldierAction soldier = selected.GetComponent<SoldierAction>();
                    soldier.IsFinal = false;
                    if (index + 1 == targets.Length) {
                        soldier.IsFinal = true;
                    }
                    SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, index == 0));
                    // Each member found is given SpliceEffectList as its completion callback.
                    soldier.PlayAbnormalEffectRecover(this.SpliceEffectList);
                    recoverHitMember.Add(target.usolo_battle_user_data_id);
                });
                //実際に食らうターゲットの数だけ呼びます
                StartCoroutine(waitEffect(WAIT_MULTI_ACTION * i, callBack));
            }

            //敵が状態異常を回復するパターン
            for (int i = 0; i < enemies.Length; i++)
            {
                EnemyInfo target = enemies[i];

                GameObject selected = GameObject.Find("enemy_" + target.usolo_battle_enemy_data_id.ToString());
                if (selected == null)
                {
                    continue;
                }
                //EnemyActionPlayerのクラスのPlayRecoverをする
                EnemyActionPlayer enemy = selected.GetComponent<EnemyActionPlayer>();
                enemy.IsFinal = false;
                if (i + 1 == enemies.Length)
                {
                    enemy.IsFinal = true;
                }
                SoundManager.Instance.PlaySE(SoundMapper.SolveIf("SE_CS_SkillEffect_" + code, i == 0));
                // Enemies get the same PlayRecover call as an HP heal; only members get the
                // status-cure animation.
                enemy.PlayRecover(this.SpliceEffectList);
            }

            // シャウトメッセージ
            StartCoroutine(waitEffect(WAIT_MULTI_ACTION * targets.Length, () => {
            // Posts the same message kind 7 as HP recovery, with the skill's user left out.
            if (recoverHitMember.Count > 0)
            {
                var list = new List<double>();
                foreach (var x in recoverHitMember)
                {
                    if (this.skillInfo.use_skill.usolo_battle_user_data_id != x)
                        list.Add(x);
                }
                ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                if (members != null)
                {
                    members.PostAutoChatMessage(7, list.ToArray());
                }
            }
            }));
        }

		//スプライス数を減らす処理
		public void SpliceEffectList() {
			// Removes the head and calls EffectSelect again in the same call, so the next effect
			// starts immediately. With queue [A, B], removing A dispatches B. A null or empty
			// queue makes this do nothing.
			if (this.effectList != null && this.effectList.Count > 0) {
				Debug.Log ("スプライスカテゴリー：" + this.effectList[0].category);
				this.effectList.RemoveAt (0);
			} else {
				return;
			}

			// Effects that splice at once, such as ones with no targets, lead back here before
			// returning, so a run of them nests one call deeper for each effect.
			this.EffectSelect ();
		}

        /// <summary>
        /// コールバックを送る関数（時間を調整可能）
        /// </summary>
        private IEnumerator waitEffect(float time, System.Action action)
        {
            Debug.Log("時間待ち");
            // Even a zero delay returns control to the caller and runs the action on a later
            // frame, so the first target's callback is never part of the dispatching call.
            yield return new WaitForSeconds(time);
            action();
        }
	}
}
