using UnityEngine;
using Aries.NativeInterfaces;
using Aries.Http;


namespace Aries.NativeInterfaces {
    /// <summary>
    /// DaldatraIdプラグインの設定を保持するクラス
    /// </summary>
    public class DaldatraIdentifierConfigManager {
        /// <summary>
        /// DaldatraIDプラグイン設定クラス
        /// </summary>
        private static IDaldatraIdentifierConfig config;

        /// <summary>
        /// 設定を返す
        /// </summary>
        /// <returns>DaldatraIDプラグイン設定</returns>
        public static IDaldatraIdentifierConfig GetConfig() {
            // Returns null until SetConfig has been called.
            return config;
        }

        /// <summary>
        /// 設定を登録する
        /// 各プラットフォームごとのDaldatraIDプラグイン設定クラスを利用する
        /// </summary>
        /// <param name="_config">DaldatraIDプラグイン設定</param>
        public static void SetConfig(IDaldatraIdentifierConfig _config) {
            // The last call wins; there is no per-platform selection here.
            config = _config;
        }
    }
}
