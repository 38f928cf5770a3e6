// Stand-in of Unity's engine, not the engine: WWW does real HTTP (and reads file:// URLs and local
// paths) in the background; a frame waits for the requests in flight, so game time doesn't pass while
// they run. A `*.example` host goes to the server that EXAMPLE_HOSTS_URL names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<Task> inFlight = new List<Task>();

        volatile bool done;
        byte[] body = new byte[0];
        string failure;
        Dictionary<string, string> headersReceived = new Dictionary<string, string>();

        public WWW(string url) : this(url, (byte[])null, null) { }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            if (url.StartsWith("file://", StringComparison.Ordinal) || Path.IsPathRooted(url))
            {
                var path = Path.IsPathRooted(url) ? url : Uri.UnescapeDataString(url.Substring("file://".Length));
                if (File.Exists(path)) body = File.ReadAllBytes(path);
                else failure = "Couldn't open file " + path;
                done = true;
                return;
            }
            var task = Task.Run(() => Send(ToExampleServer(url), postData, headers));
            lock (inFlight) inFlight.Add(task);
        }

        /// <summary>The samples' fixed `*.example` hosts go to the server that EXAMPLE_HOSTS_URL names, when it is set.</summary>
        static string ToExampleServer(string url)
        {
            var server = Environment.GetEnvironmentVariable("EXAMPLE_HOSTS_URL");
            Uri uri;
            if (string.IsNullOrEmpty(server) || !Uri.TryCreate(url, UriKind.Absolute, out uri) || !uri.Host.EndsWith(".example", StringComparison.Ordinal)) return url;
            return server.TrimEnd('/') + uri.PathAndQuery;
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content == null) continue;
                            request.Content.Headers.Remove("Content-Type");
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    }
                }
                using (var response = await client.SendAsync(request))
                {
                    body = await response.Content.ReadAsByteArrayAsync();
                    var received = new Dictionary<string, string>();
                    received["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers.Concat(response.Content.Headers)) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    headersReceived = received;
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            finally
            {
                done = true;
            }
        }

        internal static void AwaitInFlight()
        {
            Task[] tasks;
            lock (inFlight)
            {
                inFlight.RemoveAll(t => t.IsCompleted);
                tasks = inFlight.ToArray();
            }
            if (tasks.Length > 0) Task.WaitAll(tasks, TimeSpan.FromSeconds(30));
        }

        public string url { get; private set; }

        public bool isDone { get { return done; } }

        /// <summary>
        /// Only 0 or 1 in this stub; Unity reports fractional download progress.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }

        public string error { get { return done ? failure : null; } }

        public byte[] bytes { get { return done ? body : new byte[0]; } }

        public string text
        {
            get
            {
                if (!done) return "";
                var s = Encoding.UTF8.GetString(body);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public string data { get { return text; } }

        /// <summary>A blank texture of the image's size (from its PNG/JPEG header), named after the file so `show` tells it.</summary>
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(url.Split('?')[0]) };
                if (done) tex.LoadImage(body);
                return tex;
            }
        }

        public Texture2D textureNonReadable { get { return texture; } }

        public void LoadImageIntoTexture(Texture2D tex) { if (done) tex.LoadImage(body); }

        public Dictionary<string, string> responseHeaders { get { return headersReceived; } }

        public AssetBundle assetBundle
        {
            // The downloaded bytes are never decoded: this stub gives an empty AssetBundle named
            // after the file, where Unity loads the bundle's contents.
            get { return done && failure == null ? new AssetBundle { name = Path.GetFileName(url) } : null; }
        }

        /// <summary>A blank clip named after the file.</summary>
        public AudioClip GetAudioClipCompressed() { return new AudioClip { name = Path.GetFileName(url) }; }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a running request and frees its
        /// resources.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8); }

        public static string UnEscapeURL(string s) { return System.Web.HttpUtility.UrlDecode(s, Encoding.UTF8); }
    }

    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }

        public Dictionary<string, string> headers
        {
            get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; }
        }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); }
        }
    }
}
