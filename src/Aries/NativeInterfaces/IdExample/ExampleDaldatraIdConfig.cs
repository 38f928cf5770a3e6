/*
 * Minimal concrete config for the example scene: only the app ID is set, and every other value
 * comes from the abstract defaults.
 */
using UnityEngine;


namespace Aries.NativeInterfaces.IdExample {
    /// <summary>
    /// DaldatraIdサーバ設定クラス
    /// </summary>
    public class ExampleDaldatraIdConfig : AbstractDaldatraIdentifierDefaultConfig {

        public override string GetAppID() { return "99"; }
    }
}
