// Stand-in of the reflector server, not the server: a small socket.io (v5 over Engine.IO v4,
// WebSocket transport only) endpoint at /socket.io/ on the game server's address. It keeps rooms
// (`room_join`, after the game server's authorize answer), shared storage in a room
// (`set_/get_shared_storage_in_room`, with change events), forwards `server` emits to the game
// server's URL they name and pushes the answer to the room as `response:<name>`, casts `broadcast`
// and `unicast` emits, and tells the room of a member's disconnect. It prints what it receives and
// sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    public class Reflector
    {
        const string Path = "/socket.io";
        const int PingInterval = 25000;

        // Facts whose answer the room hears under another name.
        static readonly Dictionary<string, string> Announced = new Dictionary<string, string> { { "resign_fact", "resign_user" }, { "continue_fact", "respawn_user" }, { "samkin_attack_cpu_join", "samkin_attack_join" }, { "friends_cpu_attack_fact", "skill_attack_fact" } };

        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly HttpClient http = new HttpClient();
        int nextSid;

        class Room
        {
            public string Id;
            public readonly List<Connection> Members = new List<Connection>();
            public readonly Dictionary<string, KeyValuePair<int, string>> Storage = new Dictionary<string, KeyValuePair<int, string>>();
            public string MasterUuid;
            public int Entries;
        }

        class Connection
        {
            public string Sid;
            public WebSocket Socket;
            public readonly SemaphoreSlim Sending = new SemaphoreSlim(1, 1);
            public string Namespace;
            public string Uuid;
            public int EntryNumber;
            public Room Room;
        }

        /// <summary>Serves the reflector on the app's address, before the app's own answers.</summary>
        public static void Map(WebApplication app)
        {
            var reflector = new Reflector();
            app.UseWebSockets();
            app.Use(async (context, next) =>
            {
                if (!context.Request.Path.StartsWithSegments(Path))
                {
                    await next();
                    return;
                }
                Console.WriteLine("[reflector] " + context.Request.Method + " " + context.Request.Path + context.Request.QueryString);
                if (!context.WebSockets.IsWebSocketRequest)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                await reflector.Serve(await context.WebSockets.AcceptWebSocketAsync(), app.Lifetime.ApplicationStopping);
            });
        }

        async Task Serve(WebSocket socket, CancellationToken stopping)
        {
            var connection = new Connection { Sid = "sid" + Interlocked.Increment(ref nextSid), Socket = socket };
            // The handshake advertises a 20000 ms pingTimeout, but a missing pong never closes the
            // connection here, whereas an Engine.IO server drops a client that does not answer a
            // ping within that time.
            await Send(connection, "0" + JsonSerializer.Serialize(new { sid = connection.Sid, upgrades = new string[0], pingInterval = PingInterval, pingTimeout = 20000, maxPayload = 1000000 }));
            var pinging = new CancellationTokenSource();
            var ping = Ping(connection, pinging.Token);
            try
            {
                string text;
                while ((text = await Receive(socket, stopping)) != null)
                {
                    await OnMessage(connection, text);
                }
            }
            catch (WebSocketException)
            {
            }
            catch (OperationCanceledException)
            {
                socket.Abort();
            }
            finally
            {
                pinging.Cancel();
                await Leave(connection);
            }
            if (socket.State == WebSocketState.Open || socket.State == WebSocketState.CloseReceived)
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
        }

        async Task Ping(Connection connection, CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    await Task.Delay(PingInterval, token);
                    await Send(connection, "2");
                }
            }
            catch (Exception)
            {
            }
        }

        static async Task<string> Receive(WebSocket socket, CancellationToken stopping)
        {
            var buffer = new byte[8192];
            var message = new List<byte>();
            while (true)
            {
                var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stopping);
                if (result.MessageType == WebSocketMessageType.Close) return null;
                message.AddRange(buffer.Take(result.Count));
                if (result.EndOfMessage) return Encoding.UTF8.GetString(message.ToArray());
            }
        }

        static async Task Send(Connection connection, string text)
        {
            await connection.Sending.WaitAsync();
            try
            {
                if (connection.Socket.State != WebSocketState.Open) return;
                await connection.Socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                connection.Sending.Release();
            }
        }

        /// <summary>An Engine.IO message: "4" carries a socket.io packet; pings and pongs need nothing more.</summary>
        async Task OnMessage(Connection connection, string text)
        {
            // Engine.IO close packets (type 1) are dropped here along with pongs, so the session
            // ends only when the WebSocket itself closes, whereas an Engine.IO server ends it on a
            // close packet.
            if (text.Length < 2 || text[0] != '4') return;
            var packet = text.Substring(1);
            char type = packet[0];
            int index = 1;
            var nsp = "/";
            if (index < packet.Length && packet[index] == '/')
            {
                var comma = packet.IndexOf(',', index);
                nsp = comma < 0 ? packet.Substring(index) : packet.Substring(index, comma - index);
                index = comma < 0 ? packet.Length : comma + 1;
            }
            while (index < packet.Length && char.IsDigit(packet[index])) index++;
            var data = packet.Substring(index);
            switch (type)
            {
                // Every namespace is accepted and the connect payload is ignored, whereas a
                // socket.io server answers a namespace it does not serve with a connect error.
                case '0':
                    connection.Namespace = nsp;
                    Console.WriteLine("[reflector] " + connection.Sid + " connects to " + nsp);
                    await Send(connection, "40" + Prefix(nsp) + JsonSerializer.Serialize(new { sid = connection.Sid + nsp }));
                    break;
                case '1':
                    Console.WriteLine("[reflector] " + connection.Sid + " leaves " + nsp);
                    await Leave(connection);
                    break;
                case '2':
                    var args = JsonNode.Parse(data).AsArray();
                    var name = (string)args[0];
                    var request = args.Count > 1 && args[1] != null ? args[1].GetValueKind() == JsonValueKind.String ? (string)args[1] : args[1].ToJsonString() : "";
                    Console.WriteLine("[reflector] <- " + connection.Sid + " " + name + " " + request);
                    await OnEvent(connection, name, request.Length > 0 ? JsonNode.Parse(request).AsObject() : new JsonObject());
                    break;
            }
        }

        static string Prefix(string nsp)
        {
            return nsp == "/" ? "" : nsp + ",";
        }

        static string Unescape(string payload)
        {
            return (payload ?? "").Replace("\\\"", "\"");
        }

        static string Text(JsonObject request, string key)
        {
            var node = request[key];
            return node == null ? null : node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
        }

        async Task OnEvent(Connection connection, string name, JsonObject request)
        {
            if (Text(request, "uuid") != null) connection.Uuid = Text(request, "uuid");
            switch (name)
            {
                case "room_join":
                    await Join(connection, request);
                    break;
                case "server":
                    await Forward(connection, request);
                    break;
                case "broadcast":
                    await Cast(RoomOf(connection), Text(request, "cast_event_name"), Envelope(connection.Uuid, Unescape(Text(request, "payload"))));
                    break;
                case "unicast":
                    var targets = (Text(request, "target_uuid") ?? "").Split(',');
                    await Cast(RoomOf(connection).Where(m => targets.Contains(m.Uuid)), Text(request, "cast_event_name"), Envelope(connection.Uuid, Unescape(Text(request, "payload"))));
                    break;
                case "set_shared_storage_in_room":
                    await SetStorage(connection, request);
                    break;
                case "get_shared_storage_in_room":
                    await GetStorage(connection, request);
                    break;
            }
        }

        List<Connection> RoomOf(Connection connection)
        {
            lock (rooms)
            {
                return connection.Room == null ? new List<Connection> { connection } : connection.Room.Members.ToList();
            }
        }

        Room FindRoom(string roomId)
        {
            lock (rooms)
            {
                Room room;
                if (!rooms.TryGetValue(roomId, out room))
                {
                    room = new Room { Id = roomId };
                    rooms.Add(roomId, room);
                }
                return room;
            }
        }

        async Task Join(Connection connection, JsonObject request)
        {
            var payload = JsonNode.Parse(Unescape(Text(request, "payload"))).AsObject();
            var roomId = Text(payload, "room_id");
            var answer = await Request(connection, request);
            if (answer == null) return;
            var room = FindRoom(roomId);
            JsonObject result;
            lock (rooms)
            {
                if (!room.Members.Contains(connection))
                {
                    room.Members.Add(connection);
                    connection.EntryNumber = ++room.Entries;
                }
                connection.Room = room;
                if (room.MasterUuid == null || room.Members.All(m => m.Uuid != room.MasterUuid)) room.MasterUuid = connection.Uuid;
                result = new JsonObject
                {
                    ["room_id"] = roomId,
                    ["master_client_uuid"] = room.MasterUuid,
                    ["entry_number"] = connection.EntryNumber,
                    ["active_member_uuids"] = new JsonArray(room.Members.Select(m => (JsonNode)m.Uuid).ToArray()),
                };
            }
            await Emit(connection, "dump_message", "joined room " + roomId + " as entry " + connection.EntryNumber);
            await Cast(RoomOf(connection), "room_join_result", Envelope(connection.Uuid, result.ToJsonString()));
        }

        /// <summary>Requests the game server's URL for the client; null (after a cause_error to the client) when it fails.</summary>
        async Task<string> Request(Connection connection, JsonObject request)
        {
            var url = Text(request, "redirect_url");
            var payload = Unescape(Text(request, "payload"));
            string contentType = null;
            var headers = request["custom_headers"] as JsonObject;
            if (headers != null && headers["Content-Type"] != null) contentType = (string)headers["Content-Type"];
            var message = new HttpRequestMessage(contentType != null ? HttpMethod.Post : HttpMethod.Get, url);
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    if (header.Key != "Content-Type") message.Headers.TryAddWithoutValidation(header.Key, (string)header.Value);
                }
            }
            if (contentType != null)
            {
                message.Content = new StringContent(payload, Encoding.UTF8);
                message.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(contentType);
            }
            Console.WriteLine("[reflector] " + message.Method + " " + url);
            try
            {
                using (var response = await http.SendAsync(message))
                {
                    var body = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        try
                        {
                            return JsonNode.Parse(body).ToJsonString();
                        }
                        catch (JsonException)
                        {
                        }
                    }
                    await CauseError(connection, ((int)response.StatusCode).ToString(), body);
                    return null;
                }
            }
            catch (HttpRequestException e)
            {
                await CauseError(connection, "500", e.Message);
                return null;
            }
        }

        async Task CauseError(Connection connection, string status, string body)
        {
            var error = new JsonObject
            {
                ["user_message"] = "",
                ["http_status_code"] = status,
                ["error_message"] = "E_HTTP_" + status,
                ["debug_error_response"] = body,
                ["from_uuid"] = connection.Uuid,
            };
            await Emit(connection, "cause_error", error.ToJsonString());
        }

        async Task Forward(Connection connection, JsonObject request)
        {
            var answer = await Request(connection, request);
            if (answer == null) return;
            var path = new Uri(Text(request, "redirect_url")).AbsolutePath.TrimEnd('/');
            var name = path.Substring(path.LastIndexOf('/') + 1);
            name = "response:" + (Announced.ContainsKey(name) ? Announced[name] : name);
            await Cast(RoomOf(connection), name, Envelope(connection.Uuid, answer));
        }

        async Task SetStorage(Connection connection, JsonObject request)
        {
            var room = FindRoom(Text(request, "room_id"));
            var key = Text(request, "key");
            var value = Unescape(Text(request, "payload"));
            int version;
            lock (rooms)
            {
                KeyValuePair<int, string> stored;
                version = room.Storage.TryGetValue(key, out stored) ? stored.Key + 1 : 1;
                room.Storage[key] = new KeyValuePair<int, string>(version, value);
            }
            var envelope = Envelope(connection.Uuid, StorageEnvelope(key, version, value));
            await Emit(connection, Text(request, "cast_event_name"), envelope);
            await Cast(RoomOf(connection), Text(request, "on_change_event_name"), envelope);
        }

        async Task GetStorage(Connection connection, JsonObject request)
        {
            var room = FindRoom(Text(request, "room_id"));
            var key = Text(request, "key");
            KeyValuePair<int, string> stored;
            lock (rooms)
            {
                room.Storage.TryGetValue(key, out stored);
            }
            await Emit(connection, Text(request, "cast_event_name"), Envelope(connection.Uuid, StorageEnvelope(key, stored.Key, stored.Value ?? "")));
        }

        static string StorageEnvelope(string key, int version, string value)
        {
            return new JsonObject { ["key"] = key, ["version"] = version, ["value"] = value }.ToJsonString();
        }

        /// <summary>What the client reads from a cast: the sender and the payload as JSON text.</summary>
        static string Envelope(string fromUuid, string payload)
        {
            return new JsonObject { ["from_uuid"] = fromUuid, ["payload"] = payload }.ToJsonString();
        }

        async Task Leave(Connection connection)
        {
            Room room;
            List<Connection> members;
            lock (rooms)
            {
                room = connection.Room;
                connection.Room = null;
                if (room == null || !room.Members.Remove(connection)) return;
                if (room.MasterUuid == connection.Uuid) room.MasterUuid = room.Members.Count > 0 ? room.Members[0].Uuid : null;
                members = room.Members.ToList();
            }
            Console.WriteLine("[reflector] " + connection.Uuid + " left room " + room.Id);
            foreach (var member in members)
            {
                var notice = new JsonObject
                {
                    ["room_id"] = room.Id,
                    ["uuid"] = connection.Uuid,
                    ["entry_number"] = member.EntryNumber,
                    ["master_client_uuid"] = room.MasterUuid,
                };
                await Emit(member, "disconnect_member", notice.ToJsonString());
            }
        }

        async Task Cast(IEnumerable<Connection> targets, string name, string message)
        {
            if (string.IsNullOrEmpty(name)) return;
            foreach (var target in targets.ToList()) await Emit(target, name, message);
        }

        static async Task Emit(Connection connection, string name, string message)
        {
            if (string.IsNullOrEmpty(name)) return;
            Console.WriteLine("[reflector] -> " + connection.Sid + " " + name + " " + (message.Length > 300 ? message.Substring(0, 300) + "..." : message));
            await Send(connection, "42" + Prefix(connection.Namespace ?? "/") + JsonSerializer.Serialize(new[] { name, message }));
        }
    }
}
