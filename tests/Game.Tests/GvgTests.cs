/*
 * Drives the GVG battle scene end to end through the Player base class. Each test logs in, taps a
 * web view link into the battle, and waits until Main exists with its context and the cover is
 * hidden. It then clicks buttons or sends messages to named objects, and checks scene objects and
 * the captured log, which also records the requests the server receives. Tests that need other
 * answers start the server first on an edited copy of the sample data. LogIn keeps a server that
 * is already running, so those edits are what the battle sees.
 */
using System.IO;
using System.Linq;
using Gemini;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GvgTests : Player
    {
        /// <summary>
        /// The query carries the scene name and the battle status, sound and background parameters;
        /// the status-six test swaps battle_status=1 for battle_status=6 in this string.
        /// </summary>
        const string Link = "uniwebview://trasitionscene?scene_name=GVG&battle_status=1&sound_type=1&background_type=1";

        /// <summary>The first object of that name in the scene, shown or not.</summary>
        static GameObject Named(string name)
        {
            // Checks each root in the order they are returned and gives the first depth-first
            // match, or null when no object has that name.
            foreach (var root in Object.FindObjectsOfType<Transform>().Where(t => t.parent == null))
            {
                var found = Search(root, name);
                if (found != null) return found.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Searches depth first: the node itself, then each child's whole subtree before the next
        /// child. The child walk goes through transform enumeration, so a hidden object under a
        /// listed root is still reached.
        /// </summary>
        static Transform Search(Transform from, string name)
        {
            if (from.name == name) return from;
            foreach (Transform child in from)
            {
                var found = Search(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Assumes the object exists and has a Text component; a missing name throws inside a
        /// RunUntil condition instead of just keeping it false.
        /// </summary>
        static string Label(string name) { return Named(name).GetComponent<Text>().text; }

        /// <summary>
        /// Checks only layer 0 of the Animator, and, like Label, throws if the object is missing.
        /// </summary>
        static bool Playing(string name, string state) { return Named(name).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state); }

        /// <summary>
        /// Looked up again on every read, so it is null until the battle scene has loaded;
        /// EnterBattle tests for null before touching its members.
        /// </summary>
        static Main Main { get { return Object.FindObjectOfType<Main>(); } }

        /// <summary>From the top page into the battle, until the fighters stand and the cover is gone.</summary>
        void EnterBattle(string link = Link)
        {
            // Starts the server only if the test has not already started one on edited data.
            LogIn();
            Tap(link);
            // The limits are in game time; RunUntil steps frames until the condition holds and
            // returns false once the time passes, and the Assert turns that into a failure.
            Assert.True(RunUntil(() => Main != null && Main.Context != null && !Main.OverallCover.activeSelf, 5f));
            Assert.True(RunUntil(() => Log.Contains("sceneDataReceiver"), 2f));
            // One more frame after the scene data is logged, before the test begins its own steps.
            Engine.Frame();
        }

        /// <summary>A copy of the sample data with the text of some answers changed.</summary>
        string SampleWith(string files, string from, string to)
        {
            // SampleCopy copies only files that are not already in the test's folder, so several
            // edits in one test build on each other.
            var copy = SampleCopy();
            // The files argument is a search pattern inside the gvg folder;
            // "refresh_fact_v2*.json", for example, takes every stored revision at once.
            foreach (var path in Directory.GetFiles(Path.Combine(copy, "gvg"), files))
            {
                // Replaces every occurrence as plain text; if the text is not found, the file
                // stays as it was and nothing reports it.
                File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
            }
            return copy;
        }

        [Fact]
        public void TheBattleBootsWithBothFrontLinesTheRearAndTheCards()
        {
            EnterBattle();
            // The front lines are named by uid, and the list order is the slot order.
            Assert.Equal(new[] { "10001", "10002", "10003" }, Main.LhsUserList.Select(g => g.name));
            Assert.Equal(new[] { "20001", "20002", "20003" }, Main.RhsUserList.Select(g => g.name));
            // The fourth member is placed under lhs_back rather than in the front list.
            Assert.Equal("lhs_back", Named("10004").transform.parent.name);
            Assert.Equal(2, Named("10001").transform.Find("Job/JobPosition/Job").GetComponent<FrameOrder>().Sol.Length);
            Assert.Equal("Aoi", Named("10001").GetComponent<ActionSpliter>().Status.transform.Find("PName").GetComponent<Text>().text);
            Assert.Equal("Hawk Guild", Label("PartyNameText"));
            Assert.Equal("Wolf Guild", Label("EnemyNameText"));
            Assert.Equal("20", Main.Card1.transform.Find("CardCost").GetComponent<Text>().text);
            // The third card's button starts out disabled.
            Assert.False(Main.Card3.transform.Find("CardListener").GetComponent<Button>().interactable);
            Assert.False(Main.LoadingBg.activeSelf);
        }

        [Fact]
        public void TheViewParametersSetTheWaitsTheBackgroundAndTheSounds()
        {
            EnterBattle();
            var holder = Object.FindObjectOfType<JsonHolder>();
            Assert.Equal(3f, holder.skillPopupWaitTime);
            Assert.Equal(10f, holder.updateDelay);
            Assert.Equal(new[] { 186 }, holder.adjustHpBar);
            Assert.NotNull(Named("bg_1").GetComponent<SpriteRenderer>().sprite);
            Assert.Equal("1", SoundMapper.Solve("gvg_siege"));
            Assert.True(Named("UtilArea").activeSelf);
            Assert.False(Named("BottomArea").activeSelf);
            Assert.True(Named("FrontDeckChangeBtn").activeSelf);
        }

        [Fact]
        public void PollingMirrorsTheBattleAndLeavesWhenItIsFinished()
        {
            // Only the answer stored for revision 101 says the battle is finished, so the scene
            // first shows the earlier state and leaves only after a later poll.
            StartServer(data: SampleWith("refresh_fact_v2.revision=101.json", "\"is_battle_finished\": false", "\"is_battle_finished\": true"));
            EnterBattle();
            Assert.True(RunUntil(() => Label("HpNumerator") == "500", 2f));
            // Scores are shown with thousands separators.
            Assert.Equal("3,000", Label("OwnScore"));
            Assert.Equal("1,800", Label("EnemyScore"));
            Assert.Equal("2", Label("ComboRightCount"));
            Assert.Equal("Goro: here we come", Label("ExpressLabel"));
            Assert.Equal("[+ 1,200]", Label("AtkPlusPow"));
            Assert.Equal("[- 300]", Label("DefMinusPow"));
            // Finishing the battle loads the Webview scene; the next line checks that it opens the
            // gvg page.
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 7f));
            Assert.True(RunUntil(() => Object.FindObjectOfType<UniWebView>().url == GlobalDefine.CreateConnectionUrl("gvg/"), 2f));
        }

        [Fact]
        public void FightersPlayTheDeltaOfAnEnemyBeamAttack()
        {
            EnterBattle();
            // Enemy 20001 starts its out-of-range attack and the combo cut-in, with the attacker's
            // name and combo count, is shown.
            Assert.True(RunUntil(() => Playing("20001", "front_attack_outrange"), 3f));
            Assert.Equal("Goro", Named("combo_cutin_middle").transform.Find("combo_user_name").GetComponent<Text>().text);
            Assert.Equal("combo_number_2", Named("combo_cutin_middle").transform.Find("combo_num_one").GetComponent<SpriteRenderer>().sprite.name);
            // The message that ends the first action is sent by hand, and one frame is then run so
            // the hits land on the targets.
            Engine.Send("20001", "EndFirstAction", null);
            Engine.Frame();
            Assert.True(Playing("10001", "knock_back"));
            Assert.Equal("300", Named("l_side_damage_1").transform.Find("damage_score").GetComponent<Text>().text);
            Assert.True(Playing("10003", "status_down"));
            Assert.True(RunUntil(() => Named("MessagePopup").activeSelf, 4f));
            // A single message names both targets and their damage.
            Assert.Equal("Goro's Flame Lance hit Aoi for 300 and Ren for 900!", Label("MessageText"));
        }

        [Fact]
        public void AnAttackBringsTheSiegeTheCannonFellsTheCastleAndDeadModeEndsWithRecovery()
        {
            EnterBattle();
            Engine.Click("FrontAttackBtn");
            // The button is disabled at once, before any reply comes back.
            Assert.False(Named("FrontAttackBtn").GetComponent<Button>().interactable);
            Assert.True(RunUntil(() => Log.Contains("&after_action=attack"), 8f));
            // The castle can take up to 14 seconds of game time to appear after the attack poll.
            Assert.True(RunUntil(() => Main.CastlePac.activeSelf, 14f));
            Assert.True(Named("CannonBtn").activeInHierarchy);
            // A second attack while the castle stands must go out as a siege, which the next line
            // looks for in the request.
            Engine.Click("FrontAttackBtn");
            Assert.True(RunUntil(() => Log.Contains("after_action=attack&info[]=siege"), 5f));
            Assert.True(RunUntil(() => Playing("10001", "front_siege_attack"), 2f));
            // Ends the siege animation by hand; the castle damage number is set by that call.
            Engine.Send("10001", "endSiegeAttack", null);
            Assert.Equal("1500", Named("r_side_damage_castle").transform.Find("damage_score").GetComponent<Text>().text);
            Engine.Click("CannonBtn");
            // The null test comes first because Playing throws while the Cannon object does not
            // exist yet.
            Assert.True(RunUntil(() => Named("Cannon") != null && Playing("Cannon", "fire"), 2f));
            Assert.Contains("GET /gvg/cannon_fact", Log);
            Assert.True(RunUntil(() => !Main.CastlePac.activeSelf, 7f));
            // After the castle falls the dead-mode panel comes up, and its HP refill button leads
            // to a recover action that brings HP back to 1,000.
            Assert.True(RunUntil(() => Main.DeadPac.activeSelf && Named("HpRefillDead").activeSelf, 15f));
            Engine.Click("HPRefillDeadBtn");
            Assert.True(RunUntil(() => Log.Contains("after_action=recover"), 2f));
            Assert.True(RunUntil(() => !Main.DeadPac.activeSelf && Label("HpNumerator") == "1,000", 7f));
        }

        [Fact]
        public void ACardSkillIsShownSentCutInAndTheHandRefilled()
        {
            EnterBattle();
            Engine.Click("FrontSkillBtn");
            Engine.Click("CardListener");
            Assert.Equal("Flame Blade", Label("SkillTitleBarText"));
            Engine.Click("SkillStart");
            // SP is checked right after SkillStart, before the card_throw request is seen.
            Assert.Equal(40, Main.Sp);
            Assert.True(RunUntil(() => Log.Contains("after_action=card_throw"), 2f));
            Assert.Contains("GET /gvg/skill_fact?id=90001", Log);
            Assert.True(RunUntil(() => Playing("10001", "front_skill"), 2f));
            // The cut-in is started by hand from the fighter, and CutinEnd is sent by hand to make
            // the target react.
            Engine.Send("10001", "PlaySkillCutin", null);
            Assert.True(Playing("cutin_wrapper", "cutin_slide_2"));
            Assert.Equal("Flame Blade", Label("cutin_name_text"));
            Engine.Send("cutin_wrapper", "CutinEnd", null);
            Assert.True(Playing("20003", "knock_back"));
            Assert.True(RunUntil(() => Named("CardRefillHalf").activeSelf, 2f));
            Engine.Click("CardRefillHalf");
            // The half refill changes the third card, whose cost then reads 40, after a
            // charge_fact request.
            Assert.True(RunUntil(() => Main.Card3.transform.Find("CardCost").GetComponent<Text>().text == "40", 2f));
            Assert.Contains("GET /gvg/charge_fact", Log);
        }

        [Fact]
        public void ASpecialArtIsListedStartedAndCountedDown()
        {
            EnterBattle();
            Assert.True(Named("FrontArtCanBadge").activeSelf);
            Engine.Click("FrontArtBtn");
            Assert.Equal("Thunder Gate", Named("ArtBtn(Clone)").transform.Find("ArtNameText").GetComponent<Text>().text);
            Engine.Click("ArtBtn(Clone)");
            // The lead time of the chosen art is shown in minutes and seconds.
            Assert.Equal("0:30", Label("ArtDesLeadTimeText"));
            Engine.Click("ArtStartBtn");
            Assert.True(RunUntil(() => Log.Contains("after_action=own_arts_start"), 2f));
            Assert.Contains("GET /gvg/art_fact?art_id=11", Log);
            Assert.True(RunUntil(() => Named("FrontArtNowBadge").activeSelf, 2f));
            // Either value is accepted because the countdown may already have ticked by the time
            // the label is read.
            Assert.Matches("^(1:00|0:5[0-9])$", Label("ArtTimeLabel"));
            Engine.Send("10001", "playArtScreen", null);
            Assert.Equal("Thunder Gate", Label("art_name_on_screen_text"));
            Engine.Click("EnemyArtReadyBtn");
            // The enemy art ready state is checked through this exact label text.
            Assert.Equal("敵奥義準備中", Label("SindexLabel"));
            Assert.Equal("Iron Wall", Label("ArtTitleBarText"));
        }

        [Fact]
        public void HpRecoveryRaisesAKnockedOutPlayer()
        {
            // Revision 100 is edited to report zero HP, so the player enters the battle knocked
            // out.
            StartServer(data: SampleWith("refresh_fact_v2.revision=100.json", "\"hp\": 500", "\"hp\": 0"));
            EnterBattle();
            Assert.True(RunUntil(() => Named("HpRefill").activeSelf, 2f));
            // While knocked out the front buttons are hidden, and they come back after the
            // recovery.
            Assert.False(Named("FrontBtns").activeSelf);
            Engine.Click("HPRefillBtn");
            Assert.True(RunUntil(() => !Named("HpRefill").activeSelf && Label("HpNumerator") == "1,000", 2f));
            Assert.Contains("GET /gvg/recovery_fact", Log);
            Assert.True(Named("FrontBtns").activeSelf);
        }

        [Fact]
        public void TheDeckIsChangedAndARefusedChangeIsExplained()
        {
            EnterBattle();
            Engine.Click("FrontDeckChangeBtn");
            Assert.True(RunUntil(() => Named("DeckChangeWrapper").activeSelf, 2f));
            // The deck entries are objects named by deck id, so "2" picks the second deck.
            Engine.Click("2");
            Assert.Equal("Main deck", Named("BeforeName").GetComponent<Text>().text);
            Assert.Equal("Speed deck", Named("AfterName").GetComponent<Text>().text);
            Engine.Click("DeckChangeExecBtn");
            Assert.True(RunUntil(() => Main.Card1.transform.Find("CardCost").GetComponent<Text>().text == "10", 2f));
            Assert.Contains("GET /gvg/change_deck_fact?deck_data_id=2", Log);
            Engine.Click("FrontDeckChangeBtn");
            Assert.True(RunUntil(() => Named("DeckChangeWrapper").activeSelf, 2f));
            Engine.Click("3");
            Engine.Click("DeckChangeExecBtn");
            // Split gives one more piece than there are separators, so a length of 3 means two
            // refresh_fact requests have been logged.
            Assert.True(RunUntil(() => Log.Split("refresh_fact {").Length == 3, 2f));
            Assert.True(Named("ErrorPopup").activeSelf);
            // The second change is refused, and the server's error text is shown as given.
            Assert.Equal("回数オーバーです。", Label("ErrorText"));
            Assert.Contains("GET /gvg/change_deck_fact?deck_data_id=3", Log);
        }

        [Fact]
        public void ThePlayerSwapsToTheRear()
        {
            EnterBattle();
            Engine.Click("ChangeVanguardBtn");
            // The entry is taken at once and keeps its reference while the list fills in, so the
            // wait reads its name until it becomes 10004.
            var entry = Object.FindObjectOfType<ChangeVanguard>().BackList[0];
            Assert.True(RunUntil(() => entry.name == "10004", 2f));
            Assert.Equal("Kai", entry.transform.Find("PlayerName").GetComponent<Text>().text);
            Engine.Click("10004");
            Assert.True(RunUntil(() => Named("MessagePopup").activeSelf, 3f));
            Assert.Contains("GET /gvg/change_party_sequence_fact?target_uid=10004", Log);
            // The swap also loads card icons from the server.
            Assert.Contains("[server] GET /img/card/icon/", Log);
            Assert.Equal("Aoi moved to the rear; Kai moved to the front.", Label("MessageText"));
            // Kai now holds the first front slot, and the player's own controls switch to the rear
            // set.
            Assert.Equal("10004", Main.LhsUserList[0].name);
            Assert.True(Named("RearBtns").activeSelf);
        }

        [Fact]
        public void NotifyReloadAndHomeButtons()
        {
            EnterBattle();
            Engine.Click("NotifyBtn");
            Assert.True(RunUntil(() => Named("MessagePopup").activeSelf, 2f));
            Assert.Contains("GET /notification/gvg_push_call/", Log);
            Engine.Click("ReloadBtn");
            // Reload stays disabled until the poll is done; the re-enable wait allows up to 11
            // seconds.
            Assert.False(Named("ReloadBtn").GetComponent<Button>().interactable);
            Assert.True(RunUntil(() => Log.Contains("after_action=0"), 2f));
            Assert.True(RunUntil(() => Named("ReloadBtn").GetComponent<Button>().interactable, 11f));
            Engine.Click("HomeButton");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 2f));
            // Home leaves for the Webview scene on the mypage address.
            Assert.True(RunUntil(() => Object.FindObjectOfType<UniWebView>().url == GlobalDefine.CreateConnectionUrl("mypage"), 2f));
        }

        [Fact]
        public void EscapeGoesBackToTheWebView()
        {
            EnterBattle();
            Engine.Press(KeyCode.Escape);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 2f));
        }

        [Fact]
        public void TheChatSendsShortMessagesAndTheLogListsTheBattle()
        {
            EnterBattle();
            Engine.Click("LogAndChatBtn");
            Assert.True(RunUntil(() => Named("OtherChat(Clone)") != null, 2f));
            // The chat text keeps its line break.
            Assert.Equal("here we come\nall of us", Named("OtherChat(Clone)").transform.Find("uiText").GetComponent<Text>().text);
            var input = Named("ChatInput");
            // A 51-character message is submitted before a short one; the assertions below require
            // that only the short one is posted.
            input.GetComponent<InputField>().text = new string('a', 51);
            Engine.Send("ChatInput", "OnSubmit", null);
            input.GetComponent<InputField>().text = "hello all";
            Engine.Send("ChatInput", "OnSubmit", null);
            Assert.True(RunUntil(() => Log.Contains("POST /gvg/chat_message_post"), 2f));
            // The body is form encoded, so the space is sent as a plus sign.
            Assert.Contains("body message=hello+all", Log);
            Assert.DoesNotContain("message=aaa", Log);
            Engine.Click("LogTab");
            Assert.True(RunUntil(() => Named("PlayerLog(Clone)") != null, 2f));
            Assert.Equal("Kai's meteor struck Mika for 450.", Named("PlayerLog(Clone)").transform.Find("uiText").GetComponent<Text>().text);
            // Tapping the name in a log entry leaves the battle for the web view.
            Engine.Click("uiName");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 2f));
        }

        [Fact]
        public void InBattleStatusSixTheSiegeAttackAndTheCannonSendNothing()
        {
            // Everything else matches the normal boot; only the battle status in the link differs.
            EnterBattle(Link.Replace("battle_status=1", "battle_status=6"));
            Engine.Click("FrontAttackBtn");
            Assert.True(RunUntil(() => Main.CastlePac.activeSelf, 18f));
            // Fixed waits give the siege and cannon clicks time to send a request if they were
            // going to.
            Engine.Wait(3f);
            Engine.Click("FrontAttackBtn");
            Engine.Click("CannonBtn");
            Engine.Wait(1f);
            Assert.DoesNotContain("attack_siege_fact", Log);
            Assert.DoesNotContain("cannon_fact", Log);
        }

        [Fact]
        public void AReloadThatCannotReachTheServerTakesTheLoadingIconDown()
        {
            EnterBattle();
            // The server is stopped after entering, so the next reload cannot reach it.
            StopServer();
            Engine.Click("ReloadBtn");
            Assert.True(Main.LoadingIcon.activeSelf);
            // The loading icon appears at once and must be gone within 35 seconds of game time.
            Assert.True(RunUntil(() => !Main.LoadingIcon.activeSelf, 35f));
        }

        [Fact]
        public void AHealedPlayerWithANumericUidPlaysTheHeal()
        {
            // Revision 101 gives the healed player's uid as a JSON number instead of a string.
            StartServer(data: SampleWith("refresh_fact_v2.revision=101.json", "\"uid\": \"10003\"", "\"uid\": 10003"));
            EnterBattle();
            // The healer is the rear object; its first action is ended by hand to start the heal
            // on 10003.
            Assert.True(RunUntil(() => Playing("back_obj", "back_attack"), 10f));
            Engine.Send("back_obj", "EndFirstAction", null);
            Assert.True(Playing("10003", "healing"));
        }

        [Fact]
        public void ArtsTakenAwayByARefreshDisableTheArtButton()
        {
            // In every refresh answer the art list is emptied and its old contents move under
            // old_art.
            StartServer(data: SampleWith("refresh_fact_v2*.json", "\"art\": [", "\"art\": [], \"old_art\": ["));
            EnterBattle();
            // Waits for the revision 100 poll, after which the art badge must go away and the art
            // button be disabled.
            Assert.True(RunUntil(() => Log.Contains("revision=100&gvg_data_id=1"), 2f));
            Assert.True(RunUntil(() => !Named("FrontArtCanBadge").activeSelf, 7f));
            Assert.True(Object.FindObjectOfType<UIBtnObjects>().IsArtBtnDisabled);
        }

        [Fact]
        public void FightersSwappingSlotsKeepTheirNamesAndAnEmptiedRearLetsThePollGoOn()
        {
            var data = SampleCopy();
            var path = Path.Combine(data, "gvg", "refresh_fact_v2.json");
            // Ranks 2 and 3 are swapped using 9 as a temporary value, which only works if no
            // member already has rank 9, and every party_sequence 2 becomes 1.
            File.WriteAllText(path, File.ReadAllText(path).Replace("\"member_rank\": 2,", "\"member_rank\": 9,").Replace("\"member_rank\": 3,", "\"member_rank\": 2,").Replace("\"member_rank\": 9,", "\"member_rank\": 3,").Replace("\"party_sequence\": 2", "\"party_sequence\": 1"));
            StartServer(data: data);
            EnterBattle();
            // Up to 25 seconds is allowed for the poll to reach revision 103, which shows that
            // polling goes on.
            Assert.True(RunUntil(() => Log.Contains("GET /gvg/refresh_fact_v2?revision=103&gvg_data_id=1"), 25f));
            // The list order follows the swapped ranks on both sides, while each fighter keeps its
            // uid name.
            Assert.Equal(new[] { "10001", "10003", "10002" }, Main.LhsUserList.Select(g => g.name));
            Assert.Equal(new[] { "20001", "20003", "20002" }, Main.RhsUserList.Select(g => g.name));
        }
    }
}
