/*
 * Passes TakaraBreak and RunResumeCheck calls made on this object on to the linked OmikujiCollect.
 */
using UnityEngine;

public class OmikujiHatumeMotionEvent : MonoBehaviour {
	public OmikujiCollect Omicolle;

	public void TakaraBreak()
	{
		Omicolle.TakaraBreak ();
	}

	public void RunResumeCheck()
	{
		Omicolle.RunResumeCheck();
	}

	void Start () {
	}
	
	void Update () {
	}
}
