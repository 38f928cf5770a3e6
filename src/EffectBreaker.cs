using UnityEngine;
using System.Collections;

public class EffectBreaker : MonoBehaviour {

	// Use this for initialization
	void Start () {
		StartCoroutine(BreakCounter());
	}
	
	private IEnumerator BreakCounter()
	{
		// Destroys the whole GameObject, not just this component, one second after Start.
		yield return new WaitForSeconds(1);
		Destroy(gameObject);
	}
	
	// Update is called once per frame
	void Update () {
	}
}
