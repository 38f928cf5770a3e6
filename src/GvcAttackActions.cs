/*
 * Handles the front and rear attack buttons: each press plays the same tap sound, sends the
 * "attack" action through the JSON holder found in the scene, and disables the battle buttons.
 * Initialize must run before either press handler, because it fills both references those handlers
 * use.
 */
using UnityEngine;
using Boomlagoon.JSON;
using Gemini;
using UnityEngine.UI;
using Aries.App.Battle;
using Aries.FileManager;
using Aries.Util;

public class GvcAttackActions : MonoBehaviour
{
	private GvcUIBtnObjects uiObjects;

	private GvcJsonHolder connector;
	
	void Start () {
	    
	}
	
	public void Initialize () {
		connector = GameObject.Find("JsonDataHolder").GetComponent<GvcJsonHolder>();
		uiObjects = GetComponent<GvcUIBtnObjects>();
		
		
	}
	
	void Update () {
	
	}
	
	public void FrontAttackPush ()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		connector.AttackActionReceiver("attack");
		uiObjects.BtnDisable();
	}
	
	public void RearAttackPush ()
	{
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_TAP_04"));
		Debug.Log("push");
		connector.AttackActionReceiver("attack");
		uiObjects.BtnDisable();
	}
	
}
