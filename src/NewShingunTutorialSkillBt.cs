/*
 * Tutorial skill button: on start it shows SP as white rich text. StartTimer scales the animator
 * so the "Timer" clip stretches to WaitTime, and keeps IsMovingTimer true until a coroutine clears
 * it after the same delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ShingunEnum;


public class NewShingunTutorialSkillBt : MonoBehaviour {
	public double SP;
	public double WaitTime;
	public GameObject Icon;
	Animator timer;
	int btnLength = 5;
	float waitTime = 0.5f;
	float pressTime;
	public bool CanUse = true;
	bool isPress;
	UnityEngine.UI.Button skillBtn;
	public GameObject Block;
	public GameObject Block2;
	private IEnumerator wait;
	public Text SPValue;
	public bool IsWaiting;
	public bool IsMovingTimer;
	public bool BossWaiting;
	public GameObject Btn;
	// Use this for initialization
	void Start () {
		Init ();
	}
	
	// Update is called once per frame
	void Update () {
	}

	void Init(){
		timer = GetComponent<Animator> ();
		usePtDraw ();
	}

	public void StartTimer(){

		// Example: WaitTime 4 gives speed 0.25, so a one-second clip plays over four seconds.
		timer.speed = (float)(1.0f / (float)WaitTime);
		IsMovingTimer = true;
		timer.Play("Timer");
		StartCoroutine (waitmoments ((float)WaitTime, () =>{
			IsMovingTimer = false;
		}));

	}

	IEnumerator waitmoments(float time, Action action)
	{
		yield return new WaitForSeconds(time);
		action();
	}

	void usePtDraw(){

		SPValue.text = "<color=#FFFFFF>" + SP.ToString() + "</color>";

	}
}
