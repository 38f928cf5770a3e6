/*
 * Describes an alert dialog: title, body, two button labels and a callback told whether the
 * positive button was chosen.
 */
using System;

namespace SingleCampaign
{
	public class ErrorCommandInfo
	{
		public string MessageTitle;
		public string MessageDescription;
		public string PositiveButtonLabel;
		public string NegativeButtonLabel;
		public Action<bool> OnAlertCallbackWithIsPositive;
		
		/// <summary>
		/// One shared do-nothing callback, so the default instance never holds a null action.
		/// </summary>
		private static Action<bool> defaultContinueAction = (isRety) => {};
		
		/// <summary>
		/// The parameterless form fills in a Japanese network-failure message with retry and
		/// acknowledge labels and the shared no-op callback.
		/// </summary>
		public ErrorCommandInfo()
			: this("ネットワークに接続できませんでした",
				"ネットワーク接続に失敗しました。\nネットワーク接続の設定を確認して\n通信状態のよい場所で再度お試しください。",
				"リトライ", "了解", defaultContinueAction) {}
		
		public ErrorCommandInfo(string messageTitle, string messageDescription, string positiveButtonLabel, string negativeButtonLabel, Action<bool> onAlertCallbackWithIsPositive)
		{
			MessageTitle = messageTitle;
			MessageDescription = messageDescription;
			PositiveButtonLabel = positiveButtonLabel;
			NegativeButtonLabel = negativeButtonLabel;
			OnAlertCallbackWithIsPositive = onAlertCallbackWithIsPositive;
		}
	}
}
