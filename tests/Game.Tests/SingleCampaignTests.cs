/*
 * Drives the single campaign battle scene end to end through the Player base class: a test logs
 * in, taps the campaign link, then clicks, sends messages or waits on the engine and checks the
 * request log and the text dump from Engine.Show. Many tests first copy the sample server data
 * with SampleCopy, edit one JSON answer, and only then call StartServer, so the battle meets that
 * answer from its first request. EnterBattle is the shared entry point: tests that call it expect
 * the quest start animation to have come and gone. Counts in the log are taken with Split, where n
 * occurrences give n + 1 parts.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SingleCampaignTests : Player
    {
        /// <summary>
        /// Scene link tapped in most tests; its tips value of 1 is what the first test later
        /// expects in TipsLabel, and quest_id 1 shows up in the main_view request.
        /// </summary>
        const string Campaign = "uniwebview://trasitionscene?scene_name=SingleCampaign&tips=1&quest_id=1";

        /// <summary>
        /// Logs in, taps the campaign link, and fails the test unless the quest start animation
        /// clone appears within 20 and then disappears within 2 more, so callers start with the
        /// battle already running.
        /// </summary>
        void EnterBattle()
        {
            LogIn();
            Tap(Campaign);
            Assert.True(RunUntil(() => Engine.HasObject("QuestStartAnim(Clone)"), 20f));
            Assert.True(RunUntil(() => !Engine.HasObject("QuestStartAnim(Clone)"), 2f));
        }

        /// <summary>
        /// Looks only at log text written after this call by cutting the log at its current length.
        /// It is true once at least four new enemy_attack_fact requests follow, since four
        /// occurrences split into five parts. It is used after a pause, reload or reconnect to show
        /// the battle's tick came back.
        /// </summary>
        bool EnemyAttacksKeepComing()
        {
            var from = Log.Length;
            return RunUntil(() => Log.Substring(from).Split("GET /usolo_api/enemy_attack_fact").Length > 4, 15f);
        }

        void UseSkill(int slot)
        {
            // The slot's SkillParam must report IsWaiting false before the click, so a slot still
            // cooling down fails the test here rather than giving a silent no-op click.
            Assert.True(RunUntil(() => !GameObject.Find("Skill_" + slot).GetComponent<SingleCampaign.SkillParam>().IsWaiting, 10f));
            Assert.True(Engine.Click("Skill_" + slot + "_Btn"));
        }

        [Fact]
        public void TheLinkAsksForTheMainViewAndShowsTheTip()
        {
            LogIn();
            Tap(Campaign);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/main_view?quest_id=1 cookie PHPSESSID=sample-session-0001"), 10f));
            // Checked right after main_view shows up in the log, so the tip label must already
            // carry the link's tips value at that point.
            Assert.Contains("TipsLabel  \"1\"", Engine.Show());
            Assert.True(RunUntil(() => Log.Contains("GET /stamp_api/stamp_list cookie PHPSESSID=sample-session-0001"), 10f));
        }

        [Fact]
        public void TheReflectorJoinsTheRoomAndAsksForTheBattle()
        {
            LogIn();
            Tap(Campaign);
            // Waits for the reflector flow to reach the initialize fact. The following lines then
            // check that the log already holds its earlier steps: the socket connect, the room
            // join naming this user as master client, the initialize request, and the shared
            // storage read.
            Assert.True(RunUntil(() => Log.Contains("OnTrigger_InitializeFact: u-0001"), 20f));
            Assert.Contains("[reflector] sid1 connects to /march", Log);
            Assert.Contains("JoinMe: {\"room_id\":\"1001\",\"master_client_uuid\":\"u-0001\"", Log);
            Assert.Contains("GET /usolo_api/initialize_fact?usolo_battle_data_id=1001", Log);
            Assert.Contains("get_shared_storage_in_room", Log);
        }

        [Fact]
        public void TheBattleShowsMembersLeftAndEnemiesRight()
        {
            EnterBattle();
            var screen = Engine.Show();
            // The member and enemy lines list the components on each object, so these checks also
            // prove which behaviours the battle attached to each side.
            Assert.Contains("u-0001 [SoldierAction, SkillAction]", screen);
            Assert.Contains("Name  \"Friend\"", screen);
            Assert.Contains("enemy_201 [EnemyActionPlayer, EnemyImageLoader]", screen);
            Assert.Contains("Name  \"Orc\"", screen);
            Assert.Contains("SPText  \"100/100\"", screen);
        }

        [Fact]
        public void TheMasterClientSendsEnemyAndCpuAttacksOnTheTick()
        {
            EnterBattle();
            // The trailing space ends the match after enemy id 201, so a request that lists more
            // enemies does not count.
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/enemy_attack_fact?usolo_battle_data_id=1001&usolo_battle_enemy_data_id[]=201 "), 10f));
            Assert.Contains("GET /usolo_api/friends_cpu_attack_fact?usolo_battle_data_id=1001&usolo_battle_user_data_id[]=502", Log);
            // A limit timer reading 09:xx shows the countdown has started and has been running for
            // under a minute.
            Assert.Matches("LimitTimeText  \"09:[0-9][0-9]\"", Engine.Show());
        }

        [Fact]
        public void ASkillIsSentThroughTheReflectorAndALongPressShowsItsInfo()
        {
            EnterBattle();
            UseSkill(1);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/skill_attack_fact?usolo_battle_data_id=1001&usolo_battle_skill_data_id=301"), 5f));
            Engine.Wait(2.5f);
            // A short engine wait after slot 1's skill, after which enemy_201 must no longer
            // appear at that indentation in the dump.
            Assert.DoesNotContain("\n  enemy_201", Engine.Show());
            // OnPress on slot 2 is treated as a long press: it asks for skill_info on 302 instead
            // of firing. The skill fires only once ActivateBtn is clicked in the info panel.
            Engine.Send("Skill_2", "OnPress", null);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/skill_info?usolo_battle_data_id=1001&usolo_battle_skill_data_id=302"), 5f));
            Assert.True(RunUntil(() => Engine.Show().Contains("SkillName  \"Slash\""), 5f));
            Assert.True(Engine.Click("ActivateBtn"));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/skill_attack_fact?usolo_battle_data_id=1001&usolo_battle_skill_data_id=302"), 5f));
        }

        [Fact]
        public void ASkillSlotFiresAgainOnlyAfterItsCooldown()
        {
            const string Request = "GET /usolo_api/skill_attack_fact?usolo_battle_data_id=1001&usolo_battle_skill_data_id=301";
            EnterBattle();
            UseSkill(1);
            Assert.True(RunUntil(() => Log.Contains(Request), 5f));
            // The click on the next line still succeeds, but no second skill_attack_fact may be
            // sent during the following five engine seconds.
            Engine.Wait(1f);
            Assert.True(Engine.Click("Skill_1_Btn"));
            Engine.Wait(5f);
            // Two parts mean exactly one request so far. After the later click, three parts mean
            // the second request went out.
            Assert.Equal(2, Log.Split(Request).Length);
            Assert.True(Engine.Click("Skill_1_Btn"));
            Assert.True(RunUntil(() => Log.Split(Request).Length == 3, 5f));
        }

        [Fact]
        public void AnAutoDrivenMembersAttackIsShown()
        {
            EnterBattle();
            // Both the CPU member's attack animation and a 50 damage number must be in the same
            // dump before the limit.
            Assert.True(RunUntil(() => Engine.Show().Contains("cpu-0002 [SoldierAction, SkillAction]  anim \"SC_job_attack\"") && Engine.Show().Contains("DamageNum  \"<color=#FFFFFF>50</color>\""), 10f));
        }

        [Fact]
        public void AutoModeFiresASkill()
        {
            // Set before the battle starts so the scene reads auto mode on entry. The check
            // accepts any skill id, since the chosen skill is not fixed.
            PlayerPrefs.SetInt(SingleCampaign.UsoloDataStore.CLIENT_SETTING_AUTO_MODE, 1);
            EnterBattle();
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/skill_attack_fact?usolo_battle_data_id=1001&usolo_battle_skill_data_id="), 15f));
        }

        [Fact]
        public void AttackFactsDamageEnemiesAndMembers()
        {
            EnterBattle();
            // The 80 damage comes from the tick's attack facts before any input. The 150 after
            // slot 1 and the SP of 90 or 95 show that the skill's fact was applied as well.
            Assert.True(RunUntil(() => Engine.Show().Contains("DamageNum  \"<color=#FFFFFF>80</color>\""), 10f));
            UseSkill(1);
            Assert.True(RunUntil(() => Engine.Show().Contains("DamageNum  \"<color=#FFFFFF>150</color>\""), 5f));
            Assert.True(RunUntil(() => Engine.Show().Contains("SPText  \"90/100\"") || Engine.Show().Contains("SPText  \"95/100\""), 5f));
        }

        [Fact]
        public void DefeatingAWaveBringsTheNextOne()
        {
            EnterBattle();
            // Slot 2's skill is what ends wave 1 here: the next wave is initialized and wave 11 is
            // finalized. The dump then shows wave 2 of 2, enemy_203, and the updated bronze and
            // money counters.
            UseSkill(2);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/initialize_wave_fact?usolo_battle_data_id=1001"), 10f));
            Assert.Contains("GET /usolo_api/finalize_wave?usolo_battle_data_id=1001&usolo_battle_wave_data_id=11", Log);
            Assert.True(RunUntil(() => Engine.Show().Contains("WaveStartAnim_0000_text  \"<size=30>2</size><size=25>/2</size>\""), 10f));
            Assert.Contains("enemy_203 [EnemyActionPlayer", Engine.Show());
            Assert.Contains("BronzeText  \"2\"", Engine.Show());
            Assert.Contains("MoneyText  \"200\"", Engine.Show());
        }

        [Fact]
        public void ClearingTheLastWaveOpensTheResultPage()
        {
            EnterBattle();
            UseSkill(2);
            // The second wave's enemy must be on screen before slot 3 fires. Otherwise the skill
            // would hit the first wave instead of clearing the last one.
            Assert.True(RunUntil(() => Engine.Show().Contains("enemy_203 [EnemyActionPlayer"), 10f));
            UseSkill(3);
            // result=1 in the result page link stands for the cleared battle, in contrast to the
            // resign test's result=2.
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded ") && Log.Contains("usolo/result?usolo_battle_user_data_id=501&result=1"), 20f));
        }
    

        [Fact]
        public void ResigningEndsTheBattleInDefeat()
        {
            EnterBattle();
            // Calls the popup's handler directly instead of clicking through the menu. The check
            // then looks for the reflector's resign_user answer to sid1.
            Engine.Send("ResignPopup", "ResignButton_OnClick", null);
            Assert.True(RunUntil(() => Log.Contains("[reflector] -> sid1 response:resign_user"), 5f));
            Assert.True(RunUntil(() => Log.Contains("usolo/result?usolo_battle_user_data_id=501&result=2"), 10f));
        }

        [Fact]
        public void ALockedOnEnemyIsSharedAndTargeted()
        {
            EnterBattle();
            Assert.True(Engine.Click("LockOnBtn"));
            // The lock-on is written to shared storage as version 1 of the enemy_target key, which
            // maps this member's id 501 to enemy 201. The skill request then carries the same
            // enemy as its target.
            Assert.True(RunUntil(() => Log.Contains("\"key\":\"enemy_target\",\"version\":1,\"value\":\"{\"501\":201}\""), 5f));
            Assert.Contains("TargetNum  \"1\"", Engine.Show());
            UseSkill(1);
            Assert.True(RunUntil(() => Log.Contains("usolo_battle_skill_data_id=301&target_usolo_battle_enemy_data_id=201"), 5f));
        }

        [Fact]
        public void AChatMessageIsPostedAndShownOverTheMember()
        {
            EnterBattle();
            Engine.Send("ChatView", "ChatManualInputField_OnEndEdit", "hello");
            Engine.Send("ChatView", "Submit", null);
            Assert.True(RunUntil(() => Engine.Show().Contains("MessageLabel  \"hello\""), 5f));
            // Finds the balloon by both name and text, then checks that its nearest SoldierAction
            // parent is this player's soldier, so the message is drawn over the right member.
            var balloon = GameObject.FindObjectsOfType<UnityEngine.UI.Text>().First(t => t.name == "MessageLabel" && t.text == "hello");
            Assert.Equal("u-0001", balloon.gameObject.GetComponentInParent<SingleCampaign.SoldierAction>().name);
            Assert.Contains("POST /usolo_api/chat_fact cookie PHPSESSID=sample-session-0001 body {\"501\":{\"message\":\"hello\",\"is_record_log\":true}}", Log);
            Engine.Send("ChatLog", "DispLogs", null);
            Assert.Contains("NameAndTime  \"<color=yellow>Sample</color>", Engine.Show());
            Assert.Contains("Text  \"hello\"", Engine.Show());
            // The preset phrase must be absent before DispPresetList and present after it. This
            // shows the preset list only fills on demand.
            Assert.DoesNotContain("よろしく", Engine.Show());
            Engine.Send("AutoMessage", "DispPresetList", null);
            Assert.Contains("Text  \"よろしく\"", Engine.Show());
        }

        [Fact]
        public void APauseClosesTheSocketAndTheResumeJoinsAgain()
        {
            EnterBattle();
            // Pause and resume are sent as string arguments. After the pause the reflector must
            // log that the user left the room. After the resume, main_view is fetched by battle id
            // and a new socket joins as entry 2.
            Engine.Send("GameManager", "OnApplicationPause", "true");
            Assert.True(RunUntil(() => Log.Contains("[reflector] u-0001 left room 1001"), 5f));
            Engine.Send("GameManager", "OnApplicationPause", "false");
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/main_view?usolo_battle_data_id=1001"), 5f));
            Assert.True(RunUntil(() => Log.Contains("[reflector] sid2 connects to /march") && Log.Contains("joined room 1001 as entry 2"), 10f));
            Assert.True(EnemyAttacksKeepComing());
        }
    

        [Fact]
        public void PoisonTakesHpAndSpeedChangesAnEnemysInterval()
        {
            EnterBattle();
            // Two successive poison log lines with HP falling 980 then 960 show the effect applies
            // on more than one tick. The status icon and enemy 202's attack are checked
            // afterwards.
            Assert.True(RunUntil(() => Log.Contains("毒でHPが減少！980"), 10f));
            Assert.True(RunUntil(() => Log.Contains("毒でHPが減少！960"), 10f));
            Assert.Contains("CharStatusEffect_020", Engine.Show());
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/enemy_attack_fact?usolo_battle_data_id=1001&usolo_battle_enemy_data_id[]=202 "), 10f));
        }
    

        [Fact]
        public void SpSpeedUpRaisesTheSpAddedEachTick()
        {
            var data = SampleCopy();
            var init = Path.Combine(data, "usolo_api", "initialize_fact.json");
            // The search string has to match the sample file exactly, including its newlines and
            // three-space indent. If it doesn't match, the file is written back unchanged. The
            // edit starts SP at 0 and adds status effect 30 with value 3.
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"sp\": 100,\n   \"sp_regain\": 5,\n   \"statuses\": [],", "\"sp\": 0,\n   \"sp_regain\": 5,\n   \"statuses\": [{\"status_effect\": 30, \"value\": 3, \"valid\": true, \"duration_date\": 1700000610, \"start_date\": 1700000010, \"level\": 1}],"));
            StartServer(data: data);
            EnterBattle();
            // Captures the SP numerator currently shown. Group 1 is empty if the pattern is
            // missing, and then the int.Parse further down throws.
            var sp = Regex.Match(Engine.Show(), "SPText  \"(\\d+)/100\"").Groups[1].Value;
            Assert.True(RunUntil(() => !Engine.Show().Contains("SPText  \"" + sp + "/100\""), 5f));
            // The first change must be exactly +8, the 5 of sp_regain plus the 3 of the added
            // status. For example, 0/100 must step to 8/100.
            Assert.Contains("SPText  \"" + (int.Parse(sp) + 8) + "/100\"", Engine.Show());
        }

        [Fact]
        public void AFailedRequestThroughTheReflectorShowsTheErrorPopup()
        {
            var data = SampleCopy();
            // With the answer file gone the server has nothing for the skill request. The error
            // popup must appear, and the log must show a 404 status relayed through the reflector.
            File.Delete(Path.Combine(data, "usolo_api", "skill_attack_fact.json"));
            StartServer(data: data);
            EnterBattle();
            UseSkill(1);
            Assert.True(RunUntil(() => Engine.Show().Contains("MessageText  \"エラーが発生しました。\""), 5f));
            Assert.Contains("\"http_status_code\":\"404\"", Log);
        }
    

        [Fact]
        public void ADefeatedPlayerIsOfferedAContinueAndRespawns()
        {
            var data = SampleCopy();
            var attack = Path.Combine(data, "usolo_api", "enemy_attack_fact.json");
            // Every "hp": 920 in the enemy attack becomes 0, so the tick's attack downs the player
            // and the continue popup opens.
            File.WriteAllText(attack, File.ReadAllText(attack).Replace("\"hp\": 920", "\"hp\": 0"));
            StartServer(data: data);
            EnterBattle();
            Assert.True(RunUntil(() => Engine.Show().Contains("ContinueMessageText  \"Continue the battle?\""), 10f));
            // The CPU member's attack of the same tick also finds the player down and asks again: the tap comes after that answer.
            Engine.Wait(0.5f);
            Engine.Send("ContinuePopup", "ContinueDialog_ContinueButton_OnClicked", null);
            Assert.True(RunUntil(() => Log.Contains("[reflector] -> sid1 response:respawn_user"), 5f));
            Assert.DoesNotContain("ContinueMessageText", Engine.Show());
        }
    

        [Fact]
        public void AFullGaugeJoinsTheTeamAttackWhichDamagesTheEnemies()
        {
            var data = SampleCopy();
            var init = Path.Combine(data, "usolo_api", "initialize_fact.json");
            // The Replace sets every "uattack_gage": 0 in the file to 100 before parsing. Copies
            // of member index 1 are then added with ids 503 to 505 and their gauge reset to 0, for
            // five members in all.
            var fact = JsonNode.Parse(File.ReadAllText(init).Replace("\"uattack_gage\": 0,", "\"uattack_gage\": 100,"));
            for (var id = 503; id <= 505; id++)
            {
                var member = JsonNode.Parse(fact["members"][1].ToJsonString());
                member["uuid"] = "cpu-0" + id;
                member["usolo_battle_user_data_id"] = id;
                member["uattack_gage"] = 0;
                fact["members"].AsArray().Add(member);
            }
            File.WriteAllText(init, fact.ToJsonString());
            StartServer(data: data);
            EnterBattle();
            Assert.True(RunUntil(() => Engine.Show().Contains("anim \"SamkinAttackReadyShowButtonAnimLoop\""), 5f));
            Assert.True(Engine.Click("joinButton"));
            Engine.Wait(0.1f);
            Engine.Send("cardButtonB", "Down", null);
            // A real-time pause while cardButtonB is held down. The info request for card 5012 and
            // its description are expected after it, and then the tap on card A joins with 5011.
            System.Threading.Thread.Sleep(600);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/uattack_info?usolo_battle_data_id=1001&usolo_battle_uattack_card_data_id=5012"), 5f));
            Assert.True(RunUntil(() => Engine.Show().Contains("Description  \"Another sample card\""), 5f));
            Assert.True(Engine.Click("cardButtonA"));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/samkin_attack_join?usolo_battle_data_id=1001&usolo_battle_uattack_card_data_id=5011"), 5f));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/samkin_attack_fire?usolo_battle_data_id=1001"), 5f));
            // The CPU join for member 502 must already be in the log once fire has been requested.
            Assert.Contains("GET /usolo_api/samkin_attack_cpu_join?usolo_battle_data_id=1001&usolo_battle_user_data_id[]=502", Log);
            Assert.True(RunUntil(() => Log.Contains("GET /img/gvg/cutin/1002_kakusei.png"), 5f));
            Assert.True(RunUntil(() => Engine.Show().Contains("unisonAttackText  \"Unison Strike\""), 30f));
            // Six parts mean five idle ActionAnimators, one for each of the five members set up
            // above, so every attacker has returned to idle.
            Assert.True(RunUntil(() => Engine.Show().Split("ActionAnimator  anim \"idle\"").Length == 6, 10f));
            Assert.True(RunUntil(() => Log.Contains("\"is_during\":false"), 10f));
            // A 150 damage number is checked only after is_during false is logged, which the test
            // treats as the team attack having finished.
            Assert.Contains("DamageNum  \"<color=#FFFFFF>150</color>\"", Engine.Show());
        }

        [Fact]
        public void ATeamAttackWithNoFireAnswerIsAbortedAfterItsDeadline()
        {
            var data = SampleCopy();
            var init = Path.Combine(data, "usolo_api", "initialize_fact.json");
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"uattack_gage\": 0,", "\"uattack_gage\": 100,"));
            // With no fire answer file the team attack is left hanging. The join container stays
            // up until the real-time sleep of 10.5 seconds passes. After it, is_during false must
            // be logged, the gauge's ready animation must be back, and the join container must be
            // gone.
            File.Delete(Path.Combine(data, "usolo_api", "samkin_attack_fire.json"));
            StartServer(data: data);
            EnterBattle();
            Assert.True(RunUntil(() => Engine.Show().Contains("anim \"SamkinAttackReadyShowButtonAnimLoop\""), 5f));
            Assert.True(Engine.Click("joinButton"));
            Assert.True(Engine.Click("cardButtonA"));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/samkin_attack_fire?usolo_battle_data_id=1001"), 5f));
            Assert.Contains("joinInContainer", Engine.Show());
            System.Threading.Thread.Sleep(10500);
            Assert.True(RunUntil(() => Log.Contains("\"is_during\":false"), 5f));
            Assert.Contains("gaugeContainer  anim \"SamkinAttackReadyShowButtonAnim", Engine.Show());
            Assert.DoesNotContain("joinInContainer", Engine.Show());
        }

        [Fact]
        public void AStampFromThePaletteIsPostedAndShown()
        {
            EnterBattle();
            // The palette is opened only after the stamp list reports stamp01, so the click finds
            // its button.
            Assert.True(RunUntil(() => Log.Contains("stamp list info ... stamp01"), 5f));
            Engine.Send("StampCanvas", "DispStamp", null);
            Assert.True(Engine.Click("stamp01"));
            Assert.True(RunUntil(() => Log.Contains("body {\"501\":{\"message\":\"stamp01\",\"is_record_log\":true}}"), 5f));
            Assert.True(RunUntil(() => Engine.Show().Contains("StampImage  sprite"), 5f));
            // The used stamp is kept in PlayerPrefs as a JSON array of names.
            Assert.Equal("[\"stamp01\"]", PlayerPrefs.GetString("STAMP_HISTORY"));
        }
    

        [Fact]
        public void TheMenusReloadFetchesTheBattleAgain()
        {
            EnterBattle();
            // The click is retried inside RunUntil because the reload button may not be clickable
            // at once.
            Assert.True(RunUntil(() => Engine.Click("ReloadButton"), 3f));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/main_view?usolo_battle_data_id=1001"), 5f));
            Assert.True(RunUntil(() => Log.Contains("joined room 1001 as entry 2"), 10f));
            // Three parts mean a second InitializeFact for this user, the one after the reload.
            Assert.True(RunUntil(() => Log.Split("OnTrigger_InitializeFact: u-0001").Length == 3, 10f));
            Assert.True(EnemyAttacksKeepComing());
        }
    

        [Fact]
        public void ALostReflectorShowsTheDisconnectPopupAndReconnectReloadsTheScene()
        {
            // StartServer returns its URL. It is restarted on the same address with the trailing
            // slash trimmed, so the client's reconnect reaches it.
            var url = StartServer();
            EnterBattle();
            StopServer();
            Assert.True(RunUntil(() => Engine.Show().Contains("DisconnectPopupObject"), 10f));
            StartServer(url.TrimEnd('/'));
            Engine.Send("DisconnectPopup", "ReconnectButton_OnClick", null);
            Assert.True(RunUntil(() => Log.Split("OnTrigger_InitializeFact: u-0001").Length == 3, 20f));
            // The whole log is checked, so any exception during the disconnect and reload fails
            // the test.
            Assert.DoesNotContain("Exception", Log);
        }
    

        [Fact]
        public void TheAutomaticReloadAfterALostReflectorKeepsTheBattleGoing()
        {
            var data = SampleCopy();
            var init = Path.Combine(data, "usolo_api", "initialize_fact.json");
            // The category of 1 in the sample is changed to 3 for this battle. After the outage,
            // 14 engine seconds pass before the server is back. The client must then fetch
            // main_view by battle id without a reconnect button being pressed.
            File.WriteAllText(init, File.ReadAllText(init).Replace("\"category\": 1,", "\"category\": 3,"));
            var url = StartServer(data: data);
            EnterBattle();
            StopServer();
            Assert.True(RunUntil(() => Engine.Show().Contains("DisconnectPopupObject"), 10f));
            Engine.Wait(14f);
            StartServer(url.TrimEnd('/'), data);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/main_view?usolo_battle_data_id=1001"), 5f));
            Assert.True(EnemyAttacksKeepComing());
            UseSkill(2);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/initialize_wave_fact"), 10f));
            // Two parts mean exactly one chat_fact POST in the whole run.
            Assert.Equal(2, Log.Split("POST /usolo_api/chat_fact").Length);
        }

        [Fact]
        public void AChatMessageAfterAShortOutageIsLoggedOnce()
        {
            var url = StartServer();
            EnterBattle();
            StopServer();
            Assert.True(RunUntil(() => Engine.Show().Contains("DisconnectPopupObject"), 10f));
            // A real-time four second outage, shorter than the wait in the automatic reload test.
            System.Threading.Thread.Sleep(4000);
            StartServer(url.TrimEnd('/'));
            // Each check sleeps 10 ms of real time while waiting for the second InitializeFact.
            Assert.True(RunUntil(() => { System.Threading.Thread.Sleep(10); return Log.Split("OnTrigger_InitializeFact: u-0001").Length == 3; }, 12f));
            // No main_view by battle id may appear, so the short outage is expected to rejoin
            // without reloading the scene.
            Assert.DoesNotContain("main_view?usolo_battle_data_id", Log);
            // A second socket joins room 1001 as u-0002 and posts a chat through the reflector, as
            // another member's client would.
            var second = new SocketClient("/march", new BestHTTP.SocketIO.SocketManager(new System.Uri(GlobalDefine.GetReflectorServerUrl("1001")), new BestHTTP.SocketIO.SocketOptions()));
            second.GetUniqueUserIdFunc = () => "u-0002";
            second.Open();
            second.Join("1001");
            second.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer("usolo_api/chat_fact"), "{\"502\":{\"message\":\"hi\",\"is_record_log\":true}}");
            Assert.True(RunUntil(() => Engine.Show().Contains("MessageLabel  \"hi\""), 5f));
            Engine.Send("ChatLog", "DispLogs", null);
            // Two parts mean the chat log holds the message exactly once after the reconnect.
            Assert.Equal(2, Engine.Show().Split("Text  \"hi\"").Length);
            Assert.True(EnemyAttacksKeepComing());
        }

        [Fact]
        public void ASecondMemberJoiningGetsItsOwnSoldier()
        {
            var data = SampleCopy();
            StartServer(data: data);
            EnterBattle();
            // The file is edited after the battle started, so only the next initialize_fact answer
            // has u-0002 as a member and as new_member with id 503.
            var init = Path.Combine(data, "usolo_api", "initialize_fact.json");
            var fact = JsonNode.Parse(File.ReadAllText(init));
            var member = JsonNode.Parse(fact["members"][0].ToJsonString());
            member["uuid"] = "u-0002";
            member["name"] = "Second";
            member["usolo_battle_user_data_id"] = 503;
            fact["members"].AsArray().Add(member);
            fact["new_member"]["uuid"] = "u-0002";
            fact["new_member"]["usolo_battle_user_data_id"] = 503;
            File.WriteAllText(init, fact.ToJsonString());
            var second = new SocketClient("/march", new BestHTTP.SocketIO.SocketManager(new System.Uri(GlobalDefine.GetReflectorServerUrl("1001")), new BestHTTP.SocketIO.SocketOptions()));
            second.GetUniqueUserIdFunc = () => "u-0002";
            second.Open();
            second.Join("1001");
            // An empty body goes with the initialize_fact path, and the second client's request is
            // answered from the edited file.
            second.EmitServer(GlobalDefine.CreateConnectionReflectorAppLoadBalancer("usolo_api/initialize_fact?usolo_battle_data_id=1001"), string.Empty);
            Assert.True(RunUntil(() => Log.Contains("join new member : u-0002"), 10f));
            // The player's own name is shown wrapped in a colour tag, while the new member's is
            // plain.
            Assert.True(RunUntil(() => Engine.Show().Contains("Name  \"Second\"") && Engine.Show().Contains("Name  \"<color=#FFD200FF>Sample</color>\""), 15f));
            Assert.DoesNotContain("Exception", Log);
        }

        [Fact]
        public void AResumeWithNoBattleSavedLeavesForTheCampaignPage()
        {
            EnterBattle();
            // A resume without a pause before it finds no saved battle, so the scene leaves for
            // the campaign page in the Webview scene.
            Engine.Send("GameManager", "OnApplicationPause", "false");
            Assert.True(RunUntil(() => Log.Contains("usolo/ cookie PHPSESSID=sample-session-0001"), 5f));
            Assert.Equal("Webview", Application.loadedLevelName);
        }
    

        [Fact]
        public void TheMemberInfoPanelShowsEachMember()
        {
            EnterBattle();
            Assert.True(Engine.Click("MemberInfoButton"));
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/member_info?usolo_battle_data_id=1001"), 5f));
            // Numbers in the member panel use thousands separators, as in 1,000 and 1,100.
            Assert.True(RunUntil(() => Engine.Show().Contains("HpText  \"920/1,000\""), 5f));
            Assert.Contains("AttackValueText  \"1,100\"", Engine.Show());
        }
    

        [Fact]
        public void AnAilmentRecoveryInAnEnemyAttackLetsTheNextEffectPlay()
        {
            var data = SampleCopy();
            var fact = Path.Combine(data, "usolo_api", "enemy_attack_fact.json");
            // Inserts an effect of category 5 at the head of the effects array, naming enemy 201
            // with hp 300 and damage 0. The usual 80 damage that follows must still be shown.
            File.WriteAllText(fact, File.ReadAllText(fact).Replace("\"effects\": [", "\"effects\": [{\"attribute\": 1, \"category\": 5, \"level\": 1, \"members\": [], \"enemies\": [{\"usolo_battle_enemy_data_id\": 201, \"hp\": 300, \"damage\": 0}]},"));
            StartServer(data: data);
            EnterBattle();
            Assert.True(RunUntil(() => Engine.Show().Contains("DamageNum  \"<color=#FFFFFF>80</color>\""), 10f));
        }

        [Fact]
        public void AnEmptyAilmentRecoveryInASkillLetsTheWaveEnd()
        {
            var data = SampleCopy();
            var fact = Path.Combine(data, "usolo_api", "skill_attack_fact.usolo_battle_skill_data_id=302.json");
            // The inserted category 5 effect names no members and no enemies. Slot 2's skill must
            // still lead to initialize_wave_fact.
            File.WriteAllText(fact, File.ReadAllText(fact).Replace("\"effects\": [", "\"effects\": [{\"attribute\": 1, \"category\": 5, \"level\": 1, \"members\": [], \"enemies\": []},"));
            StartServer(data: data);
            EnterBattle();
            UseSkill(2);
            Assert.True(RunUntil(() => Log.Contains("GET /usolo_api/initialize_wave_fact?usolo_battle_data_id=1001"), 10f));
        }

        [Fact]
        public void AStampWithNoImageLeavesTheOthersInThePalette()
        {
            var data = SampleCopy();
            // The list puts stamp00 before stamp01, and stamp01 must still be listed and
            // clickable.
            File.WriteAllText(Path.Combine(data, "stamp_api", "stamp_list.json"), "[\"stamp00\", \"stamp01\"]");
            StartServer(data: data);
            EnterBattle();
            Assert.True(RunUntil(() => Log.Contains("stamp list info ... stamp01"), 5f));
            Engine.Send("StampCanvas", "DispStamp", null);
            Assert.True(Engine.Click("stamp01"));
        }

        [Fact]
        public void AnHtmlAnswerToTheMainViewIsShownInTheWebView()
        {
            var data = SampleCopy();
            File.Delete(Path.Combine(data, "usolo_api", "main_view.json"));
            // The JSON answer is replaced by an HTML page. The client has to show it in the
            // Webview scene, where the page's link is logged.
            File.WriteAllText(Path.Combine(data, "usolo_api", "main_view.html"), "<html><body><h1>Maintenance</h1><a href=\"../\">Top</a></body></html>");
            StartServer(data: data);
            LogIn();
            Tap(Campaign);
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview" && Log.Contains("link ../"), 10f));
        }
    }
}
