/*
 * Resizes the Balloon to fit TargetText. The width is the text's preferred width, capped at the
 * text rect's width, plus 15. The height is the preferred height plus 40.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SingleCampaign {
	[ExecuteInEditMode]
	public class ChatBalloon : MonoBehaviour {
		public Text TargetText;
		public GameObject Balloon;
		public GameObject ParentCanvas;
		// Use this for initialization
		void Start () {
		
		}
		
		// Update is called once per frame
		void Update () {
		
		}

		public void AdjustSize(){
			var width = TargetText.preferredWidth;
			var rectSize = TargetText.gameObject.GetComponent<RectTransform> ().sizeDelta;			
			// Example: a preferred width of 300 in a 200-wide rect gives a width of 200, so the
			// balloon is 215 wide.
			if (rectSize.x < width) {
				width = TargetText.gameObject.GetComponent<RectTransform> ().sizeDelta.x;
			}
			var vec = new Vector2 (width + 15, TargetText.preferredHeight + 40);
			Balloon.GetComponent<RectTransform> ().sizeDelta = vec;
		}
	}
}
