/*
 * Fills one NGUI chat row for PVChatManager: Init sets a clickable name, the message with JSON
 * escapes stripped and HTML converted, a timestamp, and whether the row's tweens run. Each time
 * the row is enabled it polls the manager's ImgTexture cache until its image is present and shows
 * it in a UITexture added in Awake.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class PVChat : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel TalkLabel;
	public UILabel TimeStampLabel;
	public GameObject ThumbnailObject;
	UITexture ThumbnailTexture;
	PVChatManager chatmanager;
	string textureKey;
    string userId;
    [System.NonSerialized]
	public string Date;
	public TweenPosition tweenPos;
	public TweenAlpha tweenAlp;

	void Awake ()
	{
		ThumbnailTexture = ThumbnailObject.AddComponent<UITexture> ();
	}

	public void Init (PVChatManager chatmanager, string userId, string name, string talk, string date, string textureKey, bool tweenOn)
	{
        SetName(userId, name);
		TalkLabel.text = StringUtil.HtmlToNative(StringUtil.StripJsonMetaChars(talk));
		Date = date;
		System.DateTime dt = System.DateTime.Parse (date.Replace ("\\", string.Empty));
		// Month and day print without zero padding and TimeOfDay as hh:mm:ss, e.g. month 3 shows
		// as 3.
		TimeStampLabel.text = dt.Year + "/" + dt.Month + "/" + dt.Day + " " + dt.TimeOfDay;
		this.chatmanager = chatmanager;
		this.textureKey = textureKey;
		tweenPos.enabled = tweenOn;
		tweenAlp.enabled = tweenOn;
	}

	void OnEnable ()
	{
		StartCoroutine (SetTexture ());
	}

	IEnumerator SetTexture ()
	{
		// Rechecked once per frame; the indexer needs textureKey to already be a key in
		// ImgTexture.
		while (chatmanager.ImgTexture [textureKey] == null)
			yield return null;
		ThumbnailTexture.mainTexture = chatmanager.ImgTexture [textureKey];
	}

    private void SetName(string userId, string name)
    {
        this.userId = userId;

        NameLabel.text = name;
        // A collider sized to the label by UpdateWidgetCollider lets the added UIButton receive
        // clicks, and EventDelegate binds NameClick by its name.
        NameLabel.gameObject.AddComponent<BoxCollider>();
        NGUITools.UpdateWidgetCollider(NameLabel.gameObject);
        NameLabel.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(this, "NameClick"));
        // Raises the label's depth by 10 on each call.
        NameLabel.depth += 10;
    }

    private void NameClick()
    {
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
        WebviewController.SetVisitSceduleUrl(GlobalDefine.CreateConnectionUrl("profile/?uid=" + userId));
        Application.LoadLevel(GlobalDefine.ESceneNames.Webview.ToString());
    }
}
