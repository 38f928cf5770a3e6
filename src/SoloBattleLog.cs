/*
 * Fills one solo battle log entry with its name, sentence and time labels. It sizes the background
 * and widget to the sentence height and returns that height so the manager can shift older entries
 * by it. The name label becomes a button to the poster's profile page. Each enable waits for the
 * manager's ImgTexture cache to fill before showing the icon.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class SoloBattleLog : MonoBehaviour
{
	public UILabel NameLabel;
	public UILabel SentenceLabel;
	public UILabel TimeStampLabel;
	
	public UISprite BackSprite;
    public UIWidget Widget;

	public GameObject ThumbnailObject;
	private UITexture ThumbnailTexture = null;

	private string textureKey;
	private string userId;

	[System.NonSerialized]
	public string Date;

    private SoloBattleLogManager battlelogmanager;

	void Awake()
	{
		ThumbnailTexture = ThumbnailObject.AddComponent<UITexture>();
		// The thumbnail texture is drawn at depth 70.
		ThumbnailTexture.depth = 70;
	}

	public int Init(SoloBattleLogManager battlelogmanager, string userId, string name, string talk, string date,string textureKey)
    {
		SetName (userId, name);

		SentenceLabel.text = talk;

		Date = date;
		// Backslashes are removed so escaped slashes from JSON text still parse.
		System.DateTime dateTime = System.DateTime.Parse (date .Replace ("\\", string.Empty));

		// The year is dropped, and the short time string follows the current culture.
		TimeStampLabel.text = dateTime.Month + "/" + dateTime.Day +" "+dateTime.ToShortTimeString();

        // Background height is the sentence height plus a fixed 85; for example, a 60-high
        // sentence gives 145, and the widget gets the same value that is returned.
        BackSprite.height = 85 + SentenceLabel.height;
        Widget.height = BackSprite.height;

        // The collider is added after resizing, so it is built from the new widget size.
        NGUITools.AddWidgetCollider(gameObject);
        this.battlelogmanager = battlelogmanager;
		this.textureKey = textureKey;

        return BackSprite.height;
    }

    void OnEnable()
    {
		StartCoroutine (SetTexture ());
    }

	IEnumerator SetTexture()
	{
		// Checks once per frame until the manager's loadTexture stores a texture under this
		// entry's image url; the key must already exist.
		while (battlelogmanager.ImgTexture [textureKey] == null)
			yield return null;

		ThumbnailTexture.mainTexture = battlelogmanager.ImgTexture [textureKey];
	}

	void SetName(string userId, string name)
	{
		this.userId = userId;
		NameLabel.text = name;

		NameLabel.gameObject.AddComponent<BoxCollider> ();
		NGUITools.UpdateWidgetCollider(NameLabel.gameObject);
		NameLabel.gameObject.AddComponent<UIButton> ().onClick.Add(new EventDelegate(this,"NameClick"));
		NameLabel.depth += 10;
	}

	private void NameClick()
	{
		// Entries without a user id ignore taps.
		if(string.IsNullOrEmpty(userId))
			return;

		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl (GlobalDefine.CreateConnectionUrl ("profile/?uid=" + userId));
		Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString ());
	}

    void Update()
    {

    }
}
