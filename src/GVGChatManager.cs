/*
 * Runs a uGUI chat popup that rebuilds every row from each server reply. loadLogs, called on
 * enable and by Reload, and Send both pass buildLogs to the JsonHolder found in Awake. buildLogs
 * destroys the current rows and clones a self or other GVGChat prefab for each item in the reply's
 * data array. Close destroys the rows and deactivates the popup, so opening it again always
 * fetches anew.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using Gemini;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;


public class GVGChatManager : MonoBehaviour
{
    private JsonHolder connector;                    // 通信処理クラス
    /// <summary>
    /// Only clones made in registerLog are stored here, never the prefabs, so clearAllLogs leaves
    /// the prefabs intact.
    /// </summary>
    private List<GameObject> chatData;          // 生成したチャット情報を保持しておくリスト

    private RectTransform contentsTransform;    // ScrollView -> Content
    public RectTransform contentsPrefab;        // Contentのプレハブ (ScrollViewに貼り付け用)

    public GVGChat selfChatPrefab;               // 自分用のチャットプレハブ
    public GVGChat otherChatPrefab;              // 他人用のチャットプレハブ

    public InputField uiInput;                  // チャット投稿欄
    public Button uiSendButton;                 // 送信ボタン
    public Button uiCloseButton;                // 閉じるボタン
    public Button uiReloadButton;               // 再読込ボタン


    // チャットの数だけログを削除する
    private void clearAllLogs()
    {
        if (chatData.Count == 0)
        {
            return;
        }

        foreach (GameObject chat in chatData)
        {
            // Destroy is deferred to the end of the frame; the list itself is emptied immediately.
            Destroy(chat.gameObject);
        }

        chatData.Clear();
    }

    // チャットを記録用オブジェクトに登録する
    private void registerLog(GVGChat side, string userId, string name, string time, string text, string icon)
    {
        // Self/Otherから新しいオブジェクトを複製
        GameObject newObject = Instantiate(side.gameObject);
        // The clone copies the inactive state the prefab got in Awake; activating it first lets
        // GVGChat.Awake cache its RectTransform before Initialize.
        newObject.SetActive(true);

        // 渡された描画用データでオブジェクトを初期化する
        GVGChat script = newObject.GetComponent<GVGChat>();
        script.Initialize(userId, name, time, text, icon);

        // ScrollView -> Content に登録する
        RectTransform transform = newObject.GetComponent<RectTransform>();
        // SetParent keeps world position by default, which can alter local scale under a scaled
        // canvas, hence the reset to one.
        transform.SetParent(contentsTransform);
        transform.localScale = Vector3.one;

        // チャット情報を保管
        chatData.Add(newObject);
    }

    // 取得したデータからチャットを生成する
    private void buildLogs(JSONObject chat)
    {
        // A null reply or one without data leaves the shown rows in place.
        if (chat == null || !chat.ContainsKey("data"))
        {
            return;
        }

        clearAllLogs();

        foreach (JSONValue value in chat.GetArray("data"))
        {
            // Only "lhs" picks the self prefab; every other side value picks the other prefab.
            GVGChat mode = value.Obj.GetString("side").Equals("lhs") ? selfChatPrefab : otherChatPrefab;
            string uid = value.Obj.GetString("uid");
            string name = value.Obj.GetString("name");
            string time = value.Obj.GetString("time");
            string text = value.Obj.GetString("message");
            string icon = value.Obj.GetString("img");
            // 記録クラスにチャットを登録する
            registerLog(mode, uid, name, time, text, icon);
        }
    }

    // APIからログを取得して表示する
    private void loadLogs()
    {
        // The reply is handed to buildLogs.
        connector.RecieveText(buildLogs);
    }

    // 送信処理を実行する
    public void Send()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        string text = uiInput.text;

        // Empty input or more than 50 characters returns without sending; a 51-character text
        // stays in the field as typed.
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (50 < text.Length)
        {
            return;
        }

        // 送信
        connector.SendText(text, buildLogs);

        // テキストを空にする
        uiInput.text = string.Empty;
    }

    public void Close()
    {
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));

        // データを全て削除する
        clearAllLogs();
        // 非表示
        gameObject.SetActive(false);
    }

    // リロードボタンの解除
    private void restoreReloadButton()
    {
        uiReloadButton.interactable = true;
    }

    // リロード
    public void Reload()
    {
        uiReloadButton.interactable = false;
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        loadLogs();
        // Invoke by method name re-enables the Reload button 5 seconds later.
        Invoke("restoreReloadButton", 5.0f);
    }

    private void Awake()
    {
        // GameObject.Find returns null if no active object named JsonDataHolder exists, and
        // GetComponent then throws.
        connector = GameObject.Find("JsonDataHolder").GetComponent<JsonHolder>();

        // 初期化処理
        chatData = new List<GameObject>();
        contentsTransform = contentsPrefab.GetComponent<RectTransform>();

        // プレハブ母体は非アクティブにしておく
        selfChatPrefab.gameObject.SetActive(false);
        otherChatPrefab.gameObject.SetActive(false);

        // ボタンにイベントを登録する
        uiSendButton.onClick.AddListener(Send);
        uiCloseButton.onClick.AddListener(Close);
        uiReloadButton.onClick.AddListener(Reload);
    }

    // ポップアップの表示時
    private void OnEnable()
    {
        //このタイミングで新規ログを表示する
        loadLogs();
    }
}
