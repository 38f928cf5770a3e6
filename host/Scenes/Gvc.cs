/*
 * Registers a builder for the Gvc scene and builders for the objects it loads as prefabs. The
 * scene builder makes each object by name and parent, adds the battle components and fills their
 * fields directly. One object often goes to several components at once: the card objects are held
 * by both GvcMain and GvcUIBtnObjects, and the popups are shared by the UI and the skill and art
 * actions. Panels made through GvcHidden start inactive and at the top level. The prefab builders
 * add components to an object passed in and need named children such as Body or
 * Job/JobPosition/Job to be there already.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The Gvc battle (the bundle scene "gvc"): allies against a boss and its parts. The objects the
        /// code finds by name, the ones its inspector fields hold, and the prefabs that carry its classes.
        /// </summary>
        static partial void RegisterGvc()
        {
            Engine.Scenes["Gvc"] = () =>
            {
                // The canvas carries six battle components; later sections fill the fields of the
                // ones kept in locals.
                var canvas = new GameObject("UI_root_Canvas");
                var ui = canvas.AddComponent<GvcUIBtnObjects>();
                canvas.AddComponent<GvcAttackActions>();
                var skill = canvas.AddComponent<GvcSkillAction>();
                var art = canvas.AddComponent<GvcArtAction>();
                var deck = canvas.AddComponent<GvcDeckChange>();
                var vanguard = canvas.AddComponent<GvcChangeVanguard>();

                var gameManager = new GameObject("GameManager");
                var main = gameManager.AddComponent<GvcMain>();
                gameManager.AddComponent<GvcBattleDataInsert>();
                gameManager.AddComponent<SetArtData>();
                gameManager.AddComponent<GvcSetSoldierData>();

                // The holder and the manager point at each other: the holder gets the GameManager
                // object, and GvcMain gets the holder's object.
                var holderObject = new GameObject("JsonDataHolder");
                var holder = holderObject.AddComponent<GvcJsonHolder>();
                holder.GameManager = gameManager;
                main.JsonDataHolder = holderObject;

                // Five ally slots sit under LeftWrapper, named from 1 while the arrays count from
                // 0, and the damage objects stay at the top level. GvcMain gets the slots one
                // field each and the damage objects as one array.
                var left = new GameObject("LeftWrapper");
                var slots = new GameObject[5];
                var damages = new GameObject[5];
                for (int i = 0; i < 5; i++)
                {
                    slots[i] = GvcChild(left, "lhs_" + (i + 1));
                    damages[i] = new GameObject("l_side_damage_" + (i + 1));
                }
                main.G_lhs_1 = slots[0];
                main.G_lhs_2 = slots[1];
                main.G_lhs_3 = slots[2];
                main.G_lhs_4 = slots[3];
                main.G_lhs_5 = slots[4];
                main.DamageObjectList = damages;
                main.LeftWrapper = left;
                main.LhsBackMyself = GvcChild(left, "lhs_back_myself");
                main.LhsBackOther = GvcChild(left, "lhs_back_other");
                main.RightWrapper = new GameObject("RightWrapper");
                main.lhsEternals = new[] { new GameObject("LhsEternal1"), new GameObject("LhsEternal2") };
                main.rhsEternals = new[] { new GameObject("RhsEternal1"), new GameObject("RhsEternal2") };

                // LeftStatus holds five ally rows and a back row, RightStatus is made with no
                // children, and no field keeps any of this tree.
                var status = new GameObject("StatusScreenWrapper");
                var leftStatus = GvcChild(status, "LeftStatus");
                for (int i = 1; i <= 5; i++) GvcChild(leftStatus, "Lhs" + i + "Status");
                GvcChild(leftStatus, "LhsBackStatus");
                GvcChild(status, "RightStatus");

                // Each card gets CardParam, a CardListener child with a Button and a CardCover
                // image kept in ui.CardCovers at the same index. The same five card objects then
                // go to both GvcMain and the UI.
                var cards = new GameObject("Cards");
                var cardList = new GameObject[5];
                ui.CardCovers = new Image[5];
                for (int i = 0; i < 5; i++)
                {
                    cardList[i] = GvcChild(cards, "Card" + (i + 1));
                    cardList[i].AddComponent<CardParam>();
                    GvcChild(cardList[i], "CardListener").AddComponent<Button>();
                    ui.CardCovers[i] = GvcUi<Image>(cardList[i], "CardCover");
                }
                main.Card1 = ui.Card1 = cardList[0];
                main.Card2 = ui.Card2 = cardList[1];
                main.Card3 = ui.Card3 = cardList[2];
                main.Card4 = ui.Card4 = cardList[3];
                main.Card5 = ui.Card5 = cardList[4];

                // The button groups are top-level objects, not children of the canvas. The front
                // and rear groups hold four buttons each, and the siege group holds two.
                ui.FrontBtns = new GameObject("FrontBtns");
                ui.FrontAttackBtn = GvcUi<Button>(ui.FrontBtns, "FrontAttackBtn");
                ui.FrontSkillBtn = GvcUi<Button>(ui.FrontBtns, "FrontSkillBtn");
                ui.FrontArtBtn = GvcUi<Button>(ui.FrontBtns, "FrontArtBtn");
                ui.FrontDeckChangeBtn = GvcUi<Button>(ui.FrontBtns, "FrontDeckChangeBtn");
                ui.RearBtns = new GameObject("RearBtns");
                ui.RearAttackBtn = GvcUi<Button>(ui.RearBtns, "RearAttackBtn");
                ui.RearSkillBtn = GvcUi<Button>(ui.RearBtns, "RearSkillBtn");
                ui.RearArtBtn = GvcUi<Button>(ui.RearBtns, "RearArtBtn");
                ui.RearDeckChangeBtn = GvcUi<Button>(ui.RearBtns, "RearDeckChangeBtn");
                ui.RearSiegeBtns = new GameObject("RearSiegeBtns");
                ui.RearAttackSiegeBtn = GvcUi<Button>(ui.RearSiegeBtns, "RearAttackSiegeBtn");
                ui.RearSiegeSkillBtn = GvcUi<Button>(ui.RearSiegeBtns, "RearSiegeSkillBtn");

                // These popups start inactive, so a child such as HPRefillBtn stays inactive in
                // the hierarchy until its parent is switched on.
                ui.ErrorPopup = GvcHidden("ErrorPopup");
                ui.MessagePopup = GvcHidden("MessagePopup");
                ui.HpRefill = GvcHidden("HpRefill");
                ui.HPRefillBtn = GvcUi<Button>(ui.HpRefill, "HPRefillBtn");
                ui.ComboFailure = GvcHidden("ComboFailure");
                ui.GreyOutObject = GvcHidden("GreyOutObject");
                ui.CList = GvcHidden("CList");
                ui.EnemyArtOn = GvcHidden("EnemyArtOn");
                ui.EnemyArtReady = GvcHidden("EnemyArtReady");
                ui.ChangeVanguardPanel = GvcHidden("ChangeVanguardPanel");
                // The vanguard panel is the same object as ui.ChangeVanguardPanel, and it gets
                // four front and four back member slots.
                vanguard.MainPanel = ui.ChangeVanguardPanel;
                vanguard.FrontPanel = GvcChild(ui.ChangeVanguardPanel, "FrontPanel");
                vanguard.BackPanel = GvcChild(ui.ChangeVanguardPanel, "BackPanel");
                vanguard.CloseBtn = GvcUi<Button>(ui.ChangeVanguardPanel, "CloseBtn");
                vanguard.ReloadBtn = GvcUi<Button>(ui.ChangeVanguardPanel, "ReloadBtn");
                // The ScrollRect on ScrollView takes ScrollContent's RectTransform as its content,
                // although the two are siblings under BackPanel.
                GvcChild(vanguard.BackPanel, "ScrollView").AddComponent<ScrollRect>().content = GvcChild(vanguard.BackPanel, "ScrollContent").AddComponent<RectTransform>();
                vanguard.VangurdList = new GameObject[4];
                vanguard.BackList = new GameObject[4];
                for (int i = 0; i < 4; i++)
                {
                    vanguard.VangurdList[i] = GvcChild(vanguard.FrontPanel, "FrontMember" + (i + 1));
                    vanguard.BackList[i] = GvcChild(vanguard.BackPanel, "BackMember" + (i + 1));
                }
                // Chained assignments make the skill popup and the art popup one object each for
                // both the UI and the action components.
                skill.SkillPopUp = ui.SkillPop = GvcHidden("SkillPopUp");
                skill.SkillPopUp.AddComponent<SkillParamHolder>();
                art.ArtPopUp = ui.ArtPop = GvcHidden("ArtPopUp");
                art.ArtPopUp.AddComponent<ArtParamHolder>();
                art.ArtListButtons = GvcHidden("ArtListButtons");
                // The art button template is a child of an inactive Templates object, so it is
                // inactive in the hierarchy; its name text carries TextShrinker.
                art.ArtBtn = GvcChild(GvcHidden("Templates"), "ArtBtn");
                art.ArtBtn.AddComponent<ArtParam>();
                GvcChild(art.ArtBtn, "ArtNameText").AddComponent<TextShrinker>();
                deck.DeckChangeWrapper = GvcHidden("DeckChangeWrapper");
                deck.SelectMenuWrapper = GvcChild(deck.DeckChangeWrapper, "SelectMenuWrapper");
                deck.ConfirmWrapper = GvcChild(deck.DeckChangeWrapper, "ConfirmWrapper");
                // Deck close and reload are kept as GameObjects, not as Buttons.
                deck.CloseBtn = GvcUi<Button>(deck.DeckChangeWrapper, "CloseBtn").gameObject;
                deck.ReloadBtn = GvcUi<Button>(deck.DeckChangeWrapper, "ReloadBtn").gameObject;

                // The chat and log managers' row prefabs are children of their own panels, each
                // carrying the row component.
                var chat = GvcHidden("ChatPanel");
                var chatManager = chat.AddComponent<GVCChatManager>();
                chatManager.selfChatPrefab = GvcChild(chat, "SelfChat").AddComponent<GVCChat>();
                chatManager.otherChatPrefab = GvcChild(chat, "OtherChat").AddComponent<GVCChat>();
                ui.ChatPanel = chat;
                var log = GvcHidden("LogPanel");
                var logManager = log.AddComponent<GvcBattleLogManager>();
                logManager.playerLogPrefab = GvcChild(log, "PlayerLog").AddComponent<GvcBattleLog>();
                logManager.enemyLogPrefab = GvcChild(log, "EnemyLog").AddComponent<GvcBattleLog>();
                ui.LogPanel = log;

                // These popups and cut-ins need only their component; no field here points at
                // them.
                GvcHidden("PenaltyPopup").AddComponent<GvcPenaltyPopup>();
                GvcHidden("NextStageCutin").AddComponent<GvcSwitchNextStage>();
                GvcHidden("PositionChangeCutin").AddComponent<GvcPositionChange>();
                new GameObject("cutin_wrapper").AddComponent<GvcCutinReceiver>();
                var angry = new GameObject("AngryMode");
                angry.AddComponent<GvcAngryModeAction>();
                GvcChild(angry, "bg_geikou");

                // Enemies are listed boss first, then Part1 and Part2, and that order numbers the
                // select buttons 1 to 3 under EnemyManager. The boss shares the manager's HP
                // gauge. Each click handler captures its own target local; capturing i would give
                // every handler the loop's final value, 3.
                var enemyManager = new GameObject("EnemyManager").AddComponent<GvcEnemyManager>();
                enemyManager.BossHpGage = new GameObject("BossHpGage").AddComponent<GvcBossHpGage>();
                var enemies = new List<GvcEnemy>();
                var boss = new GameObject("Boss").AddComponent<GvcEnemyBoss>();
                boss.BossHpGage = enemyManager.BossHpGage;
                enemies.Add(boss);
                for (int i = 1; i <= 2; i++) enemies.Add(new GameObject("Part" + i).AddComponent<GvcEnemyPart>());
                for (int i = 0; i < enemies.Count; i++)
                {
                    var enemy = enemies[i];
                    enemy.EnemyStatus = GvcChild(enemy.gameObject, "EnemyStatus").AddComponent<GvcEnemyStatus>();
                    enemy.TargetObject = GvcChild(enemy.gameObject, "Target");
                    enemy.TargetSelectButton = GvcUi<Button>(enemyManager.gameObject, "TargetSelectButton" + (i + 1));
                    var target = enemy.gameObject;
                    enemy.TargetSelectButton.onClick.AddListener(() => enemyManager.TargetSelectButtonClicked(target));
                }
                enemyManager.Enemies = enemies.ToArray();
            };

            // Both spellings of the path map to the same builder, so a lookup with either case
            // finds it.
            Engine.Prefabs["Sprites/job/JobGVC"] = JobGvc;
            Engine.Prefabs["Sprites/job/jobGVC"] = JobGvc;
            foreach (var model in new[] { "gvc_boss_001", "gvc_part_001", "gvc_part_002" })
            {
                // Each builder captures its own model name, since foreach makes a fresh variable
                // on each pass. Boss models get the boss standby and nine action states, and parts
                // get the part standby and seven. Each action state moves back to its standby,
                // which carries GvcStandbyState. The object must already have a Body child, or
                // Find returns null and the access throws.
                Engine.Prefabs[model] = go =>
                {
                    var animator = go.AddComponent<Animator>();
                    bool isBoss = model.StartsWith("gvc_boss");
                    string standby = isBoss ? "GvcBossStandby" : "GvcPartStandby";
                    animator.Behaviours[standby] = ScriptableObject.CreateInstance<GvcStandbyState>();
                    var actions = isBoss
                        ? new[] { "GvcBossAppear", "GvcBossAttack_001", "GvcBossAttack_002", "GvcBossBuff", "GvcBossDebuff", "GvcBossRecovery", "GvcBossDamage", "GvcBossSkill", "GvcBossArt" }
                        : new[] { "GvcPartAttack", "GvcPartBuff", "GvcPartDebuff", "GvcPartRecovery", "GvcPartDamage", "GvcPartAnger", "GvcPartSkill" };
                    foreach (var action in actions) animator.Transitions[action] = standby;
                    go.transform.Find("Body").gameObject.AddComponent<Canvas>();
                };
            }
        }

        /// <summary>A fighter of the Gvc battle: its action replay, effects and the job sprite's loader.</summary>
        static void JobGvc(GameObject go)
        {
            // The object must already hold the seven effect children and the Job/JobPosition/Job
            // path, found by slash-separated names. Each effect starts switched off.
            go.AddComponent<Animator>();
            go.AddComponent<GvcActionSpliter>();
            go.AddComponent<GvcAttackEffectPlayer>();
            go.AddComponent<GvcCutinPlayer>();
            foreach (var effect in new[] { "Mustang", "Hatsume1", "Hatsume2", "Hatsume3", "Hatsume4", "Alphonse", "Hawkeye" })
            {
                go.transform.Find(effect).gameObject.SetActive(false);
            }
            var job = go.transform.Find("Job/JobPosition/Job").gameObject;
            job.AddComponent<SpriteRenderer>();
            job.AddComponent<GvcSoldierLoad>();
            job.AddComponent<FrameOrder>();
        }

        /// <summary>
        /// With worldPositionStays false, the child keeps its local position, rotation and scale
        /// instead of having them changed to hold its world placement.
        /// </summary>
        static GameObject GvcChild(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        static T GvcUi<T>(GameObject parent, string name) where T : Component
        {
            return GvcChild(parent, name).AddComponent<T>();
        }

        static GameObject GvcHidden(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }
    }
}
