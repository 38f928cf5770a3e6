/*
 * Receives the end of the skill cut-in and hands control back to the object registered as
 * SkillStarter, calling EndFirstAction on its GvcActionSpliter or else on its
 * GvcBackActionSpliter. When no starter is set, it only logs a message.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Aries.App.Battle;
using Aries.Util;
using Gemini;

public class GvcCutinReceiver : MonoBehaviour {
	
	GameObject skillStarter;
	GameObject attackEffect;
	
	public GameObject SkillStarter 
	{
		get { return skillStarter; }
		set { skillStarter = value; }
	}
	
	void Start () {
	}
	
	void Update () {
	
	}
	
	public void CutinEnd () {
		
		if(skillStarter == null) {
			Debug.Log ("cant_skill_play!");
			return;
		}
		else {}
		
		Debug.Log("skill_play!");
		if (skillStarter.GetComponent<GvcActionSpliter>() != null) {
			skillStarter.GetComponent<GvcActionSpliter>().EndFirstAction();
		}
		else if (skillStarter.GetComponent<GvcBackActionSpliter>() != null) {
			skillStarter.GetComponent<GvcBackActionSpliter>().EndFirstAction();
		}
		else {}
	}
}
