/*
 * Runs the tutorial battle from a page tap until the Webview scene. It checks the unit names
 * shown, taps through the talk once a second and expects the tutorial page to load.
 */
using Gemini;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : Player
    {
        [Fact]
        public void TheGuideWalksThroughTheBattleToTheTutorialPage()
        {
            LogIn();
            Tap("uniwebview://trasitionscene?scene_name=SingleCampaign_tutorial&user_name=sample");
            Assert.True(RunUntil(() => Application.loadedLevelName == "SingleCampaign_tutorial", 5f));
            Engine.Frame();
            Assert.Equal("<color=#FFD200FF>sample</color>", GameObject.Find("Lhs_1/TutorialUnit/unitName").GetComponent<Text>().text);
            Assert.Equal("[将]伊達政宗", GameObject.Find("Lhs_2/TutorialUnit/unitName").GetComponent<Text>().text);

            // The loop sends at most 200 one-second taps and stops early once Webview loads. If
            // Webview never loads, the RunUntil assert below fails instead of hanging.
            for (int tap = 0; tap < 200 && Application.loadedLevelName != "Webview"; tap++)
            {
                Engine.Send("TalkCtr", "tapWork", null);
                Engine.Wait(1f);
                // By tap 40 the menu shows 1500 money.
                if (tap == 40) Assert.Equal("1500", GameObject.Find("Menu/txtMoney").GetComponent<Text>().text);
            }
            Assert.True(RunUntil(() => Log.Contains("[webview] loaded " + GlobalDefine.CreateConnectionUrl("tutorial/index")), 2f));
        }
    }
}
