/*
 * Activates a cut-in object, plays its change_motion animation and deactivates the object again
 * two seconds later.
 */
using UnityEngine;
using System.Collections;

public class GvcPositionChange : MonoBehaviour 
{
	public Animator CutinAnimator;

	private void Start() 
	{
	}
	
	private void Update() 
	{
	}

	public void ShowCutin()
	{
		gameObject.SetActive(true);
		CutinAnimator.Play("change_motion");
		StartCoroutine(hideCutin(2f));
	}

	private IEnumerator hideCutin(float seconds = 0f) 
	{
		yield return new WaitForSeconds(seconds);
		gameObject.SetActive(false);
	}
}
