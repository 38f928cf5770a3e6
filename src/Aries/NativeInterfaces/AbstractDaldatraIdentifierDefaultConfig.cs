/*
 * Gives identifier-plugin configs shared defaults. Subclasses must supply only the app ID and may
 * override the per-platform values: the Android preference key and service URLs, the iOS keychain
 * group and user, and the dummy IDs used in the editor. Every default is a virtual method
 * returning a fixed string.
 */
using UnityEngine;


namespace Aries.NativeInterfaces {
    /// <summary>
    /// DaldatraIDプラグイン設定クラスの抽象実装
    /// 実装にある程度共通で使用できる実装を提供する
    /// </summary>
    public abstract class
        AbstractDaldatraIdentifierDefaultConfig : IDaldatraIdentifierConfig {
        /// <summary>
        /// AppIDを取得
        /// </summary>
        public abstract string GetAppID();

        /// <summary>
        /// Protected, so only subclasses such as ExampleDaldatraIdConfig construct it.
        /// </summary>
        protected AbstractDaldatraIdentifierDefaultConfig() {
        }

        /// <summary>
        /// Android固有の設定
        /// PlayerPrefsの格納キー
        /// </summary>
        public virtual string GetAndroidPreferenceKey() { return "ARIES_IDMANAGER"; }

        /// <summary>
        /// Android固有の設定
        /// UUID利用登録用のURL取得処理
        /// </summary>
        public virtual string GetAndroidUUIDInitURL() {
            // Both Android URLs are fixed defaults; a subclass overrides them to use a different
            // ID service.
            return "http://uuid.idservice.example/init";
        }

        /// <summary>
        /// Android固有の設定
        /// UUID再取得用のURL取得処理
        /// </summary>
        public virtual string GetAndroidUUIDRequestURL() {
            return "http://uuid.idservice.example/uuid";
        }


        /// <summary>
        /// iOS固有の設定
        /// KeyChainのグループアクセスを行う際に指定するグループ名
        /// </summary>
        public virtual string GetKeyChainAccessGroup() {
            return "TEAM_ID_PLACEHOLDER.jp.co.daldatra.share";
        }

        /// <summary>
        /// iOS固有の設定
        /// KeyChainのユーザーアクセスを行う際に指定するユーザー名
        /// </summary>
        public virtual string GetKeyChainUserName() {
            return "keychainuser";
        }

        /// <summary>
        /// エディタ起動時のUUIDデバッグ用ダミーUUID
        /// </summary>
        public virtual string GetEditorDebugUUID() {
            // Both editor dummy values are the same string by default; override either one to tell
            // the UUID and TTID apart in editor runs.
            return "XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX";
        }

        /// <summary>
        /// エディタ起動時のTTIDデバッグ用ダミーTTID
        /// </summary>
        public virtual string GetEditorDebugTTID() {
            return "XXXXXXXX-XXXX-XXXX-XXXXXXXXXXXX";
        }

    }

}
