/*
 * Tests the PV battle scene against the sample answers of the test server. OpenBattle logs in,
 * taps the transition link with a given battle_status, waits until the loading background is
 * hidden, and then runs one more frame. Tests that need different answers call SampleWith to edit
 * a copy of the pvp answers, and they start the server with that copy before OpenBattle, so LogIn
 * does not start one on the default data. Checks read NGUI labels, animator states on objects
 * named by user id, and the captured log of server requests and web-view loads.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PvTests : Player
    {
        static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

        static bool Plays(string name, string state) { return GameObject.Find(name).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state); }

        /// <summary>
        /// Looks up UIManager again on every access, so it always reads the current scene's object
        /// instead of holding a reference.
        /// </summary>
        static PVBtnReceiver UI { get { return GameObject.Find("UIManager").GetComponent<PVBtnReceiver>(); } }

        /// <summary>Logs in, opens the PV scene from the web view and waits for the field to be built.</summary>
        void OpenBattle(string battleStatus)
        {
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=PV&battle_status=" + battleStatus + "&sound_type=1&background_type=1");
            // The condition short-circuits, so GameManager is only looked up once the PV scene is
            // loaded; the hidden loading background marks the field as built.
            Assert.True(RunUntil(() => Application.loadedLevelName == "PV" && !GameObject.Find("GameManager").GetComponent<PVMain>().LoadingBg.activeSelf, 5f));
            Engine.Frame();
        }

        /// <summary>A copy of the sample data with the text of the answers that match a file pattern changed.</summary>
        string SampleWith(string files, string from, string to)
        {
            // SampleCopy only copies files that are not in the copy yet, so a second call in the
            // same test keeps the first call's edits and adds its own.
            var data = SampleCopy();
            // Only files directly inside the copied pvp folder whose names match the wildcard are
            // rewritten, with a plain text replace.
            foreach (var path in Directory.GetFiles(Path.Combine(data, "pvp"), files))
            {
                File.WriteAllText(path, File.ReadAllText(path).Replace(from, to));
            }
            return data;
        }

        /// <summary>
        /// Checks the two opening requests, that each fighter sits under its side's slot object by
        /// user id, and that the labels are filled from the first refresh.
        /// </summary>
        [Fact]
        public void TheFieldIsBuiltFromTheFirstRefresh()
        {
            OpenBattle("6");
            Assert.Contains("[server] GET /js/util/sol_rect.json", Log);
            Assert.Contains("[server] GET /pvp/get_main_view_json_params", Log);
            Assert.NotNull(GameObject.Find("lhs_1/10001").GetComponent<PVActionSpliter>());
            Assert.NotNull(GameObject.Find("rhs_2/20002").GetComponent<PVActionSpliter>());
            Assert.NotNull(GameObject.Find("lhs_back/10003").GetComponent<PVActionSpliter>());
            Assert.Equal("Blue Team", Label("name_text"));
            Assert.Equal("Red Team", Label("enemy_name_text"));
            Assert.Equal("800", Label("hp_numerator"));
            Assert.Equal("[- 3]", Label("def_minus_pow"));
            Assert.Equal("frame_scard01", GameObject.Find("card_1/card_frame").GetComponent<UISprite>().spriteName);
            Assert.False(UI.OmikujiOnBtn.gameObject.activeSelf);
            Assert.Equal("6", GameObject.Find("JsonDataHolder").GetComponent<PVJsonHolder>().battleStatus);
            // Used as a general guard in several tests: any logged exception text fails the test.
            Assert.DoesNotContain("Exception", Log);
        }

        [Fact]
        public void PollingFollowsTheBattleToItsEnd()
        {
            OpenBattle("1");
            // Waits for the poll of revision 13, then a little over a second so the labels can
            // take that answer's values.
            Assert.True(RunUntil(() => Log.Contains("[server] GET /pvp/refresh_fact?revision=13"), 10f));
            Engine.Wait(1.1f);
            Assert.Equal("60", Label("own_score"));
            Assert.Equal("20", Label("sp_numerator"));
            // The timer may already have ticked during the wait, so both 10:00 and any 9:xx value
            // are accepted.
            Assert.Matches("^(10:00|9:[0-5][0-9])$", Label("battle_timer"));
            Assert.True(RunUntil(() => UI.EnemyArtOn.activeSelf, 10f));
            // Once the battle ends the game returns to the Webview scene, which must load the pvp
            // page.
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 30f));
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded " + Gemini.GlobalDefine.CreateConnectionUrl("pvp/")), 2f));
            Assert.DoesNotContain("Exception", Log);
        }

        [Fact]
        public void ADeltaPlaysOnTheFightersItNames()
        {
            OpenBattle("1");
            // Waits for attacker 10002 to start front_attack. Sending EndFirstAction by hand then
            // moves on to the reactions: one target is knocked back, one is knocked out, and the
            // damage number is shown.
            Assert.True(RunUntil(() => Plays("10002", "front_attack"), 5f));
            Assert.Equal("Ben", GameObject.Find("combo_cutin_top/Canvas/combo_user_name").GetComponent<UnityEngine.UI.Text>().text);
            Engine.Send("10002", "EndFirstAction", null);
            Assert.True(Plays("20001", "knock_back"));
            Assert.True(Plays("20002", "knock_out"));
            Assert.Equal("120", GameObject.Find("r_side_damage_1/damage_score").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(RunUntil(() => Label("message_popup/message_label") == "Ben attacked Dan: 120 damage", 4f));

            Assert.True(RunUntil(() => Plays("10001", "front_skill"), 6f));
            // The cut-in messages are sent by hand; only after CutinEnd does the target play
            // status_up, followed by the blow effect.
            Engine.Send("10001", "PlaySkillCutin", null);
            Assert.True(Plays("cutin_wrapper", "cutin_slide_1"));
            Engine.Send("cutin_wrapper", "CutinEnd", null);
            Assert.True(Plays("10002", "status_up"));
            Assert.True(RunUntil(() => Plays("Attack_Effects", "ef_blow"), 3f));
        }

        [Fact]
        public void ABackLineMembersDeltaPlaysOnTheSharedBackCharacter()
        {
            // Swapping uid 10002 for 10003 in revision 12 moves the attack to a back-line member,
            // which plays on the shared back_obj under lhs_back_obj; the message text stays the
            // same.
            StartServer(data: SampleWith("refresh_fact.revision=12.json", "\"uid\":\"10002\"", "\"uid\":\"10003\""));
            OpenBattle("1");
            Assert.True(RunUntil(() => Plays("lhs_back_obj/back_obj", "front_attack"), 5f));
            Engine.Send("back_obj", "EndFirstAction", null);
            Assert.True(Plays("20001", "knock_back"));
            Assert.True(RunUntil(() => Label("message_popup/message_label") == "Ben attacked Dan: 120 damage", 4f));
            Assert.DoesNotContain("Exception", Log);
        }

        [Fact]
        public void AnArtReadyDeltaWithoutAttackedUsersShowsItsMessage()
        {
            // Removing the attacked_user_list entry from revision 15 leaves an art-ready delta
            // that attacks nobody, and the test allows up to 40 s of game time for its message.
            StartServer(data: SampleWith("refresh_fact.revision=15.json", "\"attacked_user_list\":{\"0\":{\"uid\":\"20001\",\"damage\":0,\"is_kill\":false}},", ""));
            OpenBattle("1");
            Assert.True(RunUntil(() => Label("message_popup/message_label") == "Aki is preparing Iron Wall", 40f));
        }

        [Fact]
        public void AnAttackWhileTheServerIsDownClearsTheLoadingIcon()
        {
            OpenBattle("6");
            var main = GameObject.Find("GameManager").GetComponent<PVMain>();
            // The server stops after the field is built, so the attack's request fails. The
            // loading icon shows at once, and the test allows 70 s of game time for it to clear.
            StopServer();
            Engine.Click("FrontAttackBtn");
            Assert.True(main.LoadingIcon.activeSelf);
            Assert.True(RunUntil(() => !main.LoadingIcon.activeSelf, 70f));
        }

        [Fact]
        public void CommandsSendTheirRequests()
        {
            OpenBattle("6");
            // Opening the card shows its skill title. The start button then sends skill_fact with
            // id 5001 and loads the cut-in image, and the front attack stays disabled until about
            // three seconds have passed.
            Engine.Click("card_core");
            Engine.Frame();
            Assert.Equal("Flame Slash", Label("skill_title_bar_text"));
            Engine.Click("SkillStartBtn");
            Assert.True(RunUntil(() => Log.Contains("[server] GET /pvp/skill_fact?id=5001"), 2f));
            Assert.True(RunUntil(() => Log.Contains("[server] GET /img/gvg/cutin/101_kakusei.png"), 2f));
            Assert.False(UI.FrontAttackBtn.isEnabled);
            Engine.Wait(3.1f);
            Engine.Click("FrontAttackBtn");
            Assert.True(RunUntil(() => Log.Contains("[server] GET /pvp/attack_fact"), 2f));
            // Reload disables itself and its request carries after_action=0; after about three
            // seconds both buttons are enabled again, and no gvg cannon request is sent in this
            // mode.
            Engine.Click("CannonBtn");
            Engine.Click("ReloadBtn");
            Assert.False(UI.ReloadBtn.isEnabled);
            Assert.True(RunUntil(() => Log.Contains("after_action=0"), 2f));
            Engine.Wait(3.1f);
            Assert.True(UI.ReloadBtn.isEnabled);
            Assert.True(UI.FrontAttackBtn.isEnabled);
            Assert.DoesNotContain("/gvg/cannon_fact", Log);
            // The dead-only refill answers with an error popup whose text is checked, and the
            // popup hides again after about three seconds.
            Engine.Click("HPrefillDeadBtn");
            Assert.True(RunUntil(() => UI.ErrorPopup.activeSelf, 2f));
            Assert.Equal("You can use this only while your HP is 0", Label("ErrorPopup/error_text"));
            Engine.Wait(3.1f);
            Assert.False(UI.ErrorPopup.activeSelf);
            Engine.Click("HomeButton");
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded " + Gemini.GlobalDefine.CreateConnectionUrl("mypage")), 3f));
        }

        [Fact]
        public void TheSiegeModeAttackAndTheOmikujiButtonReachTheirEndpoints()
        {
            // The first call switches every refresh_fact answer to siege_mode 2. The second call
            // reuses the same copy, so the server started with its path sees both edits.
            SampleWith("refresh_fact*.json", "\"siege_mode\":1", "\"siege_mode\":2");
            StartServer(data: SampleWith("gvg_fortune_fact.json", "\"error\": \"\"", "\"error\": \"No draws left\""));
            OpenBattle("3");
            Engine.Click("FrontAttackBtn");
            Assert.True(RunUntil(() => Log.Contains("[server] GET /gvg/attack_siege_fact"), 2f));
            Engine.Click("CannonBtn");
            Assert.True(RunUntil(() => Log.Contains("[server] GET /gvg/cannon_fact"), 2f));
            Engine.Click("omikuji_pop_btn");
            Assert.True(RunUntil(() => Log.Contains("[server] GET /pvp/gvg_fortune_info"), 2f));
            Assert.True(RunUntil(() => GameObject.Find("OmikujiText_5").GetComponent<UnityEngine.UI.Text>().text == "3個", 2f));
            Engine.Click("UseOmikujiBtn");
            Assert.True(RunUntil(() => UI.ErrorPopup.activeSelf, 2f));
            Assert.Equal("No draws left", Label("ErrorPopup/error_text"));
            // Searches only the part of the log from the fortune fact request on, so an earlier
            // after_action=0 cannot satisfy the check.
            Assert.True(RunUntil(() => Log.Substring(Log.IndexOf("GET /pvp/gvg_fortune_fact")).Contains("after_action=0"), 2f));
        }

        [Fact]
        public void ChatAndBattleLogShowTheirRows()
        {
            OpenBattle("6");
            Engine.Click("ChatBtn");
            Assert.True(RunUntil(() => Engine.HasObject("self_talk(Clone)") && Engine.HasObject("other_talk(Clone)"), 3f));
            Assert.Contains("[server] GET /pvp/chat_log", Log);
            GameObject.Find("chat_text").GetComponent<UILabel>().text = "We can win this if the front line holds for one more minute";
            Engine.Click("chat_send_btn");
            // The sent body is cut to its first 50 characters ("We can win this if the front line
            // holds for one mo"), form-encoded with + for spaces, and ends the log line.
            Assert.True(RunUntil(() => Log.Contains(" body message=We+can+win+this+if+the+front+line+holds+for+one+mo" + System.Environment.NewLine), 2f));
            Assert.True(RunUntil(() => Label("chat_text") == "", 2f));

            // Battle-log rows for both sides must load along with an icon, and tapping a name must
            // open the profile page in the web view.
            Engine.Click("LogBtn");
            Assert.True(RunUntil(() => Engine.HasObject("party_log(Clone)") && Engine.HasObject("enemy_log(Clone)"), 3f));
            Assert.Contains("[server] GET /pvp/battle_history/?is_newline_chg=1", Log);
            Assert.True(RunUntil(() => Log.Contains("[server] GET /img/icon/20001.png"), 2f));
            Engine.Click("NameLabel");
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded " + Gemini.GlobalDefine.CreateConnectionUrl("profile/?uid=")), 3f));
        }
    }
}
