/*
 * Shows the bg_geikou child while Main_instance.IsAngerMode is true and hides it when the flag is
 * false. The flag is polled every frame, and isShowedAngryMode makes the show (with its sound
 * effect) and the hide run once per change of the flag rather than once per frame.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Gemini;

public class GvcAngryModeAction : MonoBehaviour {
	protected GvcJsonHolder jsonHolder;
	private GvcUIBtnObjects uiManager;
	private UILabel message_text;
	public GvcMain Main_instance;

	/// <summary>
	/// Starts false in Start, matching bg_geikou being deactivated there, so the first true flag
	/// triggers the show.
	/// </summary>
	private bool isShowedAngryMode;

	// Use this for initialization
	void Start () {
		uiManager = GameObject.Find ("UI_root_Canvas").GetComponent<GvcUIBtnObjects> ();
		jsonHolder = GameObject.Find ("JsonDataHolder").GetComponent<GvcJsonHolder> ();
		transform.FindChild ("bg_geikou").gameObject.SetActive (false);
		isShowedAngryMode = false;
	}

	// Update is called once per frame
	void Update () {
		if (Main_instance.IsAngerMode) {
			if (!isShowedAngryMode) {
				showAngryMode ();

				SoundManager.Instance.PlaySE (SoundMapper.Solve ("SE_SOLO_GEKIKOU_01"));
			}
		}else {
			if (isShowedAngryMode) {
				hideAngryMode ();
			}
		}
	}

	protected void hideAngryMode()
	{
		transform.FindChild ("bg_geikou").gameObject.SetActive (false);
		isShowedAngryMode = false;
	}
	protected void showAngryMode()
	{
		transform.FindChild ("bg_geikou").gameObject.SetActive (true);
		isShowedAngryMode = true;
	}
}
