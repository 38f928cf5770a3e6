/*
 * Wraps one Socket.IO namespace socket for talking to the reflector server. Through it the client
 * joins rooms, reads and writes room shared storage, and relays messages to the server, the whole
 * room or chosen users. Every outgoing request starts from a base JSON object holding the caller's
 * id and a millisecond timestamp. Its payload string has its double quotes escaped, and it is
 * emitted under an event named after a SendEmitTypes member. Incoming events pass through one
 * listener wrapper that takes the first string argument, then optionally parses it as a JSON
 * object or as a from_uuid/payload envelope. Room state (joined flag, room id, master client id,
 * entry number) is filled from join results and disconnect notices, and initializeMembers resets
 * it.
 */
using System;
using System.Collections;
using Aries.GameDefine;
using Aries.Login;
using Aries.QRFactory;
using Boomlagoon.JSON;
using BestHTTP;
using BestHTTP.Logger;
using BestHTTP.SocketIO;
using BestHTTP.SocketIO.Events;
using Debug = UnityEngine.Debug;


namespace Gemini
{
    public class SocketClient
    {
        /// <summary>
        /// Member names are sent as event names through ToString(), so renaming a member changes
        /// what the server receives.
        /// </summary>
        public enum SendEmitTypes
        {
            server,
            broadcast,
            unicast,
            room_join,
            set_shared_storage_in_room,
            get_shared_storage_in_room,
        }

        public Socket Socket { get; private set; }

        public string NameSpace { get; private set; }
        public bool IsJoinedRoom { get; private set; }
        public string JoinedRoomId { get; private set; }
        public string MasterClientUuid { get; private set; }
        /// <summary>
        /// This stays -1 until a join result or a disconnect notice supplies a number.
        /// </summary>
        public double EntryNumber { get; private set; }

        public bool IsMasterClient
        {
            get
            {
                // 空文字 or null などの未定義状態時は false 
                if (String.IsNullOrEmpty(this.MasterClientUuid)) return false;
                // The comparison uses whatever id GetUniqueUserIdFunc returns now, not a stored
                // value.
                return this.MasterClientUuid
                    .Equals(this.GetUniqueUserIdFunc.Invoke());
            }
        }

        /// <summary>
        /// Reference point that getUniTimestampNow measures request timestamps from.
        /// </summary>
        static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public SocketClient(string nameSpace, BestHTTP.SocketIO.SocketManager manager)
        {
            // ログは自前で実装する
            BestHTTP.HTTPManager.Logger = new SocketLogger();
            // 下記から生成した socket を保持
            NameSpace = nameSpace;
            // The socket comes from the manager passed in, and SocketManager hands that same
            // manager to every namespace.
            Socket = manager.GetSocket(nameSpace);

            // Starting with no room state makes IsMasterClient read false until a join result
            // arrives.
            initializeMembers();
        }

        public void initializeMembers()
        {
            // 下記は再サーバー接続時に初期化する
            // 再サーバー接続時は Reflector サーバー再起動時やエラー時等を想定
            this.IsJoinedRoom = false;
            // This runs from the constructor, Open and Close, so room data from an earlier
            // connection does not survive a reconnect.
            this.JoinedRoomId = null;
            this.MasterClientUuid = null;
            this.EntryNumber = -1;
        }

        public void Open()
        {
            // A socket that is already open keeps its listeners and room state untouched.
            if (Socket.IsOpen)
                return;
            initializeMembers();

            // 汎用的に処理を行うデフォルトサーバーのイベント一式
            AddEventListener(PresetEventEmitTypes.DumpMessage.RegisterEventName(),
                (Action<string>)onDumpMessage);
            // The four preset listeners cover the three AddEventListener shapes: DumpMessage takes
            // a plain string, CauseError and DisconnectMember take a JSON object, and
            // RoomJoinResult takes the from_uuid/payload envelope.
            AddEventListener(PresetEventEmitTypes.CauseError.RegisterEventName(),
                (Action<JSONObject>)onCauseError);
            AddEventListener(PresetEventEmitTypes.RoomJoinResult.RegisterEventName(),
                (Action<string, JSONObject>)onRoomJoinResult);
            AddEventListener(PresetEventEmitTypes.DisconnectMember.RegisterEventName(),
                (Action<JSONObject>)onDisconnectMember);
            
            // The connection is opened through the manager, which is shared with the other
            // namespace clients.
            Socket.Manager.Open();
        }

        public void Close()
        {
            initializeMembers();
            // Off clears this socket's handlers, so a later Open registers the preset ones again.
            // Closing the manager affects every client built on it.
            this.Socket.Off();
            this.Socket.Manager.Close();
        }

        public void Join(string roomId)
        {
            // A logged-in session is needed, because its id goes into the PHPSESSID cookie of the
            // custom headers.
            var sessionId = LoginManager.Instance().GetSessionId();
            var requestFormat = createBaseRequestFormat();
            var payload = new JSONObject();
            payload.Add("room_id", new JSONValue(roomId));
            // Quotes are escaped so the nested JSON travels as a string: {"room_id":"r1"} becomes
            // {\"room_id\":\"r1\"}.
            requestFormat.Add("payload", new JSONValue(payload.ToString().Replace("\"", "\\\"")));
            requestFormat.Add("custom_headers", new JSONValue(createCustomHeadersForServer(sessionId)));
            // redirect_url names the server endpoint for the join, with the room id in its query.
            // The result comes back through the RoomJoinResult listener registered in Open.
            requestFormat.Add("redirect_url", new JSONValue(GlobalDefine.CreateConnectionUrl("usolo_api/authorize?room_id=" + roomId)));
            Socket.Emit(SendEmitTypes.room_join.ToString(), requestFormat.ToString());
        }

        public void SetSharedStorage(string roomId, string key, string value)
        {
            // value が空文字の場合セットしない
            if (string.IsNullOrEmpty(value))
            {
                Debug.LogWarning(string.Format("SetSharedStorage error set empty value: roomId({0}) key({1}) value({2})",
                    roomId, key, value));
                return;
            }
            var requestFormat = createBaseRequestFormat();
            requestFormat.Add("room_id", new JSONValue(roomId));
            // The change event name is the preset prefix plus the key, which is the same name
            // AddStorageChangeEventListener listens on for that key.
            requestFormat.Add("on_change_event_name", PresetEventEmitTypes.ReflectorResponseOnChange_.RegisterEventName() + key);
            requestFormat.Add("key", key);
            requestFormat.Add("payload", new JSONValue(value.Replace("\"", "\\\"")));
            requestFormat.Add("cast_event_name", PresetEventEmitTypes.ReflectorResponseSetSharedStorage.RegisterEventName());

            Socket.Emit(SendEmitTypes.set_shared_storage_in_room.ToString(), requestFormat.ToString());
        }

        public void GetSharedStorage(string roomId, string key)
        {
            // The reply is cast under the same prefix-plus-key event that change notices use, so
            // one storage listener for the key receives both.
            var requestFormat = createBaseRequestFormat();
            requestFormat.Add("room_id", new JSONValue(roomId));
            // onChange handler のために使用する
            requestFormat.Add("cast_event_name", PresetEventEmitTypes.ReflectorResponseOnChange_.RegisterEventName() + key);
            requestFormat.Add("key", key);
            // The payload sent is the string form of an empty JSON object.
            requestFormat.Add("payload", new JSONValue(new JSONObject().ToString().Replace("\\\"", "\"")));
            Socket.Emit(SendEmitTypes.get_shared_storage_in_room.ToString(), requestFormat.ToString());
        }
        
        /// サーバーにポストする(全プレイヤーが対象)
        /// redirectUrl がパラメータに含まれてる場合は "?"無しで指定 ex) user, user?method=POST
        public void EmitServer(string redirectUrl, string payload)
        {
            var sessionId = LoginManager.Instance().GetSessionId();
            var requestFormat = createBaseRequestFormat();
            requestFormat.Add("payload", new JSONValue(payload.Replace("\"", "\\\"")));
            var headers = createCustomHeadersForServer(sessionId);
            // Unlike SetSharedStorage, an empty payload is still sent here; only the form-encoded
            // Content-Type header depends on the payload being non-empty.
            if (!string.IsNullOrEmpty(payload))
            {
                headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
            }
            requestFormat.Add("custom_headers", new JSONValue(headers));
            requestFormat.Add("redirect_url", new JSONValue(redirectUrl));
            Socket.Emit(SendEmitTypes.server.ToString(), requestFormat.ToString());
        }

        public void EmitServer(string redirectUrl, JSONObject payload)
        {
            // The object is serialized and handed to the string overload, which escapes its
            // quotes.
            EmitServer(redirectUrl, payload.ToString());
        }

        /// 同ルーム内のユーザー全員にブロードキャストする
        public void EmitBroadcast(string castEventName, string payload)
        {
            var requestFormat = createBaseRequestFormat();
            requestFormat.Add("payload", new JSONValue(payload.Replace("\"", "\\\"" )));
            // cast_event_name is added as a plain string, while the payload is wrapped as an
            // escaped string value.
            requestFormat.Add("cast_event_name", castEventName);
            Socket.Emit(SendEmitTypes.broadcast.ToString(), requestFormat.ToString());
        }

        public void EmitBroadcast(string castEventName, JSONObject payload)
        {
            EmitBroadcast(castEventName, payload.ToString());
        }

        /// 同ルーム内の指定したユーザーのみにユニキャストする
        /// キャストイベント・キャストペイロードを設定したうえでイベントを発行する
        /// targetUuid は "uuidA,uuidB" のように 複数対象を指定する
        public void EmitUnicast(string[] targetUuid, string castEventName, string payload)
        {
            var requestFormat = createBaseRequestFormat();
            requestFormat.Add("payload", new JSONValue(payload.ToString().Replace("\"", "\\\"" )));
            requestFormat.Add("cast_event_name", castEventName);
            // Targets are joined with commas: {"a","b"} becomes "a,b", and an empty array gives an
            // empty string.
            requestFormat.Add("target_uuid", new JSONValue(string.Join(",", targetUuid)));
            Socket.Emit(SendEmitTypes.unicast.ToString(), requestFormat.ToString());
        }

        public void EmitUnicast(string[] targetUuid, string castEventName, JSONObject payload)
        {
            EmitUnicast(targetUuid, castEventName, payload.ToString());
        }

        void addEventListener(string eventName, Action<string> onHandle)
        {
            // Every listener goes through this wrapper, which hands its handler only the first
            // socket argument.
            Socket.On(eventName, (socket, packet, args) =>
            {
                const int takeAtIndex = 0;
                var message = string.Empty;
                // A missing argument list, no first argument, or a first argument that is not a
                // string leaves the message empty or null.
                if (args != null && takeAtIndex < args.Length)
                    message = args[takeAtIndex] as string;

                // reflector からのNULLレスポンスのハンドリング
                if (System.String.IsNullOrEmpty(message))
                {
                    // Handlers get null for every empty reply and must accept it. Blacklisted
                    // event names skip the error log.
                    onHandle(null);

                    if (!EventNames.IsBlacklisted(eventName))
                        Debug.LogError("empty response: " + eventName);

                    return;
                }

                onHandle(message);
            });
        }

        // reflector からの値が string、 dictionary 以外の値を返す際に使用する
        public void AddEventListener(string eventName, Action<string> onHandleEventAction)
        {
            // The text is passed through unchanged, including null for empty replies.
            addEventListener(eventName, message => {
                onHandleEventAction(message);
            });
        }

        // reflector からの値が一般的な小カッコ("{}")の場合使用する
        // reflector の値がペイロードで返ってこない場合に使用する
        // 上記「応答にfromUuidとpayloadが含まれていない」事を前提とする
        public void AddEventListener(string eventName, Action<JSONObject> onHandleEventAction)
        {
            addEventListener(eventName, (message) => {
                // When parsing yields null, this only logs, and the handler is still called with
                // null.
                var json = JSONObject.Parse(message);
                if (json == null)
                {
                    Debug.LogError("Could not parse message: " + message);
                }

                // 引数の形がかわる以外は↓の処理となにも変わらない
                onHandleEventAction(json);
            });
        }

        // reflector からの値がペイロード方式で返ってくる場合に使用する
        // 上記「応答にfromUuidとpayloadが含まれる」事を前提とする
        public void AddEventListener(string eventName, Action<string, JSONObject> onHandleEventAction)
        {
            addEventListener(eventName, (message) => {
                // The reply is expected to be an envelope with from_uuid and a payload string
                // whose quotes the sender escaped.
                var jsonResponse = JSONObject.Parse(message);
                if (jsonResponse == null)
                {
                    Debug.LogError("json parse error from reflector response (" + eventName + ") :" + message);
                    return;
                }
                var fromUuid = jsonResponse.GetString("from_uuid");
                // This undoes the sender's escaping: {\"a\":1} turns back into {"a":1}.
                var strPayload = jsonResponse.GetString("payload")
                    .Replace("\\\"", "\"");

                var jsonPayload = JSONObject.Parse(strPayload);
                if (jsonResponse != null && jsonPayload == null)
                {
                    // A payload that is a JSON array is wrapped so the handler still gets an
                    // object: [1,2] arrives as {"array":[1,2]}.
                    var converted = JSONArray.Parse(strPayload);
                    if (converted != null)
                    {
                        jsonPayload = new JSONObject();
                        jsonPayload.Add("array", converted);
                    }
                }
                
                // Any other payload that cannot be parsed is logged and dropped without calling
                // the handler.
                if (jsonResponse == null || jsonPayload == null)
                {
                    Debug.LogError("json parse error from reflector response (" + eventName + ") :" + message);
                    return;
                }

                onHandleEventAction(fromUuid, jsonPayload);
            });
        }

        public void AddStorageChangeEventListener(string storageKeyName, Action<string, JSONObject> onHandleEventAction)
        {
            // This is the same event name that SetSharedStorage and GetSharedStorage put on their
            // requests for this key.
            AddEventListener(PresetEventEmitTypes.ReflectorResponseOnChange_.RegisterEventName() + storageKeyName, onHandleEventAction);
        }

        JSONObject createBaseRequestFormat()
        {
            // GetUniqueUserIdFunc must be assigned before any emit or join, since every request
            // invokes it.
            string uuid = this.GetUniqueUserIdFunc();
            var requestTimestamp = getUniTimestampNow();
            var requestFormat = new JSONObject();
            requestFormat.Add("request_timestamp", requestTimestamp);
            requestFormat.Add("uuid", uuid);
            return requestFormat;
        }

        long getUniTimestampNow()
        {
            var nowTime = DateTime.Now;
            // The result is the milliseconds between DateTime.Now and UNIX_EPOCH, truncated: 1.5
            // seconds past it gives 1500.
            return (long)(nowTime - UNIX_EPOCH).TotalMilliseconds;
        }

        JSONObject createCustomHeadersForServer(string sessionId)
        {
            var customHeaders = new Hashtable();
            // Headers are collected in a Hashtable and converted to JSON so they can sit inside
            // the request as custom_headers.
            customHeaders.Add("Accept", "application/json");
            customHeaders.Add("Cookie", string.Format("PHPSESSID={0}", sessionId));
            customHeaders.Add("User-Agent", WWWClient.GetUserAgent());
            return BoomlagoonJsonUtil.ConvertHashtableToJsonObject(customHeaders);
        }

        public System.Action<string> OnDumpMessage;

        void onDumpMessage(string message)
        {
            // コールバック登録処理
            if (OnDumpMessage != null)
            {
                OnDumpMessage(message);
            }
        }

        public System.Action<JSONObject> OnCauseError;

        void onCauseError(JSONObject errorObject)
        {
            // コールバック登録処理
            if (OnCauseError != null)
            {
                // The detailed log with the error body is written only when a handler is set; the
                // plain log below runs either way.
                var errorMsg = errorObject != null ? errorObject.ToString() : "null";
                Debug.LogError("cause error from reflector: " + errorMsg);
                OnCauseError(errorObject);
            }
            Debug.LogError("cause error from reflector");
        }

        public System.Action<string, JSONObject> OnRoomJoinMe;
        public System.Action<string, JSONObject> OnRoomJoinMember;

        void onRoomJoinResult(string fromUuid, JSONObject payload)
        {
            // 自信のJoin成功時応答
            if (fromUuid.Equals(this.GetUniqueUserIdFunc()) == false)
            {
                // Another member's join only triggers OnRoomJoinMember. Room state changes only on
                // this client's own join.
                if (OnRoomJoinMember != null)
                {
                    OnRoomJoinMember(fromUuid, payload);
                }
                return;
            }

            // 下記シーケンス確保 & jsonObject から取得した少量のデータはコールバック処理中に使用する可能性があるため早めに確保
            this.IsJoinedRoom = true;
            this.JoinedRoomId = payload.GetString("room_id");
            this.MasterClientUuid = payload.GetString("master_client_uuid");
            // GetNumber yields a double, which is stored as is in EntryNumber.
            this.EntryNumber = payload.GetNumber("entry_number");

            if (OnRoomJoinMe != null)
            {
                OnRoomJoinMe(fromUuid, payload);
            }
            // [IMPORTANT] 処理を挟む場合の優先度に注意
        }

        public System.Action<string, JSONObject> OnDisconnectMember;

        void onDisconnectMember(JSONObject message)
        {
            // A member leaving can change the master client, so the new master id and entry number
            // are read from the notice.
            Debug.Log("message is " + message.ToString());
            this.MasterClientUuid = message.GetString("master_client_uuid");
            this.EntryNumber = message.GetNumber("entry_number");
            Debug.Log("新しいマスタークライアントはこやつ -> " + this.MasterClientUuid);
            
            if (OnDisconnectMember != null)
            {
                // Handlers get the notice's uuid field as the first argument and the full notice
                // as the second.
                OnDisconnectMember(message.GetString("uuid"), message);
            }
        }

        /// <summary>
        /// Supplies this client's own id, which IsMasterClient, request building and join-result
        /// matching all use.
        /// </summary>
        public System.Func<string> GetUniqueUserIdFunc;
    }

    // reflector サーバーからのレスポンスログを定義
    public class SocketLogger : ILogger
    {
        /// <summary>
        /// Every member of this logger forwards to a BestHTTP DefaultLogger created in the
        /// constructor.
        /// </summary>
        private ILogger logger;

        public SocketLogger()
        {
            logger = new DefaultLogger();
        }

        public Loglevels Level
        {
            get { return logger.Level; }
            set { logger.Level = value; }
        }

        // Default format: "[{0}] {2}: {1}"
        public string FormatVerbose
        {
            get { return logger.FormatVerbose; }
            set { logger.FormatVerbose = value; }
        }

        public string FormatInfo
        {
            get { return logger.FormatInfo; }
            set { logger.FormatInfo = value; }
        }

        public string FormatWarn
        {
            get { return logger.FormatWarn; }
            set { logger.FormatWarn = value; }
        }

        public string FormatErr
        {
            get { return logger.FormatErr; }
            set { logger.FormatErr = value; }
        }

        public string FormatEx
        {
            get { return logger.FormatEx; }
            set { logger.FormatEx = value; }
        }

        public void Verbose(string division, string verb)
        {
            logger.Verbose(division, verb);
        }

        public void Information(string division, string info)
        {
            logger.Information(division, info);
        }

        public void Warning(string division, string warn)
        {
            logger.Warning(division, warn);
        }

        public void Error(string division, string err)
        {
            logger.Error(division, err);
        }

        public void Exception(string division, string msg, Exception ex)
        {
            logger.Exception(division, msg, ex);
        }
    }
}
