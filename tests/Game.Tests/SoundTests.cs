/*
 * Exercises the sound system through xUnit facts built on Player. Each fact logs in, asks
 * SoundManager for clips, often named through SoundMapper.Solve, and advances the engine. It then
 * finds the playing AudioSource by the end of its clip path and checks loop, offset, volume and
 * filters.
 */
using System.IO;
using System.Linq;
using Creative.Sound;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SoundTests : Player
    {
        /// <summary>
        /// Returns the first playing source whose clip name ends with the given path, or null.
        /// Callers pass the folder too, so sound/bgm/1.ogg is not confused with a file of the same
        /// name in another folder.
        /// </summary>
        static AudioSource Playing(string file)
        {
            return Object.FindObjectsOfType<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name.EndsWith(file));
        }

        [Fact]
        public void MappedSoundsPlayAndTheVoiceDucksTheBGM()
        {
            LogIn();
            SoundManager.Instance.PlayBGM(SoundMapper.Solve("title"));
            SoundManager.Instance.PlaySE(SoundMapper.Solve("button"));
            Engine.Frame();
            var bgm = Playing("sound/bgm/1.ogg");
            Assert.True(bgm.loop);
            Assert.Equal(0.5f, bgm.GetComponent<AudioPerformer>().PlaybackOffset);
            Assert.NotNull(Playing("sound/se/101.ogg"));

            SoundManager.Instance.PlayVoice(SoundMapper.Solve("greeting"));
            // At 0.4 s into the voice, the BGM must be at most a quarter of its volume and sit
            // behind a 2000 Hz low-pass filter.
            Engine.Wait(0.4f);
            Assert.NotNull(Playing("sound/voice/201.ogg"));
            Assert.InRange(bgm.volume, 0f, 0.25f);
            Assert.Equal(2000f, bgm.GetComponent<AudioLowPassFilter>().cutoffFrequency);

            // After 1.5 s more, the volume is back at 1 (to three decimals) and the filter
            // component is gone.
            Engine.Wait(1.5f);
            Assert.Equal(1f, bgm.volume, 3);
            Assert.Null(bgm.GetComponent<AudioLowPassFilter>());
        }

        [Fact]
        public void AnSEThatPlayedToItsEndGivesItsSourceBack()
        {
            LogIn();
            SoundManager.Instance.PlaySE(SoundMapper.Solve("button"));
            Engine.Frame();
            Assert.NotNull(Playing("sound/se/101.ogg"));

            // Once the SE has played out, neither the PlayingBackSE list nor any AudioPerformer
            // remains.
            Engine.Wait(1.5f);
            Assert.Empty(SoundManager.Instance.PlayingBackSE);
            Assert.Empty(Object.FindObjectsOfType<AudioPerformer>());
        }

        [Fact]
        public void AnAttributeFileWithoutAVoiceGroupStillGivesTheBGMItsOffset()
        {
            var data = SampleCopy();
            var file = Path.Combine(data, "unity_files", "json", "sound_attribute.json");
            // The empty voice group is cut from a copied attribute file, and the server starts on
            // that copy.
            File.WriteAllText(file, File.ReadAllText(file).Replace(", \"voice\": {}", ""));
            StartServer(data: data);
            LogIn();
            SoundManager.Instance.PlayBGM(SoundMapper.Solve("title"));
            Engine.Frame();
            var bgm = Playing("sound/bgm/1.ogg");
            Assert.NotNull(bgm);
            Assert.Equal(0.5f, bgm.GetComponent<AudioPerformer>().PlaybackOffset);
        }

        [Fact]
        public void ASoundTurnedOffInTheSavedSettingsStaysSilent()
        {
            // The setting is saved before LogIn under webview.se. The last assert reads it back as
            // 0 under sound-config-se, so SE stays silent while BGM plays.
            PlayerPrefs.SetString("webview.se", "0");
            LogIn();
            SoundManager.Instance.PlaySE("101");
            SoundManager.Instance.PlayBGM("1");
            Engine.Frame();
            Assert.Null(Playing("sound/se/101.ogg"));
            Assert.NotNull(Playing("sound/bgm/1.ogg"));
            Assert.Equal(0, PlayerPrefs.GetInt("sound-config-se"));
        }
    }
}
