/*
 * Drives the guild-battle fortune-draw flow end to end on top of Player. Each test logs in,
 * follows a web-view link into a scene, then steps game time with RunUntil and Engine.Wait while
 * checking UI text, animator states and the captured log. The first test covers the panel in the
 * GVG scene, the second covers the collecting run in the Omikuji scene through to the return, and
 * the third edits a copy of the sample data before starting the server so that a run resumes
 * partway. Request checks search the captured log as one growing string, so any count includes
 * every earlier request of the same test.
 */
using System.IO;
using Gemini;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OmikujiTests : Player
    {
        /// <summary>
        /// Reading the text throws when the object is absent, so a polling condition whose object
        /// may not exist yet must check Find for null before calling this.
        /// </summary>
        static string TextOf(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

        [Fact]
        public void ThePanelInTheGuildBattleDrawsOnceAndLeadsToTheMiniGame()
        {
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=GVG&battle_status=1&sound_type=1&background_type=1");
            Assert.True(RunUntil(() => Application.loadedLevelName == "GVG", 5f));
            Engine.Wait(1f);
            Assert.True(Engine.Click("OmikujiBtn"));
            // The && short-circuits, so TextOf is only called once the panel exists; the fifth
            // text must then show the draw count from the info answer.
            Assert.True(RunUntil(() => GameObject.Find("OmikujiPanel/OmikujiText_5") != null && TextOf("OmikujiPanel/OmikujiText_5") == "3個", 5f));
            Assert.Equal("40", TextOf("SpGauge/SpNumWrapper/NowSp"));
            Assert.Equal("120", TextOf("SpGauge/SpNumWrapper/MaxSp"));
            // Split returns one more piece than there are matches, so a length of 3 means the info
            // endpoint has been requested exactly twice so far.
            Assert.True(RunUntil(() => Log.Split("GET /gvg/gvg_fortune_info").Length == 3, 6f));

            // Two clicks in a row, yet the check below wants a Split length of 2, which is exactly
            // one fact request, so the second click must not send another draw.
            Assert.True(Engine.Click("UseOmikujiBtn"));
            Assert.True(Engine.Click("UseOmikujiBtn"));
            Engine.Wait(0.5f);
            Assert.Equal(2, Log.Split("GET /gvg/gvg_fortune_fact").Length);
            Assert.Contains("unity_files/gvg/omikuji_omikuji_lv05.png", Log);
            Assert.Contains("[audio] play \"" + DataPath + "/unity_files/sound/se/101.ogg\"", Log);
            Assert.NotNull(GameObject.Find("Omikuji_Card/omikuji_img").GetComponent<SpriteRenderer>().sprite);
            Assert.True(GameObject.Find("Omikuji_Card").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("omikuji_bounce"));
            // After the single draw the shown count drops from the 3 on the panel to 2, and the
            // panel itself is gone.
            Assert.Equal("2個", TextOf("UI_root_Canvas/OmikujiCntText"));
            Assert.Null(GameObject.Find("OmikujiPanel"));

            // Reopens the panel and closes it, then reopens it and takes the solo button, which
            // must send the collect info request and land in the Omikuji scene.
            Assert.True(Engine.Click("OmikujiBtn"));
            Engine.Wait(0.5f);
            Assert.True(Engine.Click("OmikujiCloseBtn"));
            Assert.Null(GameObject.Find("OmikujiPanel"));
            Assert.True(Engine.Click("OmikujiBtn"));
            Engine.Wait(0.5f);
            Assert.True(Engine.Click("ToSoloBtn"));
            Assert.True(RunUntil(() => Log.Contains("GET /gvg/collect_gvg_fortune_info"), 5f));
            Assert.Equal("Omikuji", Application.loadedLevelName);
        }

        /// <summary>
        /// The runner is advanced by sending TouchRun directly, ten times 0.2 s apart, until the
        /// first collect request with coin_type=0 appears; the ball and the resume check are then
        /// triggered by message as well.
        /// </summary>
        [Fact]
        public void TheRunnerCollectsEverySlipAndACoinThenGoesBackToTheBattle()
        {
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=Omikuji");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Omikuji" && TextOf("NextGetDistanceMax") == "/100", 5f));
            Assert.Null(GameObject.Find("LoadingObj"));
            for (int i = 0; i < 10; i++)
            {
                Engine.Send("OmikujiCollect", "TouchRun", null);
                Engine.Wait(0.2f);
            }
            Assert.True(RunUntil(() => Log.Contains("GET /gvg/collect_gvg_fortune_fact?coin_type=0"), 2f));
            Assert.False(Object.FindObjectOfType<OmikujiCollect>().isHatsumeRun);
            Engine.Send("takara0", "AppearBallCall", null);
            Assert.True(RunUntil(() => GameObject.Find("OmikujiNum1") != null, 3f));
            Assert.NotNull(GameObject.Find("GetPointIcon0"));
            Engine.Send("Hatsume", "RunResumeCheck", null);
            Assert.True(Object.FindObjectOfType<OmikujiCollect>().isHatsumeRun);

            string shown = null;
            bool iconShown = false;
            // At most 1000 steps of 0.1 s, so up to 100 s of game time, ending early once the
            // scene changes. Each step notes whether the coin icon was ever seen, keeps the latest
            // coin text, nudges the runner every 40 steps (4 s) and clicks any coin that has
            // spawned.
            for (int step = 0; step < 1000 && Application.loadedLevelName == "Omikuji"; step++)
            {
                iconShown |= GameObject.Find("IconCoin") != null;
                if (GameObject.Find("GetCoinNum/text_getCoinNum") != null) shown = TextOf("GetCoinNum/text_getCoinNum");
                if (step % 40 == 0) Engine.Send("OmikujiCollect", "TouchRun", null);
                if (Engine.HasObject("coin_obj")) Engine.Click("coin_obj");
                Engine.Wait(0.1f);
            }
            Assert.True(iconShown);
            // This is the last coin text seen before the scene was left, not a value read after
            // the return.
            Assert.Equal("+300両", shown);
            Assert.Contains("GET /gvg/collect_gvg_fortune_fact?coin_type=2", Log);
            Assert.Equal("GVG", Application.loadedLevelName);
        }

        [Fact]
        public void AResumedRunStartsAtTheFirstSlipNotYetTaken()
        {
            // The edit must happen before StartServer, and starting the server here makes LogIn
            // skip starting the default one on the unchanged sample data.
            var data = SampleCopy();
            var info = Path.Combine(data, "gvg/collect_gvg_fortune_info.json");
            File.WriteAllText(info, File.ReadAllText(info).Replace("\"gvg_fortune_num\":0", "\"gvg_fortune_num\":2"));
            StartServer(data: data);
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=Omikuji");
            // Waits for any non-empty distance text, then expects /200 instead of the /100 of a
            // fresh run; the first slip point is gone while its icon and the second slip number
            // remain.
            Assert.True(RunUntil(() => Application.loadedLevelName == "Omikuji" && TextOf("NextGetDistanceMax") != "", 5f));
            Assert.Equal("/200", TextOf("NextGetDistanceMax"));
            Assert.Null(GameObject.Find("GetPoint1"));
            Assert.NotNull(GameObject.Find("GetPointIcon1"));
            Assert.NotNull(GameObject.Find("OmikujiNum2"));
        }
    }
}
