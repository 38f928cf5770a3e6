/*
 * Drives a penalty popup with iTween. Two chain images slide back and forth for as long as the
 * object lives. Show puts the panel at local y 0 and fades every graphic in. Hide slides the panel
 * upward and then deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class GvcPenaltyPopup : MonoBehaviour
{
	public Text        MessageText;
	public Image       PopupBgImage;
	public Image       ChainTopImage;
	public Image       ChainBottomImage;

	private void Start() 
	{
		// Each chain moves from its current local x to 20 or -20 every 0.5 seconds and restarts
		// from its start position, so the two chains move in opposite directions.
		iTween.MoveTo(ChainTopImage.gameObject, iTween.Hash("x", 20f, "time", 0.5f, "islocal", true, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
		iTween.MoveTo(ChainBottomImage.gameObject, iTween.Hash("x", -20f, "time", 0.5f, "islocal", true, "looptype", iTween.LoopType.loop, "easetype", iTween.EaseType.linear));
	}

	private void Update()
	{
	}

	// 入場アニメ表示
	public void Show()
	{
		SetAlpha(0f);

		iTween.MoveTo(
			gameObject,
			iTween.Hash(
				"y", 0f,
				"time", 0f,
				"islocal", true,
				"easetype", iTween.EaseType.easeInCubic
			)
		);
		gameObject.SetActive(true);
		// iTween calls SetAlpha by name each frame with the eased value going from 0 to 1 over one
		// second, so SetAlpha must keep its name and its float parameter.
		iTween.ValueTo(
			gameObject,
			iTween.Hash(
				"from", 0f,
				"to", 1f,
				"time", 1f,
				"onupdate", "SetAlpha",
				"easetype", iTween.EaseType.easeInQuint
			)
		);
	}

	// 非表示
	public void Hide()
	{
		gameObject.transform.localPosition = Vector3.zero;
		SetAlpha(1f);

		StartCoroutine(iHide(0.5f));
	}

	private IEnumerator iHide(float seconds)
	{
		iTween.MoveTo(
			gameObject,
			iTween.Hash(
				"y", 600f,
				"time", seconds,
				"islocal", true,
				"easetype", iTween.EaseType.easeInCubic
			)
		);

		// Waiting exactly the move's duration means the object is deactivated only after it
		// reaches y 600.
		yield return new WaitForSeconds(seconds);
		gameObject.SetActive(false);
	}


	/// <summary>
	/// Changes only the alpha of the four graphics and keeps each one's RGB.
	/// </summary>
	public void SetAlpha(float alpha)
	{
		Color c;
		c = PopupBgImage.color; PopupBgImage.color = new Color(c.r, c.g, c.b, alpha);
		c = ChainTopImage.color; ChainTopImage.color = new Color(c.r, c.g, c.b, alpha);
		c = ChainBottomImage.color; ChainBottomImage.color = new Color(c.r, c.g, c.b, alpha);
		c = MessageText.color; MessageText.color = new Color(c.r, c.g, c.b, alpha);
	}

}
