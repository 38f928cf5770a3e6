/*
 * Turns the enemy's angry mode on and off from the battle status, which is polled every frame: -2
 * shows the bg_geikou child, -1 hides it, and any other value leaves the current state as it is.
 * On entry into angry mode it also plays a sound. One second later it shows a popup message for
 * two more seconds. Closing the popup clears the main class's animation flag, calls spliceDelta on
 * the JSON holder and enables the second animation.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class AngryModeAction : MonoBehaviour
{
	protected SoloJsonHolder jsonHolder;
	private SoloBtnReceiver uiManager;
	private UILabel message_text;

	public SoloMain Main_instance;

	/// <summary>
	/// True from the first -2 status until a -1 status, so the sound and message run once for each
	/// entry into angry mode.
	/// </summary>
	public bool Angry_mode;

	/// <summary>
	/// Use this for initialization
	/// </summary>
	void Start ()
	{
		uiManager = GameObject.Find("UIManager").GetComponent<SoloBtnReceiver> ();
		jsonHolder = GameObject.Find("JsonDataHolder").GetComponent<SoloJsonHolder>();
		gameObject.transform.FindChild("bg_geikou").gameObject.SetActive (false);
		Angry_mode = false;
	}

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	void Update ()
	{
		checkBattleStatus ();
	}

	/// <summary>
	/// battle_status -2か-1を元にアングリーモードの演出をオンオフ。同時に
	/// プレイ不可エフェクトもオンオフ。(ボタンのおしゃかし処理は別)
	/// </summary>
	private void checkBattleStatus ()
	{
		int battle_flag = jsonHolder.getBattleStatus;

		if (battle_flag == -2) {
			runAngryMode ();
		} else if (battle_flag == -1) {
			hideAngryMode ();
		}
	}

	/// <summary>
	/// アングリーモードを解除
	/// </summary>
	protected void hideAngryMode ()
	{
		gameObject.transform.FindChild("bg_geikou").gameObject.SetActive (false);
		Angry_mode = false;
	}

	/// <summary>
	/// アングリーモードを呼び出す
	/// </summary>
	protected void runAngryMode ()
	{
		gameObject.transform.FindChild("bg_geikou").gameObject.SetActive (true);
		// runAngryMode runs every frame while the status stays -2, so only the change from false
		// plays the sound and starts the message.
		if(!Angry_mode) {
			SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_SOLO_GEKIKOU_01"));
			StartCoroutine (MessageOpen());
		}

		Angry_mode = true;
	}

	private IEnumerator MessageOpen ()
	{
		yield return new WaitForSeconds (1f);

		GameObject message_area = GameObject.Find ("message_popup").transform.FindChild ("message_area").transform.gameObject;

		message_text = GameObject.Find ("message_popup").transform.FindChild ("message_label").transform.gameObject.GetComponent<UILabel> ();

		message_text.text = "敵将が本気になった！";

		// The popup is shown and hidden through its widget alpha, not by deactivating it.
		uiManager.MessagePopup.GetComponent<UIWidget>().alpha = 1f;

		StartCoroutine (MessageClose ());
	}

	private IEnumerator MessageClose ()
	{
		yield return new WaitForSeconds (2f);
		Main_instance.IsAnimation = false;
		uiManager.MessagePopup.GetComponent<UIWidget>().alpha = 0f;
        jsonHolder.spliceDelta ();
		Main_instance.EnableSecondAnimation = true;
	}
}
