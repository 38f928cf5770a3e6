/*
 * Drives the Gvc guild battle scene end to end: each test logs in, taps the link into the Gvc
 * scene, and waits frame by frame until a condition holds, then checks scene objects, labels,
 * animator states and the request log. Some tests first copy the sample answers and change one
 * JSON file by plain text replacement before starting the server, so a single answer differs. The
 * helpers find objects by name among those FindObjectsOfType returns, read Text labels, and ask an
 * Animator for its current state, which also moves it along its transitions. Requests are found as
 * substrings of Log and counted by splitting Log on a request line.
 */
using System.IO;
using System.Linq;
using Gemini;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GvcTests : Player
    {
        /// <summary>
        /// Tapped after LogIn to move into the Gvc scene; the scene to open is the scene_name query
        /// parameter.
        /// </summary>
        const string Link = "uniwebview://trasitionscene?scene_name=Gvc";

        /// <summary>
        /// Looked up again on every read, so it stays null until the scene has created its GvcMain;
        /// EnterBattle's condition checks that first.
        /// </summary>
        static GvcMain Main { get { return Object.FindObjectOfType<GvcMain>(); } }

        static GvcUIBtnObjects Ui { get { return Object.FindObjectOfType<GvcUIBtnObjects>(); } }

        /// <summary>The shown object of that name, or null.</summary>
        static GameObject Named(string name) { return Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name); }

        /// <summary>
        /// Throws NullReferenceException when no object has that name, because Named then returns
        /// null.
        /// </summary>
        static string Label(string name) { return Named(name).GetComponent<Text>().text; }

        /// <summary>
        /// IsName matches the full state name or one ending in "." plus the name. Reading the state
        /// first moves the animator along every transition whose second has passed, so a RunUntil
        /// condition sees states reached while waiting.
        /// </summary>
        static bool Playing(string name, string state) { return Named(name).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state); }

        /// <summary>
        /// Compared as whole text, so a wait on Message needs the exact sentence, e.g. "Stone Golem
        /// struck Ren!".
        /// </summary>
        static string Message { get { return Ui.MessagePopup.transform.Find("MessageText").GetComponent<Text>().text; } }

        /// <summary>From the top page into the battle, until the loading cover is gone.</summary>
        void EnterBattle()
        {
            LogIn();
            Tap(Link);
            // The && order keeps Main.Context from being read while Main is null; the loading
            // cover must be hidden too, so the checks that follow see the built battle.
            Assert.True(RunUntil(() => Main != null && Main.Context != null && !Main.LoadingBg.activeSelf, 10f));
        }

        /// <summary>
        /// The name is passed as the assertion message, so a failed click names the object it could
        /// not press.
        /// </summary>
        void Click(string name) { Assert.True(Engine.Click(name), name); }

        /// <summary>One change to a Gvc answer in a copy of the sample.</summary>
        static void Edit(string data, string file, string from, string to)
        {
            var path = Path.Combine(data, "gvc", file);
            // Replace changes every occurrence and leaves the text as it was when `from` is
            // absent, so an edit that no longer matches changes nothing and raises no error.
            File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
        }

        [Fact]
        public void TheBattleBootsWithTheAlliesThePlayersBackSlotAndTheCards()
        {
            EnterBattle();
            Assert.Contains("GET /js/util/sol_rect.json", Log);
            Assert.Contains("GET /gvc/initialize_fact", Log);
            // Allies are named by uid and kept in LhsUserList order; the slot swap test below
            // expects this order reversed.
            Assert.Equal(new[] { "10002", "10003" }, Main.LhsUserList.Select(g => g.name));
            Assert.True(Named("back_myself").activeInHierarchy);
            Assert.Equal("20", Main.Card1.transform.Find("CardCost").GetComponent<Text>().text);
            Assert.Equal("Dawn Guild", Label("PartyNameText"));
            Assert.Equal("Golem's Hollow", Label("StageNameText"));
            // HP is shown with a thousands separator: 2400 reads "2,400".
            Assert.Equal("2,400", Label("HpNumerator"));
        }

        [Fact]
        public void PollingSplitsTheDeltasAndTheHudFollowsTheClock()
        {
            LogIn();
            // Asks for BGM 1 before entering, so the later check for "2" sees the battle's own BGM
            // and not the one asked for here.
            Tap("uniwebview://playSound?bgm=1&loop=-1");
            Tap(Link);
            Assert.True(RunUntil(() => Main != null && Main.AllData != null && Main.AllData.DeltaDataOfEnemy != null, 10f));
            Assert.Equal("5", Main.AllData.DeltaDataOfEnemy.GetString("action_type"));
            // Polling starts at revision 1 for gvc_data_id 7; the next line waits for the poll to
            // move on to revision 2.
            Assert.Contains("GET /gvc/refresh_fact?revision=1&gvc_data_id=7", Log);
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/refresh_fact?revision=2&gvc_data_id=7"), 10f));
            Assert.Equal("3", Label("ComboLeftCount"));
            Assert.Equal("Ren: focus the arms first!", Label("ExpressLabel"));
            Assert.StartsWith("0:", Label("BattleTimer"));
            Assert.Equal("2", SoundManager.Instance.LastPlayedBackNameOfBGM);
            Assert.False(Main.IsEnemyAppeared);
            Assert.True(RunUntil(() => Main.IsEnemyAppeared, 3000f));
            Assert.True(Playing("gvc_boss_001(Clone)", "GvcBossAppear"));
        }

        [Fact]
        public void ABossWithHpBeyondTheIntRangeStartsAliveWithThatHp()
        {
            var data = SampleCopy();
            // 3000000000 is above int.MaxValue (2147483647), so CurrentHp must hold it as a long
            // for the comparison with 3000000000L to pass.
            Edit(data, "initialize_fact.json", "\"hp\": 90000,", "\"hp\": 3000000000,");
            StartServer(data: data);
            EnterBattle();
            Assert.True(Main.EnemyManager.Enemies[0].IsAlive);
            Assert.Equal(3000000000L, Main.EnemyManager.Enemies[0].CurrentHp);
        }

        [Fact]
        public void TheBossAndItsPartsStandAttackRageAndCanBeTargeted()
        {
            EnterBattle();
            Assert.Equal(new[] { "Stone Golem", "Left Arm", "Right Arm" }, Main.EnemyManager.Enemies.Select(e => e.Name));
            // The boss prefab instance is the last child of the object named Boss.
            Assert.Equal("gvc_boss_001(Clone)", Named("Boss").transform.GetChild(Named("Boss").transform.childCount - 1).name);
            Assert.Equal("90,000", Main.EnemyManager.Enemies[0].EnemyStatus.textHp.text);
            Assert.True(RunUntil(() => Message == "Stone Golem struck Ren!", 30f));
            Assert.True(RunUntil(() => Main.IsAngerMode, 5f));
            Assert.True(RunUntil(() => Named("bg_geikou") != null, 1f));
            Assert.True(Main.EnemyManager.BossHpGage.IsArtReady);
            Assert.True(RunUntil(() => Main.IsEnemyAppeared && Main.EnemyManager.Enemies[2].TargetSelectButton.interactable, 3000f));
            Assert.True(RunUntil(() => Playing("gvc_boss_001(Clone)", "GvcBossStandby"), 15f));
            Click("TargetSelectButton3");
            // Target buttons are numbered from 1: pressing TargetSelectButton3 makes the target
            // rank 3.
            Assert.Equal(3, Main.EnemyManager.GetEnemyRankOnTarget());
            Click("EnemyArtReadyBtn");
            Assert.Equal("敵奥義準備中", GameObject.Find("ArtTitleBgNowActivate/SindexLabel").GetComponent<Text>().text);
        }

        [Fact]
        public void ABossEnragedWhileStandingStandsTwiceAsFastAfterItsNextAction()
        {
            var data = SampleCopy();
            // These two edits change a time placeholder in the initialize answer and make the
            // answer after a card throw report the boss as angry.
            Edit(data, "initialize_fact.json", "{now+14}", "{now-1}");
            Edit(data, "refresh_fact.after_action=card_throw.json", "\"is_angry\": false", "\"is_angry\": true");
            StartServer(data: data);
            EnterBattle();
            var boss = Named("gvc_boss_001(Clone)").GetComponent<Animator>();
            // Read before the rage; the animator must first run at this speed and later at twice
            // it, e.g. 1.5 becoming 3.
            float speed = Main.EnemyManager.Enemies[0].SpeedForStandby;
            Assert.True(RunUntil(() => Message == "Stone Golem struck Ren!", 30f));
            Assert.True(Main.EnemyManager.Enemies[0].IsAnger);
            Assert.Equal(speed, boss.speed);

            Click("RearSkillBtn");
            Click("CardListener");
            Click("SkillStart");
            Assert.True(RunUntil(() => Playing("back_myself", "front_skill"), 10f));
            // The skill cut-in events are sent by hand, PlaySkillCutin and then CutinEnd, and the
            // boss must already be in GvcBossDamage after them.
            Engine.Send("back_myself", "PlaySkillCutin", null);
            Engine.Send("cutin_wrapper", "CutinEnd", null);
            Assert.True(Playing("gvc_boss_001(Clone)", "GvcBossDamage"));
            Assert.True(RunUntil(() => boss.speed == speed * 2, 3f));
            Assert.True(Playing("gvc_boss_001(Clone)", "GvcBossStandby"));
        }

        [Fact]
        public void AlliesReplayTheirAttacksAndThePlayersSkillWithCutins()
        {
            EnterBattle();
            Assert.True(RunUntil(() => Playing("10002", "front_attack"), 10f));
            Assert.True(Playing("combo_cutin_wrapper", "cutin_slide_1"));
            Assert.Equal("Ren", Named("combo_cutin_top").transform.Find("combo_user_name").GetComponent<Text>().text);
            Assert.True(RunUntil(() => Message == "Ren attacked Stone Golem for 2,000 damage!", 10f));

            Click("RearSkillBtn");
            Click("CardListener");
            Click("SkillStart");
            Assert.True(RunUntil(() => Playing("back_myself", "front_skill"), 10f));
            Engine.Send("back_myself", "PlaySkillCutin", null);
            Assert.True(Playing("cutin_wrapper", "cutin_slide_1"));
            Engine.Send("cutin_wrapper", "CutinEnd", null);
            Assert.True(Playing("gvc_boss_001(Clone)", "GvcBossDamage"));
            Assert.True(RunUntil(() => Message == "Sample Player used Blaze Edge!", 10f));
        }

        [Fact]
        public void ABeatenBossLeadsToTheNextStageAndTheStateIsReloaded()
        {
            EnterBattle();
            Click("RearAttackBtn");
            Assert.True(RunUntil(() => Main.IsTransitionMode, 20f));
            Assert.True(RunUntil(() => Named("NextStageCutin") != null, 10f));
            Assert.Equal(2, Main.SwitchNextStage.NextStageNum);
            Assert.True(RunUntil(() => !Main.IsTransitionMode, 10f));
            // Splitting on a request gives one more piece than it has occurrences, so Length - 1
            // equal to 2 means initialize_fact was requested twice: on entry and after the stage
            // change.
            Assert.Equal(2, Log.Split("GET /gvc/initialize_fact").Length - 1);
            Assert.True(Ui.HomeButton.enabled);
            Assert.True(RunUntil(() => Named("NextStageCutin") == null, 5f));
            // Length 3 means two revision=1 polls, one for each stage, and the enemies of the new
            // stage must be loaded as well.
            Assert.True(RunUntil(() => Log.Split("GET /gvc/refresh_fact?revision=1&").Length == 3 && Main.EnemyManager.IsLoadedEnemies, 10f));
        }

        [Fact]
        public void APenaltyLocksTheCommandsUntilItsTimeAndTheArtEndsTheBattle()
        {
            EnterBattle();
            Click("RearSkillBtn");
            Click("CardListener");
            Click("SkillStart");
            Assert.True(RunUntil(() => Ui.CardRefillHalf.activeSelf, 10f));
            Click("CardRefillHalf");
            Assert.True(RunUntil(() => Main.IsPenaltyMode, 10f));
            Assert.True(Named("PenaltyPopup").activeSelf);
            Assert.False(Ui.RearAttackBtn.interactable);
            Assert.True(RunUntil(() => !Main.IsPenaltyMode, 3000f));
            Assert.True(Ui.RearAttackBtn.interactable);
            Assert.True(RunUntil(() => Ui.RearArtBtn.interactable, 1f));

            Click("RearArtBtn");
            Click("ArtBtn(Clone)");
            // Keeps the log length, so IndexOf looks only at text written after the Art button and
            // the test waits for a fresh poll before pressing ArtStartBtn.
            var from = Log.Length;
            Assert.True(RunUntil(() => Log.IndexOf("[server] GET /gvc/refresh_fact?revision=", from) >= 0, 10f));
            Click("ArtStartBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/art_fact?art_id=1"), 5f));
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/ending/"), 20f));
        }

        [Fact]
        public void TheCommandsReachTheServer()
        {
            EnterBattle();
            Click("RearDeckChangeBtn");
            Assert.True(RunUntil(() => Ui.DeckChangeManager.DeckChangeWrapper.activeSelf, 5f));
            // Deck buttons are named by deck id: clicking "3" requests deck_data_id=3.
            Click("3");
            Click("ChangeBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/change_deck_fact?deck_data_id=3"), 5f));
            Engine.Wait(1f);
            // The first deck change is answered with this error text; the second change, to deck
            // 2, goes through and the first card becomes CardMstId 106.
            Assert.Equal("回数オーバーです。", Label("ErrorText"));

            Assert.True(RunUntil(() => Ui.RearDeckChangeBtn.gameObject.activeInHierarchy, 10f));
            Click("RearDeckChangeBtn");
            Assert.True(RunUntil(() => Ui.DeckChangeManager.DeckChangeWrapper.activeSelf, 5f));
            Click("2");
            Click("ChangeBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/change_deck_fact?deck_data_id=2"), 5f));
            Assert.True(RunUntil(() => Main.Card1.GetComponent<CardParam>().CardMstId == "106", 5f));

            Click("NotifyBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /notification/gvg_push_call/"), 5f));
            Click("StatusBtn");
            Assert.True(Named("StatusScreenWrapper").activeSelf);

            Click("ChangeVanguardBtn");
            Assert.True(RunUntil(() => Named("FrontPanel") != null, 5f));
            // Allies in the front panel are named by uid, and choosing 10003 sends it as
            // target_uid.
            Click("10003");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/change_party_sequence_fact?target_uid=10003"), 5f));
            Assert.True(RunUntil(() => Main.PlayerIsVangurad, 5f));
            Assert.True(Named("PositionChangeCutin").activeSelf);

            Click("FrontAttackBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/attack_fact?enemy_id="), 5f));
            // Once the front attack is sent, its button stays not interactable.
            Assert.False(Ui.FrontAttackBtn.interactable);

            Click("HomeButton");
            // The home button leaves the battle for the Webview level.
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 5f));
        }

        [Fact]
        public void NoHpOpensTheRefillPromptInPlaceOfTheRearButtonsUntilTheRecovery()
        {
            var data = SampleCopy();
            foreach (var file in new[] { "initialize_fact.json", "refresh_fact.revision=1.json", "refresh_fact.revision=2.json" })
                Edit(data, file, "\n    \"hp\": 2400,", "\n    \"hp\": 0,");
            Edit(data, "refresh_fact.json", "\n    \"hp\": 1200,", "\n    \"hp\": 0,");
            StartServer(data: data);
            EnterBattle();
            Assert.True(Ui.HpRefill.activeSelf);
            Assert.False(Ui.RearBtns.activeSelf);
            Click("HPRefillBtn");
            Assert.True(RunUntil(() => Log.Contains("GET /gvc/recovery_fact"), 5f));
            Assert.True(RunUntil(() => !Ui.HpRefill.activeSelf && Ui.RearBtns.activeSelf, 5f));
            Assert.Equal("2,400", Label("HpNumerator"));
        }

        [Fact]
        public void AlliesSwappingSlotsKeepTheirNamesAndAnEmptiedRearLetsThePollGoOn()
        {
            var data = SampleCopy();
            // The first three edits swap ranks 1 and 2 of party sequence 1 through a temporary 9;
            // changing 1 to 2 at once would let the next edit turn both back into 1. The fourth
            // moves rank 4 from sequence 2 into sequence 1.
            Edit(data, "refresh_fact.json", "\"member_rank\": 1,\n       \"party_sequence\": 1", "\"member_rank\": 9,\n       \"party_sequence\": 1");
            Edit(data, "refresh_fact.json", "\"member_rank\": 2,\n       \"party_sequence\": 1", "\"member_rank\": 1,\n       \"party_sequence\": 1");
            Edit(data, "refresh_fact.json", "\"member_rank\": 9,", "\"member_rank\": 2,");
            Edit(data, "refresh_fact.json", "\"member_rank\": 4,\n       \"party_sequence\": 2", "\"member_rank\": 4,\n       \"party_sequence\": 1");
            StartServer(data: data);
            EnterBattle();
            // More than two pieces means revision 3 was requested at least twice, so polling went
            // on after the swap.
            Assert.True(RunUntil(() => Log.Split("GET /gvc/refresh_fact?revision=3&gvc_data_id=7").Length > 2, 25f));
            Assert.Equal(new[] { "10003", "10002" }, Main.LhsUserList.Select(g => g.name));
        }

        [Fact]
        public void TheReloadButtonRefreshesOnlyTheBattle()
        {
            EnterBattle();
            Click("ReloadBtn");
            // The reload must not request the deck list or the party list; only the battle is
            // refreshed.
            Assert.True(RunUntil(() => Main.PlayerIsVangurad, 5f));
            Assert.DoesNotContain("deck_list_fact", Log);
            Assert.DoesNotContain("change_party_list_fact", Log);
        }

        [Fact]
        public void TheChatAndTheBattleLogLoadAndPost()
        {
            EnterBattle();
            Click("ChatBtn");
            Assert.True(RunUntil(() => Named("SelfChat(Clone)") != null, 5f));
            Assert.Contains("GET /gvc/chat_log", Log);
            var chat = Object.FindObjectOfType<GVCChatManager>();
            chat.uiInput.text = "Hello guild";
            Click("uiSendButton");
            Assert.True(RunUntil(() => Log.Contains("POST /gvc/chat_message_post"), 5f));
            // The message is sent form-encoded, so the space in "Hello guild" appears as "+".
            Assert.Contains("message=Hello+guild", Log);

            Click("LogTab");
            Assert.True(RunUntil(() => Named("EnemyLog(Clone)") != null, 5f));
            Assert.Contains("GET /gvc/battle_history/?is_newline_chg=1", Log);
            // Opening the log tab hides the chat panel.
            Assert.False(Ui.ChatPanel.activeSelf);
        }
    }
}
