// Stand-in of the game's server, not the server: it answers each request from a data folder. The
// path names a file (`/a/b?…` → `a/b.json`, `a/b.html` or `a/b` itself, `/` → `index.html`); an
// image with no file is a blank PNG; anything else is a 404. A POST in the log-in protocol (a
// msgpack map with `args`) is answered in msgpack: the file's members, an object member as its JSON
// text. Every request is printed: method, path and query, cookie, body.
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

            var file = Resolve(root, request.Path.Value ?? "/");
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
            await context.Response.SendFileAsync(file);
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
