/*
 * Registers the SOLO scene builder and three prefab builders. The scene is several root objects
 * rather than one tree. JsonDataHolder and GameManager reference each other, the left slots stand
 * alone while the right ones sit under Right, and UIManager carries the button receiver with the
 * card, log and button nodes. The cards and the win boxes are single objects shared between
 * SoloMain and another component, so either side sees the same state.
 */
using UnityEngine;

namespace Host
{
    public static partial class SceneTable
    {
        /// <summary>
        /// The Solo battle: the holder, the controller and the buttons' receiver, the five slots a
        /// side (the enemy's under "Right"), the cards the controller and the receiver share, the
        /// battle log with its two row templates, the front buttons and the hidden HP refill prompts,
        /// dead UI and rear buttons, the enrage, finish, timer and win-box objects; and the player,
        /// boss and follower prefabs with the classes on them.
        /// </summary>
        static partial void RegisterSolo()
        {
            Engine.Scenes["SOLO"] = () =>
            {
                var holder = new GameObject("JsonDataHolder");
                var game = new GameObject("GameManager");
                var main = game.AddComponent<SoloMain>();
                // The holder points at GameManager and SoloMain points back at the holder, so
                // either side can reach the other.
                holder.AddComponent<SoloJsonHolder>().GameManager = game;
                main.JsonDataHolder = holder;

                // The left slots are unparented root objects, unlike the right ones below.
                main.G_lhs_1 = new GameObject("lhs_1");
                main.G_lhs_2 = new GameObject("lhs_2");
                main.G_lhs_3 = new GameObject("lhs_3");
                main.G_lhs_4 = new GameObject("lhs_4");
                main.G_lhs_5 = new GameObject("lhs_5");
                // Right is kept as RightWrapper as well, so the enemy slots can be reached through
                // their parent.
                var right = new GameObject("Right");
                main.RightWrapper = right;
                main.G_rhs_1 = SoloChild(right, "rhs_1");
                main.G_rhs_2 = SoloChild(right, "rhs_2");
                main.G_rhs_3 = SoloChild(right, "rhs_3");
                main.G_rhs_4 = SoloChild(right, "rhs_4");
                main.G_rhs_5 = SoloChild(right, "rhs_5");

                var ui = new GameObject("UIManager");
                var buttons = ui.AddComponent<SoloBtnReceiver>();
                ui.AddComponent<SoloOmikujiManager>();
                ui.AddComponent<SkillParamHolder>();
                // Five cards, Card1 to Card5, each carrying a CardParam; cover i goes into
                // CardCovers[i], so Card1's cover sits at index 0.
                var cards = new GameObject[5];
                buttons.CardCovers = new UISprite[5];
                for (int i = 0; i < 5; i++)
                {
                    cards[i] = SoloChild(ui, "Card" + (i + 1));
                    cards[i].AddComponent<CardParam>();
                    buttons.CardCovers[i] = SoloChild(cards[i], "card_cover").AddComponent<UISprite>();
                }
                // A chained assignment hands the same GameObject to SoloMain and SoloBtnReceiver.
                main.Card1 = buttons.Card1 = cards[0];
                main.Card2 = buttons.Card2 = cards[1];
                main.Card3 = buttons.Card3 = cards[2];
                main.Card4 = buttons.Card4 = cards[3];
                main.Card5 = buttons.Card5 = cards[4];

                // party_log and enemy_log are hidden template rows that SoloBattleLogManager
                // holds.
                var log = SoloChild(ui, "BattleLogArea");
                var logManager = log.AddComponent<SoloBattleLogManager>();
                logManager.PartyObject = SoloChild(log, "party_log");
                logManager.PartyObject.AddComponent<SoloBattleLog>();
                logManager.PartyObject.SetActive(false);
                logManager.EnemyObject = SoloChild(log, "enemy_log");
                logManager.EnemyObject.AddComponent<SoloBattleLog>();
                logManager.EnemyObject.SetActive(false);
                // The whole area is hidden after its templates are set up, and the receiver holds
                // it.
                log.SetActive(false);
                buttons.BattleLogArea = log;
                buttons.HpRefill = SoloChild(ui, "HpRefill");
                // The refill button is wired before its HpRefill parent is hidden, so the receiver
                // keeps a reference to an inactive button.
                buttons.HPRefillBtn = SoloChild(buttons.HpRefill, "HPRefillBtn").AddComponent<UIButton>();
                buttons.HpRefill.SetActive(false);
                buttons.HpRefillDead = SoloChild(ui, "HpRefillDead");
                buttons.HpRefillDead.SetActive(false);
                buttons.DeadUIWrapper = SoloChild(ui, "DeadUIWrapper");
                buttons.DeadUIWrapper.SetActive(false);
                buttons.RearBtns = SoloChild(ui, "RearBtns");
                buttons.RearBtns.SetActive(false);
                // FrontBtns is the only button group left active at start; RearBtns and the refill
                // prompts start hidden.
                buttons.FrontBtns = SoloChild(ui, "FrontBtns");
                buttons.FrontAttackBtn = SoloChild(buttons.FrontBtns, "FrontAttackBtn").AddComponent<UIButton>();
                buttons.FrontSkillBtn = SoloChild(buttons.FrontBtns, "FrontSkillBtn").AddComponent<UIButton>();

                // These four controllers are created on their own root objects with no reference
                // kept.
                new GameObject("cutin_wrapper").AddComponent<SoloCutinReceiver>();
                new GameObject("AngryMode").AddComponent<AngryModeAction>();
                new GameObject("SoloFinish").AddComponent<AfterSoloFinished>();
                new GameObject("TimerManager").AddComponent<TimerManager>();

                var box = new GameObject("winHako");
                var doors = box.AddComponent<TobiraManager>();
                // Each box object is shared: SoloMain's regularBox and goldenBox are the same
                // objects as TobiraManager's tobira_nomal and tobira_gold.
                main.regularBox = doors.tobira_nomal = SoloChild(box, "regularBox");
                main.goldenBox = doors.tobira_gold = SoloChild(box, "goldenBox");
                // The box also carries a BGM-type sound conductor set up for the win.
                var fanfare = box.AddComponent<SoloSoundConductor>();
                fanfare.type = SoloSoundConductor.SoundType.BGM;
                fanfare.name = "solo_bgm_win";
                main.winHako = box;
                // The box and everything under it start inactive.
                box.SetActive(false);
            };
            Engine.Prefabs["Sprites/job/JobSolo"] = go =>
            {
                go.AddComponent<SoloActionSpliter>();
                go.AddComponent<SoloAttackEffectPlayer>();
                go.AddComponent<SoloCutinPlayer>();
                // Unlike the campaign soldier, this prefab must already contain
                // Job/JobPosition/Job. Find returns null otherwise, and reading .gameObject would
                // then throw.
                var job = go.transform.Find("Job/JobPosition/Job").gameObject;
                job.AddComponent<SpriteRenderer>();
                job.AddComponent<FrameOrder>();
                job.AddComponent<SoloSolderLoad>();
            };
            Engine.Prefabs["Sprites/boss/Boss"] = go =>
            {
                go.AddComponent<SoloActionSpliter>();
                go.AddComponent<ReSkinAnimation>();
                go.AddComponent<PlayNextAnimation>();
            };
            // Matches the boss prefab except that PlayNextEnemyAnimation takes the place of
            // PlayNextAnimation.
            Engine.Prefabs["Sprites/enemy/Enemy"] = go =>
            {
                go.AddComponent<SoloActionSpliter>();
                go.AddComponent<ReSkinAnimation>();
                go.AddComponent<PlayNextEnemyAnimation>();
            };
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the child's local transform values as they
        /// are.
        /// </summary>
        static GameObject SoloChild(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            return child;
        }
    }
}
