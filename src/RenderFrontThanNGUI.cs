/*
 * Sets the render queue of this object's material, and of the material on each direct child, to
 * rQueue (4000 by default).
 */
using UnityEngine;

public class RenderFrontThanNGUI : MonoBehaviour {

	[SerializeField]
	int rQueue = 4000;

	// Use this for initialization
	void Start () {
		this.GetComponent<Renderer>().material.renderQueue = rQueue;
		var t = this.transform;
		// Only direct children are covered. Grandchildren keep their own queue.
		for (int i = 0; i < t.childCount; i++) {
			t.GetChild(i).gameObject.GetComponent<Renderer>().material.renderQueue = rQueue;
		}
	}
}
