/*
 * One uGUI row in the GVG battle log. Initialize fills the name, time and message from JSON
 * strings, loads the icon asynchronously through JsonHolder and makes the name open the poster's
 * profile. GVGBattleLogManager then calls ResizeAndCalcNextOffset to size the row and get the y
 * position for the next row.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Gemini;

public class GVGBattleLog : MonoBehaviour
{
	public JsonHolder apiClient;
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
		uiTime.text = StringUtil.ShortenDateTime (this.time, false);
		this.text = StringUtil.HtmlToNative (StringUtil.StripJsonMetaChars (text));
		uiText.text = this.text;
		string iconUrl = GlobalDefine.GetApiServerUrl () + StringUtil.StripJsonMetaChars (icon);
		// The callback turns the loaded texture into a full-size sprite pivoted at its centre.
		this.apiClient.LoadOrFindTexture (iconUrl, texture => {
			Sprite sprite = Sprite.Create (
				texture,
				new Rect (0, 0, texture.width, texture.height),
				new Vector2 (0.5f, 0.5f));
			this.icon = sprite;
			this.uiIcon.sprite = this.icon;
		} );

		// Reuses a Button already on the name label, or adds one if there is none.
		Button button = this.uiName.gameObject.GetComponent<Button> () ?? this.uiName.gameObject.AddComponent<Button> ();
		button.onClick.AddListener (moveToProfilePage);
	}

	public float ResizeAndCalcNextOffset (float offset)
	{
		float uiMarginH = 90.0f;
		float uiCardDistance = 10.0f;
		// Height is 90 plus the text's preferred height plus a 10-unit gap. A preferred height of
		// 60 gives 160, so an offset of 0 returns -160.
		float blockHeight = uiMarginH + uiText.preferredHeight + uiCardDistance;
		transform.sizeDelta = new Vector2 (transform.sizeDelta.x, blockHeight);

		return offset - blockHeight;
	}

	private void Awake ()
	{
		transform = gameObject.GetComponent<RectTransform> ();
	}
}
