/*
 * Watches the solo battle status every frame and, once it reports a finished battle, runs the
 * ending sequence a single time. Status 2 is handled as a win and status 1 as a loss. The ending
 * closes any open skill popup, hides the turn counter and shows the matching win or lose visuals.
 * It then waits 3.5 seconds and asks the JSON holder to move to the result.
 */
using UnityEngine;
using System.Collections;
using Gemini;

public class AfterSoloFinished : MonoBehaviour
{
    public GameObject solo_victory_anim;
    public GameObject solo_lose_anim;

    protected SoloJsonHolder jsonHolder;
	protected SoloBtnReceiver btnReceiver;

	/// <summary>
	/// Set before the ending coroutine starts and never cleared, so Update stops polling and the
	/// ending cannot start twice.
	/// </summary>
	private bool animated_flag;

	private SoloMain mainClass;


	void Start ()
	{
		animated_flag = false;
		// All three lookups use scene object names, so objects with these names must be active in
		// the scene when Start runs.
		jsonHolder = GameObject.Find ("JsonDataHolder").GetComponent<SoloJsonHolder> ();
		btnReceiver = GameObject.Find ("UIManager").GetComponent<SoloBtnReceiver> ();
		mainClass = GameObject.Find ("GameManager").GetComponent<SoloMain> ();
	}

	private void checkBattleStatus()
	{
		int battle_flag = jsonHolder.getBattleStatus;

		if (battle_flag == 2) {
			animated_flag = true;
			StartCoroutine (playWinOrLoseAnimation (1));
		}

		if (battle_flag == 1) {
			animated_flag = true;
			StartCoroutine (playWinOrLoseAnimation (0));
		}
	}

	void Update ()
	{
		if (!animated_flag) {
						checkBattleStatus ();
				}
	}

	private IEnumerator playWinOrLoseAnimation (int flag)
	{
		//battle_status 支援スキルポップアップ閉じる
		if (btnReceiver.SkillPopUp.activeSelf) {
			btnReceiver.SkillPopUpCloseCommon ();
		}
		// Yields once before touching the turn counter, so the rest of the ending runs on a later
		// frame than the status check.
		yield return new WaitForSeconds (0.0f);
		GameObject.Find ("TurnCount").SetActive (false);
		switch (flag) {
				case 0:
						//lose
						solo_lose_anim.GetComponent<SpriteRenderer> ().sortingOrder = 1;
						solo_lose_anim.GetComponent<Animator> ().Play ("Base Layer.solo_lose");
						StartCoroutine (moveToResult ());
						break;
				case 1:
						//win
						GameObject.Find ("AngryMode").SetActive (false);
						solo_victory_anim.GetComponent<SpriteRenderer> ().sortingOrder = 1;
						mainClass.winHako.SetActive (true);
						StartCoroutine (moveToResult ());
						break;
				}
	}

	private IEnumerator moveToResult()
	{
		yield return new WaitForSeconds (3.5f);
		jsonHolder.MoveToResult ();
	}
}
