/*
 * Fills one chat row in a uGUI list: Initialize stores and shows the sender name, a parsed and
 * shortened time and the message with JSON escapes stripped and HTML converted, then requests the
 * icon through the JsonHolder apiClient and sets it in a callback. Tapping the name plays a sound
 * and loads the webview scene on that sender's profile.
 */
using Gemini;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class GVGChat : MonoBehaviour
{
    private RectTransform transform;

    private string userId;              // 送信ユーザー
    private string name;                // ユーザー名
    private System.DateTime time;       // 送信日時
    private string text;                // 文章
    private Sprite icon;                // アイコン


    public JsonHolder apiClient;    // WWW送信クラス

    // Unity 内の UI 参照用
    public Text uiName;
    public Text uiTime;
    public Text uiText;
    public Image uiIcon;


    private void moveToProfilePage()
    {
        // A row with no user id does nothing when tapped.
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("profile/?uid=" + userId));
        Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
    }


    // ゲームオブジェクトの初期化処理
    public void Initialize(string userId, string name, string time, string text, string icon)
    {
        // 自身が非アクティブの場合に有効化
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }

        // データの整形
        this.userId = userId;

        this.name = name;
        uiName.text = this.name;  // Startにすると重いので、直接突っ込む

        // DateTime.Parse throws on a string that is not a date, so the text, icon and button are
        // then never set.
        this.time = System.DateTime.Parse(StringUtil.StripJsonMetaChars(time));
        uiTime.text = StringUtil.ShortenDateTime(this.time, false);

        this.text = StringUtil.HtmlToNative(StringUtil.StripJsonMetaChars(text));
        uiText.text = this.text;

        // アイコン文字列の整形および取得
        string uri = GlobalDefine.GetApiServerUrl() + StringUtil.StripJsonMetaChars(icon);
        // The icon is assigned whenever the callback supplies the texture, which may be after the
        // rest of the row shows.
        apiClient.LoadOrFindTexture(uri, texture =>
        {
            Sprite sprite = UnityEngine.Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            this.icon = sprite;
            uiIcon.sprite = this.icon; // Startにすると重いので、直接突っ込む
        });

        // クリックイベントを登録
        Button button = uiName.gameObject.GetComponent<Button>() ?? uiName.gameObject.AddComponent<Button>();
        // Adds one listener per call; GVGChatManager calls Initialize once for each new clone.
        button.onClick.AddListener(moveToProfilePage);
    }


    // Use this for initialization
    private void Awake()
    {
        transform = gameObject.GetComponent<RectTransform>();
    }
}
