/*
 * Drives the screen side of a group attack in battle: a gauge with four diamonds and a join
 * button, a card-choice panel with two card buttons, per-member join cut-ins, a transition effect,
 * card-attack cut-ins and a final unison effect. Awake subscribes to the SamkinAttackManager
 * events (initialize, charge, start, join, ready, fire, abort, completed). The handlers update
 * these views, start coroutines, and send join, CPU-join and fire requests back through the
 * manager. The gauge Animator's layer 0 works as the state machine that gates input, and card
 * presses count only while it is in STATE_CHOOSE. The long coroutines check
 * manager.IsAttackOngoing after every wait and fall back to abort(), which resets the manager and
 * puts containers, poses, positions and skill-button blocks back. The joinRequestSent and
 * fireRequestSent flags let each request go out at most once until reset() clears them.
 */
using Gemini;
using SingleCampaign.Structure;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SingleCampaign
{
    /// <summary>
    /// 武心共撃表示管理クラス
    /// </summary>
    public class SamkinAttackViewManager : MonoBehaviour, ISamkinAttackStateDetector {
        /// <summary>
        /// Names of states in the gauge Animator, played by SetState and matched by IsState on
        /// layer 0, so they must equal the state names in that controller. The code plays CHARGING,
        /// OPEN, CHOOSE, DISMISS and CHOSEN, but it never plays STATE_READY here; it only tests for
        /// it.
        /// </summary>
        public const string STATE_CHARGING = "SamkinAttackGaugeAnim"; // ゲージ充填中
        public const string STATE_OPEN = "SamkinAttackReadyShowButtonAnim"; // ゲージ最大値 / バトル1開始時
        public const string STATE_READY = "SamkinAttackReadyShowButtonAnimLoop"; // ゲージ最大値 / Loop /バトル1開始
        public const string STATE_CHOOSE = "SamkinAttackReadyShowGeneralsAnim"; // キズナゲージ: 開放ボタン
        public const string STATE_DISMISS = "SamkinAttackReadyShowGeneralsAnimClose"; // キズナゲージ: 開放閉じる
        public const string STATE_CHOSEN = "SamkinAttackReadyGeneralSelectedAnim"; // キズナゲージ: カードが選択された

        /// <summary>
        /// Delay before the card description panel appears, counted from the call to
        /// startCardAttackCutin. The cut-in follows at TIME_WAIT_CARD_ATTACK_CUTIN, so with 0.0 and
        /// 1.0 the description shows at once and the cut-in one second later.
        /// </summary>
        public const float TIME_WAIT_CARD_ATTACK_DESCRIPTION = 0.0f; // シャウト説明表記
        public const float TIME_WAIT_CARD_ATTACK_CUTIN = 1.0f; // FS演出カットイン表示
        public const float TIME_WAIT_CARD_ATTACK_INTERVAL_PER_USER = 2.0f; // FS一人ごとの間隔
        public const float TIME_WAIT_BEFORE_UNISON_ATTACK_SPLASH = 2.0f; // 一定時間経過後スプラッシュ表示
        /// <summary>
        /// Pause after enterBushinKyougekiAsync hides the splash and before members are aligned for
        /// the unison attack in startCardAttackAsync.
        /// </summary>
        public const float TIME_WAIT_BEFORE_UNISON_ATTACK_FORMATION = 0.6f; // スプラッシュ演出幕が落ちた後
        /// <summary>
        /// Pause between aligning members and starting the unison effect. Together with the 0.6
        /// above, the effect starts 3.1 seconds after the splash ends.
        /// </summary>
        public const float TIME_WAIT_BEFORE_UNISON_ATTACK = 2.5f; // 演出開始までの時間
        public const int LENGTH_CARD_ATTACK_DESCRIPTION = 15; // 切り捨て部分を含んだ表記文字数
        /// <summary>
        /// Returned by countFullPoweredUsers when no player data is present. The joined-count test
        /// in popJoinCutinObject then needs this many joined members before a fire request is sent.
        /// </summary>
        public const int NUM_MAX_SAMKIN_ATTACK_MEMBERS = 5; // 武心共撃参加可能人数

        /// <summary>
        /// 武心共撃表記マップ
        /// </summary>
        private static Dictionary<int, string> uAttackAttributeMap = new Dictionary<int, string> {
            { 1, "001" },
            { 2, "002" },
            { 3, "003" },
            { 4, "001_002" },
            { 5, "002_003" },
            { 6, "001_003" }
        };

        #region private / protected 変数
        /// <summary>
        /// FS攻撃動的結果
        /// </summary>
        private SamkinAttackFireInfo fireInfo;

        /// <summary>
        /// カードアイコンマネージャ
        /// </summary>
        private TextureLoader texturesForCardIcon;

        /// <summary>
        /// 精霊テクスチャマネージャ
        /// </summary>
        private TextureLoader texturesForSpirit;

        /// <summary>
        /// カットインテクスチャマネージャ
        /// </summary>
        private TextureLoader texturesForCutin;

        /// <summary>
        /// 移動退避情報
        /// </summary>
        private Dictionary<GameObject, Vector3> backedUpPosition;

        /// <summary>
        /// キズナゲージダイヤ
        /// </summary>
        private GameObject[] diamonds;

        /// <summary>
        /// スキルボタンAアバター枠
        /// </summary>
        private GameObject cardAuraA = null;

        /// <summary>
        /// スキルボタンBアバター枠
        /// </summary>
        private GameObject cardAuraB = null;

        /// <summary>
        /// 操作可能フラグ
        /// </summary>
        private bool isControllable = false;

        /// <summary>
        /// 参加リクエスト送信済みフラグ
        /// </summary>
        private bool joinRequestSent;

        /// <summary>
        /// 発動通知受取り済みフラグ
        /// </summary>
        private bool fireRequestSent;

        /// <summary>
        /// 発動通知受取り時刻
        /// </summary>
        private DateTime fireRequestSentTime;

        /// <summary>
        /// 発動通知受け取りからの遅延時間
        /// </summary>
        private float fireRequestSentTimeDelay;

        /// <summary>
        /// カード攻撃演出中フラグ
        /// </summary>
        private bool cardAttackInAct;

        /// <summary>
        /// ゲージアニメータ
        /// </summary>
        private Animator gaugeAnimator;

        /// <summary>
        /// ゲージマスク
        /// </summary>
        private RectTransform gaugeMask;

        /// <summary>
        /// デフォルトのゲージの大きさ
        /// </summary>
        private Vector2 defaultGaugeSize;
        #endregion
        #region Inspector

        /// <summary>
        /// Scene references set in the Inspector. Awake subscribes to manager's events at once, so
        /// manager must be assigned before this component awakes.
        /// </summary>
        [Header("General")]
        /// <summary>
        /// バトルコントローラー
        /// </summary>
        public BehaviourController controller;

        /// <summary>
        /// バトルビューマネージャー
        /// </summary>
        public ViewManager view;

        /// <summary>
        /// UI操作
        /// </summary>
        public MainUI ui;

        /// <summary>
        /// 武心共撃マネージャー
        /// </summary>
        public SamkinAttackManager manager;

        /// <summary>
        /// 武心共撃詳細ポップアップ管理
        /// </summary>
        public UAttackPopUpManager uAttackPopUpManager;

        /// <summary>
        /// The code reads genderImages at the offsets solveIconIndex returns. For attributes 1 to
        /// 3, gender 1 uses entries 0 to 2 and gender 2 uses entries 3 to 5.
        /// </summary>
        [Header("Assets")]
        /// <summary>
        /// 属性BAの種類毎の画像
        /// 並び順は
        /// １：青男
        /// ２：青女
        /// ３：赤男
        /// ４：赤女
        /// ５：黄男
        /// ６：黄女
        /// </summary>
        public Sprite[] genderImages;

        /// <summary>
        /// Gauge widgets. The container's Animator holds the states above, the four diamonds count
        /// other full-powered members, and card buttons A and B join with slot 0 and slot 1 of this
        /// player's cards.
        /// </summary>
        [Header("Gauge Container")]
        /// <summary>
        /// キズナゲージコンテナ
        /// </summary>
        public GameObject gaugeContainer;

        /// <summary>
        /// キズナゲージ
        /// </summary>
        public GameObject gauge;

        /// <summary>
        /// 通常値
        /// </summary>
        public GameObject normalGaugeImage;

        /// <summary>
        /// バフ値
        /// </summary>
        public GameObject BuffGaugeImage;

        /// <summary>
        /// バフ値エフェクト
        /// </summary>
        public GameObject BuffGaugeEffect;

        /// <summary>
        /// デバフ値
        /// </summary>
        public GameObject DebuffGaugeImage;

        /// <summary>
        /// デバフエフェクト
        /// </summary>
        public GameObject DebuffGaugeEffect;

        /// <summary>
        /// 参加ボタン
        /// </summary>
        public GameObject joinButton;

        /// <summary>
        /// 参加辞退ボタン
        /// </summary>
        public GameObject joinCancelButton;

        /// <summary>
        /// 参加ダイヤA
        /// </summary>
        public GameObject diamondA;

        /// <summary>
        /// 参加ダイヤB
        /// </summary>
        public GameObject diamondB;

        /// <summary>
        /// 参加ダイヤC
        /// </summary>
        public GameObject diamondC;

        /// <summary>
        /// 参加ダイヤD
        /// </summary>
        public GameObject diamondD;

        /// <summary>
        /// 武小町参加ボタンAカード
        /// </summary>
        public GameObject cardButtonA;

        /// <summary>
        /// 武小町参加ボタンAカードアイコン
        /// </summary>
        public GameObject cardButtonIconA;

        /// <summary>
        /// 武小町参加ボタンAカード非活性化
        /// </summary>
        public GameObject cardButtonGuardA;

        /// <summary>
        /// 武小町参加ボタンA背景 属性・火
        /// </summary>
        public GameObject cardAuraFireA;

        /// <summary>
        /// 武小町参加ボタンA背景 属性・水
        /// </summary>
        public GameObject cardAuraWaterA;

        /// <summary>
        /// 武小町参加ボタンA背景 属性・風
        /// </summary>
        public GameObject cardAuraWindA;

        /// <summary>
        /// 武小町参加ボタンBカード
        /// </summary>
        public GameObject cardButtonB;

        /// <summary>
        /// 武小町参加ボタンBカードアイコン
        /// </summary>
        public GameObject cardButtonIconB;

        /// <summary>
        /// 武小町参加ボタンBカード非活性化
        /// </summary>
        public GameObject cardButtonGuardB;

        /// <summary>
        /// 武小町参加ボタンB背景 属性・火
        /// </summary>
        public GameObject cardAuraFireB;

        /// <summary>
        /// 武小町参加ボタンB背景 属性・水
        /// </summary>
        public GameObject cardAuraWaterB;

        /// <summary>
        /// 武小町参加ボタンB背景 属性・風
        /// </summary>
        public GameObject cardAuraWindB;

        /// <summary>
        /// Join-in overlay. joinedMember1 to 5 are cut-in slots that solveJoinCutinObject picks per
        /// member, with slot 3 always used for this client's own user.
        /// </summary>
        [Header("Join In Container")]
        /// <summary>
        /// 武小町共撃コンテンツエリア
        /// </summary>
        public GameObject joinInContainer;

        /// <summary>
        /// 武小町参加暗転背景
        /// </summary>
        public GameObject joinInBackground;

        /// <summary>
        /// 武小町参加メンバー1
        /// </summary>
        public GameObject joinedMember1;

        /// <summary>
        /// 武小町参加メンバー2
        /// </summary>
        public GameObject joinedMember2;

        /// <summary>
        /// 武小町参加メンバー3
        /// </summary>
        public GameObject joinedMember3;

        /// <summary>
        /// 武小町参加メンバー4
        /// </summary>
        public GameObject joinedMember4;

        /// <summary>
        /// 武小町参加メンバー5
        /// </summary>
        public GameObject joinedMember5;

        /// <summary>
        /// 武小町選択中OBJ
        /// </summary>
        public GameObject joinInReady;

        /// <summary>
        /// 武小町参加完了吹き出し
        /// </summary>
        public GameObject joinInFilled;

        /// <summary>
        /// Transition shown after the fire notice. The enter, transit and leave parts each stay up
        /// for the particle duration of their first child in startCardAttackAsync.
        /// </summary>
        [Header("Transit Container")]
        /// <summary>
        /// 武小町参加完了演出
        /// </summary>
        public GameObject transitContainer;

        /// <summary>
        /// 参加完了演出枠入るエフェクト
        /// </summary>
        public GameObject joinCompletedEnter;

        /// <summary>
        /// 参加完了演出枠エフェクト
        /// </summary>
        public GameObject joinCompletedTransit;

        /// <summary>
        /// 参加完了演出枠出るエフェクト
        /// </summary>
        public GameObject joinCompletedLeave;

        /// <summary>
        /// While backgroundContainer is active, updateGaugeContainer leaves the gauge's visibility
        /// as it is, and isAppearsToActive counts it as a running performance.
        /// </summary>
        [Header("Background Container")]
        /// <summary>
        /// カード攻撃演出背景
        /// </summary>
        public GameObject backgroundContainer;

        /// <summary>
        /// cardAwakingImage receives the large card art loaded for each card attack in
        /// startCardAttackAsync.
        /// </summary>
        [Header("Card Awaking Container")]
        /// <summary>
        /// カード演出ステージ
        /// </summary>
        public GameObject cardAwakingContainer;

        /// <summary>
        /// カード演出イメージ
        /// </summary>
        public GameObject cardAwakingImage;

        /// <summary>
        /// Filled for each card attack with the card's gender-attribute icon, description and name
        /// before AttackApply runs.
        /// </summary>
        [Header("Card Awaking Description Container")]
        /// <summary>
        /// カット演出説明コンテナ
        /// </summary>
        public GameObject cardAwakingDescriptionContainer;

        /// <summary>
        /// カード演出アイコンオブジェ
        /// </summary>
        public GameObject cardAwakingIcon;

        /// <summary>
        /// カード演出効果説明文章
        /// </summary>
        public GameObject cardAwakingEffectText;

        /// <summary>
        /// カード演出カード名前文章
        /// </summary>
        public GameObject cardAwakingNameText;

        /// <summary>
        /// Splash shown for about two seconds by enterBushinKyougekiAsync while the battle music
        /// switches.
        /// </summary>
        [Header("Unison Attack Splash Container")]
        /// <summary>
        /// スプラッシュエリア
        /// </summary>
        public GameObject unisonAttackSplashContainer;

        /// <summary>
        /// The unison effect prefab is instantiated under unisonAttackContainer, and
        /// unisonAttackText receives the attack's name.
        /// </summary>
        [Header("Unison Attack Container")]
        /// <summary>
        /// 武心共撃ステージ
        /// </summary>
        public GameObject unisonAttackContainer;

        /// <summary>
        /// 碧のエフェクト
        /// </summary>
        public GameObject unisonAttackText;
        #endregion
        #region 演出制御状態
        /// <summary>
        /// 状態が適用中か（メイン演出の開始から終了まで）
        /// </summary>
        public bool IsControllable {
            get {
                // Reads through getControllable, so it is false when the flag is set but this
                // client's member is missing or has no HP.
                return getControllable();
            }
            set {
                // Goes through setControllable, so the card-button guards are switched together
                // with the flag.
                setControllable(value);
            }
        }
        /// <summary>
        /// 発動演出が進んでいるか（入力阻害フラグ）
        /// </summary>
        public bool IsAttackOngoing {
            get {
                // True while any of the performance containers checked in isAppearsToActive is
                // active.
                return isAppearsToActive();
            }
            // Assignments are ignored, because the value is always derived from which containers
            // are active.
            set {
                /* none */
            }
        }
        #endregion
        #region 主な処理
        /// <summary>
        /// 演出様態を統一させます
        /// </summary>
        /// <param name="gender">性別</param>
        /// <param name="attribute">属性値</param>
        /// <returns>属性アイコンのオフセット</returns>
        private int solveIconIndex(int gender, int attribute) {
            // Maps gender and attribute to an index into genderImages. Gender 1 gives attribute
            // minus 1 and gender 2 gives attribute plus 2, so attribute 2 gives 1 for gender 1 and
            // 4 for gender 2. Any other gender keeps -1.
            int offset = -1;
            if(gender == 1) {
                offset = attribute - gender;
            }
            if(gender == 2) {
                offset = attribute + gender;
            }
            return offset;
        }

        /// <summary>
        /// 属性性別ごとのアイコンを取得します
        /// </summary>
        /// <param name="gender">性別</param>
        /// <param name="attribute">属性値</param>
        /// <returns>属性性別アイコン</returns>
        public Sprite GetGenderAttributeIcon(int gender, int attribute) {
            // With no images assigned, a transparent sprite is returned, so callers can assign the
            // result without a null check.
            if(genderImages == null || genderImages.Length == 0) {
                return TextureLoader.InvisibleSmallSprite;
            }
            int offset = solveIconIndex(gender, attribute);
            // An offset of -1 or one past the end of genderImages also falls back to the
            // transparent sprite. For example, attribute 5 with gender 2 gives 7, which is beyond
            // six entries.
            if(offset == -1 || genderImages.Length <= offset) {
                return TextureLoader.InvisibleSmallSprite;
            }
            return genderImages[offset];
        }

        /// <summary>
        /// カード攻撃effect表示切り上げ処理
        /// </summary>
        /// <param name="text">データ文言</param>
        /// <returns>切り詰め後の文言</returns>
        private string trimWithTrimmark(string text) {
            if(string.IsNullOrEmpty(text)) {
                return string.Empty;
            }
            StringBuilder buidler = new StringBuilder(text);
            if(LENGTH_CARD_ATTACK_DESCRIPTION < buidler.Length) {
                buidler.Remove(14, buidler.Length - LENGTH_CARD_ATTACK_DESCRIPTION);
                buidler.Append("...");
            }
            return buidler.ToString();
        }

        /// <summary>
        /// 画面上の可視状態を設定します
        /// iTweenは保証していないので、元座標を保存し、画面外に移動で一旦削除
        /// </summary>
        /// <param name="obj">対象となるオブジェクト</param>
        /// <param name="value">表示に設定するならtrue</param>
        private void setVisible(GameObject obj, bool value) {
            // Objects are hidden by moving them, not by deactivating them, so the GameObject stays
            // active. A null object, or one without a Transform, is ignored.
            if(obj == null) {
                return;
            }
            Transform trans = obj.GetComponent<Transform>();
            if(trans == null) {
                return;
            }
            // Showing only affects objects that were saved by an earlier hide. An object with a
            // SoldierAction goes back to its WrapperDefaultPosition in local space; any other
            // object goes back to the saved world position.
            if(value) {
                if(backedUpPosition.ContainsKey(obj)) {
                    if(obj.GetComponent<SoldierAction>() != null) {
                        trans.localPosition = obj.GetComponent<SoldierAction>().WrapperDefaultPosition;
                    } else {
                        trans.position = backedUpPosition[obj];
                    }
                }
                return;
            }
            // The first saved position is kept, and later hides of an object already in the map do
            // not overwrite it. A show therefore returns the object to where it was before its
            // first hide.
            Vector3 position = trans.position;
            if(!backedUpPosition.ContainsKey(obj)) {
                backedUpPosition.Add(obj, trans.position);
            }
            // Only x is changed, to -50000, and y and z are kept. An object at (10, 3, 0) ends up
            // at (-50000, 3, 0).
            float wayOff = -50000.0f;
            trans.position = new Vector3(wayOff, position.y, position.z);
        }

        /// <summary>
        /// 指定されたObjectが持っている持続時間
        /// </summary>
        /// <param name="obj">Object</param>
        /// <returns>持続時間</returns>
        private float getParticleDuration(GameObject obj) {
            // Returns the ParticleSystem duration, or 0 when the object or the component is
            // missing, so a WaitForSeconds built from the result does not pause.
            if(obj == null) {
                return 0f;
            }
            ParticleSystem particle = obj.GetComponent<ParticleSystem>();
            if(particle == null) {
                return 0f;
            }
            return particle.duration;
        }

        /// <summary>
        /// ボタンにクリックハンドラアタッチ
        /// 主にボタンの登録に使用
        /// </summary>
        /// <param name="button">対象ボタン</param>
        /// <param name="handler">ハンドラ</param>
        private void attachOnClickListener(GameObject button, UnityEngine.Events.UnityAction handler) {
            // Listeners are added rather than replaced, so attaching the same handler twice to one
            // button makes it run twice per click.
            if(button == null || handler == null) {
                return;
            }
            Button buttonComponent = NullSafeUtil.GetComponent<Button>(button, true);
            buttonComponent.onClick.AddListener(handler);
        }

        /// <summary>
        /// ボタンにクリックハンドラと長押しハンドラアタッチ
        /// 主にカードボタンの登録に使用
        /// </summary>
        /// <param name="button">対象ボタン</param>
        /// <param name="onClick">短押し</param>
        /// <param name="onPress">長押し</param>
        private void attachOnClickAndOnPressListener(GameObject button, Action onClick, Action onPress) {
            if(button == null) {
                return;
            }
            // The trigger list is replaced, so any entries set on the button beforehand are
            // dropped and only the pointer-down and pointer-up forwarding below remains.
            EventTrigger trigger = NullSafeUtil.GetComponent<EventTrigger>(button, true);
            trigger.triggers = new List<EventTrigger.Entry>();
            EventTrigger.Entry down = new EventTrigger.Entry();
            down.eventID = EventTriggerType.PointerDown;
            down.callback.AddListener(handleOnPointerDown);
            trigger.triggers.Add(down);
            EventTrigger.Entry up = new EventTrigger.Entry();
            up.eventID = EventTriggerType.PointerUp;
            up.callback.AddListener(handleOnPointerUp);
            trigger.triggers.Add(up);
            // The short-press and long-press callbacks are subscribed on the button's
            // SamkinAttackUSkillIcon, which gets Down and Up from the two pointer handlers below.
            SamkinAttackUSkillIcon icon = NullSafeUtil.GetComponent<SamkinAttackUSkillIcon>(button, true);
            icon.OnClick += onClick;
            icon.OnPress += onPress;
        }

        /// <summary>
        /// ボタン押下
        /// </summary>
        /// <param name="data">押下データ</param>
        private void handleOnPointerDown(BaseEventData data) {
            // Presses are forwarded only while the gauge animator is in STATE_CHOOSE, so touching
            // a card button in any other state never reaches its icon.
            if(!IsState(STATE_CHOOSE)) {
                return;
            }
            // The icon is taken from the event's selected object rather than from a fixed button,
            // so one handler serves both card buttons.
            SamkinAttackUSkillIcon icon = NullSafeUtil.GetComponent<SamkinAttackUSkillIcon>(data.selectedObject, true);
            if(icon != null) {
                icon.Down();
            }
        }

        /// <summary>
        /// ボタン開放
        /// </summary>
        /// <param name="data">押下データ</param>
        private void handleOnPointerUp(BaseEventData data) {
            // Uses the same state gate as pointer-down, so a press that began in STATE_CHOOSE but
            // ends after the state has changed sends no Up.
            if(!IsState(STATE_CHOOSE)) {
                return;
            }
            SamkinAttackUSkillIcon icon = NullSafeUtil.GetComponent<SamkinAttackUSkillIcon>(data.selectedObject, true);
            if(icon != null) {
                icon.Up();
            }
        }

        /// <summary>
        /// 入力受け取りを遮断
        /// </summary>
        private void preventClick() {
            // Turns on the UI's skill-block panel. restoreClick turns it off again and is called
            // from the cancel button, from abort and from onCompleted.
            ui.SkillBlockPanel.SetActive(true);
        }

        /// <summary>
        /// 入力受け取り再開
        /// </summary>
        private void restoreClick() {
            ui.SkillBlockPanel.SetActive(false);
        }

        /// <summary>
        /// 指定されたテクスチャを画像化
        /// </summary>
        /// <param name="texture">テクスチャ</param>
        /// <returns>画像</returns>
        private Sprite createSprite(Texture2D texture = null) {
            // A null texture is replaced with the loader's transparent texture, so the sprite
            // always covers a real texture, with its pivot at the centre.
            if(texture == null) {
                texture = TextureLoader.InvisibleSmallTexture;
            }
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// カードのアイコンをロードします
        /// </summary>
        private void loadCardIcons() {
            // Loads icons only for this client's own member. If the member has no cards, the
            // buttons are left as they were.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            MemberInfo memberInfo = members.me;
            if(memberInfo == null || memberInfo.uattack_cards == null || memberInfo.uattack_cards.Length == 0) {
                return;
            }
            if(cardButtonA == null || cardButtonB == null) {
                return;
            }
            Image cardButtonImageA = cardButtonA.GetComponent<Image>();
            Image cardButtonImageB = cardButtonB.GetComponent<Image>();
            if(cardButtonImageA == null || cardButtonImageB == null) {
                return;
            }
            // Both buttons get a transparent placeholder first, so no stale image shows while the
            // download runs and a button without a card stays blank.
            cardButtonImageA.sprite = createSprite(null);
            cardButtonImageA.preserveAspect = true;
            cardButtonImageB.sprite = createSprite(null);
            cardButtonImageB.preserveAspect = true;
            String urlA = string.Empty;
            String urlB = string.Empty;
            // Aura backgrounds are indexed by attribute minus 1, so attribute 1 picks Fire, 2
            // picks Water and 3 picks Wind; the attribute must lie in 1 to 3.
            GameObject[] auraListA = new GameObject[] { cardAuraFireA, cardAuraWaterA, cardAuraWindA };
            GameObject[] auraListB = new GameObject[] { cardAuraFireB, cardAuraWaterB, cardAuraWindB };
            if(cardButtonIconA == null || cardButtonIconB == null) {
                return;
            }
            Image iconImageA = NullSafeUtil.GetComponent<Image>(cardButtonIconA, true);
            Image iconImageB = NullSafeUtil.GetComponent<Image>(cardButtonIconB, true);
            if(iconImageA == null || iconImageB == null) {
                return;
            }
            // One card fills only button A. Two or more cards fill A and B from the first two
            // cards, and any further cards are not shown.
            switch(memberInfo.uattack_cards.Length) {
                /* none */
                case 0: break;
                /* 1 card */
                case 1:
                    urlA = GlobalDefine.CreateConnectionUrl(String.Format("img/card/icon/{0}.jpg", memberInfo.uattack_cards[0].card_mst_id));
                    // The downloaded texture replaces the placeholder when the load callback runs,
                    // which may be after this method has returned.
                    texturesForCardIcon.LoadTexture(urlA, delegate(Texture2D texture) {
                        cardButtonA.GetComponent<Image>().sprite = createSprite(texture);
                    }, null);
                    // Stores which aura to show for button A. onClick_JoinButton turns cardAuraA
                    // and cardAuraB on when the choice panel opens.
                    cardAuraA = auraListA[memberInfo.uattack_cards[0].attribute - 1];
                    iconImageA.sprite = GetGenderAttributeIcon(memberInfo.uattack_cards[0].sex, memberInfo.uattack_cards[0].attribute);
                    break;
                default:
                    urlA = GlobalDefine.CreateConnectionUrl(String.Format("img/card/icon/{0}.jpg", memberInfo.uattack_cards[0].card_mst_id));
                    texturesForCardIcon.LoadTexture(urlA, delegate(Texture2D texture) {
                        cardButtonA.GetComponent<Image>().sprite = createSprite(texture);
                    }, null);
                    cardAuraA = auraListA[memberInfo.uattack_cards[0].attribute - 1];
                    iconImageA.sprite = GetGenderAttributeIcon(memberInfo.uattack_cards[0].sex, memberInfo.uattack_cards[0].attribute);
                    // Same as slot A, but reads card index 1 for button B.
                    urlB = GlobalDefine.CreateConnectionUrl(String.Format("img/card/icon/{0}.jpg", memberInfo.uattack_cards[1].card_mst_id));
                    texturesForCardIcon.LoadTexture(urlB, delegate(Texture2D texture) {
                        cardButtonB.GetComponent<Image>().sprite = createSprite(texture);
                    }, null);
                    cardAuraB = auraListB[memberInfo.uattack_cards[1].attribute - 1];
                    iconImageB.sprite = GetGenderAttributeIcon(memberInfo.uattack_cards[1].sex, memberInfo.uattack_cards[1].attribute);
                    break;
            }
        }

        /// <summary>
        /// 入力可能を反映
        /// </summary>
        /// <param name="value">入力可能の場合にtrue</param>
        private void setControllable(bool value) {
            // The guards follow getControllable rather than value, so setting true still shows the
            // guards when this member is missing or has no HP.
            isControllable = value;
            cardButtonGuardA.SetActive(!getControllable());
            cardButtonGuardB.SetActive(!getControllable());
        }

        /// <summary>
        /// 参加可能
        /// </summary>
        /// <returns>参加可能ならtrue</returns>
        private bool getControllable() {
            // Input is allowed only when the flag is set and this client's member exists with HP
            // above 0, so a knocked-out member cannot join.
            if(!isControllable) {
                return false;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return false;
            }
            MemberInfo memberInfo = members.me;
            if(memberInfo == null) {
                return false;
            }
            return (0 < memberInfo.hp);
        }

        /// <summary>
        /// ダイヤ表示アップデート
        /// </summary>
        private void blinkDiamonds() {
            // Lights one diamond for each other living member whose SoldierAction power is at
            // least 100.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return;
            }
            MemberInfo me = members.me;
            if(me == null) {
                return;
            }
            int activeCount = 0;
            foreach(MemberInfo info in members.GetFullPlayersArray()) {
                // Skips the local member, so the diamonds count only the other members who could
                // join.
                if(me.uuid.Equals(info.uuid)) {
                    continue;
                }
                // A member's scene object is found by using its uuid as the GameObject name. A
                // member with no such object is not counted.
                SoldierAction def = NullSafeUtil.GetComponent<SoldierAction>(GameObject.Find(info.uuid), true);
                if(def == null) {
                    continue;
                }
                if(info.hp <= 0) {
                    continue;
                }
                if(def.Power < 100.0) {
                    continue;
                }
                activeCount++;
            }
            // Diamond i is active when i+1 is at most the count. With 2 counted, A and B show and
            // C and D hide; a count above 4 still shows only the four diamonds.
            for(int i = 0; i < diamonds.Length; i++) {
                NullSafeUtil.SetActive(diamonds[i], i + 1 <= activeCount);
            }
        }

        /// <summary>
        /// ゲージアプレットを初期化
        /// </summary>
        private void setupGaugeContainer() {
            // Must run after backedUpPosition is created in Awake, because updateGaugeContainer
            // may call setVisible.
            if(gaugeContainer == null) {
                return;
            }
            diamonds = new GameObject[] { diamondA, diamondB, diamondC, diamondD };
            gaugeAnimator = gaugeContainer.GetComponent<Animator>();
            updateGaugeContainer(false);
        }

        /// <summary>
        /// ボタン系を初期化
        /// </summary>
        private void setupButtons() {
            // Join and cancel use Button.onClick. The card buttons use an EventTrigger plus the
            // icon's click and press events, wired by attachOnClickAndOnPressListener.
            attachOnClickListener(joinButton, new UnityEngine.Events.UnityAction(onClick_JoinButton));
            attachOnClickListener(joinCancelButton, new UnityEngine.Events.UnityAction(onClick_JoinCancelButton));
            attachOnClickAndOnPressListener(cardButtonA, onClick_CardButtonA, onPress_CardButtonA);
            attachOnClickAndOnPressListener(cardButtonB, onClick_CardButtonB, onPress_CardButtonB);
            updateButtons();
        }

        /// <summary>
        /// 武心ゲージを初期化
        /// </summary>
        private void setupSamkinGauge() {
            // Takes the gauge's width from the layout once, as the width of a full gauge.
            // updateSamkinGauge scales it by manager.Gauge.
            if(gauge == null) {
                return;
            }
            gaugeMask = gauge.GetComponent<RectTransform>();
            if(gaugeMask == null) {
                return;
            }
            defaultGaugeSize = gaugeMask.sizeDelta;
            updateSamkinGauge();
        }

        /// <summary>
        /// 武心ゲージのモードを変更する
        /// </summary>
        /// <param name="mode">モード</param>
        public void ChangeSamkinGaugeMode(string mode) {
            // An unknown mode string leaves every image and effect unchanged. Each known mode
            // shows exactly one gauge image, and buff and debuff also show their own effect.
            switch (mode) {
                case "normal":
                    normalGaugeImage.SetActive(true);
                    BuffGaugeImage.SetActive(false);
                    DebuffGaugeImage.SetActive(false);
                    BuffGaugeEffect.SetActive(false);
                    DebuffGaugeEffect.SetActive(false);
                    break;
                case "buff":
                    normalGaugeImage.SetActive(false);
                    BuffGaugeImage.SetActive(true);
                    DebuffGaugeImage.SetActive(false);
                    BuffGaugeEffect.SetActive(true);
                    DebuffGaugeEffect.SetActive(false);
                    break;
                case "debuff":
                    normalGaugeImage.SetActive(false);
                    BuffGaugeImage.SetActive(false);
                    DebuffGaugeImage.SetActive(true);
                    BuffGaugeEffect.SetActive(false);
                    DebuffGaugeEffect.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// 充填数更新
        /// </summary>
        /// <param name="enforcingRestore">強制的に反映する場合にtrue</param>
        private void updateGaugeContainer(bool enforcingRestore = false) {
            // While backgroundContainer is inactive, the gauge is hidden whenever the manager
            // holds fire info and shown otherwise. While the background is active, visibility is
            // left as is.
            if(!NullSafeUtil.IsActive(backgroundContainer)) {
                setVisible(gaugeContainer, !(manager.FireInfo != null));
            }
            // Diamonds are refreshed even when the animator is missing; only the state update
            // below needs the animator.
            blinkDiamonds();
            if(gaugeAnimator == null) {
                return;
            }
            restoreGaugeContainer(enforcingRestore);
        }

        /// <summary>
        /// ボタンを復帰
        /// </summary>
        /// <param name="enforcingRestore">強制的に復帰させる場合にtrue</param>
        private void restoreGaugeContainer(bool enforcingRestore) {
            // A forced restore chooses the state from the gauge value alone. Below 100 it restarts
            // charging, and at 100 or more it replays OPEN, whatever state was showing.
            if(enforcingRestore) {
                SetState(manager.Gauge < 100.0f ? STATE_CHARGING : STATE_OPEN);
            } else {
                // Otherwise only two moves happen. CHARGING with a gauge of 100 or more goes to
                // OPEN with its sound, and any other state with a gauge below 100 drops back to
                // CHARGING. A gauge of 40 in STATE_READY returns to charging, while a full gauge
                // in READY or CHOOSE stays put.
                if(IsState(STATE_CHARGING) && 100.0f <= manager.Gauge) {
                    SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_PowerGueageWrapper"));
                    SetState(STATE_OPEN);
                }
                if(!IsState(STATE_CHARGING) && manager.Gauge < 100.0f) {
                    SetState(STATE_CHARGING);
                }
            }
        }

        /// <summary>
        /// ボタン状態を更新
        /// </summary>
        private void updateButtons() {
        }

        /// <summary>
        /// 武心ゲージ状態を更新
        /// </summary>
        private void updateSamkinGauge() {
            if(gaugeMask == null) {
                return;
            }
            // The target width is a share of the full width: gauge 50 with a full width of 300
            // gives 150. The height is kept.
            float enforced =  manager.Gauge / 100.0f * defaultGaugeSize.x; 
            Vector2 before = gaugeMask.sizeDelta;
            Vector2 after = new Vector2(enforced, before.y);
            // iTween moves from the current size to the target over 0.5 seconds and calls
            // stepSamkinGauge by name on each step, so that method's name must not change.
            iTween.ValueTo(base.gameObject, new Hashtable {
                    { "from", before },
                    { "to", after },
                    { "time", 0.5f },
                    { "onupdate", "stepSamkinGauge" },
            });
        }

        /// <summary>
        /// 武心ゲージの大きさをセットします。
        /// </summary>
        /// <param name="size">大きさ</param>
        private void stepSamkinGauge(Vector2 size) {
            // Callback for the tween above; it writes each interpolated size straight to the mask.
            gaugeMask.sizeDelta = size;
        }

        /// <summary>
        /// 状態の有効性を示します
        /// </summary>
        /// <param name="state">状態</param>
        /// <returns>状態が有効ならtrue</returns>
        public bool IsState(string state) {
            // Checks the current state on animator layer 0 by name. An empty name or a missing
            // animator always reads as not being in that state.
            if(string.IsNullOrEmpty(state) || gaugeAnimator == null) {
                return false;
            }
            return gaugeAnimator.GetCurrentAnimatorStateInfo(0).IsName(state);
        }

        /// <summary>
        /// 状態を有効化
        /// </summary>
        /// <param name="state">状態</param>
        public void SetState(string state) {
            // Plays the named state on the gauge animator. An empty name or a missing animator
            // does nothing.
            if(string.IsNullOrEmpty(state) || gaugeAnimator == null) {
                return;
            }
            gaugeAnimator.Play(state);
        }

        /// <summary>
        /// メンバーゲージが変化した
        /// ゲージの充填状況が変化した
        /// </summary>
        /// <param name="member">ゲージが変更されたメンバー</param>
        public void NotifyModifiedMemberGauge(SoldierAction member) {
            // Any member's gauge change refreshes the diamonds and the gauge state; the member
            // argument is not used for this.
            updateGaugeContainer(false);
        }
        #endregion
        #region マネージャのイベント
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onInitialize(SamkinAttackManager manager) {
            // Card icons are loaded only on the first battle initialization; later initializations
            // keep the icons already set.
            if(UsoloDataStore.Instance.InitializeBattleCount > 1) {
                return;
            }
            loadCardIcons();
        }

        /// <summary>
        /// リセット
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onReset(SamkinAttackManager manager) {
            reset();
        }

        /// <summary>
        /// 充填
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onCharge(SamkinAttackManager manager) {
            // A charge refreshes visibility, diamonds and state, then tweens the gauge width to
            // the new value.
            updateGaugeContainer(false);
            updateButtons();
            updateSamkinGauge();
        }

        /// <summary>
        /// 共撃選択開始 参加ボタンクリック
        /// </summary>
        private void onClick_JoinButton() {
            // The panel opens only from STATE_READY. Input outside the panel is blocked, both card
            // auras light up and the waiting bubble hides before STATE_CHOOSE plays.
            if(IsState(STATE_READY)) {
                preventClick();
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackReadyShowGeneralsAnim"));
                NullSafeUtil.SetActive(cardAuraA, true);
                NullSafeUtil.SetActive(cardAuraB, true);
                NullSafeUtil.SetActive(joinInReady, false);
                SetState(STATE_CHOOSE);
            }
        }

        /// <summary>
        /// 共撃選択終了 キャンセルボタンクリック
        /// </summary>
        private void onClick_JoinCancelButton() {
            // While the card detail popup is open, cancel is ignored, so the panel cannot close
            // underneath the popup.
            if(uAttackPopUpManager != null && uAttackPopUpManager.gameObject.activeSelf) {
                return;
            }
            if(IsState(STATE_CHOOSE)) {
                restoreClick();
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SamkinAttackReadyShowGeneralsAnimClose"));
                NullSafeUtil.SetActive(cardAuraA, false);
                NullSafeUtil.SetActive(cardAuraB, false);
                // The waiting bubble comes back unless this client started the attack, the same
                // rule raiseYourSword uses.
                NullSafeUtil.SetActive(joinInReady, !isMeInitiator());
                SetState(STATE_DISMISS);
            }
        }

        /// <summary>
        /// カード攻撃短押しA
        /// </summary>
        private void onClick_CardButtonA() {
            // A short press joins at once with slot 0, but only while this member can act and the
            // panel is in STATE_CHOOSE.
            if(!getControllable() || !IsState(STATE_CHOOSE)) {
                return;
            }
            rideAllBrave(0);
        }

        /// <summary>
        /// カード攻撃長押しA
        /// </summary>
        private void onPress_CardButtonA() {
            if(!getControllable() || !IsState(STATE_CHOOSE)) {
                return;
            }
            // A long press asks the controller for card 0's details and opens the popup with the
            // button's current sprite. Confirming in the popup joins with slot 0 through
            // rideAllBrave.
            controller.SendAsynchronusUAttackInfo(0, delegate(UAttackDataInfo info) {
                Image image = NullSafeUtil.GetComponent<Image>(cardButtonA, true);
                if(image != null) {
                    uAttackPopUpManager.SetupData(info, image.sprite, delegate () {
                        rideAllBrave(0);
                    });
                }
            });
        }

        /// <summary>
        /// カード攻撃短押しB
        /// </summary>
        private void onClick_CardButtonB() {
            if(!getControllable() || !IsState(STATE_CHOOSE)) {
                return;
            }
            // Same as card A, with slot 1.
            rideAllBrave(1);
        }

        /// <summary>
        /// カード攻撃長押しB
        /// </summary>
        private void onPress_CardButtonB() {
            if(!getControllable() || !IsState(STATE_CHOOSE)) {
                return;
            }
            // Same as the long press on card A, with slot 1 and button B's sprite.
            controller.SendAsynchronusUAttackInfo(1, delegate(UAttackDataInfo info) {
                Image image = NullSafeUtil.GetComponent<Image>(cardButtonB, true);
                if(image != null) {
                    uAttackPopUpManager.SetupData(info, image.sprite, delegate () {
                        rideAllBrave(1);
                    });
                }
            });
        }
        #endregion
        #region 演出
        /// <summary>
        /// 何らかの演出が進んでいるか
        /// </summary>
        /// <returns>演出中ならtrue</returns>
        private bool isAppearsToActive() {
            // Any one of these containers being active counts as a running performance;
            // IsAttackOngoing exposes the result.
            if(NullSafeUtil.IsActive(joinInContainer)) {
                return true;
            }
            if(NullSafeUtil.IsActive(joinInBackground)) {
                return true;
            }
            if(NullSafeUtil.IsActive(transitContainer)) {
                return true;
            }
            if(NullSafeUtil.IsActive(backgroundContainer)) {
                return true;
            }
            if(NullSafeUtil.IsActive(unisonAttackSplashContainer)) {
                return true;
            }
            if(NullSafeUtil.IsActive(cardAwakingContainer)) {
                return true;
            }
            if(NullSafeUtil.IsActive(unisonAttackContainer)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// ユーザーごとの共撃演出用オブジェクト
        /// </summary>
        /// <param name="member">ユーザー</param>
        /// <returns>演出用オブジェクト</returns>
        private GameObject solveJoinCutinObject(MemberInfo member) {
            // Returns null when the member, the player model, the active uuid list or this
            // client's member is missing.
            if(member == null || string.IsNullOrEmpty(member.uuid)) {
                return null;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return null;
            }
            if(members.active_member_uuids == null || members.active_member_uuids.Length == 0) {
                return null;
            }
            MemberInfo me = members.me;
            if(me == null) {
                return null;
            }
            // このクライアントユーザーなら3番
            if(member.uuid.Equals(me.uuid)) {
                return joinedMember3;
            }
            // Other members are ranked by their order in full_players, with this client skipped.
            // For the order [X, me, Y], Y gets rank 1 because X was counted and me was not.
            bool occured = false;
            int index = 0;
            foreach(MemberInfo inf in members.full_players.Values) {
                if(member.uuid.Equals(inf.uuid)) {
                    occured = true;
                    break;
                }
                if(!inf.uuid.Equals(me.uuid)) {
                    index++;
                }
            }
            if(!occured) {
                return null;
            }
            GameObject go = null;
            // Rank 0 goes to slot 2, rank 1 to slot 4, rank 2 to slot 1 and rank 3 to slot 5. A
            // rank of 4 or more returns null, so that member shows no cut-in.
            switch(index) {
                case 0:
                    go = joinedMember2;
                    break;
                case 1:
                    go = joinedMember4;
                    break;
                case 2:
                    go = joinedMember1;
                    break;
                case 3:
                    go = joinedMember5;
                    break;
            }
            return go;
        }

        /// <summary>
        /// 武心カードマスターIDから属性を求める
        /// </summary>
        /// <param name="cardMstId">カードマスターID</param>
        /// <returns>属性値（該当無しの場合0）</returns>
        private int solveAttributeByCardMstId(string cardMstId) {
            // The id arrives as a string and is parsed. Unparsable text or no match returns 0,
            // which callers treat as no attribute.
            if(string.IsNullOrEmpty(cardMstId)) {
                return 0;
            }
            int id = 0;
            if(!int.TryParse(cardMstId, out id)) {
                return 0;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return 0;
            }
            // Searches the cards of every player, not only active ones, and returns the attribute
            // of the first matching card.
            foreach(MemberInfo member in members.GetFullPlayersArray()) {
                if(member.uattack_cards == null || member.uattack_cards.Length == 0) {
                    continue;
                }
                foreach(UattackCardInfo info in member.uattack_cards) {
                    if(info.card_mst_id == id) {
                        return info.attribute;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 武心カードマスターIDから性別を求める
        /// </summary>
        /// <param name="cardMstId">カードマスターID</param>
        /// <returns>性別（該当無しの場合0）</returns>
        private int solveGenderByCardMstId(string cardMstId) {
            // Same lookup as solveAttributeByCardMstId, but returns the card's sex. It returns 0
            // when nothing matches, and GetGenderAttributeIcon turns 0 into the transparent
            // sprite.
            if(string.IsNullOrEmpty(cardMstId)) {
                return 0;
            }
            int id = 0;
            if(!int.TryParse(cardMstId, out id)) {
                return 0;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return 0;
            }
            foreach(MemberInfo member in members.GetFullPlayersArray()) {
                if(member.uattack_cards == null || member.uattack_cards.Length == 0) {
                    continue;
                }
                foreach(UattackCardInfo info in member.uattack_cards) {
                    if(info.card_mst_id == id) {
                        return info.sex;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// ユーザーのアバターアイコンをセットする
        /// </summary>
        /// <param name="member">ユーザー</param>
        /// <param name="cutin">演出用オブジェクト</param>
        private void setAvatarToJoinCutin(JoinedMemberInfo member, GameObject cutin) {
            if(member == null || string.IsNullOrEmpty(member.uuid) || cutin == null) {
                return;
            }
            // Two images are found by child-index paths inside the cut-in. If either one is
            // missing, nothing is changed.
            Image templateImage = NullSafeUtil.GetComponent<Image>(HierarchyUtil.GetIndexPointedObject(cutin, new int[] { 2, 0, 1 }), true);
            Image iconImage = NullSafeUtil.GetComponent<Image>(HierarchyUtil.GetIndexPointedObject(cutin, new int[] { 2, 0, 2 }), true);
            if(templateImage == null || iconImage == null) {
                return;
            }
            // Both images are cleared to transparent first, so a member whose scene object lacks
            // FrameOrder shows no avatar left from an earlier cut-in.
            templateImage.sprite = createSprite(null);
            iconImage.sprite = createSprite(null);
            Transform parent = NullSafeUtil.GetComponent<Transform>(HierarchyUtil.GetIndexPointedObject(cutin, new int[] { 1 }), true);
            if(parent == null) {
                return;
            }
            // All attribute frames under child 1 are hidden, then the child at attribute-1 is
            // shown. Attribute 3 shows the third child, and attribute 0 (card not found) shows
            // none.
            for(int i = 0; i < parent.childCount; i++) {
                parent.GetChild(i).gameObject.SetActive(false);
            }
            int attribute = solveAttributeByCardMstId(member.attack_card);
            if(attribute != 0) {
                parent.GetChild(attribute - 1).gameObject.SetActive(true);
            }
            // The avatar sprites come from the FrameOrder at child path 0,0,0 of the member's
            // scene object, entries 9 and 10 of its Sol array.
            GameObject ally = HierarchyUtil.GetIndexPointedObject(GameObject.Find(member.uuid), new int[] { 0, 0, 0 });
            FrameOrder order = NullSafeUtil.GetComponent<FrameOrder>(ally, true);
            if(ally == null || order == null) {
                return;
            }
            templateImage.sprite = order.Sol[9];
            iconImage.sprite = order.Sol[10];
        }

        /// <summary>
        /// ユーザーごとの共撃演出を表示
        /// </summary>
        /// <param name="member">ユーザー</param>
        /// <param name="rampUpTime">演出の進行段階（起算0）</param>
        /// <returns>コルーチン</returns>
        private IEnumerator popJoinCutinObject(JoinedMemberInfo member, float rampUpTime) {
            // Shows one member's cut-in. It finds the slot, loads the card's spirit art, fills the
            // avatar, waits rampUpTime, shows the cut-in with sounds, and one second later checks
            // whether enough members have joined.
            GameObject cutin = solveJoinCutinObject(member);
            if(cutin == null) {
                yield break;
            }
            string url = GlobalDefine.CreateConnectionUrl(String.Format("img/gvg/cutin/{0}_kakusei.png", member.attack_card));
            // Waits for the download. The image at child path 0,0,0 gets the sprite when the
            // callback runs.
            yield return StartCoroutine(texturesForSpirit.LoadTextureAsync(url, delegate(Texture2D texture) {
                Image image = NullSafeUtil.GetComponent<Image>(HierarchyUtil.GetIndexPointedObject(cutin, new int[3]), true);
                if(image != null) {
                    image.sprite = createSprite(texture);
                }
            }, null));
            setAvatarToJoinCutin(member, cutin);
            // rampUpTime is the member's index from raiseYourVoice, so the member at index 2
            // appears about two seconds after the first, plus load time.
            yield return new WaitForSeconds(rampUpTime);
            // Each wait is followed by this check. If the manager no longer reports an attack in
            // progress, the whole view is rolled back through abort.
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackStartGeneralCutinAnim"));
            int attribute = solveAttributeByCardMstId(member.attack_card);
            if(attribute != 0) {
                // The attribute is padded to three digits for the sound key, so attribute 2 plays
                // the key ending in _002.
                SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_CS_SamkinAttackStartAvatarAirAnim_" + attribute.ToString("D3")));
            }
            NullSafeUtil.SetActive(cutin, true);
            yield return new WaitForSeconds(1.0f);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            // Once the number of joined members reaches the number of full-powered members, the
            // fire request goes out with a one-second effect delay. singTheEpicSymphony ignores
            // repeat calls, so several cut-ins reaching this point send it only once.
            if(countFullPoweredUsers() <= countJoinedInUsers()) {
                singTheEpicSymphony(1.0f);
            }
        }

        /// <summary>
        /// 現在武心位キャラにいるキャラクター数
        /// </summary>
        /// <returns>武心キャラクター数</returns>
        private int countFullPoweredUsers() {
            // Counts every player, including this client, who has a scene object, HP above 0 and
            // power of at least 100.
            int fullPowerCount = 0;
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            // With no player data, the maximum member count is returned instead of 0, so the check
            // in popJoinCutinObject does not pass with fewer than five joined.
            if(members == null || members.full_players.Values.Count == 0) {
                return NUM_MAX_SAMKIN_ATTACK_MEMBERS;
            }
            foreach(MemberInfo user in members.full_players.Values) {
                SoldierAction soldierAction = NullSafeUtil.GetComponent<SoldierAction>(GameObject.Find(user.uuid), true);
                if(soldierAction == null) {
                    continue;
                }
                if(user.hp <= 0) {
                    continue;
                }
                if(soldierAction.Power < 100.0) {
                    continue;
                }
                fullPowerCount++;
            }
            return fullPowerCount;
        }

        /// <summary>
        /// 武心カードを選択したキャラクター数
        /// </summary>
        /// <returns>選択したキャラクター数</returns>
        private int countJoinedInUsers() {
            // Returns the manager's joined-member count, or 0 when the manager or its list is
            // missing.
            if(manager == null || manager.JoinedMembers == null || manager.JoinedMembers.Count == 0) {
                return 0;
            }
            return manager.JoinedMembers.Count;
        }

        /// <summary>
        /// 未選択のCPU制御のユーザーのデータIDを返却します
        /// 武心ゲージ満タンのキャラクターの判定を行います
        /// </summary>
        /// <returns>データID</returns>
        private int[] findJoinReadyCpuUserIds() {
            // Collects the data ids of players who are alive, at full power and absent from
            // active_member_uuids; raiseYourSword sends them as CPU joins.
            List<int> result = new List<int>();
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null || members.full_players.Values.Count == 0) {
                return result.ToArray();
            }
            foreach(MemberInfo user in members.GetFullPlayersArray()) {
                // Players listed in active_member_uuids are skipped, so only the others are
                // gathered.
                if(Array.IndexOf(members.active_member_uuids, user.uuid) != -1) {
                    continue;
                }
                SoldierAction soldierAction = NullSafeUtil.GetComponent<SoldierAction>(GameObject.Find(user.uuid), true);
                if(soldierAction == null) {
                    continue;
                }
                if(user.hp <= 0) {
                    continue;
                }
                if(soldierAction.Power < 100.0) {
                    continue;
                }
                result.Add(user.usolo_battle_user_data_id);
            }
            return result.ToArray();
        }

        /// <summary>
        /// 共撃を引いたキャラクターが自キャラクターか
        /// </summary>
        /// <returns>自キャラクターの場合にtrue</returns>
        private bool isMeInitiator() {
            // The initiator is the first entry of the manager's JoinedMembers. The result is false
            // when that list, the player model or this client's member is missing.
            if(manager == null || manager.JoinedMembers == null || manager.JoinedMembers.Count == 0) {
                return false;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return false;
            }
            MemberInfo me = members.me;
            if(me == null) {
                return false;
            }
            JoinedMemberInfo joined = manager.JoinedMembers[0];
            if(joined == null) {
                return false;
            }
            return joined.uuid.Equals(me.uuid);
        }

        /// <summary>
        /// 武心共撃参加エリア
        /// </summary>
        private void setupJoinInContainer() {
            // Every join-in element starts hidden.
            NullSafeUtil.SetActive(joinInContainer, false);
            NullSafeUtil.SetActive(joinInBackground, false);
            NullSafeUtil.SetActive(joinedMember1, false);
            NullSafeUtil.SetActive(joinedMember2, false);
            NullSafeUtil.SetActive(joinedMember3, false);
            NullSafeUtil.SetActive(joinedMember4, false);
            NullSafeUtil.SetActive(joinedMember5, false);
            NullSafeUtil.SetActive(joinInReady, false);
            NullSafeUtil.SetActive(joinInFilled, false);
            updateJoinInContainer();
        }

        /// <summary>
        /// 参加エリア暗幕をアップデートする
        /// </summary>
        private void updateJoinInContainer() {
        }

        /// <summary>
        /// 武心共撃参加エリアを終了処理
        /// </summary>
        private void shutdownJoinInContainer() {
            // Hides the join-in overlay and all its slots. It is called once the transition moves
            // on to the card attacks.
            NullSafeUtil.SetActive(joinInContainer, false);
            NullSafeUtil.SetActive(joinInBackground, false);
            NullSafeUtil.SetActive(joinedMember1, false);
            NullSafeUtil.SetActive(joinedMember2, false);
            NullSafeUtil.SetActive(joinedMember3, false);
            NullSafeUtil.SetActive(joinedMember4, false);
            NullSafeUtil.SetActive(joinedMember5, false);
            NullSafeUtil.SetActive(joinInReady, false);
            NullSafeUtil.SetActive(joinInFilled, false);
        }

        /// <summary>
        /// 参加完了演出エリアを初期化
        /// </summary>
        private void setupTransitContainer() {
            // All transition parts start hidden.
            NullSafeUtil.SetActive(transitContainer, false);
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
            updateTransitContainer();
        }

        /// <summary>
        /// 参加完了演出エリアを更新
        /// </summary>
        private void updateTransitContainer() {
        }

        /// <summary>
        /// 参加完了演出エリアの終了処理
        /// </summary>
        private void shutdownTransitContainer() {
            // Hides every transition part. startCardAttackAsync runs it through Invoke by name, so
            // the method name must not change.
            NullSafeUtil.SetActive(transitContainer, false);
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
        }

        /// <summary>
        /// 武心共撃参加希望
        /// </summary>
        private void raiseYourVoice() {
            // Runs only while the join-in overlay is up, which raiseYourSword sets on start; a
            // join notice that arrives earlier is ignored.
            if(!NullSafeUtil.IsActive(joinInContainer)) {
                return;
            }
            JoinedMemberInfo[] membersInfo = manager.JoinInfo.members;
            if(membersInfo == null || membersInfo.Length == 0) {
                return;
            }
            // Every call starts a cut-in for every member in the manager's JoinInfo, each one
            // delayed by its index in seconds.
            for(var i = 0; i < membersInfo.Length; i++) {
                StartCoroutine(popJoinCutinObject(membersInfo[i], i));
            }
            // The rest decides an automatic join for this client and is skipped once a join
            // request has gone out.
            if(joinRequestSent) {
                return;
            }
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return;
            }
            MemberInfo me = members.me;
            if(me == null) {
                return;
            }
            // Stops if this client is already among the joined members or if the gauge is below
            // 100.
            int index = Array.FindIndex(membersInfo, delegate(JoinedMemberInfo info) {
                return info.usolo_battle_user_data_id == me.usolo_battle_user_data_id;
            });
            if(index != -1) {
                return;
            }
            if(manager.Gauge < 100.0f) {
                return;
            }
            CurrentMyUserInfo curUserInfo = UsoloDataStore.Instance.GetModel<CurrentMyUserInfo>();
            if(curUserInfo == null) {
                return;
            }
            // The client joins by itself only in auto mode, after hiding the gauge. Otherwise the
            // player picks a card through the panel.
            if(UsoloDataStore.Instance.AutoModeIsTurnedOn) {
                setVisible(gaugeContainer, false);
                rideAllBrave(UnityEngine.Random.Range(0, 1));
            }
        }

        /// <summary>
        /// カードを選択し、スロットを通知する
        /// </summary>
        /// <param name="slot">スロット</param>
        private void rideAllBrave(int slot) {
            // Nothing is chosen once the current wave is finished.
            if(UsoloDataStore.Instance.GetModel<CurrentWaveInfo>().is_finish_wave) {
                return;
            }
            // When the choice came from the panel, this plays the selected animation and hides the
            // auras. An automatic join skips this part and only sends.
            if(IsState(STATE_CHOOSE)) {
                SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackReadyGeneralSelectedAnim"));
                NullSafeUtil.SetActive(cardAuraA, false);
                NullSafeUtil.SetActive(cardAuraB, false);
                SetState(STATE_CHOSEN);
            }
            hideLeftoverPopup();
            // The join request is sent at most once, and never after the fire request; reset()
            // clears joinRequestSent for the next attack.
            if(manager != null && !joinRequestSent && !fireRequestSent) {
                manager.SendJoinRequest(slot);
                joinRequestSent = true;
            }
        }

        /// <summary>
        /// 武心共撃参加エリアを表示し、CPUの参加を通知する
        /// </summary>
        private void raiseYourSword() {
            // If the overlay is already up, nothing is repeated. Otherwise every slot is hidden,
            // the waiting bubble shows only when this client is in STATE_READY and did not start
            // the attack, CPU joins are sent and skill buttons are blocked.
            if(NullSafeUtil.IsActive(joinInContainer)) {
                return;
            }
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackStartBackgroundAnim"));
            NullSafeUtil.SetActive(joinInContainer, true);
            NullSafeUtil.SetActive(joinInBackground, true);
            NullSafeUtil.SetActive(joinedMember1, false);
            NullSafeUtil.SetActive(joinedMember2, false);
            NullSafeUtil.SetActive(joinedMember3, false);
            NullSafeUtil.SetActive(joinedMember4, false);
            NullSafeUtil.SetActive(joinedMember5, false);
            NullSafeUtil.SetActive(joinInReady, IsState(STATE_READY) && !isMeInitiator());
            NullSafeUtil.SetActive(joinInFilled, false);
            NullSafeUtil.SetActive(transitContainer, false);
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
            if(manager != null) {
                // CPU joins are requested as soon as the overlay opens, using the players gathered
                // by findJoinReadyCpuUserIds.
                manager.SendCpuJoinRequest(findJoinReadyCpuUserIds());
            }
            disableSkillCommandButton();
        }

        /// <summary>
        /// 背景を終了処理
        /// </summary>
        /// <returns>コルーチン</returns>
        private IEnumerator backGroundHide() {
            // Plays the fade-out on the animator of the background's first child, then hides the
            // container and refreshes the gauge, which can show again now that the background is
            // off.
            if(backgroundContainer == null) {
                yield break;
            }
            Animator animation = NullSafeUtil.GetComponent<Animator>(HierarchyUtil.GetIndexPointedObject(backgroundContainer, 0), true);
            if(animation == null) {
                yield break;
            }
            animation.Play("SamkinAttackBackgroundAnimFadeOut");
            // Waiting one frame lets the animator enter the fade-out state, so the length read
            // next is that clip's length rather than the previous state's.
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(animation.GetCurrentAnimatorStateInfo(0).length);
            backgroundContainer.SetActive(false);
            updateGaugeContainer(false);
        }

        /// <summary>
        /// カード発動開始演出サブコルーチン
        /// 参照配列順に呼び出されます
        /// </summary>
        /// <param name="wait">カードアタックの演出の開始の制限秒</param>
        /// <returns>コルーチン</returns>
        private IEnumerator startCardAttackDescriptionAsync(float wait) {
            // Shows the description panel after wait seconds, unless the attack was stopped in the
            // meantime.
            yield return new WaitForSeconds(wait);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            NullSafeUtil.SetActive(cardAwakingDescriptionContainer, true);
        }

        /// <summary>
        /// カード発動開始演出サブコルーチン
        /// </summary>
        /// <param name="wait">カードアタックの演出の開始の制限秒</param>
        /// <returns>コルーチン</returns>
        private IEnumerator startCardAttackCutinAsync(float wait) {
            // Shows the card cut-in with its sound after wait seconds. If the attack stopped in
            // between, everything is rolled back instead.
            yield return new WaitForSeconds(wait);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_SamkinAttackGeneralAttackCutinEffect"));
            NullSafeUtil.SetActive(cardAwakingContainer, true);
        }

        /// <summary>
        /// カード発動開始演出コルーチン
        /// 参照配列順に呼び出されます
        /// </summary>
        private void startCardAttackCutin() {
            // Both coroutines start together and run side by side; with the constants, the
            // description shows at 0 s and the cut-in at 1 s. startCardAttackAsync passes this
            // method as CardAttackStarter.
            StartCoroutine(startCardAttackDescriptionAsync(TIME_WAIT_CARD_ATTACK_DESCRIPTION));
            StartCoroutine(startCardAttackCutinAsync(TIME_WAIT_CARD_ATTACK_CUTIN));
        }

        /// <summary>
        /// 背景・下地を初期化
        /// </summary>
        private void setupBackgroundContainer() {
            // The background starts hidden.
            NullSafeUtil.SetActive(backgroundContainer, false);
            updateBackgroundContainer();
        }

        /// <summary>
        /// 背景・下地を更新
        /// </summary>
        private void updateBackgroundContainer() {
        }
        #endregion
        #region 表示状態の管理
        /// <summary>
        /// 共撃演出を中断する
        /// </summary>
        private void abort() {
            // Rolls the whole view back. It resets the manager, poses, positions, auras, member
            // visibility and popups, and rebuilds enemy params through stripInvincibleArmor. It
            // then hides every container, restores the gauge with a forced state, drops the spirit
            // and cut-in textures, restores the music, and unblocks input and skill buttons.
            manager.Reset();
            poseToIdle();
            restoreMemberPosition();
            detachAuraFromMembers();
            showAllMembers();
            hideLeftoverAura();
            hideLeftoverPopup();
            stripInvincibleArmor();
            NullSafeUtil.SetActive(joinInContainer, false);
            NullSafeUtil.SetActive(joinInBackground, false);
            NullSafeUtil.SetActive(joinedMember1, false);
            NullSafeUtil.SetActive(joinedMember2, false);
            NullSafeUtil.SetActive(joinedMember3, false);
            NullSafeUtil.SetActive(joinedMember4, false);
            NullSafeUtil.SetActive(joinedMember5, false);
            NullSafeUtil.SetActive(joinInReady, false);
            NullSafeUtil.SetActive(joinInFilled, false);
            NullSafeUtil.SetActive(transitContainer, false);
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
            NullSafeUtil.SetActive(backgroundContainer, false);
            NullSafeUtil.SetActive(unisonAttackSplashContainer, false);
            NullSafeUtil.SetActive(cardAwakingContainer, false);
            NullSafeUtil.SetActive(cardAwakingDescriptionContainer, false);
            NullSafeUtil.SetActive(unisonAttackContainer, false);
            updateButtons();
            updateSamkinGauge();
            updateJoinInContainer();
            updateBackgroundContainer();
            // Forced, so the gauge state is chosen from the gauge value even if the animator was
            // left in CHOOSE or CHOSEN.
            updateGaugeContainer(true);
            // Spirit and cut-in textures are released; card icon textures stay, since they are
            // loaded only once per battle.
            texturesForSpirit.Clear();
            texturesForCutin.Clear();
            view.UpdateBGM(null, true);
            restoreClick();
            view.ReleaseBlockAllSkillBtn();
            view.DeleteActiveMembersEffectList();
        }

        /// <summary>
        /// 武心共撃に関する主な状態をリセットする
        /// </summary>
        private void reset() {
            // Clears the per-attack flags so the next attack can send join and fire requests
            // again.
            isControllable = true;
            joinRequestSent = false;
            // MinValue as the fire time makes the elapsed time in startCardAttackAsync very large,
            // so no extra wait happens when a fire arrives without this client having sent its own
            // request.
            fireRequestSentTime = DateTime.MinValue;
            fireRequestSentTimeDelay = 0.0f;
            fireRequestSent = false;
            cardAttackInAct = false;
            updateGaugeContainer(false);
        }

        /// <summary>
        /// ゲームメンバーたちを非表示
        /// </summary>
        private void hideAllMembers() {
            // Hides every player's scene object by moving it off screen. It stops early when the
            // active uuid list is missing, even though it walks all players.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null || members.active_member_uuids == null) {
                return;
            }
            foreach(MemberInfo member in members.GetFullPlayersArray()) {
                GameObject prefab = GameObject.Find(member.uuid);
                if(prefab != null) {
                    setVisible(prefab, false);
                }
            }
        }

        /// <summary>
        /// ゲームメンバーたちを表示
        /// </summary>
        private void showAllMembers() {
            // Brings each player back through setVisible, then lets the view highlight all
            // members.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null || members.active_member_uuids == null) {
                return;
            }
            foreach(MemberInfo member in members.GetFullPlayersArray()) {
                GameObject prefab = GameObject.Find(member.uuid);
                if(prefab != null) {
                    setVisible(prefab, true);
                }
            }
            view.HighlightAllMembers();
        }

        /// <summary>
        /// カード発動に参加するメンバーのみを表示
        /// </summary>
        private void showJoinedInMembers() {
            // After hideAllMembers, only the members who used a card in this fire are moved back
            // on screen, found by the uuid in each card attack.
            if(manager.FireInfo == null) {
                return;
            }
            if(manager.FireInfo.card_attacks == null) {
                return;
            }
            if(manager.FireInfo.card_attacks.Length <= 0) {
                return;
            }
            foreach(SamkinCardAttackFactInfo card in manager.FireInfo.card_attacks) {
                GameObject go = GameObject.Find(card.use_skill.uuid);
                if(go != null) {
                    setVisible(go, true);
                }
            }
        }

        /// <summary>
        /// キャラクターを共撃アニメーションのポジションにする。
        /// </summary>
        private void poseToUnisonAttack() {
            // Plays the fire pose on the SoldierAction at child path i+1,0 under the object named
            // Left, once per child index. Slots without a SoldierAction are skipped.
            Transform layer = NullSafeUtil.GetComponent<Transform>(NullSafeUtil.Find("Left"), true);
            if(layer == null) {
                return;
            }
            for(int i = 0; i < layer.childCount; i++) {
                SoldierAction instance = NullSafeUtil.GetComponent<SoldierAction>(NullSafeUtil.GetIndexPointedObject(layer.gameObject, new int[] { i + 1, 0 }), true);
                if(instance == null) {
                    continue;
                }
                instance.ActionAnimator.Play("SC_job_SamkinAttackFired");
            }
        }

        /// <summary>
        /// キャラクターをアイドルアニメーションのポジションにする。
        /// </summary>
        private void poseToIdle() {
            // Returns each member found this way to idle, or to the knockout pose when its HP is 0
            // or less.
            Transform layer = NullSafeUtil.GetComponent<Transform>(NullSafeUtil.Find("Left"), true);
            if(layer == null) {
                return;
            }
            for(int i = 0; i < layer.childCount; i++) {
                SoldierAction instance = NullSafeUtil.GetComponent<SoldierAction>(NullSafeUtil.GetIndexPointedObject(layer.gameObject, new int[] { i + 1, 0 }), true);
                if(instance == null) {
                    continue;
                }
                if(instance.Hp > 0.0) {
                    instance.ActionAnimator.Play("idle");
                } else {
                    instance.ActionAnimator.Play("SC_job_Knockout");
                }
            }
        }

        /// <summary>
        /// キャラクター達から発動開始演出の淡い輝きを除外する
        /// </summary>
        private void detachAuraFromMembers() {
            // Removes the aura from every player's SoldierAction, including players who took no
            // part.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return;
            }
            Dictionary<double, MemberInfo> query = members.full_players;
            if(query == null) {
                return;
            }
            foreach(KeyValuePair<double, MemberInfo> user in query) {
                SoldierAction instance = NullSafeUtil.GetComponent<SoldierAction>(GameObject.Find(user.Value.uuid), true);
                if(instance == null) {
                    continue;
                }
                instance.DeleteAura();
            }
        }

        /// <summary>
        /// キャラクターを見た目のデフォルト位置位置に戻す
        /// いおらないキャラクターも整列しています
        /// </summary>
        private void restoreMemberPosition() {
            // Moves every player's SoldierAction back to its default position, which undoes the
            // unison alignment.
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(members == null) {
                return;
            }
            Dictionary<double, MemberInfo> query = members.full_players;
            if(query == null) {
                return;
            }
            foreach(KeyValuePair<double, MemberInfo> user in query) {
                SoldierAction instance = NullSafeUtil.GetComponent<SoldierAction>(GameObject.Find(user.Value.uuid), true);
                if(instance == null) {
                    continue;
                }
                instance.MoveToDefaultPosition();
            }
        }

        /// <summary>
        /// カット演出に使用したキャラ枠を隠す
        /// </summary>
        private void hideLeftoverAura() {
            // Turns off the two card-button auras that onClick_JoinButton turned on.
            NullSafeUtil.SetActive(cardAuraA, false);
            NullSafeUtil.SetActive(cardAuraB, false);
        }

        /// <summary>
        /// バグ修正用の緊急処理
        /// ポップアップが残りやすいので、取り除く
        /// </summary>
        private void hideLeftoverPopup() {
            // Hides the skill and card popups by fixed scene paths, so renaming those objects
            // stops this from reaching them.
            NullSafeUtil.SetActive(NullSafeUtil.Find("Main Camera/UIManager/UICanvas/PopUpCanvas/SkillPopUp"), false);
            NullSafeUtil.SetActive(NullSafeUtil.Find("Main Camera/UIManager/UICanvas/PopUpCanvas/USkillCardPopUp"), false);
        }

        /// <summary>
        /// 共撃演出のために作成した無敵モードを解除します
        /// </summary>
        private void stripInvincibleArmor() {
            // Gives each enemy under the Right container a new EnemyInfo built from its current
            // one. It runs on abort and before the final enemy data is applied.
            Transform right = NullSafeUtil.GetComponent<Transform>(HierarchyUtil.FindByPath("Main Camera/GameManager/Canvas/Contents/Right"), true);
            if(right == null || right.childCount == 0) {
                return;
            }
            for(int i = 0; i < right.childCount; ++i) {
                EnemyActionPlayer enemypc = right.GetChild(i).gameObject.GetComponent<EnemyActionPlayer>();
                if(enemypc != null) {
                    enemypc.EnemyParam = new EnemyInfo(enemypc.EnemyParam);
                }
            }
        }
        #endregion
        #region コルーチン
        /// <summary>
        /// 武心共撃演出
        /// </summary>
        /// <param name="onCompleted">演出終了後のコールバック</param>
        /// <returns>コルーチン</returns>
        private IEnumerator startBushinKyougekiAsync(Action onCompleted) {
            // Without fire info nothing can be shown, so the view aborts. When the fire has no
            // unison attack, the callback runs right away.
            if(fireInfo == null) {
                abort();
                yield break;
            }
            if(fireInfo.samkin_attack == null || fireInfo.samkin_attack.Length == 0) {
                onCompleted();
                yield break;
            }
            Text unisonAttackName = NullSafeUtil.GetComponent<Text>(unisonAttackText, true);
            unisonAttackName.text = fireInfo.samkin_attack[0].name;
            // Builds the prefab name from the effect level in upper case and the attribute's
            // suffix from uAttackAttributeMap; level "s" with attribute 4 gives
            // SamkinAttackEffect_S_001_002. An attribute outside 1 to 6 is not in the map, and the
            // indexer throws.
            string playAnimation = string.Format("SamkinAttackEffect_{0}_{1}", fireInfo.samkin_attack[0].effect_level.ToUpper(), uAttackAttributeMap[fireInfo.samkin_attack[0].attribute].ToString());
            GameObject attackEffectPrefab = AssetLoader.Instance.GetAsset("singlecampaign_samkin_attack_effect", playAnimation, true);
            if(attackEffectPrefab == null) {
                Debug.LogError("武心共撃Error: 不正なPrefab名（" + playAnimation + "）が再生されました");
                abort();
                yield break;
            }
            // Each instance gets a fresh SamkinAttackEffectControl that records whether damage has
            // played, so the two callbacks below can tell which one ran.
            GameObject attackEffectObject = GameObject.Instantiate(attackEffectPrefab);
            attackEffectObject.AddComponent<SamkinAttackEffectControl>();
            // At the end of the animation, onCompleted runs only if the damage event never fired,
            // so it runs once either way. The effect object is then destroyed and the container
            // hidden.
            attackEffectObject.AddComponent<SequenceObjectControlUtil>().ActionWhenAnimationEnd(delegate(GameObject obj) {
                SamkinAttackEffectControl control = obj.GetComponent<SamkinAttackEffectControl>();
                if(control == null) {
                    Debug.LogError("program error: not found 'SamkinAttackEffectControl' Class.");
                    return;
                }
                if(!control.IsDamageEffectPlayed) {
                    onCompleted();
                }
                Destroy(obj);
                NullSafeUtil.SetActive(unisonAttackContainer, false);
            });
            SamkinAttackEffect effectComponent = attackEffectObject.GetComponent<SamkinAttackEffect>();
            if(effectComponent != null) {
                // When the effect reaches its damage point, it marks the control and completes at
                // once, so the damage plays while the effect finishes.
                effectComponent.OnDamage += new Action<GameObject>(delegate (GameObject targetObject) {
                    SamkinAttackEffectControl control = targetObject.GetComponent<SamkinAttackEffectControl>();
                    if(control == null) {
                        Debug.LogError("program error: not found 'SamkinAttackEffectControl' Class.");
                        return;
                    }
                    control.IsDamageEffectPlayed = true;
                    onCompleted();
                });
            }
            // The sound key is the prefab name with SE_CS_ in front.
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_CS_" + playAnimation));
            unisonAttackContainer.SetActive(true);
            attackEffectObject.transform.SetParent(unisonAttackContainer.transform, false);
            attackEffectObject.transform.localPosition = Vector3.zero;
            attackEffectObject.SetActive(true);
            // Members take the fire pose after the effect has been parented and activated.
            poseToUnisonAttack();
        }

        /// <summary>
        /// 武心共撃開始演出サブコルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
        private IEnumerator enterBushinKyougekiAsync() {
            // Runs the splash: stop the music, show the splash for 1.6 s, start the attack music,
            // wait 0.4 s and hide the splash, with an abort check after each wait.
            if(unisonAttackSplashContainer == null) {
                abort();
                yield break;
            }
            view.StopBGM();
            NullSafeUtil.SetActive(unisonAttackSplashContainer, true);
            yield return new WaitForSeconds(1.6f);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            view.UpdateBGM(SoundMapper.Solve("BGM_SC_SAMKIN_ATTACK"), false);
            yield return new WaitForSeconds(0.4f);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            NullSafeUtil.SetActive(unisonAttackSplashContainer, false);
        }

        /// <summary>
        /// 武心共撃のダメージをエネミーに反映します
        /// </summary>
        /// <param name="onComplete">反映後のコールバック</param>
        private void dealBushinKyougekiDamage(Action onComplete) {
            // Does nothing without fire info or a callback. With no unison attack, no unison
            // targets or no enemy objects, the callback runs at once so completion still goes
            // ahead.
            if(fireInfo == null || onComplete == null) {
                return;
            }
            if(fireInfo.samkin_attack == null || fireInfo.samkin_attack.Length == 0) {
                onComplete();
                return;
            }
            if(fireInfo.samkin_attack[0].enemies == null || fireInfo.samkin_attack[0].enemies.Length == 0) {
                onComplete();
                return;
            }
            Transform right = NullSafeUtil.GetComponent<Transform>(HierarchyUtil.FindByPath("Main Camera/GameManager/Canvas/Contents/Right"), true);
            if(right == null || right.childCount == 0) {
                onComplete();
                return;
            }
            // For each enemy object, the final state comes from fireInfo.enemies and the damage
            // from the unison attack's list, both matched by usolo_battle_enemy_data_id. Enemies
            // missing from either list are skipped.
            List<EnemyActionPlayer> restoring = new List<EnemyActionPlayer>();
            for(int i = 0; i < right.childCount; i++) {
                EnemyActionPlayer script = right.GetChild(i).gameObject.GetComponent<EnemyActionPlayer>();
                if(script == null) {
                    continue;
                }
                EnemyInfo enemyFact = null;
                for(int j = 0; j < fireInfo.enemies.Length; j++) {
                    if(fireInfo.enemies[j].usolo_battle_enemy_data_id == script.EnemyParam.usolo_battle_enemy_data_id) {
                        enemyFact = fireInfo.enemies[j];
                        break;
                    }
                }
                if(enemyFact == null) {
                    continue;
                }
                // An enemy whose final HP is 0 or less loses its info UI before the damage plays.
                if(enemyFact.hp <= 0) {
                    script.DisposeInformationUI();
                }
                EnemyInfo enemyQuery = null;
                for(int k = 0; k < fireInfo.samkin_attack[0].enemies.Length; k++) {
                    if(fireInfo.samkin_attack[0].enemies[k].usolo_battle_enemy_data_id == script.EnemyParam.usolo_battle_enemy_data_id) {
                        enemyQuery = fireInfo.samkin_attack[0].enemies[k];
                        break;
                    }
                }
                if(enemyQuery == null) {
                    continue;
                }
                // Shows the damage, merges the final state into the enemy's params, then replaces
                // the params with a new EnemyInfo built from the merged values.
                script.DamageNum.text = enemyQuery.damage.ToString();
                script.EnemyParam.Merge(enemyFact);
                script.EnemyParam = new EnemyInfo(script.EnemyParam);
                restoring.Add(script);
            }
            // If no enemy matched, completion runs right away instead of waiting for a damage
            // animation.
            if(restoring.Count == 0) {
                onComplete();
                return;
            }
            SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_SC_UATTACK_DAMAGE_001"));
            foreach(EnemyActionPlayer actioner in restoring) {
                // Every animated enemy gets the same callback, and IsFinal is true only for the
                // last one in the list.
                actioner.IsFinal = (actioner == restoring[restoring.Count - 1]);
                actioner.PlayDamage(onComplete, actioner.EnemyParam, actioner.EnemyParam.attribute);
                actioner.HPUpdate();
            }
        }

        /// <summary>
        /// メンバーに通常時効果を適用します
        /// </summary>
        /// <param name="members">対象メンバー</param>
        /// <param name="effects">適用効果</param>
        /// <param name="activeMembers">条件取得対象となるメンバー</param>
        /// <returns>適用後のメンバー</returns>
        private MemberInfo[] applyCardAttackEffectToMembers(MemberInfo[] members, EffectInfo[] effects, ActiveMembersInfo activeMembers) {
            // Missing or empty input returns a new empty array rather than null.
            if(members == null || members.Length == 0 || effects == null || effects.Length == 0 || activeMembers == null) {
                return new MemberInfo[] { };
            }
            for(int i = 0; i < effects.Length; i++) {
                EffectInfo effect = effects[i];
                if(effect.members == null || effect.members.Length == 0) {
                    continue;
                }
                for(int j = 0; j < effect.members.Length; j++) {
                    // Each effect entry is matched to the passed array by user data id and to the
                    // live model's member. Both get the new HP.
                    int targetIndex = Array.FindIndex<MemberInfo>(members, delegate(MemberInfo info) {
                        return info.usolo_battle_user_data_id == effect.members[j].usolo_battle_user_data_id;
                    });
                    if(targetIndex == -1) {
                        continue;
                    }
                    MemberInfo target = activeMembers.GetMemberInfoById(effect.members[j].usolo_battle_user_data_id);
                    if(target == null) {
                        continue;
                    }
                    // HP drops by the damage and stops at 0, so 120 with damage 150 becomes 0 and
                    // 120 with damage 50 becomes 70. The live model changes too, so later effects
                    // start from the reduced HP.
                    members[targetIndex].hp = target.hp = (int)Mathf.Max(target.hp - effect.members[j].damage, 0.0f);
                }
            }
            // The same array that came in is returned, so every caller passing it shares its
            // updated values.
            return members;
        }

        /// <summary>
        /// エネミーに通常時効果を適用します
        /// </summary>
        /// <param name="enemies">対象エネミー</param>
        /// <param name="effects">適用効果</param>
        /// <param name="activeEnemies">条件取得対象となるエネミー</param>
        /// <returns>適用後のエネミー</returns>
        private SamkinCardAttackEnemyInfo[] applyCardAttackEffectToEnemies(SamkinCardAttackEnemyInfo[] enemies, EffectInfo[] effects, ActiveEnemiesInfo activeEnemies) {
            // Works like the member version but for enemies: both the SamkinCardAttackEnemyInfo
            // entry and the ActiveEnemiesInfo entry get max(hp - damage, 0).
            if(enemies == null || enemies.Length == 0 || effects == null || effects.Length == 0 || activeEnemies == null) {
                return new SamkinCardAttackEnemyInfo[] { };
            }
            for(int i = 0; i < effects.Length; i++) {
                EffectInfo effect = effects[i];
                if(effect.enemies == null || effect.enemies.Length == 0) {
                    continue;
                }
                for(int j = 0; j < effect.enemies.Length; j++) {
                    int targetIndex = Array.FindIndex<EnemyInfo>(enemies, delegate(EnemyInfo info) {
                        return info.usolo_battle_enemy_data_id == effect.enemies[j].usolo_battle_enemy_data_id;
                    });
                    if(targetIndex == -1) {
                        continue;
                    }
                    EnemyInfo target = activeEnemies.GetEnemyInfoById(effect.enemies[j].usolo_battle_enemy_data_id);
                    if(target == null) {
                        continue;
                    }
                    enemies[targetIndex].hp = target.hp = (int)Mathf.Max(target.hp - effect.enemies[j].damage, 0.0f);
                }
            }
            return enemies;
        }

        /// <summary>
        /// カード発動コルーチン
        /// </summary>
        /// <returns>コルーチン</returns>
        private IEnumerator startCardAttackAsync() {
            // Waits out the fire delay, plays the transition, runs each card attack in turn, then
            // either plays the unison attack or completes the manager when there is none.
            if(manager.FireInfo == null || manager.FireInfo.card_attacks == null || manager.FireInfo.card_attacks.Length == 0) {
                abort();
                yield break;
            }
            // Waits until 4 seconds plus the delay chosen in singTheEpicSymphony have passed since
            // the fire request. With delay 1.0 and 2.5 s elapsed it waits 2.5 s more; with 6 s
            // elapsed it does not wait.
            float elapsed = (float)DateTime.Now.Subtract(fireRequestSentTime).TotalMilliseconds / 1000.0f;
            if(elapsed < 4.0f + fireRequestSentTimeDelay) {
                yield return new WaitForSeconds(4.0f + fireRequestSentTimeDelay - elapsed);
                if(!manager.IsAttackOngoing) {
                    abort();
                    yield break;
                }
            }
            disableSkillCommandButton();
            SoundManager.Instance.PlayPriorSE(SoundMapper.Solve("SE_SC_SamkinAttackTransitWrapper"));
            setVisible(gaugeContainer, false);
            NullSafeUtil.SetActive(transitContainer, true);
            NullSafeUtil.SetActive(joinCompletedEnter, true);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
            // Each transition part stays up for the particle duration of its first child, and a
            // part without particles moves on at once.
            yield return new WaitForSeconds(getParticleDuration(NullSafeUtil.GetIndexPointedObject(joinCompletedEnter, 0)));
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, true);
            NullSafeUtil.SetActive(joinCompletedLeave, false);
            // During the transit part, the join overlay closes, the background shows, and all
            // members are hidden except those who used a card.
            shutdownJoinInContainer();
            NullSafeUtil.SetActive(backgroundContainer, true);
            hideAllMembers();
            showJoinedInMembers();
            yield return new WaitForSeconds(getParticleDuration(NullSafeUtil.GetIndexPointedObject(joinCompletedTransit, 0)));
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            NullSafeUtil.SetActive(joinCompletedEnter, false);
            NullSafeUtil.SetActive(joinCompletedTransit, false);
            NullSafeUtil.SetActive(joinCompletedLeave, true);
            // The leave part hides itself after its particle duration through Invoke by name,
            // while the coroutine carries on without waiting.
            Invoke("shutdownTransitContainer", getParticleDuration(NullSafeUtil.GetIndexPointedObject(joinCompletedLeave, 0)));
            // The fire info is stored here for later use by onCompleted, dealBushinKyougekiDamage
            // and the unison effect.
            fireInfo = manager.FireInfo;
            cardAttackInAct = true;
            List<BushinKyogekiMemberAlignInfo> alignInfos = new List<BushinKyogekiMemberAlignInfo>();
            ActiveMembersInfo members = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            SamkinCardAttackFactInfo[] cardAttacks = fireInfo.card_attacks;
            // Builds one align entry per card attack from the member's own card list. A member
            // missing from the model, or a card id not in that list, is logged and skipped; if
            // several cards share the id, the last one found is used.
            for(int i = 0; i < cardAttacks.Length; i++) {
                SamkinCardAttackFactInfo info = cardAttacks[i];
                if(members == null) {
                    continue;
                }
                MemberInfo member = members.GetMemberInfoById(info.use_skill.usolo_battle_user_data_id);
                if(member == null) {
                    Debug.LogError("ActiveではないUserが全力開放しようとしています: " + info.use_skill.usolo_battle_user_data_id);
                    continue;
                }
                UattackCardInfo card = null;
                UattackCardInfo[] force = member.uattack_cards;
                for(int j = 0; j < force.Length; j++) {
                    UattackCardInfo element = force[j];
                    if(element.usolo_battle_uattack_card_data_id == info.use_skill.usolo_battle_uattack_card_data_id) {
                        card = element;
                    }
                }
                if(card == null) {
                    Debug.LogError("InitializeFactで返却されていないカードを使われています user(" + member.usolo_battle_user_data_id + ") cardDataId(" + info.use_skill.usolo_battle_uattack_card_data_id);
                    continue;
                }
                alignInfos.Add(new BushinKyogekiMemberAlignInfo(member, card));
            }
            // A missing player or enemy model ends the sequence through abort.
            if(members == null) {
                abort();
                yield break;
            }
            ActiveEnemiesInfo enemies = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if(enemies == null) {
                abort();
                yield break;
            }
            Dictionary<string, BushinKyogekiMemberAlignInfo> query = new Dictionary<string, BushinKyogekiMemberAlignInfo>();
            // Keyed by uuid, so a member with more than one card attack keeps the first entry.
            foreach(BushinKyogekiMemberAlignInfo info in alignInfos) {
                if(!query.ContainsKey(info.user.uuid)) {
                    query.Add(info.user.uuid, info);
                }
            }
            // Builds new MemberInfo and SamkinCardAttackEnemyInfo objects from each player and
            // active enemy. The apply methods write HP into these arrays as well as into the
            // models.
            MemberInfo[] sourcesMember = new List<MemberInfo>(members.full_players.Values).ToArray();
            MemberInfo[] activeMembers = Array.ConvertAll(sourcesMember, delegate(MemberInfo x) {
                return new MemberInfo(x);
            });
            EnemyInfo[] sourcesEnemy = new List<EnemyInfo>(enemies.active_enemies.Values).ToArray();
            SamkinCardAttackEnemyInfo[] activeEnemies = Array.ConvertAll(sourcesEnemy, delegate(EnemyInfo x) {
                return new SamkinCardAttackEnemyInfo(x);
            });
            SamkinCardAttackFactInfo[] cardAttackFacts = fireInfo.card_attacks;
            for(int i = 0; i < cardAttackFacts.Length; i++) {
                // enough is true when this fire has no unison attack; in that case the last card
                // attack's enemies are flagged IsLastCardAttack.
                bool enough = fireInfo.samkin_attack == null || fireInfo.samkin_attack.Length == 0;
                // last is a reference comparison with the final card attack. It is declared inside
                // the loop, so the completion callback below sees the value for its own card
                // attack.
                bool last = cardAttackFacts[i] == fireInfo.card_attacks[fireInfo.card_attacks.Length - 1];
                SamkinCardAttackFactInfo cardattack = cardAttackFacts[i];
                cardattack.members = applyCardAttackEffectToMembers(activeMembers, cardattack.effects, members);
                cardattack.enemies = applyCardAttackEffectToEnemies(activeEnemies, cardattack.effects, enemies);
                if(enough && last) {
                    for(int j = 0; j < cardattack.enemies.Length; j++) {
                        (cardattack.enemies[j] as SamkinCardAttackEnemyInfo).IsLastCardAttack = true;
                    }
                }
                // Card art and texts are set only for card attacks whose user got a valid align
                // entry. The others still run AttackApply.
                if(query.ContainsKey(cardattack.use_skill.uuid)) {
                    BushinKyogekiMemberAlignInfo cardmember = query[cardattack.use_skill.uuid];
                    controller.UsoloViewManager.ApplyZenryokuKaihouMemberAura(cardmember);
                    string cardMstId = cardmember.card.card_mst_id.ToString();
                    string xxxlUrl = GlobalDefine.CreateConnectionUrl(string.Format("img/card/xxxl/{0}.jpg", cardMstId));
                    // The coroutine pauses until the large card image has loaded.
                    yield return StartCoroutine(texturesForCutin.LoadTextureAsync(xxxlUrl, delegate(Texture2D texture) {
                        Image cardImage = cardAwakingImage.GetComponent<Image>();
                        if(cardImage != null) {
                            cardImage.sprite = createSprite(texture);
                        }
                    }, null));
                    if(!manager.IsAttackOngoing) {
                        abort();
                        yield break;
                    }

                    // カード演出アイコン
                    Image icon = NullSafeUtil.GetComponent<Image>(cardAwakingIcon, true);
                    if(icon != null) {
                        icon.sprite = GetGenderAttributeIcon(solveGenderByCardMstId(cardmember.card.card_mst_id.ToString()), solveAttributeByCardMstId(cardmember.card.card_mst_id.ToString()));
                    }
                    // カード演出効果説明文章
                    Text effect = NullSafeUtil.GetComponent<Text>(cardAwakingEffectText, true);
                    if(effect != null || string.IsNullOrEmpty(cardmember.card.description)) {
                        effect.text = cardmember.card.description;
                    } else {
                        effect.text = string.Empty;
                    }
                    // カード演出カード名前文章
                    Text nameplate = NullSafeUtil.GetComponent<Text>(cardAwakingNameText, true);
                    if(nameplate != null || string.IsNullOrEmpty(cardmember.card.name)) {
                        nameplate.text = cardmember.card.name;
                    } else {
                        nameplate.text = string.Empty;
                    }
                }
                // Hands the attack to the view with the attack animation, a 2-second duration and
                // startCardAttackCutin as starter. The completion callback hides the cut-in panels
                // and, for the last card, clears cardAttackInAct.
                controller.UsoloViewManager.AttackApply(string.Empty, cardattack, new SamkinAttackContext
                {
                    CardAttackAnimation = "SC_job_SamkinAttack",
			        CardAttackDuration = 2.0f,
                    CardAttackStarter = new Action(startCardAttackCutin),
                    CardAttackOnComplete = delegate ()
                    {
                        NullSafeUtil.SetActive(cardAwakingContainer, false);
                        NullSafeUtil.SetActive(cardAwakingDescriptionContainer, false);
                        if(last) {
                            cardAttackInAct = false;
                        }
                    }
                });
                // Waits a fixed 2 seconds per card attack, matching the duration passed above,
                // before member status is refreshed and the next card starts.
                yield return new WaitForSeconds(2.0f);
                if(!manager.IsAttackOngoing) {
                    abort();
                    yield break;
                }
                controller.UsoloViewManager.UpdateMemberStatus();
            }
            view.HighlightAllMembers();
            // With no unison attack, the manager is completed right after the cards.
            if(fireInfo.samkin_attack == null || fireInfo.samkin_attack.Length == 0) {
                manager.Complete();
                yield break;
            }
            // Next come a 2 s pause, the splash (about 2 s),
            // TIME_WAIT_BEFORE_UNISON_ATTACK_FORMATION, member alignment,
            // TIME_WAIT_BEFORE_UNISON_ATTACK and the unison effect, each followed by an abort
            // check.
            yield return new WaitForSeconds(2.0f);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            yield return StartCoroutine(enterBushinKyougekiAsync());
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            yield return new WaitForSeconds(TIME_WAIT_BEFORE_UNISON_ATTACK_FORMATION);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            controller.UsoloViewManager.ApplyBushinKyougekiMemberAilign(alignInfos.ToArray());
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            yield return new WaitForSeconds(TIME_WAIT_BEFORE_UNISON_ATTACK);
            if(!manager.IsAttackOngoing) {
                abort();
                yield break;
            }
            // The unison effect completes the manager through this callback, either at the damage
            // point or at the end of the animation.
            yield return StartCoroutine(startBushinKyougekiAsync(delegate {
                manager.Complete();
            }));
        }

        /// <summary>
        /// カード発動開始コルーチン
        /// </summary>
        private void startCardAttack() {
            StartCoroutine(startCardAttackAsync());
        }

        /// <summary>
        /// Uアタック参加済みクライアントの共撃演出を
        /// Uアタック参加をしていないクライアントと共通化するための配置追加処理
        /// </summary>
        private void disableSkillCommandButton() {
            // Marks every skill button as waiting and blocks it without running its callback.
            // view.ReleaseBlockAllSkillBtn in abort and onCompleted releases them.
            for(int i = 0; i < view.SkillBtns.Length; i++) {
                SkillParam skillParam = view.SkillBtns[i].GetComponent<SkillParam>();
                skillParam.IsWaiting = true;
                skillParam.SelfBlockBtnOn_NoCallback();
            }
        }

        /// <summary>
        /// 共撃発動リクエストを送信し、待機演出を予約する
        /// </summary>
        /// <param name="delay">スリープ差分</param>
        private void singTheEpicSymphony(float delay = 0.0f) {
            // Sends the fire request only once until reset() clears fireRequestSent.
            if(fireRequestSent) {
                return;
            }
            hideLeftoverPopup();
            // Schedules the filled bubble after delay seconds and stores the delay, which
            // startCardAttackAsync adds to its 4-second minimum.
            Invoke("showAwaitingEffect", fireRequestSentTimeDelay = delay);
            if(manager != null) {
                manager.SendFireRequest();
                // The send time is the starting point for the minimum wait in
                // startCardAttackAsync.
                fireRequestSentTime = DateTime.Now;
                fireRequestSent = true;
            }
        }

        /// <summary>
        /// 共感演出表示を示すコルーチン
        /// </summary>
        private void showAwaitingEffect() {
            // Swaps the waiting bubble for the filled one. It is reached only through Invoke by
            // name.
            NullSafeUtil.SetActive(joinInReady, false);
            NullSafeUtil.SetActive(joinInFilled, true);
        }

        /// <summary>
        /// 武心共撃発動開始通知
        /// </summary>
        private void fireUnisonAttack() {
            startCardAttack();
        }
        #endregion
        #region 武心共撃管理クラスのイベント
        /// <summary>
        /// 武心共撃開始
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onStart(SamkinAttackManager manager) {
            // The manager's start event opens the join overlay.
            raiseYourSword();
        }

        /// <summary>
        /// 武心共撃参加者情報通知
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onJoin(SamkinAttackManager manager) {
            // The manager's join event plays the cut-ins and may trigger an automatic join.
            raiseYourVoice();
        }

        /// <summary>
        /// 武心共撃参加者揃い通知
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onRaise(SamkinAttackManager manager) {
        }

        /// <summary>
        /// 武心共撃アイコン解放可能
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onReady(SamkinAttackManager manager) {
            // The ready event sends the fire request with no effect delay, unlike the one-second
            // delay on the cut-in path.
            singTheEpicSymphony();
        }

        /// <summary>
        /// 武心共撃アイコン発動
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onFire(SamkinAttackManager manager) {
            // The fire event starts the card-attack coroutine.
            fireUnisonAttack();
        }

        /// <summary>
        /// 武心共撃アイコン中断
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onAbort(SamkinAttackManager manager) {
            // The manager's abort event rolls the whole view back.
            abort();
        }

        /// <summary>
        /// 武心共撃終了
        /// </summary>
        /// <param name="manager">マネージャー</param>
        private void onCompleted(SamkinAttackManager manager) {
            // With fire info present, enemy params are rebuilt, the models take the final enemy
            // and member data, member status refreshes, and the unison damage plays before the
            // view is put back.
            if(fireInfo == null) {
                abort();
                return;
            }
            stripInvincibleArmor();
            ActiveEnemiesInfo enemiesModel = UsoloDataStore.Instance.GetModel<ActiveEnemiesInfo>();
            if(enemiesModel != null) {
                enemiesModel.UpdateEnemiesInfo(fireInfo.enemies);
            }
            ActiveMembersInfo membersModel = UsoloDataStore.Instance.GetModel<ActiveMembersInfo>();
            if(membersModel != null) {
                membersModel.UpdateMembersInfo(fireInfo.members);
            }
            controller.UsoloViewManager.UpdateMemberStatus();
            // The cleanup runs inside the damage callback, so it waits for the damage animation
            // when there is one.
            dealBushinKyougekiDamage(delegate () {
                manager.Reset();
                StartCoroutine(backGroundHide());
                NullSafeUtil.SetActive(cardAwakingContainer, false);
                NullSafeUtil.SetActive(cardAwakingDescriptionContainer, false);
                poseToIdle();
                restoreMemberPosition();
                detachAuraFromMembers();
                showAllMembers();
                hideLeftoverAura();
                hideLeftoverPopup();
                updateGaugeContainer(true);
                texturesForSpirit.Clear();
                texturesForCutin.Clear();
                // Battle music returns only when the stage is not finished.
                if(!fireInfo.is_finish_stage) {
                    view.UpdateBGM(null, true);
                }
                // Checks for the next wave after all performance objects are put back.
                controller.UsoloViewManager.CheckNextWave();
                restoreClick();
                view.ReleaseBlockAllSkillBtn();
            });
        }
        #endregion
        #region 生成と消滅
        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake() {
            // Subscribes to every manager event first, so manager must be set in the Inspector.
            manager.OnInitialize += onInitialize;
            manager.OnReset += onReset;
            manager.OnCharge += onCharge;
            manager.OnStart += onStart;
            manager.OnJoin += onJoin;
            manager.OnRaise += onRaise;
            manager.OnReady += onReady;
            manager.OnFire += onFire;
            manager.OnAbort += onAbort;
            manager.OnCompleted += onCompleted;
            // Three texture loaders are created. Card icons are kept for the whole battle, while
            // spirit and cut-in textures are cleared after each attack.
            texturesForCardIcon = TextureLoader.Create("TextureLoader.CardIcons", 5);
            texturesForSpirit = TextureLoader.Create("TextureLoader.Spirits", 5);
            texturesForCutin = TextureLoader.Create("TextureLoader.CutinImages", 1);
            // The position backup must exist before setupGaugeContainer, whose update can hide the
            // gauge through setVisible.
            backedUpPosition = new Dictionary<GameObject, Vector3>();
            cardAuraA = null;
            cardAuraB = null;
            // reset() runs before the setup calls, so the flags are already clear when the gauge
            // state is first chosen.
            reset();
            setupGaugeContainer();
            setupButtons();
            setupSamkinGauge();
            setupJoinInContainer();
            setupTransitContainer();
            setupBackgroundContainer();
        }

        /// <summary>
        /// 開始
        /// </summary>
        private void Start() {
            // Registers as the manager's state detector in Start, which runs after every Awake.
            manager.StateDetector = this;
        }
        #endregion
    }
}
