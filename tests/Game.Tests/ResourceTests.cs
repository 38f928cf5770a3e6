/*
 * Tests the start-up download of resources on the way from Login to Webview, using the test
 * server. The first test places a local sound file first and checks that only the other files are
 * fetched, that a .gz bundle is stored unpacked, and that a second LogIn fetches nothing. The
 * second test moves a voice file out of the served copy to force a 404, then puts it back and
 * answers the retry dialog.
 */
using System.IO;
using System.Linq;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ResourceTests : Player
    {
        string Saved(string path) { return Path.Combine(DataPath, path); }

        [Fact]
        public void TheFirstStartDownloadsWhatIsOlderLocallyAndTheNextNothing()
        {
            // A local 101.ogg exists before start, and the test expects it never to be requested,
            // so the download must treat it as current.
            Directory.CreateDirectory(Saved("unity_files/sound/se"));
            File.WriteAllText(Saved("unity_files/sound/se/101.ogg"), "newer");

            StartServer();
            Engine.LoadFirstScene("Login");
            var ui = Object.FindObjectOfType<ResourceUIController>();
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 10f));
            Assert.Contains("GET /unity_files/json/sound_mapper.json", Log);
            Assert.Contains("GET /unity_files/asset_bundle/Android/common_materials.gz", Log);
            Assert.DoesNotContain("GET /unity_files/sound/se/101.ogg", Log);
            // The bundle is stored under its name without .gz, and the compressed file is not
            // kept.
            Assert.Equal("common materials asset bundle\n", File.ReadAllText(Saved("unity_files/asset_bundle/Android/common_materials")));
            Assert.False(File.Exists(Saved("unity_files/asset_bundle/Android/common_materials.gz")));
            Assert.Equal("OggS", File.ReadAllText(Saved("unity_files/sound/bgm/1.ogg")));
            Assert.Equal("100%", ui.proNum.text);
            Assert.Equal(1f, ui.ProgressBar.value);
            Assert.Equal("1797191532", PlayerPrefs.GetString("resourcelist_timestamp"));

            // Records the log length so that only the output of the second login is searched.
            var before = Log.Length;
            LogIn();
            Assert.DoesNotContain("GET /unity_files", Log.Substring(before));
            Assert.Equal("Webview", Application.loadedLevelName);
        }

        [Fact]
        public void AFailedDownloadAsksToRetryAndTheRetryDownloadsAgain()
        {
            var data = SampleCopy();
            File.Move(Path.Combine(data, "unity_files/sound/voice/201.ogg"), Path.Combine(data, "201.ogg"));
            StartServer(data: data);
            Engine.LoadFirstScene("Login");

            NativeDialogViewer dialog = null;
            Assert.True(RunUntil(() => (dialog = Object.FindObjectOfType<NativeDialogViewer>()) != null, 5f));
            Assert.Contains("404 Not Found", Log);
            Assert.Equal("Login", Application.loadedLevelName);
            // The timestamp is not saved when a download fails, so a later start would check the
            // list again.
            Assert.False(PlayerPrefs.HasKey("resourcelist_timestamp"));

            File.Move(Path.Combine(data, "201.ogg"), Path.Combine(data, "unity_files/sound/voice/201.ogg"));
            Engine.Send(dialog.name, "NativeDialog_OnClosed", "");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 5f));
            Assert.True(File.Exists(Saved("unity_files/sound/voice/201.ogg")));
            // Counting lines with the request gives 2: once for the 404 and once for the retry.
            Assert.Equal(2, Log.Split('\n').Count(l => l.Contains("GET /unity_files/sound/voice/201.ogg")));
        }
    }
}
