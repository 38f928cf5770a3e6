using UnityEngine;

public class SpriteScale : MonoBehaviour {
	private SpriteRenderer sr;
	// Use this for initialization
	void Start () {
		sr = GetComponent<SpriteRenderer>();
	}
	
	// Update is called once per frame
	void Update () {
		// Measures the view height as twice the orthographic size, then takes the width from the
		// screen aspect. With size 5 on 1920x1080 the view is 10 by 17.78 units. The scale on each
		// axis is set separately, so the sprite is stretched and its aspect ratio is not kept.
		sr = GetComponent<SpriteRenderer>();
		float theight = Camera.main.orthographicSize * 2f;
		float twidth = theight / Screen.height * Screen.width;
		transform.localScale = new Vector3 (twidth / sr.sprite.bounds.size.x, theight / sr.sprite.bounds.size.y, 1);
	}

}
