using UnityEngine;

public class obj_align : MonoBehaviour {
	public GameObject baseObj;
	public float xSpace;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// Same as the uGUI aligner but reads the NGUI widget width; z is reset to zero.
		UIWidget target = baseObj.GetComponent<UIWidget>();
		transform.localPosition = new Vector3(baseObj.transform.localPosition.x + target.width + xSpace,transform.localPosition.y); //obj1のいどうち
	
	}
}
