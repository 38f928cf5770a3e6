/*
 * Registers builders for the single-campaign scene and its prefabs, keyed by resource path. The
 * scene builder puts the whole tree under one Main Camera root. It wires GameManager first (view,
 * samkin attack views, enemy layout data), then UIManager (popups, chat, stamps, skill slots). It
 * loads Soldier, Enemy, ChatMine and ChatOther by the same keys the prefab builders are registered
 * under. Three helpers shape every node: CampaignChild parents a new object, CampaignHidden also
 * deactivates it, and CampaignSprite makes a 1×1 sprite that carries a name.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using SingleCampaign;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The asset-bundle scene `SingleCampaign`: the camera's GameManager (battle controller, views,
        /// samkin attack, enemy layout) and UIManager (main panel, popups, chat, stamps), the skill slots,
        /// and the member, enemy and boss prefabs that carry the scene's classes.
        /// </summary>
        static partial void RegisterSingleCampaign()
        {
            // The soldier prefab builds its own Job/JobPosition/Job chain instead of looking it
            // up, so the chain exists even on an empty GameObject.
            Engine.Prefabs["SingleCampaign/Soldier"] = go =>
            {
                go.AddComponent<Animator>();
                var soldier = go.AddComponent<SoldierAction>();
                go.AddComponent<SingleCampaign.SkillAction>();
                // Three nested CampaignChild calls create two objects named Job; only the
                // innermost one is kept, and it gets the sprite, frame-order and load components
                // below.
                var job = CampaignChild(CampaignChild(CampaignChild(go, "Job"), "JobPosition"), "Job");
                soldier.Job = job;
                // SoldierAction holds the power gauge's GradientColor and the lock Button;
                // ChatBalloonCommentContainer is created with no reference kept.
                soldier.PowGuegeImage = CampaignChild(go, "PowGuege").AddComponent<UiEffect.GradientColor>();
                soldier.LockBtn = CampaignChild(go, "LockBtn").AddComponent<Button>();
                CampaignChild(go, "ChatBalloonCommentContainer");
                job.AddComponent<SpriteRenderer>();
                job.AddComponent<FrameOrder>();
                job.AddComponent<PlayerLoad>();
            };
            Engine.Prefabs["SingleCampaign/Enemy"] = go =>
            {
                go.AddComponent<Animator>();
                go.AddComponent<EnemyActionPlayer>();
                go.AddComponent<EnemyImageLoader>();
                CampaignChild(go, "TargetSight");
            };
            // Matches the enemy prefab except that no EnemyImageLoader is added.
            Engine.Prefabs["BossAnim_003"] = go =>
            {
                go.AddComponent<Animator>();
                go.AddComponent<EnemyActionPlayer>();
                CampaignChild(go, "TargetSight");
            };

            // Both chat row prefabs share one builder: a Fukidashi node carries a
            // TextFrameExpander, and its Message text and Frame image are its own children.
            foreach (var chat in new[] { "SingleCampaign/ChatMine", "SingleCampaign/ChatOther" })
            {
                Engine.Prefabs[chat] = go =>
                {
                    var frame = CampaignChild(go, "Fukidashi").AddComponent<TextFrameExpander>();
                    frame.Message = CampaignChild(frame.gameObject, "Text").AddComponent<Text>();
                    // Frame is assigned the GameObject itself, and its Image is added afterwards
                    // on that same object.
                    frame.Frame = CampaignChild(frame.gameObject, "Image");
                    frame.Frame.AddComponent<Image>();
                };
            }

            Engine.Prefabs["QuestStartAnim"] = go =>
            {
                var countdown = go.AddComponent<Animator>();
                countdown.Play("QuestStartAnim");
                // Six event names for the QuestStartAnim state, in this order: five TickDown
                // entries, then TickFinish_Fire as the last one.
                countdown.Events["QuestStartAnim"] = new[] { "TickDown", "TickDown", "TickDown", "TickDown", "TickDown", "TickFinish_Fire" };
                go.AddComponent<QuestStartAnim>();
            };
            // All five icon keys share one builder.
            foreach (var pack in new[] { "attack_buff_icon", "attack_debuff_icon", "defence_buff_icon", "defence_debuff_icon", "zenryoku_kaihou_icon" })
            {
                Engine.Prefabs[pack] = go =>
                {
                    // Frames are named from the GameObject, not the key; an object named
                    // attack_buff_icon gets sprites attack_buff_icon_1, _2 and _3 in that order.
                    go.AddComponent<Gemini.ImagePack>().Images = new[] { CampaignSprite(go.name + "_1"), CampaignSprite(go.name + "_2"), CampaignSprite(go.name + "_3") };
                };
            }
            Engine.Prefabs["SamkinAttackEffect_S_001"] = go =>
            {
                go.AddComponent<Animator>();
                go.AddComponent<SamkinAttackEffect>();
            };
            Engine.Prefabs["info_panel"] = go =>
            {
                // InfoPanel.ZenryokuKaihouIcon gets exactly two images, Zenryoku_1 at index 0 and
                // Zenryoku_2 at index 1.
                go.AddComponent<InfoPanel>().ZenryokuKaihouIcon = new Image[] { CampaignChild(go, "Zenryoku_1").AddComponent<Image>(), CampaignChild(go, "Zenryoku_2").AddComponent<Image>() };
            };

            Engine.Scenes["SingleCampaign"] = () =>
            {
                var camera = new GameObject("Main Camera");
                // The MainCamera tag is what Camera.main looks up.
                camera.AddComponent<Camera>().tag = "MainCamera";

                // One GameManager object carries BehaviourController, ViewManager,
                // SamkinAttackManager and SamkinAttackViewManager together.
                var gameManager = CampaignChild(camera, "GameManager");
                gameManager.AddComponent<BehaviourController>();
                var view = gameManager.AddComponent<ViewManager>();
                gameManager.AddComponent<SamkinAttackManager>();
                var samkin = gameManager.AddComponent<SamkinAttackViewManager>();
                // The seven samkin containers start inactive. Only gaugeContainer stays active,
                // and the join and card buttons live under it.
                samkin.joinInContainer = CampaignHidden(gameManager, "joinInContainer");
                samkin.joinInBackground = CampaignHidden(gameManager, "joinInBackground");
                samkin.transitContainer = CampaignHidden(gameManager, "transitContainer");
                samkin.backgroundContainer = CampaignHidden(gameManager, "backgroundContainer");
                samkin.unisonAttackSplashContainer = CampaignHidden(gameManager, "unisonAttackSplashContainer");
                samkin.cardAwakingContainer = CampaignHidden(gameManager, "cardAwakingContainer");
                samkin.unisonAttackContainer = CampaignHidden(gameManager, "unisonAttackContainer");
                samkin.gaugeContainer = CampaignChild(gameManager, "gaugeContainer");
                var gaugeAnimator = samkin.gaugeContainer.AddComponent<Animator>();
                // Both OPEN and DISMISS are given STATE_READY as their entry in the gauge
                // animator's Transitions.
                gaugeAnimator.Transitions[SamkinAttackViewManager.STATE_OPEN] = SamkinAttackViewManager.STATE_READY;
                gaugeAnimator.Transitions[SamkinAttackViewManager.STATE_DISMISS] = SamkinAttackViewManager.STATE_READY;
                samkin.joinButton = CampaignChild(samkin.gaugeContainer, "joinButton");
                samkin.joinButton.AddComponent<Button>();
                samkin.cardButtonA = CampaignChild(samkin.gaugeContainer, "cardButtonA");
                samkin.cardButtonA.AddComponent<Image>();
                samkin.cardButtonA.AddComponent<Button>();
                samkin.cardButtonB = CampaignChild(samkin.gaugeContainer, "cardButtonB");
                samkin.cardButtonB.AddComponent<Image>();
                samkin.cardButtonB.AddComponent<Button>();
                // cardAwakingImage sits under the hidden cardAwakingContainer, so it is inactive
                // in the hierarchy until that container is activated.
                samkin.cardAwakingImage = CampaignChild(samkin.cardAwakingContainer, "cardAwakingImage");
                samkin.cardAwakingImage.AddComponent<Image>();
                view.SABlockPopUp = CampaignHidden(gameManager, "SABlockPopUp");
                view.QuestClearBG = CampaignHidden(gameManager, "QuestClearBG");
                view.BlindScreen = CampaignHidden(gameManager, "BlindScreen");
                // EnemyPattern gets the generated layout string through TestJson; see
                // CampaignEnemyLayouts for its shape.
                gameManager.AddComponent<EnemyPattern>().TestJson = CampaignEnemyLayouts();
                var contents = CampaignChild(CampaignChild(gameManager, "Canvas"), "Contents");
                contents.AddComponent<Animator>();
                var left = CampaignChild(contents, "Left");
                // Five slots, Lhs_1 to Lhs_5, are created under Left with no reference kept,
                // whereas Right is stored on the view.
                for (int i = 1; i <= 5; i++) CampaignChild(left, "Lhs_" + i);
                view.Right = CampaignChild(contents, "Right");
                Engine.Written(view.Right);
                view.OverlayContent = CampaignChild(camera, "OverlayContent");
                Engine.Written(view.OverlayContent);
                // These keys match the Soldier and Enemy prefab builders registered at the top.
                view.SoldierObject = Resources.Load<GameObject>("SingleCampaign/Soldier");
                view.EnemyObject = Resources.Load<GameObject>("SingleCampaign/Enemy");
                // Three attribute icons and three type icons, each a 1×1 sprite that carries only
                // its name.
                view.AttributeIcons = new[] { CampaignSprite("attribute_1"), CampaignSprite("attribute_2"), CampaignSprite("attribute_3") };
                view.IncludedSceneSprites = new[] { CampaignSprite("type_icon_1"), CampaignSprite("type_icon_1_2"), CampaignSprite("type_icon_1_3") };

                var uiManager = CampaignChild(camera, "UIManager");
                uiManager.AddComponent<MainUI>();
                uiManager.AddComponent<GetImageFromWeb>();
                var uiCanvas = CampaignChild(uiManager, "UICanvas");
                var popUps = CampaignChild(uiCanvas, "PopUpCanvas");
                // Kept in a variable because every skill slot built later references this same
                // popup.
                var skillPopUp = CampaignChild(popUps, "SkillPopUp");
                skillPopUp.AddComponent<SkillPopUpManager>();
                CampaignChild(popUps, "USkillCardPopUp").AddComponent<UAttackPopUpManager>();
                // The stamp, chat log and auto-message nodes each keep a hidden wrapper. Their
                // Scroll children sit inside it, so they also start inactive.
                var stamps = CampaignChild(uiCanvas, "StampCanvas").AddComponent<StampManager>();
                stamps.Wrapper = CampaignHidden(stamps.gameObject, "Wrapper");
                CampaignChild(uiCanvas, "ChatView").AddComponent<ChatViewManager>();
                var chatLog = CampaignChild(uiCanvas, "ChatLog").AddComponent<ChatLogManager>();
                // These keys match the two chat row builders registered in the loop above.
                chatLog.ChatMine = Resources.Load<GameObject>("SingleCampaign/ChatMine");
                chatLog.ChatOther = Resources.Load<GameObject>("SingleCampaign/ChatOther");
                chatLog.LogsWrapper = CampaignHidden(chatLog.gameObject, "LogsWrapper");
                chatLog.Scroll = CampaignChild(chatLog.LogsWrapper, "Scroll");
                var autoMessage = CampaignChild(uiCanvas, "AutoMessage").AddComponent<AutoMessageManager>();
                autoMessage.Wrapper = CampaignHidden(autoMessage.gameObject, "Wrapper");
                autoMessage.Scroll = CampaignChild(autoMessage.Wrapper, "Scroll");
                view.ContinuePopup = CampaignHidden(popUps, "ContinuePopup");
                // The popup starts hidden. Its ContinueViewManager is handed that same GameObject,
                // which the view also holds.
                view.ContinuePopup.AddComponent<ContinueViewManager>().ContinuePopup = view.ContinuePopup;
                CampaignChild(popUps, "ResignPopup").AddComponent<ResignViewManager>();
                var disconnect = CampaignChild(popUps, "DisconnectPopup").AddComponent<DisconnectPopupManager>();
                disconnect.DisconnectPopupObject = CampaignHidden(disconnect.gameObject, "DisconnectPopupObject");
                var suspend = CampaignChild(popUps, "SuspendPopup").AddComponent<SuspendPopupManager>();
                suspend.SuspendPopup = CampaignHidden(suspend.gameObject, "SuspendPopupObject");
                var error = CampaignChild(popUps, "ErrorPopup").AddComponent<ErrorPopupManager>();
                error.PopupObject = CampaignHidden(error.gameObject, "PopupObject");
                // InfoPanel starts hidden and is activated only by the MemberInfoButton listener
                // below.
                var infoPanel = CampaignHidden(popUps, "InfoPanel");
                infoPanel.AddComponent<InfoPanelManager>();
                CampaignChild(uiCanvas, "MemberInfoButton").AddComponent<Button>().onClick.AddListener(() => infoPanel.SetActive(true));
                var skills = CampaignChild(uiCanvas, "Skills");
                // The array length and the loop bound both come from SKILL_SLOT_NUM. Names count
                // from 1 and indices from 0, so Skill_3 lands in SkillBtns[2].
                view.SkillBtns = new GameObject[MainUI.SKILL_SLOT_NUM];
                for (int i = 1; i <= MainUI.SKILL_SLOT_NUM; i++)
                {
                    var slot = CampaignChild(skills, "Skill_" + i);
                    view.SkillBtns[i - 1] = slot;
                    // Each slot's animator records idle as the transition target of Timer.
                    slot.AddComponent<Animator>().Transitions["Timer"] = "idle";
                    var skill = slot.AddComponent<SkillParam>();
                    // Every SkillParam shares the single SkillPopUp object created earlier.
                    skill.SkillPopUp = skillPopUp;
                    skill.Btn = CampaignChild(slot, "Skill_" + i + "_Btn");
                }
                // The tips label is a sibling TipsLabel under UICanvas, not a child of
                // loading_tips_text.
                CampaignChild(uiCanvas, "loading_tips_text").AddComponent<LoadingTipsText>().LabelText = CampaignChild(uiCanvas, "TipsLabel").AddComponent<Text>();
            };
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the new object's local position, rotation
        /// and scale instead of recomputing them to hold its world placement.
        /// </summary>
        static GameObject CampaignChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Deactivated before it is returned, so any children added later are inactive in the
        /// hierarchy too.
        /// </summary>
        static GameObject CampaignHidden(GameObject parent, string name)
        {
            var child = CampaignChild(parent, name);
            child.SetActive(false);
            return child;
        }

        static Sprite CampaignSprite(string name)
        {
            // The rectangle covers the whole 1×1 texture, and the zero pivot sits at the
            // bottom-left corner.
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Builds a JSON array holding one object with keys pt1 to pt8, each holding the same four
        /// entries.
        /// </summary>
        static string CampaignEnemyLayouts()
        {
            var json = new StringBuilder("[{");
            for (int pt = 1; pt <= 8; pt++)
            {
                // A comma goes only before pt2 onward, so there is no trailing comma after pt8.
                if (pt > 1) json.Append(",");
                json.Append("\"pt" + pt + "\":[");
                for (int i = 0; i < 4; i++)
                {
                    if (i > 0) json.Append(",");
                    // Entry i has rext_x = 100 + 120·i and rect_y = 40·i, and only entry 0 is a
                    // boss. For i = 3 this gives rext_x 460, rect_y 120, is_boss false.
                    json.Append("{\"rext_x\":" + (100 + 120 * i) + ",\"rect_y\":" + (40 * i) + ",\"is_boss\":" + (i == 0 ? "true" : "false") + "}");
                }
                json.Append("]");
            }
            // Closes the single object and the outer array, so the result starts
            // [{"pt1":[{"rext_x":100,"rect_y":0,"is_boss":true},...
            return json.Append("}]").ToString();
        }
    }
}
