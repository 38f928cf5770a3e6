/*
 * Two components, each of which passes a native dialog's close event on to a C# action and then
 * destroys the dialog's GameObject.
 */
using System;
using UnityEngine;
using Aries.NativeInterfaces;

namespace Gemini
{
	public class NativeDialogViewer : MonoBehaviour
	{
		public Action OnClosed;
		
		public void ShowAlert(string title, string message, string buttonLabel)
		{
			// Passes this GameObject's name and the public method name below as the target for the
			// close callback.
			NativeUtilitiesPluginInterface.ShowAlert(title, message, buttonLabel, name, "NativeDialog_OnClosed");
		}
		
		/// <summary>
		/// OnClosed はMonoBehaviourのメソッドを直接invokeできないので、コールバック受け付け用のメソッドを作ってます
		/// ただ単に、 OnClosed を実行するだけです
		/// </summary>
		public void NativeDialog_OnClosed(string message)
		{
			OnClosed();
			Destroy( gameObject);
		}
	}

	public class NativeYesNoDialogViewer : MonoBehaviour
	{
		public Action<bool> OnClosed;
		
		public void ShowAlert(string title, string message, string negativeButton, string positiveButton)
		{
			NativeUtilitiesPluginInterface.ShowAlert(title, message, negativeButton, positiveButton, name, "NativeDialog_OnClosed");
		}
		
		/// <summary>
		/// OnClosed はMonoBehaviourのメソッドを直接invokeできないので、コールバック受け付け用のメソッドを作ってます
		/// ただ単に、 OnClosed を実行するだけです
		/// </summary>
		public void NativeDialog_OnClosed(string backmessage)
		{
			// Only the exact reply "showAlertPositive" counts as the positive button; any other
			// reply reports false.
			OnClosed(backmessage.Equals("showAlertPositive"));
			Destroy( gameObject);
		}
	}
}
