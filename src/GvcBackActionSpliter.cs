/*
 * Drives the rear-guard actor's part of a battle turn. Each frame it looks up the left-side rear
 * display object once the attack side is known, then refreshes data, and actionExe branches on the
 * delta's action_type to play attack, skill, art or siege animations on that object. Each of these
 * branches loads the job sprite through GvcSoldierLoad, plays an animator state and schedules a
 * message popup, and that popup later deletes the texture again. Shared state comes from the base
 * GvcActionSpliter, such as currentDelta, jsonHolder and MainClass, and MainClass.IsAnimation
 * marks that an animation is running.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Gemini;
using Aries.App.Battle;
using Aries.FileManager;
using Aries.Util;
using UnityEngine.UI;

public class GvcBackActionSpliter : GvcActionSpliter {
	
	public GameObject PlayObj;
	private bool isPlayer = false;
	private string message;
	
	void Start () {
	    init ();
		// The object's name holds a uid, and a match with the player's id marks this rear actor as
		// the local player; that flag is passed to GvcSoldierLoad as isPlayer.
		if (name == MainClass.PlayerID.ToString()) {
			isPlayer = true;
		}
		else {}
	}
	
	void Update () {
		// The lookup is retried each frame until PlayObj is set, and only the "lhs" side assigns
		// it.
		if (PlayObj == null && AttackSide != null) {
			if (AttackSide == "lhs") {
				PlayObj = GameObject.Find("lhs_back_other").transform.FindChild("back_other").gameObject;
			}
			else if(AttackSide == "rhs"){
			}
			else {}
		}
		else {}
		
	    refreshData ();
		
	}
	
	protected override void addDelta ()
	{
		base.addDelta();
		// Both this splitter and the one under the left rear-other object get the guild delta, so
		// both act on the same data.
		CurrentDelta = jsonHolder.DeltaDataOfGuild;
		var otherDelta = MainClass.LhsBackOther.GetComponentInChildren<GvcActionSpliter>();
		otherDelta.CurrentDelta = jsonHolder.DeltaDataOfGuild;
	}
	
	public override void MyState()
    {
		currentContext = MainClass.Context;
	}
	
	protected override IEnumerator actionExe (float time) {
		
		// IsAnimation is set before the delay. The branches for types 1, 3, 4 and 5 leave it set
		// here, while type 6 and unknown types clear it in this method.
		MainClass.IsAnimation = true;
		yield return new WaitForSeconds(time);
		
		// The effect player is cached from PlayObj on first use, so PlayObj must be set by the
		// time the delay ends.
		if(effectPlayer == null) {
			effectPlayer = PlayObj.GetComponent<GvcAttackEffectPlayer>();
		}
		else {}
		//json別に各メソッド参照
		if(currentDelta.GetString("action_type") == "1") {
			// Effect codes map 1 to slash, 2 to blow and 3 to arrow; any other code leaves ef_val
			// as it was.
			if (currentDelta.GetString("attack_effect") == "1") {
	            effectPlayer.ef_val = "slash";
			}
			else if(currentDelta.GetString("attack_effect") == "2") {
	            effectPlayer.ef_val = "blow";
			}
			else if(currentDelta.GetString("attack_effect") == "3") {
				effectPlayer.ef_val = "arrow";
			}
			else {}
			// Attack type 0 with soldier 0 plays the plain back_attack state and triggers no extra
			// soldier effect.
			StartCoroutine(analyzeAttackDelta(0, 0));
			yield break;
			
		}
		else if(currentDelta.GetString("action_type") == "3") {
			EndFirstAction();
			PlaySelect();
			yield break;
		}
		else if(currentDelta.GetString("action_type") == "4") {
			analyzeArtEffectDelta();
			yield break;
		}
		else if(currentDelta.GetString("action_type") == "5") {
			// Unlike type 1, code 0 here sets "none", and GvcAttackEffectPlayer plays nothing for
			// that value.
			if(currentDelta.GetString("attack_effect") == "1") {
	            effectPlayer.ef_val = "slash";
			}
			else if(currentDelta.GetString("attack_effect") == "2") {
	            effectPlayer.ef_val = "blow";
			}
			else if(currentDelta.GetString("attack_effect") == "3") {
				effectPlayer.ef_val = "arrow";
			}
			else if(currentDelta.GetString("attack_effect") == "0") {
				effectPlayer.ef_val = "none";
			}
			analyzeSkillDelta();
			yield break;
		}
		else if(currentDelta.GetString("action_type") == "6") {
			analyzeArtReadyDelta();
			MainClass.IsAnimation = false;
			yield break;
		}
		else {
			MainClass.IsAnimation = false;
		}
		
	}
	
	protected override IEnumerator analyzeAttackDelta (int attacktype, int soldierID) {
		
		yield return new WaitForSeconds(0.1f);
		string uid = currentDelta.GetString("uid");
		string job_num = setJobNum();
		PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().Initialize(job_num, jsonHolder, isPlayer);
		
		// Type 2 plays the out-of-range animation; every other type plays the normal back attack.
		if(attacktype == 2) {
			PlayObj.GetComponent<Animator>().Play("back_attack_outrange");
		}
		else {
			PlayObj.GetComponent<Animator>().Play("back_attack");
		}
		StartCoroutine(effectActive(attacktype, soldierID));
		StartCoroutine(popupMessage(3f));
		
		
	}
	private IEnumerator effectActive(int attacktype, int soldierID) {
		
		// Effects start 0.6 s after the attack animation begins. Type 1 knows soldier ids 186 and
		// 188 to 192, type 2 knows only 184, and any other id shows nothing.
		yield return new WaitForSeconds(0.6f);
		if (attacktype == 1) {
			 switch(soldierID) {
				case 186:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Hawkeye));
					break;
				case 188:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Mustang));
					break;
				case 189:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Hatsume1));
					break;
				case 190:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Hatsume2));
					break;
				case 191:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Hatsume3));
					break;
				case 192:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Hatsume4));
					break;
				default :
					break;
			}
		}
		else if (attacktype == 2) {
			switch(soldierID) {
				case 184:
					StartCoroutine(ApperEffect(PlayObj.GetComponent<ActionSpliter>().Alphonse));
					break;
				
				default :
					break;
			}
		}
		else {}
	}
	
	/// <summary>
	/// Blinks the effect starting 0.5 s after the call: on for 0.167 s, switched off and on in the
	/// same frame, which restarts it, on for 0.24 s, off for 0.22 s, then on for 0.4 s, ending
	/// about 1.53 s after the call.
	/// </summary>
	private IEnumerator ApperEffect(GameObject effect) {
		
		yield return new WaitForSeconds (0.5f);
		effect.SetActive(true);
		yield return new WaitForSeconds (0.167f);
		effect.SetActive(false);
		effect.SetActive(true);
		yield return new WaitForSeconds (0.24f);
		effect.SetActive(false);
		yield return new WaitForSeconds (0.22f);
		effect.SetActive(true);
		yield return new WaitForSeconds (0.4f);
		effect.SetActive(false);
		
	}
	
	protected override void analyzeSkillDelta (){
		
		string uid = currentDelta.GetString("uid");
		string job_num = setJobNum();
		StartCoroutine(popupMessage(3f));
		PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().Initialize(job_num, jsonHolder, isPlayer);
		
		// Only the local player's skill plays the cut-in variant and registers this object as
		// cutinR's SkillStarter, so that CutinEnd can later end this splitter's first action;
		// other players' skills play the no-cut-in state instead.
		if(currentDelta.GetString("uid") == MainClass.PlayerID.ToString()) {
			PlayObj.GetComponent<Animator>().Play("back_skill");
			StartCoroutine (skillAttackEffect(3.734f));
			cutinR.SkillStarter = this.gameObject;
		}
		else {
			PlayObj.GetComponent<Animator>().Play("back_skill_no_cutin");
		}
		
		
	}
	
	protected override void analyzeArtEffectDelta () {
		
		string uid = currentDelta.GetString("uid");
		string job_num = setJobNum();
		PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().Initialize(job_num, jsonHolder, isPlayer);
			
		// The art screen opens 3.2 s in and ends the first action about 1.09 s later, and the
		// popup appears at 5.2 s, after that screen has finished.
		PlayObj.GetComponent<Animator>().Play("back_arts");
		StartCoroutine (playArtScreenTimer());
		StartCoroutine(popupMessage(5.2f));
		
	}
	
	protected override void analyzeSiegeAttackDelta () {
		
		var damage_dblock =  GameObject.Find("r_side_damage_castle").transform.FindChild("damage_score").GetComponent<Text>();
		// Shows the first attacked user's damage with group separators, for example 1234567 as
		// 1,234,567 in an English culture.
		damage_dblock.text = currentDelta.GetObject("attacked_user_list").GetObject("0").GetNumber("damage").ToString("N0");
		
		StartCoroutine(popupMessage(4.244f));
		
		string uid = currentDelta.GetString("uid");
		string job_num = setJobNum();
		Debug.Log(attackSide);
		PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().Initialize(job_num, jsonHolder, isPlayer);
		PlayObj.GetComponent<Animator>().Play("back_siege_attack");
		
	}
	
	protected override void deadOrAlive () {
		
	}
	
	protected override IEnumerator popupMessage (float time) {
		// The message is read before the wait, so the popup shows the text from the delta that was
		// current when this was called.
		message = currentDelta.GetString("message");
		yield return new WaitForSeconds(time);
		uiObjects.MessageOpen(message, 0f);
		PlayObj.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().DeleteTexture();
	}
	
	/// <summary>
	/// Returns the job master id of the left-side rear member whose uid matches this object's name.
	/// It returns an empty string when no member matches or when the side is not "lhs".
	/// </summary>
	private string setJobNum () {
		string num = string.Empty;
		if(attackSide == "lhs") {
			int back_count = MainClass.LhsBack.Count;
			for (int i = 0; i < back_count; i++) {
	            int uid = MainClass.LhsBack[i].Uid;
				if(uid.ToString() == name) {
					num = MainClass.LhsBack[i].JobMstId.ToString();
					return num;
				}
				else {}
	        }
		}
		else if (attackSide == "rhs") {
			
		}
		else {
		}
		return num;
		
	}
	
	private IEnumerator playArtScreenTimer () {
		
		// Waits 3.2 s so the art screen follows the back_arts animation, then greys out the UI
		// before afterArtScreen ends the first action.
		yield return new WaitForSeconds(3.2f);
		Debug.Log(currentDelta);
		artNameText.text = currentDelta.GetString("art_name");
		artScreen.Play("art_start",0,0.0f);
		artNameAnimation.Play("art_name_animation");
		uiObjects.GreyOutObject.SetActive(true);
		StartCoroutine(afterArtScreen());
		
	}
	
	protected override IEnumerator afterArtScreen () {
		
		yield return new WaitForSeconds(1.09f);
		EndFirstAction();
	}
	
}
