using Aries.Login;
using Gemini;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class LoginTests : Player
    {
        [Fact]
        public void LoginRegistersOnTheServerAndOpensTheWebview()
        {
            StartServer();
            Engine.LoadFirstScene("Login");

            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 10f));
            // The register body and the session cookie from the reply are checked in the captured
            // log.
            Assert.Contains("[server] POST /login/register body {\"uuid\":\"XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX\"", Log);
            Assert.Contains("\"urlParam\":\"login/register\"", Log);
            Assert.Equal("sample-session-0001", LoginManager.Instance().GetSessionId());
            Assert.Equal("10001", LoginDataStore.Instance.Uid);
            Assert.True(RunUntil(() => Log.Contains("cookie PHPSESSID=sample-session-0001"), 2f));
        }

        [Fact]
        public void AFailedLoginAsksToRetryAndTheRetryLogsIn()
        {
            // Starts and stops the server only to get an address, so the login fails; the same
            // address is used again for the retry.
            var url = StartServer();
            StopServer();
            Engine.LoadFirstScene("Login");

            NativeDialogViewer dialog = null;
            Assert.True(RunUntil(() => (dialog = Object.FindObjectOfType<NativeDialogViewer>()) != null, 5f));
            Assert.Contains("リトライ", Log);
            Assert.Equal("Login", Application.loadedLevelName);

            StartServer(url.TrimEnd('/'));
            // Closing the dialog starts the retry.
            Engine.Send(dialog.name, "NativeDialog_OnClosed", "");
            Assert.True(RunUntil(() => Application.loadedLevelName == "Webview", 10f));
            Assert.Equal("sample-session-0001", LoginManager.Instance().GetSessionId());
        }

        [Fact]
        public void ARequestValueThePackerCannotWriteFailsInsteadOfBeingLeftOut()
        {
            var args = new System.Collections.Generic.Dictionary<string, object> { { "at", System.DateTime.Now } };
            // A DateTime value makes Pack throw instead of being left out of the packed request.
            Assert.Throws<System.NotSupportedException>(() => new MsgPack.BoxingPacker().Pack(args));
        }
    }
}
