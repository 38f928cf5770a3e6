/*
 * A history entry that returns to a Unity scene by name and hides the web view if one is found.
 */
using UnityEngine;
using Gemini;

namespace Gemini
{
	public class UnitySceneHistoryInfo : HistoryInfo
	{
		public virtual string SceneName{ get; set; }
		
		public UnitySceneHistoryInfo ()
		{
			this.HistoryType = EHistoryType.UnityScene;
		}
		
		public override void Go ()
		{
			// The scene switch completes after this frame, so the lookup below finds the
			// controller still in the current scene. Its web view is then hidden.
			Application.LoadLevel (this.SceneName);
			
			GameObject controllerObj = NullSafeUtil.Find ("WebviewController");
			WebviewController controller = NullSafeUtil.GetComponent<WebviewController> (controllerObj, true);
			if (controller == null) {
				return;
			}
			
			UniWebView webview = controller.webview;
			if (webview == null) {
				return;
			}
			
			webview.Hide ();
		}
	}
}
