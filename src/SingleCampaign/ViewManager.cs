using System;
using System.Linq;
using UnityEngine;
using Boomlagoon.JSON;
using System.Collections;
using System.Collections.Generic;
using SingleCampaign.Structure;
using UnityEngine.UI;
using System.Text;
using DateTime = System.DateTime;
using FileManager = Aries.FileManager.FileManager;
using Gemini;
using Aries.MonoBehaviourUtility;
using UnityEngine.EventSystems;

namespace SingleCampaign
{
    /// <summary>
    /// シングルキャンペーンのカメラにまつわるViewを管理するクラス
    /// </summary>
    public class ViewManager : MonoBehaviour
    {
        /// <summary> ボスが出てくるアニメーションの再生にかかる時間 </summary>
        public const float WAIT_TIME_BOSS_APPEAR_ANIMATION = 5.0f;
        /// <summary> Waveが切り替わるときにかかる時間 </summary>
        public const float WAIT_TIME_SWITCH_NEW_WAVE = 3.0f;
        /// <summary> Quest終了時、3秒か待つ </summary>
        public const float WAIT_TIME_QUEST_END = 3.0f;

        #region private フィールド
        /// <summary>スキル発動条件を抜き出したファイル</summary>
        private const string SKILL_ACTION_JSON = "/unity_files/json/single_campaign_skill_action.json";
        /// <summary>兵種画像の部位情報</summary>
        private List<SoldierRect> solRectList = new List<SoldierRect>();
        /// <summary>兵種の絵テクスチャが入ったSprite(Resource経由で読み込むのでキャッシュ用)</summary>
        public List<SpriteCache> SoldierImgList = new List<SpriteCache>();
        /// <summary>[test]リプレイで流すjsonデータ</summary>
        public string testjson;
        /// <summary>兵種プレハブオブジェクトのinspectorからの接続です</summary>
        public GameObject SoldierObject;
        /// <summary>オブジェクトの初期化データーのjsonファイル</summary>
        public JSONObject InitData;
        /// <summary>メイン画面の情報</summary>
        public MainViewInfo mainviewInfo;
        /// <summary>敵機体のプレハブ</summary>
        public GameObject EnemyObject;
        /// <summary>Quest開始、終りなどのアニメーションの出力先となるオブジェクト</summary>
        public GameObject OverlayContent;
        /// <summary>復活ダイアログ</summary>
        public GameObject ContinuePopup;
        /// <summary>バトルの進行に使用する画像</summary>
        public Sprite[] IncludedSceneSprites;
        /// <summary>
        /// Initialize hides this wrapper once it has finished either the resume path or the
        /// countdown setup, so IsShowLoadingWrapper tells callers whether Initialize has got that
        /// far.
        /// </summary>
        public GameObject LoadingWrapper;
        /// <summary>Quest開始アニメーションが終了したか</summary>
        public bool IsFinishedQuestStartAnim;

        /// <summary>自分の兵種</summary>
        public string PlayerUUID;
        /// <summary>スキル4種が入ってる配列</summary>
        public GameObject[] SkillBtns;

        /// <summary>UIに関するView</summary>
        private MainUI MainUIBoard;

        #region Wave移行AnimationのためのFlag
        /// <summary>WaveのAnimationが進行中</summary>
        private bool isTransitioningWave = false;
        /// <summary>QuestのClearAnimation再生中</summary>
        private bool isActiveQuestClearAnim = false;
        /// <summary>バトル開始のカウントダウン中</summary>
        private bool isCountDown = false;
        #endregion

        /// <summary>自身に紐づけられているBehaviourController</summary>
        private BehaviourController controller;
        /// <summary>
        /// enemyGenerate indexes this array with the enemy attribute minus one, so attributes count
        /// from 1. Attribute 1 uses element 0, and any attribute must stay within
        /// 1..AttributeIcons.Length.
        /// </summary>
        public Sprite[] AttributeIcons;
        /// <summary>LHSにいるみんなをリスト化したもの</summary>
        private List<GameObject> LHSList;
        /// <summary>各兵種のスキル発動条件データ</summary>
        public JSONObject SkillActionJson;
        #endregion

        #region プロパティ的扱いのフィールド

        /// <summary>敵キャラクターの親オブジェクト</summary>
        public GameObject Right;
        /// <summary> WaveClear,QuestClear,QuestFailureのアニメーション後に表示されるBacgroundに表示する</summary>
        public GameObject QuestClearBG;
        #endregion
        /// <summary> ロックタイム中に表示するポップアップ </summary>
        public GameObject SABlockPopUp;

        /// <summary>ボス登場演出のため追加いたしました 20170712</summary>
        public GameObject BossUI;

        /// <summary>ボスの枠エフェクト 20170717</summary>
        public GameObject BossEffects;

        /// <summary>攻撃上昇で出るエフェクト</summary>
        public GameObject AtkUP;

        /// <summary>防御上昇で出るエフェクト</summary>
        public GameObject DefUP;

        /// <summary>ブラインドを表す暗幕オブジェクト</summary>
        public GameObject BlindScreen;

        /// <summary>
        /// ReleaseBlockUsedSkillBtn uses this as an index into SkillBtns, so it must be in
        /// 0..SkillBtns.Length-1 whenever that method runs. Nothing in this class assigns it.
        /// </summary>
        public int CurrentSkillSlotNum;
        /// <summary>
        /// Set true at the start of WaveClearApply and cleared by playWaveStartAnim once the next
        /// wave's banner has been created. While it is true, more WaveClearApply calls return at
        /// once.
        /// </summary>
        public bool IsTransitioningWave { get { return this.isTransitioningWave; } }

        public bool IsShowLoadingWrapper { get { return this.LoadingWrapper.activeSelf; } }

        #region イベント内で使用されるメソッドたち

        /// <summary> 立ち上げ時にする処理 </summary>
        void Start()
        {
            // Stops whatever BGM SoundManager last played. It then caches the controller and
            // MainUIBoard, which Initialize and nearly every public method dereference, so those
            // calls only work after Start has run.
            StopBGM();

            this.controller = this.GetComponent<BehaviourController>();
            this.MainUIBoard = GameObject.Find("UIManager").GetComponent<MainUI>();
            this.MainUIBoard.ReloadButton.onClick.AddListener(Menu_ReloadButton_OnClicked);

            // The menu button and chat input stay non-interactable until ButtonOnAfterBootLoading,
            // which both paths of Initialize call.
            this.ButtonOffInBootLoading();
            // Loads the rect templates here, before Initialize, so that lhsInit can hand
            // solRectList to every SoldierAction.Initialize.
            this.soldierRectSet();
        }

        /// <summary> 更新時にする処理 </summary>
        void Update()
        {
        }

        /// <summary> 立ち下がり時にする処理 </summary>
        void OnDestroy()
        {
            //メモリリーク対策
            for (int i = 0; i < this.SoldierImgList.Count; i++)
            {
                // Passing true to DestroyImmediate lets Unity destroy assets as well as scene
                // instances. This releases the cached soldier sprites, the inspector-linked
                // prefabs and the sprite arrays, and then stops every coroutine on this object so
                // none runs against destroyed references.
                foreach (var v in this.SoldierImgList[i].Sprites)
                {
                    GameObject.DestroyImmediate(v, true);
                }
            }
            GameObject.DestroyImmediate(this.SoldierObject, true);//兵種
            GameObject.DestroyImmediate(this.EnemyObject, true);//敵
            GameObject.DestroyImmediate(this.BossUI, true);//ボス
            GameObject.DestroyImmediate(this.BossEffects, true);//ボス仕掛け
            GameObject.DestroyImmediate(this.AtkUP, true);//攻撃上昇
            GameObject.DestroyImmediate(this.DefUP, true);//防御上昇
            for (int i = 0; i < this.IncludedSceneSprites.Length; i++)
            {
                GameObject.DestroyImmediate(this.IncludedSceneSprites[i], true);//背景
            }
            for (int i = 0; i < this.AttributeIcons.Length; i++)
            {
                GameObject.DestroyImmediate(this.AttributeIcons[i], true);//属性アイコン
            }
            StopAllCoroutines();
        }

        #endregion

        #region その他の処理

        /// <summary>
        /// ビューの初期化を行います。
        /// </summary>
        /// <param name="OnFinishIntroAnimation">アニメーションが再生終了したタイミングで呼ばれるコールバック</param>
        public void Initialize(Action OnFinishIntroAnimation)
        {
            // The skill-action JSON is parsed only while SkillActionJson is null. If the file was
            // missing on an earlier call, each later Initialize tries again.
            if (this.SkillActionJson == null)
            {
                this.loadSkillActionJson();
            }

            // LHS生成 : ゲーム画面左側にいるやつらのことです
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetFullPlayersArray();
            // lhsSet builds a new LHSList. Members keep GetFullPlayersArray order, and that order
            // fixes each member's Lhs_ slot and sorting order.
            lhsSet(members);

            // RHS生成 : ゲーム画面右側にいるやつらのことです
            initializeEnemiesAndUI(members);

            // 最初からタイマーは回っていないので、解除する
            this.EnableReloadButton();

            // Reset here before either path decides the final value. The countdown path sets it
            // true in OnTickFinish_Fire; the resume path sets it according to whether a
            // QuestStartAnim clone is still present.
            this.IsFinishedQuestStartAnim = false;

            // タイマー処理
            DateTime battle_start       = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().start_time;
            // Server time from controller.timer, compared below with the battle's start_time to
            // tell a fresh battle from one being resumed.
            DateTime current_server_time= this.controller.timer.GetServerCurrentTime();
            // The lock-time popup is only considered while controller.IsInBattle is false. Setting
            // it true afterwards means a later Initialize on the same controller, such as after a
            // reload, does not show the popup again.
            if (this.controller.IsInBattle == false)
            {
                if (UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.lock_sec > 0)
                {
                    // lock_sec is a number of seconds. With lock_sec 10 the popup shows now and
                    // waitAnimation hides it 10 seconds later; if something else has already
                    // hidden it, the callback does nothing.
                    var lockTime = (float)UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.lock_sec;
                    Debug.Log("_________ロックタイム！:" + (float)UsoloDataStore.Instance.GetModel<MainViewInfo>().battle.lock_sec);
                    this.SABlockPopUp.SetActive(true);
                    Action DoSometing = () =>
                    {
                        if (this.SABlockPopUp.activeSelf)
                        {
                            Debug.Log("__________ロックタイム終り");
                            this.SABlockPopUp.SetActive(false);
                        }
                    };
                    this.StartCoroutine(this.waitAnimation(lockTime, DoSometing));
                }
                this.controller.IsInBattle = true;
            }

            // 途中までされていたバトルの場合
            if ((current_server_time - battle_start).TotalSeconds > 20 || UsoloDataStore.Instance.InitializeBattleCount > 1)
            {
                // 移動させる : LHSオブジェクトを表示位置へ
                for (int i = 0; i < this.LHSList.Count; i++)
                {
                    // Resume path: taken when more than 20 seconds of server time have passed
                    // since start_time, or on the second or later battle initialization. For
                    // example, 25 seconds elapsed on a first load still resumes. Each soldier
                    // skips the join animation and moves from its -500 off-screen spawn x straight
                    // to -5,113, then investigateIsSamkinAttack may push it off screen again while
                    // a samkin attack is in progress.
                    GameObject tmp = this.LHSList[i];
                    tmp.transform.localPosition = new Vector3(-5f, 113f, 0f);
                    this.investigateIsSamkinAttack(tmp, tmp.GetComponent<SoldierAction>());
                }

                // A QuestStartAnim clone still under the overlay means the countdown from an
                // earlier start has not finished, so the start flag stays false.
                if ((this.OverlayContent.transform.FindChild("QuestStartAnim(Clone)") != null))
                {
                    this.IsFinishedQuestStartAnim = false;
                }
                else
                {
                    this.IsFinishedQuestStartAnim = true;
                }

                // Ends the intro at once: the loading wrapper is hidden, menu and chat are
                // enabled, the block panel is hidden, OnFinishIntroAnimation runs synchronously
                // and battle BGM starts, with no countdown.
                this.LoadingWrapper.SetActive(false);
                this.ButtonOnAfterBootLoading();
                this.SetBlockPanelVisiblity(false);
                OnFinishIntroAnimation();
                this.UpdateBGM(null, infiniteLoop: true);

                var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().active_enemies;
                // The wave start banner plays only on the first initialization of the current wave
                // (count at most 1). If any enemy is a big boss, skill buttons are blocked and the
                // banner waits WAIT_TIME_BOSS_APPEAR_ANIMATION (5 s), and the return skips the 1 s
                // banner below; otherwise the banner plays after 1 s.
                if (UsoloDataStore.Instance.GetInitializeWaveCount(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().usolo_battle_wave_data_id) <= 1)
                {
                    foreach (var v in enemies)
                    {
                        if (v.Value.is_boss && v.Value.is_big_boss)
                        {
                            this.blockAllSkillBtn(ViewManager.WAIT_TIME_BOSS_APPEAR_ANIMATION);
                            this.StartCoroutine(this.playWaveStartAnim(ViewManager.WAIT_TIME_BOSS_APPEAR_ANIMATION));
                            return;
                        }
                    }
                    this.StartCoroutine(this.playWaveStartAnim(1.0f));
                }
                else if (this.isCountDown == false)
                {
                    // On a reload into a wave that has already started, with no countdown running,
                    // skill buttons are blocked with time 0, a duration passed straight to
                    // SelfBlockBtnOn.
                    this.blockAllSkillBtn(time: 0);
                }

                // Keeps the resume path from also building the QuestStartAnim countdown below.
                return;
            }

            // バトル開始演出
            var animationObject = this.InstantiateAnimationToOverlaySubCameraContent("QuestStartAnim", (obj) =>
            {
                // Runs as onInitialize, before the end watcher is attached. For the countdown, the
                // reload button component is disabled, isCountDown is set and skill buttons are
                // blocked for 5 s; the completion callback below undoes all three.
                this.MainUIBoard.ReloadButton.enabled = false;
                this.isCountDown = true;
                this.blockAllSkillBtn(ViewManager.WAIT_TIME_BOSS_APPEAR_ANIMATION);
                var cs = obj.GetComponent<QuestStartAnim>();
                this.IsFinishedQuestStartAnim = false;
                // The OnTickDown closure captures count and uses it to name the tick sounds: the
                // first tick plays "SE_CS_QuestStartAnim_01" and the second "_02", since {0:00}
                // pads to two digits. On the second tick the player's own soldier plays its join
                // animation. count keeps rising after IsFinishedQuestStartAnim turns true, but no
                // sound plays from then on.
                var count = 1;
                cs.OnTickDown += () =>
                {
                    if (this.IsFinishedQuestStartAnim == false)
                    {
                        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve(string.Format("SE_CS_QuestStartAnim_{0:00}", count)));
                        if (count == 2)
                        {
                            ActiveMembersInfo amem = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                            if (amem != null)
                            {
                                string me_uuid = amem.me.uuid;
                                GameObject me = GameObject.Find(me_uuid);
                                // The join animation starts now. The move from the -500 spawn x to
                                // -5,113 is queued through waitFrames(1), so it happens one frame
                                // after Play.
                                me.GetComponent<SoldierAction>().ActionAnimator.Play("SC_job_PlayerJoinAnim");
                                Action animSetUp = () =>
                                {
                                    me.transform.localPosition = new Vector3(-5f, 113f, 0f);
                                };
                                this.StartCoroutine(this.waitFrames(1, animSetUp));
                            }
                        }
                    }
                    count++;
                };
                cs.OnTickFinish_Fire += () =>
                {
                    // On the final tick, every member except the player, who joined on tick 2,
                    // plays the join animation and moves on screen one frame later. tmp is
                    // declared inside the loop, so each closure keeps its own soldier rather than
                    // the last one.
                    ActiveMembersInfo amem = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
                    if (amem != null)
                    {
                        string me_uuid = amem.me.uuid;
                        //他のキャラ：参加アニメーション
                        for (int i = 0; i < this.LHSList.Count; i++)
                        {
                            GameObject tmp = this.LHSList[i];
                            if (tmp.name == me_uuid)
                            {
                                continue;
                            }
                            tmp.GetComponent<SoldierAction>().ActionAnimator.Play("SC_job_PlayerJoinAnim");
                            Action animSetUp = () =>
                            {
                                tmp.transform.localPosition = new Vector3(-5f, 113f, 0f);
                            };
                            this.StartCoroutine(this.waitFrames(1, animSetUp));
                        }
                    }

                    // The final tick plays sound "_06", starts the battle BGM and marks the start
                    // animation finished. The animation object stays until its end callback below
                    // destroys it.
                    Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_QuestStartAnim_06"));
                    this.UpdateBGM(null, infiniteLoop: true);
                    this.IsFinishedQuestStartAnim = true;
                };
            }, (obj) =>
            {
                // Animation-end callback. It re-enables the reload button, clears isCountDown,
                // returns control through OnFinishIntroAnimation, destroys the overlay object and
                // cancels the skill block set when the countdown began.
                // InstantiateAnimationToOverlaySubCameraContent has already hidden the block panel
                // before this runs.
                this.MainUIBoard.ReloadButton.enabled = true;
                this.isCountDown = false;
                obj.SetActive(false);
                OnFinishIntroAnimation();
                this.UpdateBGM(null, infiniteLoop: true);
                GameObject.Destroy(obj);
                this.ReleaseBlockAllSkillBtn();
            });

            // On the countdown path these run right after the animation object is created, not
            // when it ends, so the menu and chat are usable during the countdown.
            this.LoadingWrapper.SetActive(false);
            this.ButtonOnAfterBootLoading();
        }

        /// <summary>
        /// スキル発動条件を抜き出したファイルを読み込む
        /// </summary>
        void loadSkillActionJson()
        {
            // The constant path is resolved under the persistent data path after passing through
            // StringUtil.CorrectDirectorySeparator, and the file is parsed only if it exists.
            string filepath = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator(ViewManager.SKILL_ACTION_JSON));
            if (FileManager.IsFileExists(filepath))
            {
                using (var sr = new System.IO.StreamReader(filepath))
                {
                    // The whole file is read into one string and parsed with Boomlagoon's
                    // JSONObject.Parse.
                    string json = sr.ReadToEnd();
                    sr.Close();
                    this.SkillActionJson = JSONObject.Parse(json);
                }
            }
            else
            {
                // A missing file is only logged; SkillActionJson stays null, so Initialize tries
                // again next time.
                Debug.Log("FILE NOT EXIST : " + filepath);
            }
        }

        /// <summary> 新しいWaveを初期化する </summary>
        public void InitializeNewWave()
        {
            // Order of a new wave: "RightToBack" on Contents, reload re-enabled, any samkin attack
            // aborted, the image shown by ApplyRareDeadRespawn hidden, enemies and MainUI rebuilt,
            // then "NextStep" with each member dashing, a money refresh and finally the wave start
            // banner.
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetFullPlayersArray();

            GameObject temp = GameObject.Find("Contents");
            temp.GetComponent<Animator>().Play("RightToBack");

            this.EnableReloadButton();

            // SG：Aborts animation of samkin attack because sweeped enemies and ending wave are reserved at over time
            if (this.controller.SamkinAttackManager.IsAttackOngoing)
            {
                this.controller.SamkinAttackManager.Abort();
            }

            this.MainUIBoard.RecoverNextWaveImage.SetActive(false);

            // 敵の情報を再構築
            this.initializeEnemiesAndUI(members);
            // playNewWave starts the "NextStep" animation and the member dashes only after
            // initializeEnemiesAndUI has replaced the enemies.
            this.playNewWave();

            //Waveが進行した際各UIのdataを更新
            MainUIBoard.UpdateMoney();

            // Same big-boss check as the resume path in Initialize: a big boss means a 5 s skill
            // block and a 5 s banner delay, otherwise a 1 s delay. Unlike Initialize, there is no
            // first-initialization-of-wave check here.
            var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().active_enemies;
            foreach (var v in enemies)
            {
                if (v.Value.is_boss && v.Value.is_big_boss)
                {
                    this.blockAllSkillBtn(ViewManager.WAIT_TIME_BOSS_APPEAR_ANIMATION);
                    this.StartCoroutine(this.playWaveStartAnim(ViewManager.WAIT_TIME_BOSS_APPEAR_ANIMATION));
                    return;
                }
            }
            this.StartCoroutine(this.playWaveStartAnim(1.0f));
        }

        /// <summary>
        /// Waveの進行に伴い、乱入者が出た時にビューを更新する
        /// </summary>
        public void UpdateMember(string new_member_id)
        {
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetFullPlayersArray();
            // lhsUpdateSet re-initializes every existing slot from the new member array. If any
            // slot is missing it has already asked for ForceReload and returns false, and then the
            // newcomer's join animation and sound are skipped.
            if (!this.lhsUpdateSet(members))
            {
                return;
            }

            //他のキャラ：参加アニメーション
            GameObject character = GameObject.Find(new_member_id);
            // new_member_id is looked up as a GameObject name, which lhsInit sets to the member's
            // uuid.
            SoldierAction action = character.GetComponent<SoldierAction>();
            action.ActionAnimator.Play("SC_job_PlayerJoinAnim");

            // SE: Player join
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_PlayerJoinAnim"));
        }

        /// <summary>
        /// SASNの後などに兵種の情報に変化があったときに更新する
        /// </summary>
        public void UpdateMemberStatus()
        {
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            // Returns without doing anything when the store has no ActiveMembersInfo or no players
            // yet; otherwise every member's view is refreshed through updateMember.
            if (members == null || members.full_players == null || members.full_players.Count == 0)
            {
                return;
            }
            var membersArary = members.GetFullPlayersArray();
            foreach (var v in membersArary)
            {
                this.updateMember(v);
            }
        }

        /// <summary>
        /// Refreshes one member, found by usolo_battle_user_data_id.
        /// updateMemberStatusWhenEffectAppears calls it for each member a skill effect touches. An
        /// unknown id, or an empty player set, leaves every view as it was.
        /// </summary>
        public void UpdateMemberStatus(int usolo_battle_user_data_id)
        {
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (members == null || members.full_players == null || members.full_players.Count == 0)
            {
                return;
            }
            var member = members.GetMemberInfoById(usolo_battle_user_data_id);
            if (member != null)
            {
                this.updateMember(member);
            }
        }

        /// <summary>
        /// Each target's HP and gauge are first refreshed through updateMember. Members whose
        /// object or SoldierAction can't be found are skipped without animation or sound. For the
        /// player's own respawn a priority sound plays and the SP gauge is redrawn from the store;
        /// other members get "SE_CS_SkillEffect_4" through SolveIf.
        /// </summary>
        public void RespawnApply(MemberInfo[] targetMembers)
        {
            foreach (var v in targetMembers)
            {
                GameObject character = this.updateMember(v);
                if (character == null)
                {
                    continue;
                }

                SoldierAction action = character.GetComponent<SoldierAction>();
                action.ActionAnimator.Play("idle");
                action.ActionAnimator.Play("SC_job_respawn");

                //自分の復活の場合
                if (v.usolo_battle_user_data_id == UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.usolo_battle_user_data_id)
                {
                    Gemini.SoundManager.Instance.PlayPriorSE(Gemini.SoundMapper.Solve("SE_CS_ContinueSuccessAnim"));
                    this.UpdateSpGage();
                }
                else
                {
                    Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.SolveIf("SE_CS_SkillEffect_" + 4, true));
                }
            }
        }

        /// <summary> 与えられたユーザ情報に基づき、キャラクター体力情報のビューを更新します。 </summary>
        private GameObject updateMember(MemberInfo m)
        {
            // Soldier objects carry the member uuid as their name, which lhsInit sets, so Find by
            // uuid reaches them. Returns null if the object or its SoldierAction is missing.
            GameObject clone = GameObject.Find(m.uuid);
            if (clone == null)
            {
                return null;
            }
            SoldierAction soldier_param = clone.GetComponent<SoldierAction>();
            if (soldier_param == null)
            {
                return null;
            }
            // Only power, HP and max HP are copied, and FirstStatusSet runs after all three so it
            // sees the new values. SP is not touched here.
            soldier_param.Power = m.uattack_gage;
            soldier_param.Hp = m.hp;
            soldier_param.MaxHP = m.max_hp;
            soldier_param.FirstStatusSet();
            return clone;
        }

        /// <summary> 敵と各UIを初期化する </summary>
        private void initializeEnemiesAndUI(MemberInfo[] members)
        {
            //敵情報と各UIのdata = 情報を初期化・初セット
            this.rhsSet(UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().GetEnemiesArray());
            // rhsSet destroys and rebuilds every enemy; uiSetUP then initializes MainUI for the
            // player from the current wave and battle models.
            this.uiSetUP(members, UsoloDataStore.Instance.GetModel<CurrentWaveInfo>(), UsoloDataStore.Instance.GetModel<CurrentBattleInfo>());
        }

        /// <summary> 新規Wave再生 </summary>
        private void playNewWave()
        {
            GameObject temp = GameObject.Find("GameManager/Canvas/Contents");
            // Only members whose uuid-named object exists play the dash; the rest are skipped.
            temp.GetComponent<Animator>().Play("NextStep");

            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players;
            foreach (var v in members)
            {
                GameObject character = GameObject.Find(v.Value.uuid);
                if (character == null)
                {
                    continue;
                }
                SoldierAction action = character.GetComponent<SoldierAction>();
                action.PlayNextStepDash();
            }
        }

        /// <summary> 戦闘に必要な情報のセットアップを行います。 </summary>
        private void uiSetUP(MemberInfo[] members, WaveInfo wave, BattleInfo battle)
        {
            //メンバー数分回す
            for (int i = 0; i < members.Length; i++)
            {
                // Only the member whose uuid equals MainViewInfo.user.uuid initializes MainUIBoard
                // and sets PlayerUUID. If none matches, both keep their previous state. This
                // identifies the player through MainViewInfo.user, while other methods use
                // ActiveMembersInfo.me.
                if (members[i].uuid == UsoloDataStore.Instance.GetModel<MainViewInfo>().user.uuid)
                {
                    var me = members[i];
                    this.MainUIBoard.Initialize(me, wave, battle);
                    this.PlayerUUID = me.uuid;
                }
            }
        }

        /// <summary>
        /// OverlaySubCameraContent内にアニメーションを表示します。
        /// </summary>
        /// <param name="prefabName">アニメーションの定義されたプレハブ名。</param>
        /// <param name="onInitialize">アニメーションの初期化が終わったあとに実行するコールバック。</param>
        /// <param name="onAnimationCompleted">アニメーションが終了したあとに実行するコールバック。</param>
        public GameObject InstantiateAnimationToOverlaySubCameraContent(string prefabName, Action<GameObject> onInitialize, Action<GameObject> onAnimationCompleted)
        {
            // The block panel is shown before the prefab loads and hidden only when
            // SequenceObjectControlUtil reports the end. Animations that overlap share this one
            // panel, so the first to finish hides it.
            this.SetBlockPanelVisiblity(true);
            // The prefab comes from the "singlecampaign_overlay_animations" bundle. After
            // parenting, the instance copies the prefab's lossyScale and is placed at
            // OverlayContent's world position.
            var animationPrefab = Gemini.AssetLoader.Instance.GetAsset("singlecampaign_overlay_animations", prefabName, true);
            var animationObject = GameObject.Instantiate(animationPrefab) as GameObject;
            animationObject.transform.parent = this.OverlayContent.transform;
            animationObject.transform.localScale = animationPrefab.transform.lossyScale;
            animationObject.transform.position = this.OverlayContent.transform.position;
            // onInitialize runs before the end watcher is added, so callers can hook the
            // instance's components first. onAnimationCompleted is invoked with no null check, so
            // callers must always pass one.
            if (onInitialize != null) onInitialize(animationObject);
            animationObject.AddComponent<SequenceObjectControlUtil>()
                .ActionWhenAnimationEnd(obj =>
                {
                    this.SetBlockPanelVisiblity(false);
                    onAnimationCompleted(obj);
                });
            return animationObject;
        }

        /// <summary>
        /// Overload for animations that need no setup; it forwards a null onInitialize.
        /// </summary>
        public GameObject InstantiateAnimationToOverlaySubCameraContent(string loadResoucePath, Action<GameObject> onAnimationCompleted)
        {
            return InstantiateAnimationToOverlaySubCameraContent(loadResoucePath, onInitialize: null, onAnimationCompleted: onAnimationCompleted);
        }

        /// <summary> ゲームの背景を設定 </summary>
        public void BackgroundSet(string backgroundName)
        {
            // A background is applied only when InitializeBattleCount is 0, so reloads keep
            // whatever background was set first.
            if (UsoloDataStore.Instance.InitializeBattleCount != 0)
            {
                return;
            }

            // For example, backgroundName "forest" resolves to img/usolo/bg/forest.png under the
            // persistent data path. If that file is absent, the background is left unchanged.
            var filepath = FileManager.GetPersistentDataPath(StringUtil.CombinePath(new string[] { "img", "usolo", "bg", backgroundName + ".png" }));
            if (!FileManager.IsFileExists(filepath))
            {
                return;
            }
            GameObject.Find("UIManager").GetComponent<GetImageFromWeb>().GetBG(filepath, (www) =>
            {
                Texture2D tTex = www.texture;
                // The sprite covers the whole texture with pivot Vector2.up (top left), and the
                // same sprite is given to Image1, Image2 and Image3.
                Sprite bgSprite = Sprite.Create(tTex, new Rect(0f, 0f, tTex.width, tTex.height), Vector2.up);

                GameObject.Find("Image1").GetComponent<Image>().sprite = bgSprite;
                GameObject.Find("Image2").GetComponent<Image>().sprite = bgSprite;
                GameObject.Find("Image3").GetComponent<Image>().sprite = bgSprite;
            });
        }

        /// <summary> 左側の兵種キャラクタ体力情報をセットする。 </summary>
        void lhsSet(MemberInfo[] list)
        {
            // The list is replaced, not emptied, and the soldiers it held are not destroyed here;
            // CleanMembers removes soldier objects by tag.
            this.LHSList = new List<GameObject>();
            for (int i = 0; i < list.Length; i++)
            {
                GameObject clone = GameObject.Instantiate(this.SoldierObject);
                // Member i is parented under "Lhs_" plus i+1, so index 0 goes to Lhs_1 and index 4
                // to Lhs_5.
                GameObject parent = GameObject.Find("Lhs_" + (i + 1));
                SoldierAction soldier_param = clone.GetComponent<SoldierAction>();
                SkillAction skillAction = clone.GetComponent<SkillAction>();
                MemberInfo data = list[i];

                clone.transform.parent = parent.transform;
                this.lhsInit(clone, soldier_param, skillAction, data);
                // lhsInit placed the soldier at -5,113. This moves it to -500 so it waits off
                // screen until the join animation or the resume path brings it back.
                clone.transform.localPosition = new Vector3(-500f, 113f, 0f);

                // ステータス状態アイコンの配置
                var up_clone0 = GameObject.Instantiate(AtkUP);
                var up_clone1 = GameObject.Instantiate(DefUP);
                up_clone0.transform.SetParent(clone.transform);
                up_clone0.transform.localScale = Vector3.one;
                up_clone0.transform.localPosition = new Vector3(0.187f,-0.28f, 0f);
                up_clone0.transform.localRotation = Quaternion.Euler(0,0,0);
                up_clone0.SetActive(false);
                up_clone1.transform.SetParent(clone.transform);
                up_clone1.transform.localScale = Vector3.one;
                up_clone1.transform.localPosition = new Vector3(0.187f,-0.317f, 0f);
                up_clone1.transform.localRotation = Quaternion.Euler(0,0,0);
                up_clone1.SetActive(false);

                // Sorting order by slot: 0→30, 1→20, 2→40, 3→10, 4→50, with the type icon and CPU
                // label one above the job sprite. So slot 4 is drawn in front and slot 3 behind;
                // any sixth or later member keeps the prefab's orders.
                var job_sr      = clone.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").transform.GetComponent<SpriteRenderer>();
                var icon_canvas = clone.transform.FindChild("StatusIcons").transform.FindChild("TypeIcon").GetComponent<Canvas>();
                var cpu_canvas  = clone.GetComponent<SoldierAction>().CpuLabel.GetComponent<Canvas>();
                switch (i)
                {
                    case 0:
                        job_sr.sortingOrder  = 30;
                        icon_canvas.sortingOrder = 31;
                        cpu_canvas.sortingOrder = 31;
                        break;

                    case 1:
                        job_sr.sortingOrder  = 20;
                        icon_canvas.sortingOrder = 21;
                        cpu_canvas.sortingOrder = 21;
                        break;

                    case 2:
                        job_sr.sortingOrder  = 40;
                        icon_canvas.sortingOrder = 41;
                        cpu_canvas.sortingOrder = 41;
                        break;

                    case 3:
                        job_sr.sortingOrder  = 10;
                        icon_canvas.sortingOrder = 11;
                        cpu_canvas.sortingOrder = 11;
                        break;

                    case 4:
                        job_sr.sortingOrder  = 50;
                        icon_canvas.sortingOrder = 51;
                        cpu_canvas.sortingOrder = 51;
                        break;
                }
            }
        }

        /// <summary> 与えられた情報で左手のキャラのビューを初期化します </summary>
        void lhsInit(GameObject clone, SoldierAction soldier_param, SkillAction skillAction, MemberInfo data)
        {
            // Every GameObject.Find(uuid) in this class relies on this name, and CleanMembers
            // finds soldiers by the tag set below.
            clone.name = data.uuid; // GameObject(uuid) 
            // Scale 507 on each axis, the same scale enemyGenerate gives normal enemies.
            clone.transform.localScale    = new Vector3(507.0f, 507.0f, 507.0f);
            clone.transform.localPosition = new Vector3(-5f, 113f, 0f);
            clone.tag = "SingleCampaign_Member";

            soldier_param.MaxHP = data.max_hp;
            soldier_param.Hp = data.hp;
            soldier_param.MaxSP = data.max_sp;
            soldier_param.Sp = data.sp;
            soldier_param.JobId = data.job_mst_id;
            soldier_param.BattleDataId = data.usolo_battle_user_data_id;

            // The player's own name is wrapped in a rich-text color tag so it stands out from the
            // others, which are shown plain.
            if (data.uuid == UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me.uuid)
            {
                soldier_param.Name.text = "<color=#FFD200FF>" + data.name + "</color>";
            }
            else
            {
                soldier_param.Name.text = data.name;
            }

            soldier_param.Power = data.uattack_gage;

            // Passes in the shared rect templates that soldierRectSet loaded in Start; the list is
            // empty if sol_rect.json was empty.
            soldier_param.Initialize(this.solRectList, data);

            // Removing before adding leaves exactly one handler when lhsInit runs again on the
            // same soldier through lhsUpdateSet. Removing a handler that was never added has no
            // effect in C#.
            skillAction.OnShowEffect -= this.updateMemberStatusWhenEffectAppears;
            skillAction.OnShowEffect += this.updateMemberStatusWhenEffectAppears;

            //バフ/デバフアイコンをバトル初期時点で表示させる
            foreach (var status in data.statuses)
            {
                // Buff and debuff values are rounded to 3 decimals, midpoints away from zero; for
                // example 1.23456 becomes 1.235. Statuses with other effect codes go on to
                // FirstStatusEffectSet unchanged.
                if (status.status_effect == (int)EnumLabelStatus.Atk_Buff)
                {
                    soldier_param.AtkBuffValue = System.Math.Round(status.value , 3, System.MidpointRounding.AwayFromZero); 
                }
                else if (status.status_effect == (int)EnumLabelStatus.Atk_DeBuff)
                {
                    soldier_param.AtkDebuffValue = System.Math.Round(status.value , 3, System.MidpointRounding.AwayFromZero); 
                }
                else if (status.status_effect == (int)EnumLabelStatus.Def_Buff)
                {
                    soldier_param.DefBuffValue = System.Math.Round(status.value , 3, System.MidpointRounding.AwayFromZero); 
                }
                else if (status.status_effect == (int)EnumLabelStatus.Def_DeBuff)
                {
                    soldier_param.DefDebuffValue = System.Math.Round(status.value , 3, System.MidpointRounding.AwayFromZero); 
                }
            }

            // lhsUpdateSet passes soldiers that are already in LHSList, and this check keeps them
            // from being added twice.
            if (!this.LHSList.Contains(clone))
            {
                this.LHSList.Add(clone);
            }
            soldier_param.FirstStatusEffectSet(data.statuses);

            // Samkin Attack
            investigateIsSamkinAttack(clone, soldier_param);
        }

        /// <summary> スキルエフェクトが出現するタイミングでステータス情報を更新する </summary>
        private void updateMemberStatusWhenEffectAppears(SkillAction skillAction, EffectInfo effect)
        {
            // Handler for SkillAction.OnShowEffect. When an effect appears, it refreshes each
            // affected member by battle user data id. An effect with no members changes nothing.
            if (effect.members == null || effect.members.Length == 0)
            {
                return;
            }
            for (int i = 0; i < effect.members.Length; i++)
            {
                this.UpdateMemberStatus(effect.members[i].usolo_battle_user_data_id);
            }
        }

        /// <summary>
        /// Does nothing unless this object's SamkinAttackViewManager reports an attack in progress.
        /// Then a soldier with Hp at or below 0 moves to x 5000, and so does any soldier whose name
        /// matches no card attack's use_skill uuid, leaving only living participants on screen. If
        /// fire info or card attacks are missing, only the rule for dead soldiers applies.
        /// </summary>
        private void investigateIsSamkinAttack(GameObject clone, SoldierAction soldier_param)
        {
            var samkinAttackVIewManager = this.GetComponent<SamkinAttackViewManager>();
            if (samkinAttackVIewManager == null)         return; // skin攻撃ビュー表示管理システムなければ終了
            if (samkinAttackVIewManager.IsAttackOngoing) // skin攻撃の攻撃演出が進行中
            {
                float closetRec = 5000f;

                // 死亡ならば画面の外へ移動させる
                if (soldier_param.Hp <= 0)
                {
                    clone.transform.localPosition = new Vector3(closetRec, 0f, 0f);
                }

                var firedInfo = samkinAttackVIewManager.manager.FireInfo;
                if (firedInfo == null)                      return; // 発動情報なければ終了
                if (firedInfo.card_attacks == null)         return; // 部位ヒット情報なければ終了
                if (firedInfo.card_attacks.Length <= 0)     return; // 部位ヒット情報数が0 ならば終了
                var isFired = false;
                foreach (var card_attack in firedInfo.card_attacks)
                {
                    var use_skill_uuid = card_attack.use_skill.uuid;
                    if (clone.name == use_skill_uuid)
                    {
                        isFired = true;
                    }
                }
                if (!isFired)
                {
                    clone.transform.localPosition = new Vector3(closetRec, 0f, 0f);
                }
            }
        }

        /// <summary> 左側の兵種キャラクタ体力情報を更新する。 </summary>
        /// <param name="list"></param>
        bool lhsUpdateSet(MemberInfo[] list)
        {
            // Only indexes present in the incoming list are refreshed; soldiers past its end keep
            // their current data.
            for (int i = 0; i < list.Length; i++)
            {
                // A missing list or slot forces a full reload instead of a partial update. The
                // index assumes LHSList and list have the same order.
                if (this.LHSList == null || i >= this.LHSList.Count || this.LHSList[i] == null)
                {
                    this.controller.ForceReload();
                    return false;
                }
                GameObject clone = this.LHSList[i];
                SoldierAction soldier_param = clone.GetComponent<SoldierAction>();
                SkillAction skillAction = clone.GetComponent<SkillAction>();
                MemberInfo data = list[i];

                this.lhsInit(clone, soldier_param, skillAction, data);
            }
            return true;
        }
        /// <summary> 右側の敵キャラクタ情報をセットする。 </summary>
        void rhsSet(EnemyInfo[] list)
        {
            // Removes enemies at once, not at frame end, so that enemyGenerate's check for an
            // existing enemy_ child under Right doesn't find the outgoing enemies in the same
            // frame.
            this.CleanEnemies();

            int boss_cnt = 0;
            int non_boss_cnt = 0;
            bool is_big_boss = false;
            List<int> sameCheckList = new List<int>();

            GameObject parent = GameObject.Find("Right");

            List<EnemyPosition> pl = new List<EnemyPosition>();

            // EnemyPattern is initialized with this wave's list before its Pt position lists are
            // read. Each position carries IsBoss and an IsSetted flag marking it as taken.
            EnemyPattern ep = this.GetComponent<EnemyPattern>();

            ep.Init(list);

            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].is_boss)
                {
                    boss_cnt++;
                }
                else
                {
                    non_boss_cnt++;
                }
            }

            // Layout by counts: 1–4 normal enemies with no boss use Pt1–Pt4; a lone boss uses Pt5
            // and is the only big-boss case; one boss with 1 or 2 normals uses Pt6 or Pt7; two
            // bosses alone use Pt8. Any other mix, such as one boss with three normals, leaves pl
            // empty and no enemy is generated.
            if (boss_cnt == 0 && non_boss_cnt == 1)
            {
                pl = ep.Pt1;
            }
            else if (boss_cnt == 0 && non_boss_cnt == 2)
            {
                pl = ep.Pt2;
            }
            else if (boss_cnt == 0 && non_boss_cnt == 3)
            {
                pl = ep.Pt3;
            }
            else if (boss_cnt == 0 && non_boss_cnt == 4)
            {
                pl = ep.Pt4;
            }
            else if (boss_cnt == 1 && non_boss_cnt == 0)
            {
                pl = ep.Pt5;
                is_big_boss = true;
            }
            else if (boss_cnt == 1 && non_boss_cnt == 1)
            {
                pl = ep.Pt6;
            }
            else if (boss_cnt == 1 && non_boss_cnt == 2)
            {
                pl = ep.Pt7;
            }
            else if (boss_cnt == 2 && non_boss_cnt == 0)
            {
                pl = ep.Pt8;
            }

            // Each enemy takes the first free position whose IsBoss matches its own. The first
            // enemy is placed directly. Each later one is placed as soon as any id already
            // recorded differs from its own, and its search stops there either way. The clone
            // argument is always null; enemyGenerate makes its own object.
            for (int i = 0; i < list.Length; i++)
            {
                var temp = list[i];
                for (int j = 0; j < pl.Count; j++)
                {
                    var pos = pl[j];
                    GameObject clone = null;
                    if (temp.is_boss == pos.IsBoss && pos.IsSetted == false)
                    {
                        if (sameCheckList.Count == 0)
                        {
                            this.enemyGenerate(temp, clone, parent, pos, is_big_boss);
                            pos.IsSetted = true;
                            sameCheckList.Add(temp.usolo_battle_enemy_data_id);
                            break;
                        }
                        else
                        {
                            for (int k = 0; k < sameCheckList.Count; k++)
                            {
                                if (sameCheckList[k] != temp.usolo_battle_enemy_data_id)
                                {
                                    this.enemyGenerate(temp, clone, parent, pos, is_big_boss);
                                    pos.IsSetted = true;
                                    sameCheckList.Add(temp.usolo_battle_enemy_data_id);
                                    break;
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary> 敵情報で右手のキャラのビューを初期化します </summary>
        void enemyGenerate(EnemyInfo temp, GameObject clone, GameObject parent, EnemyPosition pos, bool is_big)
        {
            // An existing enemy_ child with this id means the enemy is already built, so a second
            // call for the same id does nothing.
            if (Right.transform.FindChild("enemy_" + temp.usolo_battle_enemy_data_id) != null)
            {
                return;
            }

            if (temp.is_boss)
            {
                EnemyActionPlayer action_player;

                string bossPrefabName = string.Empty;
                // Boss prefab names pad img to three digits: img 7 gives "BossAnim_007", 42 gives
                // "BossAnim_042", and 123 stays "BossAnim_123". The bundle is
                // "singlecampaign_boss." plus the lowercased name, such as
                // "singlecampaign_boss.bossanim_007".
                if (temp.img.ToString().Length == 1)
                {
                    bossPrefabName = "BossAnim_00" + temp.img.ToString();
                }
                else if (temp.img.ToString().Length == 2)
                {
                    bossPrefabName = "BossAnim_0" + temp.img.ToString();
                }
                else
                {
                    bossPrefabName = "BossAnim_" + temp.img.ToString();
                }

                // The boss is built inside the LoadBundle callback, so it may appear after this
                // method has returned, and the rare-enemy sound at the end can play before it. A
                // prefab missing from the bundle is logged and no boss is created.
                Gemini.AssetLoader.Instance.LoadBundle("singlecampaign_boss." + bossPrefabName.ToLower(), (assetBundle) => {
                    var bossAsset   = assetBundle.LoadAsset(bossPrefabName);
                    if (bossAsset == null)
                    {
                        Debug.LogError("prefab name " + bossPrefabName + "のプレハブがsinglecampaign_bossの中にありませんでした");
                        return;
                    }
                    var attribute   = temp.attribute;
                    GameObject bUI  = GameObject.Instantiate(this.BossUI);
                    bUI.name = "BossUI";
                    GameObject bEf  = GameObject.Instantiate(this.BossEffects);
                    bEf.name = "BossEffects";
                    clone = GameObject.Instantiate(bossAsset as GameObject);
                    // The clone stays inactive while it is parented, named, positioned and given
                    // BossCleaner, the BossUI and BossEffects children and its EnemyActionPlayer
                    // fields. It is activated only after the bundle is unloaded, just before
                    // Prepare and StatusChange.
                    clone.SetActive(false);
                    clone.transform.parent = parent.transform;
                    clone.name = "enemy_" + temp.usolo_battle_enemy_data_id;
                    clone.transform.localPosition = new Vector3((float)pos.RectX, (float)pos.RectY, 0f);
                    clone.AddComponent<BossCleaner>();
                    bUI.transform.SetParent(clone.transform);
                    bUI.transform.localPosition = Vector3.zero;
                    bUI.transform.localScale = Vector3.one;
                    bUI.transform.localRotation = Quaternion.Euler(0,0,0);
                    bEf.transform.SetParent(clone.transform);
                    bEf.transform.localPosition = Vector3.zero;
                    bEf.transform.localScale = Vector3.one;
                    bEf.transform.localRotation = Quaternion.Euler(0,0,0);
                    action_player = clone.GetComponent<EnemyActionPlayer>();
                    action_player.IsBoss = true;
                    action_player.BattleDataId = temp.usolo_battle_enemy_data_id;
                    action_player.EnemyParam = temp;
                    // isWaveStart is true only on the first initialization of the current wave.
                    // Then the boss-appear sound plays and Prepare is told the wave is starting;
                    // after a reload the boss is set up without its entrance.
                    var isWaveStart = false;
                    var currentWaveInfo = UsoloDataStore.Instance.GetModel<CurrentWaveInfo>();
                    if (currentWaveInfo != null)
                    {
                        if (UsoloDataStore.Instance.GetInitializeWaveCount(currentWaveInfo.usolo_battle_wave_data_id) <= 1)
                        {
                            isWaveStart = true;
                        }
                    }

                    //ボスサイズ
                    if (is_big)
                    {
                        clone.transform.localScale = Vector3.one;
                    }
                    else
                    {
                        clone.transform.localScale = Vector3.one;
                    }
                    clone.tag = "SingleCampaign_Enemy";

                    if (isWaveStart)
                    {
                        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_AppearBossAnim"));
                    }
                    // Unload(false) frees the bundle but keeps the assets already loaded from it,
                    // including the prefab just instantiated.
                    assetBundle.Unload(false);
                    clone.SetActive(true);
                    action_player.Prepare(temp, bossPrefabName, isWaveStart);
                    action_player.StatusChange();
                });
            }
            else
            {
                EnemyActionPlayer action_player;
                var attribute = temp.attribute;

                // Normal enemies are built synchronously from EnemyObject. The image comes from
                // temp.img through EnemyImageLoader, the attribute icon from
                // AttributeIcons[attribute - 1], and the scale is 507 like the soldiers;
                // Initialize then StatusChange apply the enemy data.
                clone = GameObject.Instantiate(EnemyObject);
                clone.GetComponent<EnemyImageLoader>().Initialize(temp.img);
                clone.transform.parent = parent.transform;
                clone.name = "enemy_" + temp.usolo_battle_enemy_data_id;
                clone.transform.localPosition = new Vector3((float)pos.RectX, (float)pos.RectY, 0f);
                clone.transform.FindChild("AttrIcon").GetComponent<Image>().sprite = AttributeIcons[attribute - 1];
                action_player = clone.GetComponent<EnemyActionPlayer>();
                action_player.BattleDataId = temp.usolo_battle_enemy_data_id;
                action_player.IsBoss = false;
                clone.transform.localScale = new Vector3(507f, 507f, 507f);
                action_player.Initialize(temp);
                action_player.StatusChange();
                clone.tag = "SingleCampaign_Enemy";
            }

            // The rare-enemy sound plays with priority for both bosses and normal enemies.
            if (temp.is_rare)
            {
                Gemini.SoundManager.Instance.PlayPriorSE(Gemini.SoundMapper.Solve("SE_CS_AppearRareAnim"));
            }
        }

        /// <summary> Waveの終りに使用するスキルの能力を処理し、終了する。 </summary>
        public void ApplyEndRearWaveEffect(List<EffectInfo> effect)
        {
            // Only the first entry of full_players gets EndRearWave, because of the break. That
            // member's object must exist, since the Find result is used without a check.
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players;
            foreach (var v in members)
            {
                string uuid = v.Value.uuid;
                SkillAction skillAction = GameObject.Find(uuid).GetComponent<SkillAction>();
                skillAction.EndRearWave(effect);
                break;
            }
        }

        /// <summary> 各兵種画像の部位情報が記載された json を読み取る </summary>
        void soldierRectSet()
        {
            // sol_rect.json is read from the persistent data path as raw bytes and decoded as
            // UTF-8. FileMode.Open needs the file to exist, and an empty file returns with no
            // templates.
            var jsonfilepath = FileManager.GetPersistentDataPath(StringUtil.CombinePath(new string[] { "unity_files", "json", "sol_rect.json" }));
            var json = string.Empty;
            using (var fs = new System.IO.FileStream(jsonfilepath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                var e = Encoding.GetEncoding("UTF_8");
                var b = new System.IO.BinaryReader(fs);
                byte[] bytes = b.ReadBytes((int)b.BaseStream.Length);
                json = e.GetString(bytes);
                b.Close();
            }
            JSONArray setArray;

            if (!String.IsNullOrEmpty(json))
            {
                setArray = JSONArray.Parse(json);
            }
            else
            {
                return;
            }

            //部位情報が記載された json から、RECT情報の template を生成
            for (int i = 0; setArray.Length > i; i++)
            {
                SoldierRect rect = new SoldierRect();

                // Each array entry supplies "rect" x/y and top-level "width"/"height", cast to int
                // and so truncated (width 120.7 becomes 120), plus "pivot" x/y as floats.
                // Templates are added in file order.
                rect.RectX = (int)setArray[i].Obj.GetObject("rect").GetNumber("x");
                rect.RectY = (int)setArray[i].Obj.GetObject("rect").GetNumber("y");
                rect.PivotX = (float)setArray[i].Obj.GetObject("pivot").GetNumber("x");
                rect.PivotY = (float)setArray[i].Obj.GetObject("pivot").GetNumber("y");
                rect.Width = (int)setArray[i].Obj.GetNumber("width");
                rect.Height = (int)setArray[i].Obj.GetNumber("height");

                this.solRectList.Add(rect);
            }
        }

        /// <summary> スキルの攻撃情報をゲームに反映する(ex兵種の発動エフェクト,ダメージテキスト,HP、他) </summary>
        public void AttackApply(string uuid, SkillAttackFactInfo attackFactInfo, SamkinAttackContext context = null)
        {
            // The skill user is found by the use_skill uuid. If it is missing, the error is logged
            // and nothing is applied, including the enemy data below.
            var facilitator_id      = attackFactInfo.use_skill.uuid.ToString();
            var facilitator         = GameObject.Find(facilitator_id);
            if (facilitator == null)
            {
                Debug.LogError("スキル発動者(" + facilitator_id + ") の兵種オブジェクトを見つけることができませんでした");
                return;
            }

            foreach (EnemyInfo enemyInf in attackFactInfo.enemies)
            {
                // Enemies already at hp 0 are skipped, unless the hit is a samkin card attack that
                // is not the last card; those mid-sequence cards still update an enemy whose hp
                // has reached 0.
                var samkinCardAttackEnemyInfo   = enemyInf as SamkinCardAttackEnemyInfo;
                var isDying                     = samkinCardAttackEnemyInfo != null && !samkinCardAttackEnemyInfo.IsLastCardAttack;
                if (enemyInf.hp <= 0 && !isDying) continue;

                string receiver_id      = enemyInf.usolo_battle_enemy_data_id.ToString();
                var receiver            = GameObject.Find("enemy_" + receiver_id);
                if (receiver == null)   continue;
                var action_player       = receiver.GetComponent<EnemyActionPlayer>();
                if (action_player == null) continue;
                if (samkinCardAttackEnemyInfo != null) // SASN
                {
                    // For samkin hits, a new SamkinCardAttackEnemyInfo is built from the current
                    // EnemyParam, the hit is merged in, hp is forced to the hit's value, and the
                    // new object replaces EnemyParam. Other hits merge into the existing
                    // EnemyParam in place.
                    var merged      = new SamkinCardAttackEnemyInfo(action_player.EnemyParam);
                    merged.Merge(samkinCardAttackEnemyInfo);
                    merged.hp       = samkinCardAttackEnemyInfo.hp;
                    action_player.EnemyParam = merged;
                }
                else
                {
                    action_player.EnemyParam.Merge(enemyInf);
                }
            }

            //攻撃演出：ここから
            var activeMembers   = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            // hasIgnition is true only when the player's own skill carries an Ignition effect; it
            // chooses the 0.3 s delay below.
            var hasIgnition     = false;

            {
                {
                    // The skill belongs to the player when its usolo_battle_user_data_id equals
                    // ActiveMembersInfo.me's.
                    var isMyActiveMembersInfo = false;
                    if (activeMembers != null &&
                        activeMembers.me != null &&
                        attackFactInfo.use_skill.usolo_battle_user_data_id == activeMembers.me.usolo_battle_user_data_id)
                    {
                        isMyActiveMembersInfo = true;
                    }

                    foreach (EffectInfo e in attackFactInfo.effects)
                    {
                        // Only the first Ignition effect counts, because of the break. For the
                        // player's skill the ignition glow starts and the combo display is held
                        // back (false); for anyone else's, the combo shows at once.
                        if (e.category == (int)EnumLabelEffect.Ignition)
                        {
                            // 心技一体
                            if (isMyActiveMembersInfo)
                            {
                                hasIgnition = true;
                                facilitator.GetComponent<SoldierAction>().ApplyAttackIgnition();
                            }

                            // 心技一体が動作した時、そのUIは表示せず（発光エフェクトをかけるため少し遅らせ）
                            // 心技一体が動作しないならばその場でコンボ表示
                            this.MainUIBoard.SetComboWithComboChanceIs(!isMyActiveMembersInfo);
                            break;
                        }
                    }

                    // 攻撃エフェクト演出表示 (スキル使用者)
                    Gemini.CoroutineUtil.InvokeWaitDelay(this, hasIgnition ? 0.3f : 0, () =>
                    {
                        // Runs 0.3 s later after the player's ignition, otherwise with 0 delay.
                        // SkillSetUp plays the attack with the optional samkin context before the
                        // SP and gauge values are copied.
                        facilitator.GetComponent<SkillAction>().SkillSetUp(attackFactInfo, context);

                        // ここでSP初期化（スキルを撃った人）
                        if (facilitator_id == this.PlayerUUID)
                        {
                            // For the player, SP and the samkin attack gauge from use_skill are
                            // written to the me model and the UI, and the model is stored back
                            // through SetModel. For another member only the gauge in its member
                            // info changes, with no SetModel call.
                            if (activeMembers != null &&
                                activeMembers.me != null)
                            {
                                Debug.Log("USED SP  :" + attackFactInfo.use_skill.sp);
                                activeMembers.me.sp = attackFactInfo.use_skill.sp;
                                activeMembers.me.uattack_gage = attackFactInfo.use_skill.uattack_gage;
                                this.MainUIBoard.SPSet(activeMembers.me.max_sp, activeMembers.me.sp);
                                this.MainUIBoard.SetSamkinAttackGauge(activeMembers.me.uattack_gage);
                                UsoloDataStore.Instance.SetModel<ActiveMembersInfo>(activeMembers);
                            }
                        }
                        else
                        {
                            if (activeMembers != null)
                            {
                                var memberInfo = activeMembers.FindByUUID(facilitator_id);
                                if (memberInfo != null)
                                {
                                    // 攻撃ゲージをアップデート
                                    memberInfo.uattack_gage = attackFactInfo.use_skill.uattack_gage;
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary> 全ての兵種から再生中のエフェクトを削除する </summary>
        public void DeleteActiveMembersEffectList()
        {
            // Clears effect lists on every soldier in LHSList, so lhsSet must already have run.
            for (int i = 0; i < this.LHSList.Count; i++)
            {
                this.LHSList[i].GetComponent<SkillAction>().DeleteEffectList();
            }
        }

        /// <summary> Apply to the user interface the status of a miss fired skill to user having specified ID </summary>
        public void MissAttackApply(int id, string cause)
        {
            // id must be a key present in full_players; it resolves the uuid used to find the
            // soldier.
            string uuid         = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players[id].uuid;
            GameObject target   = GameObject.Find(uuid);
            if (target == null)
            {
                Debug.LogError(string.Format("発動者uuid({0}) usolo_id({1})のオブジェクトが見つかりませんでした", uuid, id));
                return;
            }

            // Cause "PARALYSIS" plays the paralysis miss; every other cause plays the ordinary
            // miss.
            if (cause == "PARALYSIS")
            {
                target.GetComponent<SkillAction>().MissAttackParalysis();
            }
            else
            {
                target.GetComponent<SkillAction>().MissAttack();
            }
        }

        /// <summary> 状態異常の発生演出を再生可能な状態に戻します </summary>
        public void StatusEffectPlayStateReset()
        {
            // Members
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (members != null)
            {
                // やることは単純、ステータス情報のIsPlayedフラグをfalseにするだけです
                var membersAry = members.GetFullPlayersArray();
                // Clears IsPlayed on every status of every member and every enemy, so statuses
                // already shown can play their onset effects again.
                foreach (MemberInfo member in membersAry)
                {
                    var statuses = member.statuses;
                    if (statuses == null) continue;
                    foreach (StatusInfo status in statuses)
                    {
                        status.IsPlayed = false;
                    }
                }
            }

            // Enemies
            var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if (enemies != null)
            {
                var enemiesArv  = enemies.GetEnemiesArray();
                foreach (EnemyInfo enemy in enemiesArv)
                {
                    var statuses = enemy.statuses;
                    if (statuses == null) continue;
                    foreach (StatusInfo status in statuses)
                    {
                        status.IsPlayed = false;
                    }
                }
            }
        }

        /// <summary> 指定時間待ってから処理を実行する </summary>
        /// <param name="time">待つ時間</param>
        /// <param name="action">待ち時間終了後に呼ばせる処理</param>
        private IEnumerator waitAnimation(float time, Action action)
        {
            // WaitForSeconds uses scaled time. The coroutine belongs to this object and
            // StopAllCoroutines in OnDestroy ends it, so action may never run if the scene is torn
            // down first.
            yield return new WaitForSeconds(time);
            action();
        }

        /// <summary> 全てのスキルボタンを一定時間ブロックする </summary>
        /// <param name="time">ブロックする時間</param>
        private void blockAllSkillBtn(float time = 3)
        {
            Debug.Log("スキルロック!!!!!!");
            for (int i = 0; i < this.SkillBtns.Length; i++)
            {
                // Each skill button is blocked for time seconds through its SkillParam; the
                // default is 3.
                this.SkillBtns[i].GetComponent<SkillParam>().SelfBlockBtnOn(time);
            }
        }

        /// <summary>
        /// Cancels the block on every skill button, whatever time it had left.
        /// </summary>
        public void ReleaseBlockAllSkillBtn()
        {
            for (int i = 0; i < this.SkillBtns.Length; i++)
            {
                this.SkillBtns[i].GetComponent<SkillParam>().SelfBlockBtnCancel();
            }
        }

        /// <summary>
        /// Cancels only the block on the button at CurrentSkillSlotNum.
        /// </summary>
        public void ReleaseBlockUsedSkillBtn()
        {
            int num = this.CurrentSkillSlotNum;
            this.SkillBtns[num].GetComponent<SkillParam>().SelfBlockBtnCancel();
        }

        /// <summary>
        /// Turns samkin attack card input off. CheckNextWave calls this when a wave finishes, and
        /// the end of the wave start banner turns it back on.
        /// </summary>
        private void blockSamkinAttackCardBtn()
        {
            this.controller.SamkinAttackManager.IsControllable = false;
        }

        private void releaseBlockSamkinAttackCardBtn()
        {
            this.controller.SamkinAttackManager.IsControllable = true;
        }

        /// <summary>
        /// Five world positions with x and z fixed and y stepping down by 0.3 from 0.9 to -0.3.
        /// slideToEdge hands them out in move-list order.
        /// </summary>
        private Vector3[] samkinAttackPosition = new Vector3[]
        {
            new Vector3(-0.5594907f, 0.9f, 59.83273f),
            new Vector3(-0.5594907f, 0.6f, 59.83273f),
            new Vector3(-0.5594907f, 0.3f, 59.83273f),
            new Vector3(-0.5594907f, 0, 59.83273f),
            new Vector3(-0.5594907f, -0.3f, 59.83273f),
        };

        /// <summary> Next Waveへ行くかQuestをクリアするかをチェックする </summary>
        public void CheckNextWave()
        {
            // Needs both the current wave and the current battle model; if either is missing,
            // nothing happens.
            if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>() == null ||
                UsoloDataStore.Instance.GetModel<CurrentBattleInfo>() == null)
            {
                return;
            }

            // クリアもしくは次のWaveへ移行の時、残ったモンスターを倒す処理
            if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave ||
                UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage)
            {
                // When the wave or stage is finished, every soldier's pending skill wait is
                // released. Then each child of Canvas/Contents/Right that has an EnemyActionPlayer
                // and an id in active_enemies gets hp 0 in the store and is re-prepared, and every
                // child with an EnemyActionPlayer plays its death end.
                var target = this.gameObject.transform.FindChild("Canvas/Contents/Right");
                var enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>().active_enemies;

                //スキル受付中のイベント解除しとく
                for (int i = 0; i < this.LHSList.Count; i++)
                {
                    this.LHSList[i].GetComponent<SkillAction>().ReleaseSkillwaiting();
                }

                if (target != null && enemies != null)
                {
                    for (var i = 0; i < target.childCount; i++)
                    {
                        GameObject gameObj = target.GetChild(i).gameObject;
                        EnemyActionPlayer enemyActionPlayer = gameObj.GetComponent<EnemyActionPlayer>();

                        if (enemyActionPlayer == null)
                        {
                            continue;
                        }
                        if (enemies.ContainsKey(enemyActionPlayer.BattleDataId))
                        {
                            enemies[enemyActionPlayer.BattleDataId].hp = 0;
                            enemyActionPlayer.Prepare(enemies[enemyActionPlayer.BattleDataId], string.Empty, false);
                        }

                        enemyActionPlayer.PlayDeadEnd(() =>
                        {
                        });
                    }
                }
            }

            if (UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave)
            {
                var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
                if (battle != null)
                {
                    this.MainUIBoard.UpdateMoney();
                }

                // A finished wave refreshes money, blocks skill buttons for 3 s and turns off
                // samkin cards until the next wave's banner ends.
                this.blockAllSkillBtn(time: 3f);
                this.blockSamkinAttackCardBtn();
            }

            if (UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage && isActiveQuestClearAnim == false)
            {
                // Quest clear runs at most once per ViewManager, because isActiveQuestClearAnim is
                // set here and nothing in this class clears it. EmitFinalizeWave fires at once;
                // the rest waits WAIT_TIME_QUEST_END (3 s).
                controller.EmitFinalizeWave();

                // QuestClearのアニメーションを再生
                this.isActiveQuestClearAnim = true;
                Action doSomething = () =>
                {
                    //タイマーストップ
                    this.controller.timer.StopTickTimer();

                    // The delayed sequence stops the tick timer, stops BGM, plays victory on every
                    // member, prepares the taps that lead to results, then plays the clear
                    // animation and sound.
                    this.StopBGM();

                    // 生き残りの兵種に「勝利」アニメーションを進行
                    this.sendVictoryCommand();

                    // Shared by the block panel tap and the skip button; both play the tap sound
                    // before moving to the win result page.
                    Action transitionResult = () =>
                    {
                        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_tap_001"));
                        this.controller.TransitionResultWebPage(true);
                    };

                    if (this.MainUIBoard != null && this.MainUIBoard.BlockPanel != null)
                    {
                        // A Button is added to the BlockPanel, which stays visible during
                        // QuestClearAnim, so a tap anywhere on it goes to the result. Its
                        // targetGraphic is the panel's Image.
                        var blockPanelButton = this.MainUIBoard.BlockPanel.AddComponent<Button>();
                        if (blockPanelButton != null)
                        {
                            blockPanelButton.targetGraphic = this.MainUIBoard.BlockPanel.GetComponent<Image>();
                            blockPanelButton.onClick.AddListener(() =>
                            {
                                transitionResult();
                            });
                        }
                    }

                    // The setup callback shows QuestClearBG and wires the skip button. When the
                    // animation ends, the result page opens without the tap sound.
                    this.InstantiateAnimationToOverlaySubCameraContent("QuestClearAnim", (obj) =>
                        {
                            this.QuestClearBG.SetActive(true);
                            var skipButton = obj.transform.FindChild("QuestClearAnim_c/btn_skip").GetComponent<Button>();
                            skipButton.onClick.AddListener(() =>
                            {
                                transitionResult();
                            });
                        }, (obj) =>
                        {
                            obj.SetActive(false);
                            this.controller.TransitionResultWebPage(true);
                            GameObject.Destroy(obj);
                        });
                    SoundManager.Instance.Enabled = false;
                    Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_QuestClearAnim"));

                    // The device may vibrate, depending on the auto-mode settings, and auto chat
                    // message 9 is posted.
                    notifyBattleIsOverByVibration();

                    //クエスト終了の自動チャット
                    UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().PostAutoChatMessage(9, null);
                };

                this.StartCoroutine(this.waitAnimation(ViewManager.WAIT_TIME_QUEST_END, doSomething));
            }

            // A finished wave with the stage still running moves on to WaveClearApply after 1 s.
            if (UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().is_finish_stage == false &&
                UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave == true)
            {
                this.StartCoroutine(this.waitAnimation(1f, this.WaveClearApply));
            }
        }

        /// <summary>
        /// Waits delay seconds, then restarts battle BGM and creates the wave banner; the banner's
        /// end callback destroys it and turns samkin cards back on.
        /// </summary>
        private IEnumerator playWaveStartAnim(float delay)
        {
            yield return new WaitForSeconds(delay);
            this.UpdateBGM(infiniteLoop: true);
            var waveStartAnim = this.InstantiateAnimationToOverlaySubCameraContent("WaveStartAnim", (obj) =>
            {
                obj.SetActive(false);
                GameObject.Destroy(obj);
                this.releaseBlockSamkinAttackCardBtn();
            });
            var waveTextObject = waveStartAnim.transform.FindChild("WaveStartAnim_c/WaveStartAnim_0001_text_fude/WaveStartAnim_0000_text").gameObject;
            var waveText = waveTextObject.GetComponent<Text>();
            // The banner shows the current wave large and the total smaller; current_wave_num 2
            // and total_wave_num 5 give "<size=30>2</size><size=25>/5</size>".
            waveText.text = string.Format("<size=30>{0}</size><size=25>/{1}</size>", UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().current_wave_num, UsoloDataStore.Instance.GetModel<CurrentBattleInfo>().total_wave_num);
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_WaveStartAnim"));
            // Cleared as soon as the banner is created, not when it ends, so the next
            // WaveClearApply can start during the banner.
            this.isTransitioningWave = false;
        }

        /// <summary> バトルが終了した時の"生き残り"の兵種キャラクタへ送信する共通命令。 </summary>
        private void sendVictoryCommand()
        {
            // Every member whose uuid-named object and SoldierAction exist plays victory; the loop
            // does not check hp.
            var members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().full_players;
            foreach (var v in members)
            {
                string uuid = v.Value.uuid;
                GameObject character = GameObject.Find(uuid);
                if (character == null)
                {
                    continue;
                }

                SoldierAction action = character.GetComponent<SoldierAction>();

                if (action != null)
                {
                    action.PlayVictory();
                }
            }
        }

        /// <summary> Waveをクリアした時の演出を再生し、次のWaveへ進める </summary>
        public void WaveClearApply()
        {
            // Later calls are ignored until playWaveStartAnim clears the flag. When WaveClearAnim
            // ends it calls EmitFinalizeWave, and auto chat message 3 goes out at once.
            if (this.isTransitioningWave)
            {
                return;
            }
            this.isTransitioningWave = true;

            this.InstantiateAnimationToOverlaySubCameraContent("WaveClearAnim", (obj) =>
            {
                obj.SetActive(false);

                this.controller.EmitFinalizeWave();
                GameObject.Destroy(obj);
            });
            Gemini.SoundManager.Instance.PlayPriorSE(Gemini.SoundMapper.Solve("SE_CS_WaveClearAnim"));
            var amem = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if (amem != null)
            {
                 amem.PostAutoChatMessage(3, null);
            }
        }

        /// <summary> 敗北が決定したかクエストをあきらめるなどした時に進行させる関数 </summary>
        public void QuestFailureApply()
        {
            // A QuestFailureAnim clone already under OverlayContent means failure is already
            // showing, so a second call returns.
            if (this.OverlayContent.GetComponent<Transform>().FindChild("QuestFailureAnim(Clone)") != null)
            {
                return;
            }
            // The result page is scheduled by method name for 2.85 s later through Invoke,
            // separately from the animation's own end callback.
            this.Invoke("scheduledQuestFailureApply", 2.85f);

            var obj = this.InstantiateAnimationToOverlaySubCameraContent("QuestFailureAnim", (QuestFailureObject) =>
            {
                GameObject.Destroy(QuestFailureObject);
                this.controller.TransitionResultWebPage(false);
            });
            this.StopBGM();
            SoundManager.Instance.Enabled = false;
            this.controller.SetIsResigned(true);
            Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_CS_QuestFailureAnim"));
        }

        /// <summary> クエスト失敗から2.85秒後に結果画面へ遷移する </summary>
        void scheduledQuestFailureApply()
        {
            this.controller.TransitionResultWebPage(false);
        }

        /// <summary> 敵キャラクタの攻撃を反映する。攻撃演出を再生し、自分の攻撃ゲージを更新する。 </summary>
        public void EnemyAttackApply(SkillAttackFactInfo attackFactInfo)
        {
            //攻撃した敵オブジェクトを見つける
            string off_id = attackFactInfo.use_skill.usolo_battle_enemy_data_id.ToString();
            // The attacking enemy is found as "enemy_" plus its battle data id. If it is missing,
            // no animation plays but the gauge update still runs.
            GameObject off = GameObject.Find("enemy_" + off_id);
            if (off != null)
            {
                off.GetComponent<EnemyActionPlayer>().AttackSetUp(attackFactInfo);
            }
            var me = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me;
            for (int i = 0; i < attackFactInfo.members.Length; i++)
            {
                // Only the entry matching the player's battle user data id updates the samkin
                // attack gauge.
                if (attackFactInfo.members[i].usolo_battle_user_data_id == me.usolo_battle_user_data_id)
                {
                    this.MainUIBoard.SetSamkinAttackGauge(attackFactInfo.members[i].uattack_gage);
                }
            }
        }

        /// <summary> 敵の攻撃失敗演出を表示する </summary>
        public void EnemyMissApply(int id)
        {
            // The miss animation needs the enemy object; if it can't be found, the error is logged
            // and nothing plays.
            GameObject clone = GameObject.Find("enemy_" + id);
            if (clone == null)
            {
                Debug.LogError("id " + id + "の敵オブジェクトが発見できませんでした");
                return;
            }
            clone.GetComponent<EnemyActionPlayer>().MissAttack();
        }

        /// <summary> 味方全員のロックオンカーソルを非表示にする。 </summary>
        public void AllAllyLockOff()
        {
            // Hides the lock-on cursor of every member whose object and SoldierAction are found;
            // others are skipped.
            foreach (var m in UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().GetFullPlayersArray())
            {
                var uuid = m.uuid;
                var soldierObject = GameObject.Find(uuid);
                if (soldierObject != null)
                {
                    var soldierAction = soldierObject.GetComponent<SoldierAction>();
                    if (soldierAction != null)
                    {
                        soldierAction.LockOnCursor.SetActive(false);
                    }
                }
            }
        }

        /// <summary> 敵すべてのターゲットカーソルを非表示にする。 </summary>
        public void AllEnemyLockOff()
        {
            // Rightの配下に敵オブジェクトがある
            GameObject enemiesObject = GameObject.Find("Right");
            if (enemiesObject == null)
            {
                return;
            }

            Transform enemiesTransform = enemiesObject.GetComponent<Transform>();
            if (enemiesTransform == null)
            {
                return;
            }

            if (enemiesTransform.childCount == 0)
            {
                return; // Right以下に敵なければ終了
            }
            // Enemies are the direct children of Right; each one with an EnemyActionPlayer gets
            // its target cursors hidden.
            for (int i = 0; i < enemiesTransform.childCount; i++)
            {
                Transform enemyTransform = enemiesTransform.GetChild(i);

                if (enemyTransform == null)
                {
                    continue;
                }
                GameObject enemyObject = enemyTransform.gameObject;
                EnemyActionPlayer enemyActionPlayer = enemyObject.GetComponent<EnemyActionPlayer>();
                if (enemyActionPlayer == null)
                {
                    continue;
                }
                enemyActionPlayer.TargetCursors.SetActive(false);
            }
        }

        /// <summary> シーン上の敵オブジェクトをすべて即時削除する </summary>
        public void CleanEnemies()
        {
            GameObject[] enemyObjects = GameObject.FindGameObjectsWithTag("SingleCampaign_Enemy");
            foreach (GameObject ec in enemyObjects)
            {
                // DestroyImmediate removes the enemies within this call, which rhsSet's rebuild
                // relies on.
                GameObject.DestroyImmediate(ec);
            }
        }

        /// <summary> シーン上の味方オブジェクトをすべて削除する </summary>
        public void CleanMembers()
        {
            GameObject[] memberObjects = GameObject.FindGameObjectsWithTag("SingleCampaign_Member");
            foreach (GameObject m in memberObjects)
            {
                // Destroy is deferred to the end of the frame, so these soldiers can still be
                // found by tag or name until then.
                GameObject.Destroy(m);
            }
        }

        /// <summary> SPゲージの表示を更新する </summary>
        public void UpdateSpGage()
        {
            // Redraws the SP gauge from the store's me model.
            var me = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>().me;
            MainUIBoard.SPSet(me.max_sp, me.sp);
        }

        /// <summary> フィールドに表示されている情報のうち、時間情報を更新する </summary>
        /// <param name="limitMinute">制限時間</param>
        /// <param name="currentLimit">残り時間</param>
        public void UpdateTimer(TimeSpan limitMinute, TimeSpan currentLimit)
        {
            this.MainUIBoard.SetLimitTime(limitMinute, currentLimit);
        }

        /// <summary> 復活ダイアログを表示中か </summary>
        public bool IsShowingContinueDialog()
        {
            return this.ContinuePopup.activeSelf;
        }

        /// <summary> 味方全員を強調表示する。 </summary>
        public void HighlightAllMembers()
        {
            // Each child of Left is a member slot; the object that
            // NullSafeUtil.GetIndexPointedObject returns for index 0 is highlighted if it has a
            // SoldierAction, and other slots are skipped.
            Transform leftMembersTransform = NullSafeUtil.GetComponent<Transform> (NullSafeUtil.Find("Left"), true);
            if (leftMembersTransform == null || leftMembersTransform.childCount == 0)
            {
                return; // 子要素が居ない場合はそのまま
            }

            for (int i = 0; i < leftMembersTransform.childCount; i++)
            {
                GameObject memberObject     = NullSafeUtil.GetIndexPointedObject(leftMembersTransform.GetChild(i).gameObject, 0);
                SoldierAction soldierAction = NullSafeUtil.GetComponent<SoldierAction>(memberObject, false);
                if (soldierAction != null)
                {
                    soldierAction.EnterHighlighting();
                }
            }
        }

        /// <summary> 味方全員の強調表示を解除する。 </summary>
        public void LowlightAllMembers()
        {
            Transform leftMembersTransform = NullSafeUtil.GetComponent<Transform>(NullSafeUtil.Find("Left"), true);
            if (leftMembersTransform == null || leftMembersTransform.childCount == 0)
            {
                return; // 子要素が居ない場合はそのまま
            }

            for (int i = 0; i < leftMembersTransform.childCount; i++)
            {
                GameObject memberObject     = NullSafeUtil.GetIndexPointedObject(leftMembersTransform.GetChild(i).gameObject, 0);
                SoldierAction soldierAction = NullSafeUtil.GetComponent<SoldierAction>(memberObject, false);
                if (soldierAction != null)
                {
                    soldierAction.LeaveHighlighting();
                }
            }
        }

        /// <summary> 指定メンバーに属性のオーラを付けて強調表示する </summary>
        public void ApplyZenryokuKaihouMemberAura(BushinKyogekiMemberAlignInfo memberInfo)
        {
            Debug.Log("[aura] uid" + memberInfo.user.usolo_battle_user_data_id + " attr" + memberInfo.card.attribute);
            // Everyone is lowlighted first so only this member stays highlighted. The sound name
            // pads the attribute to three digits: attribute 2 gives
            // "SE_CS_SamkinAttackStartAvatarAirAnim_002".
            this.LowlightAllMembers();
            var soldier = GameObject.Find(memberInfo.user.uuid).GetComponent<SoldierAction>();
            soldier.SetAura(memberInfo.card.attribute);
            soldier.EnterHighlighting();
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SamkinAttackStartAvatarAirAnim_" + memberInfo.card.attribute.ToString("D3")));
        }

        /// <summary> 属性ごとにメンバーを整列させる。 </summary>
        public void ApplyBushinKyougekiMemberAilign(BushinKyogekiMemberAlignInfo[] memberInfoes)
        {
            List<GameObject> at1 = new List<GameObject>();
            List<GameObject> at2 = new List<GameObject>();
            List<GameObject> at3 = new List<GameObject>();

            foreach (var m in memberInfoes)
            {
                Debug.Log("[align] uid" + m.user.usolo_battle_user_data_id + " attr" + m.card.attribute);
                var baseObject = GameObject.Find(m.user.uuid);
                // Members are grouped by card attribute 1, 2 or 3. Any other attribute leaves a
                // member out of the groups, so it is neither moved nor flashed.
                switch (m.card.attribute)
                {
                    case 1:
                        at1.Add(baseObject);
                        break;
                    case 2:
                        at2.Add(baseObject);
                        break;
                    case 3:
                        at3.Add(baseObject);
                        break;
                    default:
                        break;
                }
            }
            this.slideToEdge(at1, at2, at3);
        }

        public void ApplyRareDeadRespawn()
        {
            // Shown here and hidden again by InitializeNewWave.
            this.MainUIBoard.RecoverNextWaveImage.SetActive(true);
        }

        /// <summary> 同じ属性が2人以上いるグループを順に光らせるコルーチン 終了後指定関数を実行 </summary>
        private IEnumerator flashMembers(List<GameObject> at1, List<GameObject> at2, List<GameObject> at3, Action action)
        {
            // Each group with two or more members flashes in turn for 1 s; smaller groups take no
            // time. With sizes 2, 1, 3: at1 flashes, 1 s wait, at2 is skipped, at3 flashes, 1 s
            // wait, so action runs after 2 s.
            var wait_time = 1.0f;

            var time_1 = 0f;
            var time_2 = 0f;
            var time_3 = 0f;
            if (at1.Count >= 2)
            {
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackAssignMemberEffect"));
                for (int i = 0; i < at1.Count; i++)
                {
                    at1[i].GetComponent<Animator>().Play("SamkinAttackAssignMemberEffect");
                }
                time_1 = wait_time;
            }
            else
            {
                time_1 = 0;
            }

            yield return new WaitForSeconds(time_1);

            if (at2.Count >= 2)
            {
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackAssignMemberEffect"));
                for (int i = 0; i < at2.Count; i++)
                {
                    at2[i].GetComponent<Animator>().Play("SamkinAttackAssignMemberEffect");
                }
                time_2 = wait_time;
            }
            else
            {
                time_2 = 0;
            }

            yield return new WaitForSeconds(time_2);

            if (at3.Count >= 2)
            {
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackAssignMemberEffect"));
                for (int i = 0; i < at3.Count; i++)
                {
                    at3[i].GetComponent<Animator>().Play("SamkinAttackAssignMemberEffect");
                }
                time_3 = wait_time;
            }
            else
            {
                time_3 = 0;
            }

            yield return new WaitForSeconds(time_3);

            action();
        }

        /// <summary> 属性グループごとにメンバーを画面端の整列位置へ移動させる </summary>
        private void slideToEdge(List<GameObject> at1, List<GameObject> at2, List<GameObject> at3)
        {
            List<GameObject> moveMembers = new List<GameObject>();
            var animTime = 0.5f;

            // A group with three or more members goes first in the move order, then the other two
            // in their fixed order. With none that large the order is at1, at2, at3. For example
            // at2 with 3 members gives at2, at1, at3.
            if (at1.Count >= 3 || at2.Count >= 3 || at3.Count >= 3)
            {
                if (at1.Count >= 3)
                {
                    moveMembers = this.generateMoveList(at1, at2, at3);
                }
                else if (at2.Count >= 3)
                {
                    moveMembers = this.generateMoveList(at2, at1, at3);
                }
                else if (at3.Count >= 3)
                {
                    moveMembers = this.generateMoveList(at3, at1, at2);
                }
            }
            else
            {
                moveMembers = this.generateMoveList(at1, at2, at3);
            }

            // margin_top is (5 − n) × -0.15, which keeps the column centred at y 0.3. With 3
            // members it is -0.3, giving y 0.6, 0.3 and 0.0. The index into samkinAttackPosition
            // assumes at most five members move.
            var margin_top = (this.samkinAttackPosition.Length - moveMembers.Count) * -0.15f;
            Action action = () =>
            {
                for (int i = 0; i < moveMembers.Count; i++)
                {
                    // After the flashes, each member glides to its slot over 0.5 s with iTween.
                    iTween.MoveTo(moveMembers[i],
                      new Vector3(
                          this.samkinAttackPosition[i].x,
                          margin_top + this.samkinAttackPosition[i].y,
                          this.samkinAttackPosition[i].z),
                          animTime);
                }
            };

            this.StartCoroutine(this.flashMembers(at1, at2, at3, action));
        }

        /// <summary> 渡された属性グループから、移動させるメンバーの順序を作る。2人未満のグループは画面外へ移す </summary>
        private List<GameObject> generateMoveList(List<GameObject> l1, List<GameObject> l2, List<GameObject> l3)
        {
            var result = new List<GameObject>();

            // Groups of two or more are added in order. Smaller groups are moved at once to world
            // position 300,1,1, before any flashing.
            if (l1.Count >= 2)
            {
                for (int i = 0; i < l1.Count; i++)
                {
                    result.Add(l1[i]);
                }
            }
            else
            {
                for (int i = 0; i < l1.Count; i++)
                {
                    l1[i].transform.position = new Vector3(300, 1, 1);
                }
            }

            if (l2.Count >= 2)
            {
                for (int i = 0; i < l2.Count; i++)
                {
                    result.Add(l2[i]);
                }
            }
            else
            {
                for (int i = 0; i < l2.Count; i++)
                {
                    l2[i].transform.position = new Vector3(300, 1, 1);
                }
            }

            if (l3.Count >= 2)
            {
                for (int i = 0; i < l3.Count; i++)
                {
                    result.Add(l3[i]);
                }
            }
            else
            {
                for (int i = 0; i < l3.Count; i++)
                {
                    l3[i].transform.position = new Vector3(300, 1, 1);
                }
            }

            return result;
        }

        #endregion

        /// <summary> To show Revival dialog </summary>
        public void ShowContinueDialog(ContinueInfo info)
        {
            // Opens the continue dialog only once while it is showing, passes the info to
            // ContinueViewManager, then may vibrate according to the auto-mode settings.
            if (this.IsShowingContinueDialog())
            {
                return;
            }

            this.ContinuePopup.SetActive(true);
            this.ContinuePopup.GetComponent<ContinueViewManager>().ShowContinueDialog(info);
            notifyBattleIsOverByVibration();
        }
        /// <summary> Send Chat Message to chatview manager </summary>
        public void SendChatMessage(string _message, MemberInfo _member)
        {
            this.MainUIBoard.ReceiveChatMessage(_message, _member);
        }

        #region インスペクタ等でアセットとして登録されたSpriteを名前から参照したい

        /// <summary>
        /// IncludedSceneSpritesから、与えられた名前のスプライトを探します。
        /// </summary>
        /// <param name="name">探したいスプライトの名前</param>
        /// <returns>見つかったSprite</returns>
        public Sprite GetIncludedSceneSpriteByName(string name)
        {
            // Linear search by sprite name that returns the first match; when nothing matches it
            // logs an error and returns null.
            for (int i = 0; i < this.IncludedSceneSprites.Length; i++)
            {
                if (this.IncludedSceneSprites[i].name == name)
                {
                    return this.IncludedSceneSprites[i];
                }
            }
            Debug.LogError("name(" + name + ")というSpriteはViewManager#IncludedSceneSpritesに紐付けられていないよ");
            return null;
        }

        #endregion

        #region サウンド制御に関するメソッド
        /// <summary>
        /// シングルキャンペーン中のBGM再生はここに制御を集約する。
        ///  名前が指定された場合はそのBGMを再生し、指定されない場合は現在のバトルのBGMを再生する。
        ///  バトルのBGMや敵が無い場合は何もしない。
        /// </summary>
        /// <param name="bgmName">再生したいBGMの名前（省略可）</param>
        public void UpdateBGM(string bgmName = null, bool infiniteLoop = true)
        {
            // A given bgmName plays with the requested loop setting. Otherwise the battle's bgm
            // plays, always looped, and only when the battle has a bgm and at least one active
            // enemy.
            if (!string.IsNullOrEmpty(bgmName))
            {
                SoundManager.Instance.PlayBGM(bgmName, infiniteLoop);
            }
            else
            {
                var currentBattle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
                if (currentBattle == null || string.IsNullOrEmpty(currentBattle.bgm))
                {
                    return;
                }
                var enemiesInfo = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
                if (enemiesInfo == null || enemiesInfo.active_enemies.Count == 0)
                {
                    return;
                }

                SoundManager.Instance.PlayBGM(currentBattle.bgm, true);
            }
        }

        public void StopBGM()
        {
            // Stops the BGM name SoundManager last recorded, if there is one.
            var laskPlayedBackNameOfBGM = SoundManager.Instance.LastPlayedBackNameOfBGM;
            if (!string.IsNullOrEmpty(laskPlayedBackNameOfBGM))
            {
                SoundManager.Instance.StopBGM(laskPlayedBackNameOfBGM);
            }
        }
        #endregion

        public void SetBlockPanelVisiblity(bool isVisible)
        {
            // The same panel is also shown and hidden by every overlay animation.
            this.MainUIBoard.BlockPanel.SetActive(isVisible);
        }

        /// <summary> 表示中の所持金を更新する </summary>
        public void UpdateMoney()
        {
            this.MainUIBoard.UpdateMoney();
        }

        /// <summary> 表示中の経験値を現在の状況と同期させる </summary>
        public void UpdateExp()
        {
            this.MainUIBoard.UpdateExp();
        }

        /// <summary> 敵撃破時、敵のターゲット情報を同期させる </summary>
        public void OnDefeatEnemy()
        {
            controller.SendSynchronizeEnemyTargetData();
        }

        public ObtainedItems NotifyChangeDropObjectCounts()
        {
            // Counts for drop types 1, 2 and 3 are read from the battle and cast to int. With no
            // battle, or counts equal to what the UI holds, the UI's value is returned without
            // syncing. Otherwise the new counts are synced and returned; the UI itself only
            // changes through UpdateDropObjectCounts.
            var battle = UsoloDataStore.Instance.GetModel<CurrentBattleInfo>();
            if (battle == null)
            {
                return MainUIBoard.ObtainedItems;
            }
            var obtainedItems = new ObtainedItems((int)battle.GetObtainedDropCounts(1), (int)battle.GetObtainedDropCounts(2), (int)battle.GetObtainedDropCounts(3));

            if (obtainedItems.IsSameAs(MainUIBoard.ObtainedItems))
            {
               return MainUIBoard.ObtainedItems; // 変更なし
            }

            controller.SendSynchronizeObtainedItems(obtainedItems);

            return obtainedItems;
        }

        public void UpdateDropObjectCounts(ObtainedItems obtainedItems)
        {
            // A null argument leaves the UI counts unchanged.
            if (obtainedItems != null)
            {
                MainUIBoard.SetDropObjectCounts(obtainedItems);
            }
        }

        #region Event Handler for Main UI

        public void Menu_ReloadButton_OnClicked()
        {
            Debug.Log("Menu_ReloadButton_OnClicked: ForceReload");
            // Listener added to the reload button in Start; it asks the controller for a full
            // reload.
            controller.ForceReload();
        }

        /// <summary> 指定フレーム数待ってからコールバックを実行する </summary>
        private IEnumerator waitFrames(int f, Action callback)
        {
            // f is a frame count: 1 yields once, so callback runs on the next frame, while 0 runs
            // it as soon as StartCoroutine begins the coroutine.
            for (int i = 0; i < f; i++)
            {
                yield return null;
            }
            callback();
        }

        #endregion

        #region Event Utility : ゲームシーン独自のBootLoader

        public void ButtonOffInBootLoading()
        {
            // Locks the menu and chat input during boot; Initialize unlocks them through
            // ButtonOnAfterBootLoading.
            this.MainUIBoard.MenuBtn.interactable = false;
            this.controller.ChatViewManager.MessageInputField.interactable = false;
        }

        public void ButtonOnAfterBootLoading()
        {
            this.MainUIBoard.MenuBtn.interactable = true;
            this.controller.ChatViewManager.MessageInputField.interactable = true;
        }

        #endregion

        #region Event Utility : Reload Button

        /// <summary>
        /// リロードボタンを非活性に
        /// </summary>
        public void DisableReloadButton()
        {
            // The MainUI flag and the button's interactable state are always set together.
            this.MainUIBoard.IsDisableReloadButton = true;
            this.MainUIBoard.ReloadButton.interactable = false;
        }

        /// <summary>
        /// リロードボタンを活性に
        /// </summary>
        public void EnableReloadButton()
        {
            this.MainUIBoard.IsDisableReloadButton = false;
            this.MainUIBoard.ReloadButton.interactable = true;
        }

        #endregion

        #region 味方と敵を走査

        /// <summary>
        /// LHS（味方）配下の全ての、SoldierActionを取得して処理を委譲する。
        /// </summary>
        /// <param name="callback"></param>
        public void ForEachMembers(Action<SoldierAction> callback)
        {
            // A null callback or a missing Left container does nothing; soldiers are reached
            // through NullSafeUtil.GetIndexPointedObject with index 0 under each slot.
            if (callback == null)
            {
                return;
            }

            Transform leftContainer = NullSafeUtil.GetComponent<Transform>(NullSafeUtil.Find("Left"), true);
            if (leftContainer == null)
            {
                return;
            }

            for (int i = 0; i < leftContainer.childCount; i++)
            {
                SoldierAction memberAction = NullSafeUtil.GetComponent<SoldierAction>(NullSafeUtil.GetIndexPointedObject(leftContainer.GetChild(i).gameObject, 0), false);
                if (memberAction != null)
                {
                    callback(memberAction);
                }
            }
        }

        /// <summary>
        /// RHS（敵）配下の全ての、EnemyActionPlayerを取得して処理を委譲する。
        /// </summary>
        /// <param name="callback"></param>
        public void ForEachEnemies(Action<EnemyActionPlayer> callback)
        {
            if (callback == null)
            {
                return;
            }

            Transform rightContainer = NullSafeUtil.GetComponent<Transform>(NullSafeUtil.Find("Right"), true);
            if (rightContainer == null)
            {
                return;
            }

            for (int i = 0; i < rightContainer.childCount; i++)
            {
                // Enemies sit directly under Right, so each child is checked without going through
                // slots.
                EnemyActionPlayer enemyAction = NullSafeUtil.GetComponent<EnemyActionPlayer>(rightContainer.GetChild(i).gameObject, false);
                if (enemyAction != null)
                {
                    callback(enemyAction);
                }
            }
        }

        #endregion
        /// <summary>
        /// Vibrates at most once, since auto mode is either on or off and each state has its own
        /// setting.
        /// </summary>
        void notifyBattleIsOverByVibration()
        {
            var autoModeTurnedOn = UsoloDataStore.Instance.AutoModeIsTurnedOn;
            var vibrateIfAutoModeTurnedOn = UsoloDataStore.Instance.NotifyBattleIsOverWhenAutoMode;
            var vibrateIfAutoModeNotTurnedOn = UsoloDataStore.Instance.NotifyBattleIsOverWhenManualMode;

            if (autoModeTurnedOn && vibrateIfAutoModeTurnedOn)
            {
                Handheld.Vibrate();
            }
            if (!autoModeTurnedOn && vibrateIfAutoModeNotTurnedOn)
            {
                Handheld.Vibrate();
            }
        }
    }
}
