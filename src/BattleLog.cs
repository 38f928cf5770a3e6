/*
 * One NGUI row of the battle chat log. Init fills the name, message and time labels, sizes the
 * background to fit the message, and returns that height to BattleLogManager, which uses it to
 * slide older rows down. When the row is enabled, it waits until the manager's shared texture
 * cache holds its thumbnail. Tapping the name opens the poster's profile page in the web view
 * scene.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class BattleLog : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel SentenceLabel;
    public UILabel TimeStampLabel;
    public UISprite BackSprite;
    public UIWidget Widget;

    public GameObject ThumbnailObject;
    private UITexture ThumbnailTexture;
    [System.NonSerialized] public string Date;

    private string userId;
    private BattleLogManager battlelogmanager;
    private string textureKey;

    private void Awake()
    {                                            
        ThumbnailTexture = ThumbnailObject.AddComponent<UITexture>();
        ThumbnailTexture.depth = 70;

    }

    /// <summary>
    /// Must run before the row is enabled, because the OnEnable coroutine reads battlelogmanager
    /// and textureKey.
    /// </summary>
    public int Init(BattleLogManager battlelogmanager, string userId, string name, string talk, string date, string textureKey)
    {
        SetName(userId,name);
        SentenceLabel.text = talk;
        Date = date;
        System.DateTime datetime = System.DateTime.Parse(date.Replace(@"\", string.Empty));
        TimeStampLabel.text = datetime.Month + "/" + datetime.Day + " " + datetime.ToShortTimeString();
        // The background is 85 units taller than the wrapped message, so a 40-unit message gives
        // 125. The widget and its collider then take that same height.
        BackSprite.height = 85 + SentenceLabel.height;
        Widget.height = BackSprite.height;
        NGUITools.AddWidgetCollider(gameObject);
        this.battlelogmanager = battlelogmanager;
        this.textureKey = textureKey;

        return BackSprite.height;
    }

    private void OnEnable() {
        StartCoroutine(SetTexture());
    }

    private IEnumerator SetTexture() {
        // Polls once per frame until the manager's cache entry for this key is filled, because the
        // manager stores null while the download runs.
        while (battlelogmanager.ImgTexture[textureKey] == null) {
            yield return null;
        }
        ThumbnailTexture.mainTexture = battlelogmanager.ImgTexture[textureKey];
    }

    private void SetName(string userId, string name)
    {
        this.userId = userId;
        NameLabel.text = name;
        NameLabel.gameObject.AddComponent<BoxCollider>();
        NGUITools.UpdateWidgetCollider(NameLabel.gameObject);
        NameLabel.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(this,"NameClick"));
        NameLabel.depth += 10;
    }

    private void NameClick()
    {
        if (string.IsNullOrEmpty(userId)) return;
        //SEのデータ
        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("profile/?uid=" + userId));
        Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
    }
}
