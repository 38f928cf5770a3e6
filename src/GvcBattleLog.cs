/*
 * One uGUI row in the GVC battle log. It works like GVGBattleLog, except that icons load through
 * GvcJsonHolder and the icon image is hidden when no icon path is given. Initialize fills the
 * labels from JSON strings and makes the name open the poster's profile. ResizeAndCalcNextOffset
 * sizes the row and returns the y position for the next row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Gemini;

public class GvcBattleLog : MonoBehaviour
{
	public GvcJsonHolder apiClient;
	public Text uiName;
	public Text uiTime;
	public Text uiText;
	public Image uiIcon;

	RectTransform transform;
	private string userId;
	private string name;
	private DateTime time;
	private string text;
	private Sprite icon;

	private void moveToProfilePage ()
	{
		if (string.IsNullOrEmpty (userId))
			return;
		SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_TAP_04"));
		WebviewController.SetVisitSceduleUrl (GlobalDefine.CreateConnectionUrl ("profile/?uid=" + userId));
		Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString ());
	}

	public void Initialize (string userId, string name, string time, string text, string icon)
	{
		if (!gameObject.activeSelf) {
			gameObject.SetActive (true);
		}
		
		this.userId = userId;
		this.name = name;
		uiName.text = this.name;
		this.time = System.DateTime.Parse (StringUtil.StripJsonMetaChars (time));
		uiTime.text = StringUtil.ShortenDateTime (this.time,false);
		this.text = StringUtil.HtmlToNative (StringUtil.StripJsonMetaChars (text));
		uiText.text = this.text;
		// Only an exactly empty icon string hides the image; any other value is appended to the
		// API server URL and fetched.
		if (icon == string.Empty) {
			this.uiIcon.gameObject.SetActive (false);
		} else {
			string iconUrl = GlobalDefine.GetApiServerUrl () + StringUtil.StripJsonMetaChars (icon);
			this.apiClient.LoadOrFindTexture (iconUrl, texture => {
				Sprite sprite = Sprite.Create (
					texture,
					new Rect (0, 0, texture.width, texture.height),
					new Vector2 (0.5f, 0.5f));
				this.icon = sprite;
				this.uiIcon.sprite = this.icon;
			} );
		}
		Button button = this.uiName.gameObject.GetComponent<Button> () ?? this.uiName.gameObject.AddComponent<Button> ();
		button.onClick.AddListener (moveToProfilePage);
	}

	public float ResizeAndCalcNextOffset (float offset)
	{
		float uiMarginH = 90.0f;
		float uiCardDistance = 10.0f;
		// 90 units of margin plus the wrapped text plus a 10-unit gap. Text of 40 gives 140, so an
		// offset of -160 returns -300.
		float blockHeight = uiMarginH + uiText.preferredHeight + uiCardDistance;
		transform.sizeDelta = new Vector2 (transform.sizeDelta.x, blockHeight);

		return offset - blockHeight;
	}

	private void Awake ()
	{
		transform = gameObject.GetComponent<RectTransform> ();
	}
}
