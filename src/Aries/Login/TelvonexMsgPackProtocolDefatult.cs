/*
 * Supplies the UUID and session ID that the base MsgPack protocol class places in each request
 * container, taking them from DaldatraIdentifierManager and LoginManager at the moment each is
 * asked for.
 */
using Aries.Http;


namespace Aries.Login {
    /// <summary>
    /// MsgPackプロトコルのデフォルト実装
    /// </summary>
    public class TelvonexMsgPackProtocolDefatult : AbstractTelvonexMsgPackProtocol {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TelvonexMsgPackProtocolDefatult()
            : base() {
        }

        /// <summary>
        /// MsgPackBase<T>クラスの継承先クラスに必須なargsフィールドに格納するクラスのUUIDを取得する
        /// </summary>
        /// <returns>MsgPackBase<T>クラスに格納する独自形式のUUID</returns>
        protected override string GetRequestContainerUuid() {
            // Read on each call, so a UUID fetched later is picked up without rebuilding the
            // protocol.
            return NativeInterfaces.DaldatraIdentifierManager.Instance().GetUUID();
        }

        /// <summary>
        /// MsgPackBase<T>クラスの継承先クラスに必須なargsフィールドに格納するクラスのsessionIdを取得する
        /// </summary>
        /// <returns>MsgPackBase<T>クラスに格納する独自形式のREQUEST_CONTAINER_SESSION_ID</returns>
        protected override string GetRequestContainerSessionId() {
            // Null until a login response or SetSessionId supplies a value; calling Instance here
            // creates LoginManager if it does not exist yet.
            return LoginManager.Instance().GetSessionId();
        }
    }
}
