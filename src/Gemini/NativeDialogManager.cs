/*
 * Shows native OS alert dialogs, each backed by a new GameObject that receives the close callback.
 * All dialog objects sit under one root, created on first use and kept across scene loads, so
 * several dialogs can be open at once and can outlive a scene change. One-button alerts use
 * NativeDialogViewer and two-button alerts use NativeYesNoDialogViewer; the viewer calls the
 * caller's action and then destroys its object.
 */
using System;
using Aries.Common;
using UnityEngine;
using Aries.NativeInterfaces;

namespace Gemini
{
	public class NativeDialogManager : SingletonMonoBehaviour<NativeDialogManager>
	{
		// ルート・オブジェクト
		private GameObject nativeDialogRoot;

		
		/// <summary>
		/// デフォルトのエラーダイアログ
		/// </summary>
		/// <param name="isRetry">true: リトライ有効詳細は(bool)を見てください</param>
		public void CreateDefaultNetworkConnectionErrorDialog(bool isRetry, Action onClosed)
		{
			// Only the button label depends on isRetry; onClosed is not told which label was
			// shown.
			CreateAlert("ネットワークに接続できませんでした", "ネットワーク接続に失敗しました。\nネットワーク接続の設定を確認して\n通信状態のよい場所で再度お試しください。", (isRetry) ? "リトライ" : "了解", onClosed);
		}

		/// <summary>
		/// デフォルトのエラーダイアログ
		/// </summary>
		/// <param name="onClosedIsRetry">true: リトライ</param>
		public void CreateDefaultNetworkConnectionErrorDialog(Action<bool> onClosedIsRetry)
		{
			CreateAlert("ネットワークに接続できませんでした", "ネットワーク接続に失敗しました。\nネットワーク接続の設定を確認して\n通信状態のよい場所で再度お試しください。", "リトライ", "了解", onClosedIsRetry);
		}

		/// <summary>
		/// 通常ダイアログ（重ね可能）
		/// </summary>
		public void CreateAlert(string title, string message, string button, Action onClosed)
		{
			GameObject dialogObj = createDialogObject();
			
			NativeDialogViewer viewer = dialogObj.AddComponent<NativeDialogViewer>();
			viewer.OnClosed = onClosed;
			
			viewer.ShowAlert(title, message, button);
		}

		/// <summary>
		/// 通常ダイアログ（二ボタン）（重ね可能）
		/// </summary>
		/// <param name="onClosedIsRetry">true: リトライ</param>
		public void CreateAlert(string title, string message, string negativeButton, string positiveButton, Action<bool> onClosedIsRetry)
		{
			GameObject dialogObj = createDialogObject();
			
			NativeYesNoDialogViewer viewer = dialogObj.AddComponent<NativeYesNoDialogViewer>();
			viewer.OnClosed = (isPositive) =>
			{
				// The result is inverted, so a negative-button press reports true. In the network
				// dialog the negative label is the retry one, so pressing it gives isPositive
				// false and the callback receives true.
				onClosedIsRetry(!isPositive);
			};

			viewer.ShowAlert(title, message, negativeButton, positiveButton);
		}

		/// <summary>
		/// ダイアログ用オブジェクトの生成
		/// </summary>
		private GameObject createDialogObject()
		{
			if (nativeDialogRoot == null)
			{
				nativeDialogRoot = new GameObject("NativeDialogRoot");
				DontDestroyOnLoad( nativeDialogRoot);
			}

			GameObject obj = new GameObject();
			// The instance ID gives each dialog a distinct name, and the viewer hands that name to
			// the native side as its callback target.
			obj.name = "Dialog - " + obj.GetInstanceID();
			obj.transform.parent = nativeDialogRoot.transform;

			return obj;
		}
	}
}
