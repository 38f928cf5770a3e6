// Replacement of BestHTTP's socket.io client, written from the game's calls and handing on to the
// SocketIOClient package: Open really connects each namespace, Emit and On really exchange events,
// and every callback is raised on the game's thread, from a runner object's Update. As the host runs
// game time faster than the clock, that Update waits a moment for what an open or an emit brings.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using BestHTTP.SocketIO.Events;
using UnityEngine;

namespace BestHTTP.SocketIO.Events
{
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);

    public static class EventNames
    {
        internal const string Connect = "connect";
        internal const string Disconnect = "disconnect";

        public static bool IsBlacklisted(string eventName)
        {
            return eventName == Connect || eventName == Disconnect;
        }
    }
}

namespace BestHTTP.SocketIO
{
    public sealed class SocketOptions
    {
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
    }

    public sealed class Packet
    {
        internal string EventName { get; private set; }
        internal string Payload { get; private set; }

        internal Packet(string eventName, string payload)
        {
            EventName = eventName;
            Payload = payload;
        }
    }

    public sealed class SocketManager
    {
        internal Uri Uri { get; private set; }
        internal SocketOptions Options { get; private set; }
        bool isOpen;

        readonly Dictionary<string, Socket> sockets = new Dictionary<string, Socket>();

        /// <summary>
        /// Nothing connects until Open is called, whereas BestHTTP's SocketManager opens from its
        /// constructor when the options' AutoConnect is on, which is its default.
        /// </summary>
        public SocketManager(Uri uri, SocketOptions options)
        {
            Uri = uri;
            Options = options ?? new SocketOptions();
        }

        public Socket GetSocket(string nsp)
        {
            if (string.IsNullOrEmpty(nsp)) nsp = "/";
            Socket socket;
            if (!sockets.TryGetValue(nsp, out socket))
            {
                socket = new Socket(nsp, this);
                sockets.Add(nsp, socket);
                if (isOpen) socket.Connect();
            }
            return socket;
        }

        public void Open()
        {
            if (isOpen) return;
            isOpen = true;
            SocketIORunner.Ensure(this);
            foreach (var socket in sockets.Values.ToList()) socket.Connect();
        }

        public void Close()
        {
            if (!isOpen) return;
            isOpen = false;
            SocketIORunner.Forget(this);
            foreach (var socket in sockets.Values.ToList()) socket.Disconnect();
        }
    }

    public sealed class Socket
    {
        public SocketManager Manager { get; private set; }
        internal string Namespace { get; private set; }
        public bool IsOpen { get; private set; }

        readonly Dictionary<string, List<SocketIOCallback>> handlers = new Dictionary<string, List<SocketIOCallback>>();
        readonly List<KeyValuePair<string, object[]>> pending = new List<KeyValuePair<string, object[]>>();
        static readonly TimeSpan MaxWait = TimeSpan.FromSeconds(5);
        static readonly TimeSpan ReplyWait = TimeSpan.FromMilliseconds(100);

        SocketIOClient.SocketIO client;
        Task sending = Task.CompletedTask;

        internal Socket(string nsp, SocketManager manager)
        {
            Namespace = nsp;
            Manager = manager;
        }

        public Socket Emit(string eventName, params object[] args)
        {
            if (!IsOpen)
            {
                pending.Add(new KeyValuePair<string, object[]>(eventName, args));
                return this;
            }
            Send(eventName, args);
            return this;
        }

        public void On(string eventName, SocketIOCallback callback)
        {
            List<SocketIOCallback> list;
            if (!handlers.TryGetValue(eventName, out list))
            {
                list = new List<SocketIOCallback>();
                handlers.Add(eventName, list);
            }
            list.Add(callback);
        }

        public void Off()
        {
            handlers.Clear();
        }

        /// <summary>
        /// Each namespace gets its own SocketIOClient connection here, whereas BestHTTP carries all
        /// the namespaces of a manager over one transport.
        /// </summary>
        internal void Connect()
        {
            var path = Namespace == "/" ? "" : Namespace;
            var uri = new Uri(Manager.Uri.GetLeftPart(UriPartial.Authority) + path);
            var options = new SocketIOClient.SocketIOOptions();
            options.ConnectionTimeout = Manager.Options.Timeout;
            options.Transport = SocketIOClient.Common.TransportProtocol.WebSocket;
            var endpoint = Manager.Uri.AbsolutePath.TrimEnd('/');
            if (endpoint.Length > 0) options.Path = endpoint;
            if (Manager.Uri.Query.Length > 1) options.Query = HttpUtility.ParseQueryString(Manager.Uri.Query);
            var connecting = new SocketIOClient.SocketIO(uri, options);
            client = connecting;
            connecting.OnConnected += (sender, e) => SocketIORunner.Post(() =>
            {
                SocketIORunner.Expect(TimeSpan.Zero, true);
                if (client != connecting) return;
                IsOpen = true;
                foreach (var emit in pending.ToList()) Send(emit.Key, emit.Value);
                pending.Clear();
                Raise(EventNames.Connect, null);
            });
            connecting.OnDisconnected += (sender, reason) => SocketIORunner.Post(() =>
            {
                if (client != connecting) return;
                IsOpen = false;
                Raise(EventNames.Disconnect, null);
            });
            // Errors only go to the log here and never reach handlers, whereas BestHTTP also
            // raises them as its error event.
            connecting.OnError += (sender, message) => SocketIORunner.Post(() =>
            {
                HTTPManager.Logger.Error("Socket", Namespace + ": " + message);
            });
            connecting.OnAny((name, context) =>
            {
                var raw = context.RawText;
                SocketIORunner.Post(() =>
                {
                    if (client == connecting) Raise(name, raw);
                });
                return Task.CompletedTask;
            });
            SocketIORunner.Expect(Manager.Options.Timeout < MaxWait ? Manager.Options.Timeout : MaxWait, false);
            connecting.ConnectAsync().ContinueWith(task =>
            {
                if (!task.IsFaulted) return;
                SocketIORunner.Expect(TimeSpan.Zero, true);
                SocketIORunner.Post(() => HTTPManager.Logger.Error("SocketManager", "connecting " + uri + " failed: " + task.Exception.GetBaseException().Message));
            });
        }

        internal void Disconnect()
        {
            var closing = client;
            client = null;
            IsOpen = false;
            pending.Clear();
            if (closing == null) return;
            sending.ContinueWith(t => closing.DisconnectAsync()).Unwrap().ContinueWith(t => closing.Dispose());
        }

        void Send(string eventName, object[] args)
        {
            var target = client;
            var data = args ?? new object[0];
            SocketIORunner.Expect(MaxWait, false);
            sending = sending.ContinueWith(t => target.EmitAsync(eventName, data)).Unwrap();
            sending.ContinueWith(task =>
            {
                SocketIORunner.Expect(ReplyWait, true);
                if (task.IsFaulted) SocketIORunner.Post(() => HTTPManager.Logger.Error("Socket", "emit " + eventName + " failed: " + task.Exception.GetBaseException().Message));
            });
        }

        void Raise(string eventName, string raw)
        {
            List<SocketIOCallback> list;
            if (!handlers.TryGetValue(eventName, out list)) return;
            var args = Arguments(eventName, raw);
            var packet = new Packet(eventName, raw);
            foreach (var callback in list.ToList())
            {
                try
                {
                    callback(this, packet, args);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static object[] Arguments(string eventName, string raw)
        {
            if (string.IsNullOrEmpty(raw)) return new object[0];
            using (var document = JsonDocument.Parse(raw))
            {
                var items = document.RootElement.ValueKind == JsonValueKind.Array ? document.RootElement.EnumerateArray().ToList() : new List<JsonElement> { document.RootElement };
                if (items.Count > 0 && items[0].ValueKind == JsonValueKind.String && items[0].GetString() == eventName) items.RemoveAt(0);
                return items.Select(Decode).ToArray();
            }
        }

        static object Decode(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Object: return element.EnumerateObject().ToDictionary(p => p.Name, p => Decode(p.Value));
                case JsonValueKind.Array: return element.EnumerateArray().Select(Decode).ToList();
                default: return null;
            }
        }
    }

    sealed class SocketIORunner : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly object gate = new object();
        static DateTime settleUntil;
        static SocketIORunner instance;

        static readonly List<SocketManager> managers = new List<SocketManager>();

        internal static void Ensure(SocketManager manager)
        {
            if (!managers.Contains(manager)) managers.Add(manager);
            if (instance != null) return;
            var go = new GameObject("BestHTTP.SocketIO");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SocketIORunner>();
        }

        internal static void Forget(SocketManager manager)
        {
            managers.Remove(manager);
        }

        internal static void Post(Action action)
        {
            queue.Enqueue(action);
        }

        internal static void Expect(TimeSpan wait, bool replace)
        {
            lock (gate)
            {
                var until = DateTime.UtcNow + wait;
                if (replace || until > settleUntil) settleUntil = until;
            }
        }

        void OnDestroy()
        {
            foreach (var manager in managers.ToList()) manager.Close();
            managers.Clear();
            Action dropped;
            while (queue.TryDequeue(out dropped)) { }
            Expect(TimeSpan.Zero, true);
        }

        /// <summary>
        /// Unlike BestHTTP, which dispatches from its update without blocking, this sleeps the game
        /// thread in 1 ms steps while the queue is empty and the deadline set by Expect is still
        /// ahead. Expect with replace false only moves that deadline later, and with replace true
        /// it sets it outright. For example, an emit sets the deadline 5 s out, and the emit's
        /// completion pulls it to 100 ms after that moment, so a reply arriving within those 100 ms
        /// is handled in the same frame.
        /// </summary>
        void Update()
        {
            while (queue.IsEmpty)
            {
                lock (gate)
                {
                    if (DateTime.UtcNow >= settleUntil) break;
                }
                System.Threading.Thread.Sleep(1);
            }
            Action action;
            while (queue.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
