// Stand-in of the game's server, not the server: it answers each request from a data folder. The
// path names a file (`/a/b?…` → `a/b.json`, `a/b.html` or `a/b` itself, `/` → `index.html`); an
// image with no file is a blank PNG; anything else is a 404. A file named by the path and query pairs
// (`a/b.key=value.json`) answers first, and `"{now+S}"` in a JSON answer is a time from now. A JSON
// POST to a path with no file is answered with its own body (a chat post comes back). A POST in
// the log-in protocol (a msgpack map with `args`) is answered in msgpack: the file's members, an object
// member as its JSON text. Every request is printed: method, path and query, cookie, body.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MessagePack;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public static class Program
    {
        static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        public static void Main(string[] args)
        {
            var data = args.FirstOrDefault(a => !a.StartsWith("--")) ?? Path.Combine("stubs", "GameServer", "data");
            var urlIndex = Array.IndexOf(args, "--urls");
            var url = urlIndex >= 0 && urlIndex + 1 < args.Length ? args[urlIndex + 1] : "http://127.0.0.1:5080";
            Build(data, url).Run();
        }

        public static WebApplication Build(string dataFolder, string url)
        {
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            var app = builder.Build();
            var root = Path.GetFullPath(dataFolder);
            Reflector.Map(app);
            app.Run(context => Answer(context, root));
            return app;
        }

        /// <summary>The address a started server listens on.</summary>
        public static string Address(WebApplication app)
        {
            return app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
        }

        static async Task Answer(HttpContext context, string root)
        {
            var request = context.Request;
            var body = new MemoryStream();
            await request.Body.CopyToAsync(body);
            var bytes = body.ToArray();
            string loginRequest = LoginRequest(bytes);
            var line = new StringBuilder("[server] " + request.Method + " " + request.Path + request.QueryString);
            if (request.Headers.ContainsKey("Cookie")) line.Append(" cookie " + request.Headers["Cookie"]);
            if (bytes.Length > 0) line.Append(" body " + (loginRequest ?? Encoding.UTF8.GetString(bytes)));
            Console.WriteLine(line);

            var file = ResolveQuery(root, request) ?? Resolve(root, request.Path.Value ?? "/");
            if (file == null && request.Method == "POST" && loginRequest == null && bytes.Length > 0 && bytes[0] == '{')
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.Body.WriteAsync(bytes);
                return;
            }
            if (file == null)
            {
                if (IsImage(request.Path.Value))
                {
                    context.Response.ContentType = "image/png";
                    await context.Response.Body.WriteAsync(BlankPng);
                    return;
                }
                context.Response.StatusCode = 404;
                return;
            }
            if (loginRequest != null)
            {
                context.Response.ContentType = "application/x-msgpack";
                await context.Response.Body.WriteAsync(LoginAnswer(File.ReadAllText(file)));
                return;
            }
            context.Response.ContentType = ContentType(file);
            if (Path.GetExtension(file) == ".json")
            {
                await context.Response.WriteAsync(WithNow(File.ReadAllText(file)));
                return;
            }
            await context.Response.SendFileAsync(file);
        }

        /// <summary>
        /// Of the files beside the path's one named by query pairs (`a/b.key=value[.key=value…].json`), the one
        /// naming the most pairs, all of them in the request, then the one naming a later pair: a sample's
        /// answer that depends on the query.
        /// </summary>
        static string ResolveQuery(string root, HttpRequest request)
        {
            var path = Path.GetFullPath(Path.Combine(root, (request.Path.Value ?? "/").Trim('/')));
            var dir = Path.GetDirectoryName(path);
            if (request.Query.Count == 0 || !path.StartsWith(root, StringComparison.Ordinal) || !Directory.Exists(dir)) return null;
            var pairs = request.Query.SelectMany(q => q.Value.Select(v => q.Key + "=" + v)).ToList();
            var name = Path.GetFileName(path);
            return Directory.GetFiles(dir, name + ".*=*.json")
                .Select(f => new { file = f, named = Path.GetFileNameWithoutExtension(f).Substring(name.Length + 1).Split('.') })
                .Where(c => c.named.All(pairs.Contains))
                .OrderByDescending(c => c.named.Length).ThenByDescending(c => c.named.Max(n => pairs.IndexOf(n)))
                .Select(c => c.file).FirstOrDefault();
        }

        /// <summary>A JSON answer's `"{now+S}"` (or `-S`) is the time S seconds from now, in epoch milliseconds (`"{now_s+S}"`: in epoch seconds).</summary>
        static string WithNow(string json)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return System.Text.RegularExpressions.Regex.Replace(json, "\"\\{now(_s)?([+-]\\d+)\\}\"", m => m.Groups[1].Success ? (now / 1000 + long.Parse(m.Groups[2].Value)).ToString() : (now + long.Parse(m.Groups[2].Value) * 1000).ToString());
        }

        static string Resolve(string root, string path)
        {
            var relative = path.TrimStart('/');
            var candidates = relative.Length == 0 || relative.EndsWith("/")
                ? new[] { relative + "index.html" }
                : new[] { relative, relative + ".json", relative + ".html" };
            return candidates.Select(c => Path.GetFullPath(Path.Combine(root, c)))
                .FirstOrDefault(f => f.StartsWith(root, StringComparison.Ordinal) && File.Exists(f));
        }

        static bool IsImage(string path)
        {
            var ext = Path.GetExtension(path ?? "").ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".gif";
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": return "text/html; charset=utf-8";
                case ".json": return "application/json; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        /// <summary>The request decoded as JSON text when it is a log-in protocol container, else null.</summary>
        static string LoginRequest(byte[] body)
        {
            if (body.Length == 0 || (body[0] & 0xf0) != 0x80 && body[0] != 0xde && body[0] != 0xdf) return null;
            try
            {
                var json = MessagePackSerializer.ConvertToJson(body);
                using (var doc = JsonDocument.Parse(json))
                {
                    return doc.RootElement.TryGetProperty("args", out _) ? json : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        static byte[] LoginAnswer(string json)
        {
            using (var doc = JsonDocument.Parse(json))
            {
                var buffer = new System.Buffers.ArrayBufferWriter<byte>();
                var writer = new MessagePackWriter(buffer);
                var members = doc.RootElement.EnumerateObject().ToList();
                writer.WriteMapHeader(members.Count);
                foreach (var member in members)
                {
                    writer.Write(member.Name);
                    var value = member.Value;
                    switch (value.ValueKind)
                    {
                        case JsonValueKind.String: writer.Write(value.GetString()); break;
                        case JsonValueKind.Number:
                            long n;
                            if (value.TryGetInt64(out n)) writer.Write(n);
                            else writer.Write(value.GetDouble());
                            break;
                        case JsonValueKind.True: writer.Write(true); break;
                        case JsonValueKind.False: writer.Write(false); break;
                        case JsonValueKind.Null: writer.WriteNil(); break;
                        default: writer.Write(value.GetRawText()); break;
                    }
                }
                writer.Flush();
                return buffer.WrittenSpan.ToArray();
            }
        }
    }
}
