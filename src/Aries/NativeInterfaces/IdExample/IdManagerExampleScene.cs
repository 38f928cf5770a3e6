/*
 * Demonstrates the identifier fetch. Start registers the example config, then asks the manager to
 * fetch, naming this component as the listener. The result comes back through OnSuccessFetchUUID
 * or OnFailFetchUUID, which write it into a GUIText on the object named TextUUID (white on
 * success, red on failure) and log the same text.
 */
using UnityEngine;
using Aries.NativeInterfaces;
using Aries.NativeInterfaces.IdExample;


namespace Aries.NativeInterfaces.IdExample {
    /// <summary>
    /// IDマネージャサンプルのシーン実装クラス
    /// </summary>
    public class IdManagerExampleScene : MonoBehaviour {

        /// <summary>
        /// インスタンス生成時処理
        /// </summary>
        void Start() {

            // DaldatraIdサーバ設定クラスを登録する
            DaldatraIdentifierConfigManager.SetConfig(new ExampleDaldatraIdConfig());

            // DaldatraIDマネージャを取得
            DaldatraIdentifierManager idManager = DaldatraIdentifierManager.Instance();

            // DaldatraIDを取得
            idManager.FetchUUID(this);
        }


        /// <summary>
        /// 毎フレーム処理
        /// </summary>
        void Update() {
        }


        /// <summary>
        /// ID取得成功時に確実に処理される
        /// </summary>
        /// <param name="sender">DaldatraIdentifierManager</param>
        void OnSuccessFetchUUID(DaldatraIdentifierManager sender) {
            // Needs a GameObject named TextUUID that carries a GUIText; otherwise a
            // NullReferenceException is thrown here or on the next line.
            GUIText idText = GameObject.Find("TextUUID").GetComponent<GUIText>();
            idText.color  = Color.white;
            idText.text   = "UUID : " + sender.GetUUID() + " \n TTID : " + sender.GetTTID();
            Debug.Log(idText.text);
        }


        /// <summary>
        /// ID取得失敗時に確実に処理される
        /// </summary>
        /// <param name="errorInfo">DaldatraIdentifierFetchErrorInfo</param>
        void OnFailFetchUUID(DaldatraIdentifierFetchErrorInfo errorInfo) {
            GUIText idText = GameObject.Find("TextUUID").GetComponent<GUIText>();
            idText.color  = Color.red;
            // For example, a network failure shows "(NetworkConnectionError) Error : " followed by
            // the message.
            idText.text   = "(" + errorInfo.ErrorCode + ") " + "Error : " + errorInfo.ErrorMessage;
            Debug.Log(idText.text);
        }
    }
}
