/*
 * Carries the code and message of a failed identifier fetch to OnFailFetchUUID handlers, which
 * either display them or wrap them in a login error.
 */
namespace Aries.NativeInterfaces {
    /// <summary>
    /// DaldatraIdプラグイン固有の処理で発生したエラーの情報を保持する構造体クラス
    /// </summary>
    public class DaldatraIdentifierFetchErrorInfo {
        /// <summary>
        /// エラーコード種別フラグ
        /// </summary>
        public enum ErrorCodeTypes {
            /// <summary>
            /// Codes group by hundreds: 1xx for network and response problems, 2xx for local save
            /// and load, and 999 for anything else. Concatenated into a string, a value prints as
            /// its name, for example "(NetworkConnectionError)".
            /// </summary>
            NetworkConnectionError = 100, // ネットワーク障害
            InvalidResponseError = 101, // 予期しないレスポンスの取得
            SaveLocalError = 200, // UUID,TTIDのローカルファイル保存処理
            LoadLocalError = 201, // UUID,TTIDのローカルファイル取得処理
            UnKnownError = 999 // それ以外全部
        }

        public ErrorCodeTypes ErrorCode;
        public string ErrorMessage;
    }


}
