/*
 * Checks the Title scene, with Login stubbed by the constructor: the BlackScreenCover alpha fades,
 * and Login follows near seven seconds or at once after a key press.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TitleTests : Player
    {
        public TitleTests()
        {
            Engine.Scenes["Login"] = () => { };
            Engine.LoadFirstScene("Title");
        }

        [Fact]
        public void TheCoverFadesOutAndInThenLoginIsAsked()
        {
            Engine.Wait(1f);
            var cover = GameObject.Find("BlackScreenCover").GetComponent<SpriteRenderer>();
            Assert.InRange(cover.color.a, 0.4f, 0.6f);
            Engine.Wait(2f);
            Assert.Equal(0f, cover.color.a);
            Engine.Wait(3.5f);
            Assert.Equal("Title", Application.loadedLevelName);

            Assert.True(RunUntil(() => Application.loadedLevelName == "Login", 1f));
            // The waits add up to 1 + 2 + 3.5 = 6.5 s, so Login must arrive 0.4 to 0.7 s later.
            Assert.InRange(Time.time, 6.9f, 7.2f);
        }

        [Fact]
        public void AKeyDuringTheFadeSkipsToLogin()
        {
            Engine.Wait(0.5f);
            Engine.Press(KeyCode.Space);
            Engine.Frame();
            Engine.Frame();
            Assert.Equal("Login", Application.loadedLevelName);
        }
    }
}
