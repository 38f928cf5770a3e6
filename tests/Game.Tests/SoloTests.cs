/*
 * Drives the solo battle scene through the Player base class against a server that answers from a
 * copy of the sample data. xUnit makes a new instance per test, so each test gets its own copy
 * from the constructor. Refresh edits that copy's refresh_fact answer, and the edits build on each
 * other because each one reads the current file. Edits made before EnterSolo shape the boot, while
 * later ones reach the client through its polling. The checks read labels, active flags, animator
 * states and the request log.
 */
using System.IO;
using System.Linq;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoloTests : Player
    {
        /// <summary>
        /// Folder of this test's private copy of the sample server data, served by StartServer and
        /// edited by Refresh.
        /// </summary>
        readonly string serverData;

        public SoloTests()
        {
            serverData = SampleCopy();
        }

        static SoloMain Solo { get { return Object.FindObjectOfType<SoloMain>(); } }

        static SoloBtnReceiver Buttons { get { return Object.FindObjectOfType<SoloBtnReceiver>(); } }

        /// <summary>
        /// Throws if no object is found at the path or it has no UILabel, so a missing element
        /// fails the test there.
        /// </summary>
        static string Label(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

        /// <summary>
        /// Checks only animator layer 0.
        /// </summary>
        static bool Playing(string path, string state)
        {
            return GameObject.Find(path).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
        }

        /// <summary>What the server answers from now on to /solo/refresh_fact: the sample with one edit.
        /// It is written beside the answer and moved over it, so a poll never reads it half-written.</summary>
        void Refresh(string from, string to)
        {
            var file = Path.Combine(serverData, "solo", "refresh_fact.json");
            File.WriteAllText(file + ".new", File.ReadAllText(file).Replace(from, to));
            File.Move(file + ".new", file, true);
        }

        /// <summary>
        /// Passing false skips the wait for SoloMain and its Context, for tests where the scene is
        /// expected to leave before booting.
        /// </summary>
        void EnterSolo(bool boots = true)
        {
            StartServer(data: serverData);
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=SOLO&door_status=1");
            if (boots) Assert.True(RunUntil(() => Solo != null && Solo.Context != null, 10f));
        }

        void Click(string name)
        {
            // The object name is the assert message. The engine frame after the click lets the
            // click's handlers run before the next check.
            Assert.True(Engine.Click(name), name);
            Engine.Frame();
        }

        /// <summary>
        /// The request must be followed by " cookie" in the log, so the whole query string has to
        /// match exactly, not just its start.
        /// </summary>
        bool Requested(string request) { return RunUntil(() => Log.Contains("GET " + request + " cookie"), 5f); }

        [Fact]
        public void BootBuildsThePlayersSideTheBossAndItsFollowersBehindTheGoldenBox()
        {
            EnterSolo();
            Assert.True(Requested("/solo/get_main_view_json_params"));
            Assert.True(Requested("/js/util/enemy_rect.json"));
            // The boot poll carries no revision, unlike later polls such as revision=12.
            Assert.True(Requested("/solo/refresh_fact?battle_num=3&solo_data_id=501"));
            Assert.NotNull(GameObject.Find("lhs_1/10001").GetComponent<SoloActionSpliter>());
            Assert.NotNull(GameObject.Find("lhs_2/10002").GetComponent<SoloActionSpliter>());
            Assert.EndsWith("boss001.png", GameObject.Find("rhs_1/BossWrapper/Boss/BossPosition/Boss").GetComponent<SpriteRenderer>().sprite.name);
            Assert.EndsWith("enemy001_red.png", GameObject.Find("rhs_3/EnemyWrapper3/Enemy/EnemyPosition/EnemyRed_center/EnemyRed").GetComponent<SpriteRenderer>().sprite.name);
            Assert.Equal("Ogre Fortress 3", Label("StageName"));
            Assert.True(RunUntil(() => Label("GameManager/rhs_1_status/enemy_name") == "Ogre Lord", 1f));
            Assert.True(Solo.goldenBox.activeSelf);
            Assert.False(Solo.regularBox.activeSelf);
        }

        [Fact]
        public void AnAnswerThatIsNotJsonLeavesForTheSoloPage()
        {
            // Every opening brace in the answer becomes "<", so the boot poll gets no JSON at all
            // and the client falls back to the /solo/ page.
            Refresh("{", "<");
            EnterSolo(false);
            Assert.True(Requested("/solo/"));
            Assert.Equal("Webview", Application.loadedLevelName);
        }

        [Fact]
        public void PollingBringsTheTimerNewHelpersAndTheWinWithItsSkipButton()
        {
            EnterSolo();
            Assert.True(Requested("/solo/refresh_fact?revision=12&battle_num=3&solo_data_id=501"));
            Assert.True(RunUntil(() => Label("battle_timer") == "19:59", 3f));
            Assert.Equal("800", Label("hp_numerator"));
            // The win flag and a new helper 10003 are written into the same answer, so the poll
            // that brings the win also seats the helper at lhs_3.
            Refresh("\"is_win\": false", "\"is_win\": true");
            Refresh("\"10002\": {", "\"10003\": { \"user_data\": { \"uid\": 10003, \"name\": \"Helper Ren\", \"job_mst_id\": 104 }, "
                + "\"solo_user_data\": { \"party_sequence\": 1, \"member_rank\": 3, \"hp\": 500, \"hp_max\": 700, \"solo_sp\": 10 } }, \"10002\": {");
            Assert.True(RunUntil(() => Solo.winHako.activeSelf, 65f));
            Assert.NotNull(GameObject.Find("lhs_3/10003").GetComponent<SoloActionSpliter>());
            Assert.True(RunUntil(() => Log.Contains("/unity_files/sound/bgm/1.ogg\" loop False"), 1f));
            Assert.True(RunUntil(() => Buttons.SkipBtn.gameObject.activeSelf, 2f));
            Click("SkipBtn");
            Assert.True(Requested("/solo/?is_battle_retry=1"));
        }

        [Fact]
        public void TheQueuedActionsPlayInTurn()
        {
            EnterSolo();
            Assert.True(RunUntil(() => Playing("lhs_1/10001", "front_attack"), 3f));
            Engine.Send("10001", "EndFirstAction", null);
            Assert.True(Playing("rhs_1/BossWrapper", "boss_damaged"));
            Assert.Equal("1200", GameObject.Find("r_side_damage_1/damage_score").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(RunUntil(() => Label("message_popup/message_label") == "Ogre Lord strikes Sample Player: 300 damage", 10f));
            Assert.True(Playing("rhs_1/BossWrapper", "bossAttack"));
            Assert.True(RunUntil(() => Playing("rhs_2/EnemyWrapper2", "enemy_attack"), 10f));
            Assert.True(RunUntil(() => Playing("rhs_3/EnemyWrapper3", "enemy_death"), 10f));
            Assert.True(RunUntil(() => Playing("lhs_1/10001", "status_up"), 10f));
        }

        [Fact]
        public void TheFirstActionOfACardRefillsRefreshPlays()
        {
            // An empty card_list with the old list renamed, and delta renamed too, makes the boot
            // show CardRefill with no actions. Delta is restored before the click so the charge's
            // refresh plays the first action.
            Refresh("\"card_list\": [", "\"card_list\": [], \"old_card_list\": [");
            Refresh("\"delta\": [", "\"old_delta\": [");
            EnterSolo();
            Assert.True(RunUntil(() => Buttons.CardRefill.activeSelf, 3f));
            Refresh("\"old_delta\": [", "\"delta\": [");
            Click("CardRefill");
            Assert.True(Requested("/solo/charge_fact?battle_num=3&solo_data_id=501"));
            Assert.True(RunUntil(() => Playing("lhs_1/10001", "front_attack"), 3f));
        }

        [Fact]
        public void EnrageShowsItsBackgroundAndALossEndsOnTheSoloPage()
        {
            Refresh("\"is_incensed\": false", "\"is_incensed\": true");
            EnterSolo();
            Assert.True(RunUntil(() => Label("message_popup/message_label") == "敵将が本気になった！", 3f));
            Assert.True(GameObject.Find("AngryMode/bg_geikou").activeSelf);
            Refresh("\"is_lose\": false", "\"is_lose\": true");
            Assert.True(RunUntil(() => Playing("SoloFinish/solo_lose_anim", "solo_lose"), 65f));
            Assert.True(Requested("/solo/?is_battle_retry=1"));
        }

        [Fact]
        public void NoHpAtBootOpensTheRefillPromptInPlaceOfTheAttackButtonsUntilTheRefill()
        {
            // Only the entry at position 1 loses its HP. The refill prompt replaces the attack
            // buttons until a refresh restores 800 and the refill button is clicked.
            Refresh("\"position\": 1, \"hp\": 800", "\"position\": 1, \"hp\": 0");
            EnterSolo();
            Assert.True(RunUntil(() => Buttons.HpRefill.activeSelf, 3f));
            Assert.False(Buttons.FrontAttackBtn.gameObject.activeInHierarchy);
            Refresh("\"position\": 1, \"hp\": 0", "\"position\": 1, \"hp\": 800");
            Click("HPRefillBtn");
            Assert.True(Requested("/solo/recovery_fact?battle_num=3&solo_data_id=501"));
            Assert.True(RunUntil(() => !Buttons.HpRefill.activeSelf && Buttons.FrontAttackBtn.gameObject.activeInHierarchy, 15f));
        }

        [Fact]
        public void EveryCommandReachesTheServer()
        {
            EnterSolo();
            Click("card_core");
            Assert.Equal("Flame Strike", Label("skill_title_bar_text"));
            Click("SkillStartBtn");
            Assert.True(Requested("/solo/skill_fact?id=90001&battle_num=3&solo_data_id=501"));
            // The cutin and its end are sent directly, then three engine seconds pass before the
            // front attack button is clicked.
            Engine.Send("10001", "PlaySkillCutin", null);
            Assert.True(Playing("cutin_wrapper", "cutin_slide_1"));
            Engine.Send("cutin_wrapper", "CutinEnd", null);
            Engine.Wait(3f);
            Click("FrontAttackBtn");
            Assert.True(Requested("/solo/attack_fact?battle_num=3&solo_data_id=501"));
            Click("SpRecoverOpenBtn");
            Assert.True(RunUntil(() => Label("num_of_solo_tickets") == "2個", 3f));
            Click("SpRecoverBtn");
            Assert.True(RunUntil(() => GameObject.Find("Omikuji_Card/omikuji_img").GetComponent<SpriteRenderer>().sprite != null, 3f));
            // Emptying card_list before ReloadBtn makes the reloaded state show CardRefill.
            Refresh("\"card_list\": [", "\"card_list\": [], \"old_card_list\": [");
            Click("ReloadBtn");
            Assert.True(RunUntil(() => Buttons.CardRefill.activeSelf, 3f));
            Click("CardRefill");
            Assert.True(Requested("/solo/charge_fact?battle_num=3&solo_data_id=501"));
            Click("RetreatBtn");
            Click("RetreatConfirmBtn");
            Assert.True(Requested("/solo/surrender_fact?battle_num=3&solo_data_id=501"));
            Click("HomeBtn");
            Assert.True(Requested("/mypage"));
        }

        [Fact]
        public void EscapeGoesBackToThePageBeforeTheBattle()
        {
            StartServer(data: serverData);
            LogIn();
            var top = GlobalDefine.CreateConnectionUrl("");
            // The escaped page URL is put into the history first, so Escape in the battle must
            // open it in UniWebView.
            Tap("uniwebview://addhistory?url=" + WWW.EscapeURL(top));
            Tap("uniwebview://trasitionscene?scene_name=SOLO&door_status=1");
            Assert.True(RunUntil(() => Solo != null && Solo.Context != null, 10f));
            Engine.Press(KeyCode.Escape);
            Assert.True(RunUntil(() => Object.FindObjectOfType<UniWebView>() != null && Object.FindObjectOfType<UniWebView>().url == top, 3f));
        }

        [Fact]
        public void TheBattleLogPollsItsRowsAndANameOpensTheProfile()
        {
            EnterSolo();
            Click("BattleLogBtn");
            Assert.True(RunUntil(() => Object.FindObjectsOfType<SoloBattleLog>().Length == 2, 3f));
            Assert.Equal(new[] { "Sample Player", "Ogre Lord" }, Object.FindObjectsOfType<SoloBattleLog>().Select(row => row.NameLabel.text));
            Engine.Wait(3.5f);
            // Split minus one is the number of battle_history requests. Exactly two must have been
            // made by 3.5 engine seconds after the log opened.
            Assert.Equal(2, Log.Split("GET /solo/battle_history/?battle_num=3&solo_data_id=501&is_newline_chg=1").Length - 1);
            Click("NameLabel");
            Assert.True(Requested("/profile/?uid=10001"));
        }
    }
}
