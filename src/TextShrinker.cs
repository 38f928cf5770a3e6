/*
 * Shrinks a UI Text evenly when its preferred width is wider than its RectTransform, checking each
 * time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class TextShrinker : MonoBehaviour {
	RectTransform transform;
	Text text;

	public void Fit(){
		float width = transform.rect.width;
		float pWidth = text.preferredWidth;

		float widthRatio = (transform.rect.width / text.preferredWidth);
		Vector3 origin = transform.localScale;

		// For example, a rect width of 100 and a preferred width of 200 give a scale of 0.5, and
		// text that already fits is never enlarged.
		if (widthRatio < 1f)
			transform.localScale = new Vector3 (widthRatio, widthRatio, origin.z);
	}

	void Awake(){
		transform = gameObject.GetComponent<RectTransform> ();
		text = gameObject.GetComponent<Text> ();
	}

	void OnEnable(){
		Fit ();
	}
}
