using UnityEngine;

public class gvg_obj_align : MonoBehaviour {
	public GameObject baseObj;
	public float xSpace;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		// Runs every frame so this object stays xSpace to the right of the base object's right
		// edge as its width changes.
		float base_x = baseObj.GetComponent<RectTransform>().sizeDelta.x;
		transform.localPosition = new Vector3(baseObj.transform.localPosition.x + base_x + xSpace,transform.localPosition.y , 0.0f); //obj1のいどうち
	}
}
