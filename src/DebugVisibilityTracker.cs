/*
 * Logs to the console whenever this object is enabled or disabled.
 */
using UnityEngine;

public class DebugVisibilityTracker : MonoBehaviour {
	void OnEnable(){
		Debug.Log(gameObject.name + " was enabled");
	}
	void OnDisable(){
		Debug.Log(gameObject.name + " was disabled");
	}
}
