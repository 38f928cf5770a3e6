/*
 * A history entry that shows a URL. It switches to the Webview scene if needed, and otherwise
 * loads the URL into the existing web view.
 */
using UnityEngine;
using Gemini;

namespace Gemini
{
	public class WebviewHistoryInfo : HistoryInfo
	{
		public virtual string Url{ get; set; }
		
		public WebviewHistoryInfo () {
			this.HistoryType = EHistoryType.Webview;
		}
		
		public override void Go ()
		{
			// Outside the Webview scene, the URL is passed to SetVisitSceduleUrl rather than
			// loaded here, because that scene's controller is not present yet.
			if (!Application.loadedLevelName.Equals (GlobalDefine.ESceneNames.Webview.ToString ())) {
				Application.LoadLevel (GlobalDefine.ESceneNames.Webview.ToString ());
				WebviewController.SetVisitSceduleUrl(this.Url);
				return;
			}
			GameObject controllerObj = NullSafeUtil.Find ("WebviewController");
			WebviewController controller = NullSafeUtil.GetComponent<WebviewController> (controllerObj, true);
			// If the controller or its web view is missing, Go does nothing.
			if (controller == null) {
				return;
			}
			
			UniWebView webview = controller.webview;
			if (webview == null) {
				return;
			}
			
			webview.Load (this.Url);
		}
	}
}
