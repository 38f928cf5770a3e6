/*
 * Shows an error popup with a message and hides it when OK is pressed. Awake publishes the
 * component through the static Instance. When the message equals LowSPError, ShowErrorMessage also
 * tells the ViewManager to re-enable the skill button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign
{
	public class ErrorPopupManager : MonoBehaviour
	{
		/// <summary>
		/// Holds the object whose Awake ran most recently; it is null before any Awake.
		/// </summary>
		private static ErrorPopupManager instance;

		public Text MessageText;
		public GameObject PopupObject;

		public ViewManager View;

        public string LowSPError;

		private void Awake()
		{
			instance = this;
		}

		// Use this for initialization
		private void Start()
		{

		}

		// Update is called once per frame
		private void Update()
		{
		}

		public void OkButton_OnClicked()
		{
			PopupObject.SetActive(false);
		}

		public void ShowErrorMessage(string message)
		{
			MessageText.text = message;
			checkErrorSTring(message);
			PopupObject.SetActive(true);
		}

		/// <summary>
		/// The comparison uses exact string equality, so only the precise LowSPError text triggers
		/// the button release.
		/// </summary>
		private void checkErrorSTring(string message)
		{
			//SP不足時はスキルの使用ボタンの無効化を解除する
			if (message == LowSPError)
			{
				View.ReleaseBlockUsedSkillBtn();
			}
		}
		public static ErrorPopupManager Instance { get { return instance; } }
	}
}
