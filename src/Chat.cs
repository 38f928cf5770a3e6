/*
 * Fills one chat row from a message and turns the name label into a button that opens the poster's
 * profile in the web view scene. Each time the row is enabled, it waits for the ChatManager's
 * texture cache to hold the row's image, then shows it. Init must run before the row is enabled so
 * that SetTexture has the manager and texture key.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class Chat : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel TalkLabel;
	public UILabel TimeStampLabel;

	public GameObject ThumbnailObject;
	private UITexture ThumbnailTexture = null;

	private ChatManager chatmanager;

	public TweenPosition tweenPos;
	public TweenAlpha tweenAlp;

	private string textureKey;
	private string userId;

	[System.NonSerialized]
	public string Date;

	void Awake()
	{
		ThumbnailTexture = ThumbnailObject.AddComponent<UITexture>();
	}

	public void Init(ChatManager chatmanager, string userId, string name, string talk, string date,string textureKey, bool tweenOn)
	{
		SetName (userId, name);
		TalkLabel.text = talk;
		
		Date = date;
		// Backslashes are stripped before parsing so escaped slashes from JSON text still parse; a
		// string that still doesn't parse throws here.
		System.DateTime dateTime = System.DateTime.Parse (date .Replace ("\\", string.Empty));
		
		// Month and day are not zero-padded, and TimeOfDay appends the time as
		// hours:minutes:seconds.
		TimeStampLabel.text = dateTime.Year +"/"+dateTime.Month + "/" + dateTime.Day+" "+dateTime.TimeOfDay;
		
		this.chatmanager = chatmanager;
		this.textureKey = textureKey;
		tweenPos.enabled = tweenOn;
		tweenAlp.enabled = tweenOn;
	}

	void OnEnable()
	{
		StartCoroutine (SetTexture ());
	}

	IEnumerator SetTexture()
	{
		// Checks once per frame until the cache value under textureKey is non-null; the key must
		// already exist in the cache.
		while (chatmanager.ImgTexture [textureKey] == null)
			yield return null;

		ThumbnailTexture.mainTexture = chatmanager.ImgTexture [textureKey];
	}

	void SetName(string userId, string name)
	{
		this.userId = userId;
		NameLabel.text = name;

		NameLabel.gameObject.AddComponent<BoxCollider> ();
		NGUITools.UpdateWidgetCollider(NameLabel.gameObject);
		NameLabel.gameObject.AddComponent<UIButton> ().onClick.Add(new EventDelegate(this,"NameClick"));
		// Raises the label's draw depth by 10 relative to its current depth.
		NameLabel.depth += 10;
	}

	private void NameClick()
	{
		// Rows without a user id do nothing when tapped.
		if(string.IsNullOrEmpty(userId))
			return;
		
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl (GlobalDefine.CreateConnectionUrl ("profile/?uid=" + userId));
		Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString ());
	}
}
