/*
 * Runs the popup that lets the player continue or resign in a single campaign. ShowContinueDialog
 * fills it from a ContinueInfo and starts a countdown coroutine. Both button handlers stop that
 * coroutine through the shared handle, hide the popup and report the choice through the
 * BehaviourController. When the countdown runs out, it calls the resign handler itself, so a
 * timeout counts as resigning.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SingleCampaign.Structure;

namespace SingleCampaign
{
	public class ContinueViewManager : MonoBehaviour
	{
        public const int COUNT_DOWN_MAX_NUMBER = 10;

        public GameObject ContinuePopup;
		public Text ContinueMessageText;
		public BehaviourController Controller;
		public ViewManager GameViewManager;

		public Button ContinueButton;
		public GameObject ContinueButtonObject;
		public Text ContinueButtonText;
		public Text ShortageMessageText;
		public Text ContinueCountDownTimerText;
        public Text AmountCountText;
		private Coroutine countdownRoutine;

		/// <summary>
		/// Tint indexed by whole seconds left. Index 0 is pure red and the colors fade to white at
		/// index 10. A count of 11 or more uses the last entry.
		/// </summary>
		private Color[] countDownColors = new Color[] {
			new Color (1, 0, 0),
			new Color (1, 0, 0),
			new Color (1, 0, 0),
			new Color (1, 0.1f, 0.1f),
			new Color (1, 0.2f, 0.2f),
			new Color (1, 0.3f, 0.3f),
			new Color (1, 0.4f, 0.4f),
			new Color (1, 0.5f, 0.5f),
			new Color (1, 0.8f, 0.8f),
			new Color (1, 0.9f, 0.9f),
			new Color (1, 1, 1),
		};

		// Use this for initialization
		void Start ()
		{
		}

		public void ShowContinueDialog (ContinueInfo info)
		{
			// The incoming text holds literal backslash-n sequences, which are turned into real
			// line breaks.
			ContinueMessageText.text = info.text.Replace("\\n",System.Environment.NewLine);

			ContinueButton.interactable = info.can_continue;

			if (info.can_continue)
			{
				// The button colors are set only when continuing is allowed.
				ContinueButtonObject.GetComponent<Image>().color = new Color32 (255, 255, 255, 255);
				ContinueButtonText.color = new Color32 (255, 231, 0, 255);
            } 

			countdownRoutine = StartCoroutine (countDownContinue(info.deadline));
		}

		public void ContinueDialog_ContinueButton_OnClicked ()
		{
			if (countdownRoutine != null) {
				StopCoroutine (countdownRoutine);
				countdownRoutine = null;
			}

			ContinuePopup.SetActive (false);


			Controller.EmitContinueFact ();


			// The player's GameObject is found by a name equal to PlayerUUID, and the position
			// reset is skipped if none exists.
			GameObject playerObject = GameObject.Find (GameViewManager.PlayerUUID);
			if (playerObject != null)
				playerObject.GetComponent<SkillAction>().BackToDefaultPosition ();
		}

		public void ContiunueDialog_ResignButton_OnClicked ()
		{
			if (countdownRoutine != null) {
				StopCoroutine (countdownRoutine);
				countdownRoutine = null;
			}

			Controller.EmitResignFact ();


			ContinuePopup.SetActive(false);
			GameViewManager.QuestFailureApply();
		}

		private IEnumerator countDownContinue (double limit)
		{
			double limitSecond = limit;

			while (true) {
				if (limitSecond < 0) {
					break;
				}

                Color setColor;
                if (limitSecond >= countDownColors.Length)
                {
                    setColor = countDownColors[countDownColors.Length - 1];
                }
                else if (limitSecond < 0)
                {
                    setColor = countDownColors[0];
                }
                else
                {
                    // Truncation picks the color. A deadline of 3.5 shows 3.5, 2.5, 1.5 and 0.5
                    // with entries 3, 2, 1 and 0, then -0.5 ends the loop.
                    setColor = countDownColors[(int)limitSecond];
                }
                ContinueCountDownTimerText.color = setColor;

				ContinueCountDownTimerText.text = limitSecond.ToString();
				limitSecond -= 1;
				yield return new WaitForSeconds (1f);
            }
			// カウントが0になったらリザルト送信
			ContiunueDialog_ResignButton_OnClicked();
		}
    }
}
