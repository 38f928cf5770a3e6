/*
 * Keeps the left side's guild members in two SolParam lists, vanguard and rear, each sorted by
 * member rank, and keeps the scene's soldier objects in step with them. Initialize builds both
 * lists from a full JSON context. VanguardUpdate first compares the new rank order slot by slot
 * with the stored lists, renaming soldier objects and rewriting the SolParam in any slot that
 * changed, and then refreshes HP and SP by uid. RearguardUpdate only refreshes rear members' HP
 * and SP. Soldier objects are found by their name, which holds the member's uid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using System;
using UniLinq;
using Gemini;
using Boomlagoon.JSON;

public class GvcSetSoldierData : MonoBehaviour {
	/// <summary>
	/// Slot order in both lists is ascending member_rank, and checkVanguardDef compares against
	/// them by slot index.
	/// </summary>
	public List<SolParam> LHSVangurdList = new List<SolParam>();
	public List<SolParam> LHSBackList = new List<SolParam>();
	/// <summary>
	/// Parent whose direct children are the rear soldier objects, each named by uid.
	/// </summary>
	public GameObject LhsBack;
	private GvcMain mainClass;

	/// <summary>
	/// The same object as the player's list entry, so later in-place updates to that entry show
	/// through it. It is set only when a member's uid matches the player's.
	/// </summary>
	public SolParam PlayerSodierInitParam;
	// Soldier objects already renamed in this update, so a swap doesn't rename one back.
	private HashSet<Transform> changedSol = new HashSet<Transform>();

	/// <summary>
	/// mainClass is used only when soldier objects are renamed.
	/// </summary>
	void Start () {
		mainClass = GameObject.Find("GameManager").GetComponent<GvcMain>();
	}
	void Update () {
	}
	public void Initialize(JSONObject context) {
		setVanguard(context);
	}
	 
	private void setVanguard(JSONObject context)
	{
		if(context == null) { return; }
		// The player's uid from status.player selects PlayerSodierInitParam below.
		int myid = (int)context.GetObject("status").GetObject("player").GetNumber("uid");
		JSONObject lhs_data = context.GetObject("lhs").GetObject("guild").GetObject("member");
		JSONObject rhs_data = context.GetObject("rhs").GetObject("guild").GetObject("member");
		List<JSONObject> lhs_list = new List<JSONObject>();
		List<JSONObject> rhs_list = new List<JSONObject>();
		// Only the values are kept here; the update methods match the keys against uid strings.
		foreach(KeyValuePair<string,JSONValue> pair in lhs_data) {
			JSONObject l = pair.Value.Obj;
			lhs_list.Add(l);
		}
		foreach(KeyValuePair<string,JSONValue> pair in rhs_data) {
			JSONObject l = pair.Value.Obj;
			rhs_list.Add(l);
		}

		// Both lists are rebuilt from scratch, so calling Initialize again drops the earlier
		// members.
		LHSVangurdList.Clear();
		LHSBackList.Clear();
		for(int i=0;i<lhs_list.Count;i++)
		{
			SolParam Wsol = new SolParam();
			Wsol.Name = lhs_list[i].GetObject("user_data").GetString("name");
			Wsol.JobMstId = (int)lhs_list[i].GetObject("user_data").GetNumber("job_mst_id");
			Wsol.Uid = (int)lhs_list[i].GetObject("user_data").GetNumber("uid");
			Wsol.Hp = (int)lhs_list[i].GetObject("gvc_user_data").GetNumber("hp");
			Wsol.HpMax = (int)lhs_list[i].GetObject("gvc_user_data").GetNumber("hp_max");
			Wsol.GvgSP = (int)lhs_list[i].GetObject("gvc_user_data").GetNumber("gvc_sp");
			Wsol.MemberRank = (int)lhs_list[i].GetObject("gvc_user_data").GetNumber("member_rank");
			Wsol.PartySequence = (int)lhs_list[i].GetObject("gvc_user_data").GetNumber("party_sequence");
			// A member whose party_sequence is neither 1 nor 2 goes into neither list, but can
			// still become PlayerSodierInitParam.
			if (Wsol.PartySequence == 1)
			{
				LHSVangurdList.Add(Wsol);
			} else if (Wsol.PartySequence == 2)
			{
				LHSBackList.Add(Wsol);
			}
			if(Wsol.Uid == myid)
			{
				PlayerSodierInitParam = Wsol;
			}
		}

		// checkVanguardDef sorts the incoming data by the same key so that slots line up. Equal
		// ranks have no fixed order, because List.Sort is not stable.
		LHSVangurdList.Sort((SolParam a, SolParam b) => {
			if (a.MemberRank < b.MemberRank) return -1;
			if (a.MemberRank > b.MemberRank) return 1;
			return 0;
		});

		LHSBackList.Sort((SolParam a, SolParam b) => {
			if (a.MemberRank < b.MemberRank) return -1;
			if (a.MemberRank > b.MemberRank) return 1;
			return 0;
		});
	}
	public void VanguardUpdate (JSONObject context){
		if(context == null) { return; }
		JSONObject lhs_data = context.GetObject("lhs").GetObject("guild").GetObject("member");
		// Reassignments are applied first so that the refresh below finds members under their new
		// uids.
		checkVanguardDef(lhs_data);

		// A member is refreshed only if its uid is already in the vanguard list; keys that match
		// no slot are ignored.
		foreach(KeyValuePair<string,JSONValue> pair in lhs_data) {
			JSONObject obj_value = pair.Value.Obj;//値
			for(int i=0;i<LHSVangurdList.Count;i++)
			{
				if(LHSVangurdList[i].Uid.ToString() == pair.Key)
				{
					LHSVangurdList[i].Hp = (int)obj_value.GetObject("gvc_user_data").GetNumber("hp");
					LHSVangurdList[i].GvgSP = (int)obj_value.GetObject("gvc_user_data").GetNumber("gvc_sp");
					LHSVangurdList[i].HpMax = (int)obj_value.GetObject("gvc_user_data").GetNumber("hp_max");
				}
			}
		}

	}
	/// <summary>
	/// Refreshes rear members' HP, SP and maximum HP by uid without checking for position changes.
	/// Rear slots are reassigned only through VanguardUpdate.
	/// </summary>
	public void RearguardUpdate (JSONObject context){
		if(context == null) { return; }
		JSONObject lhs_data = context.GetObject("lhs").GetObject("guild").GetObject("member");

		foreach(KeyValuePair<string, JSONValue> pair in lhs_data) {
			JSONObject obj_value = pair.Value.Obj;//値
			for(int i=0;i<LHSBackList.Count;i++)
			{
				if(LHSBackList[i].Uid.ToString() == pair.Key)
				{
					LHSBackList[i].Hp = (int)obj_value.GetObject("gvc_user_data").GetNumber("hp");
					LHSBackList[i].GvgSP = (int)obj_value.GetObject("gvc_user_data").GetNumber("gvc_sp");
					LHSBackList[i].HpMax = (int)obj_value.GetObject("gvc_user_data").GetNumber("hp_max");
					break;
				}
			}
		}
	}

	/// <summary>
	/// Builds the new vanguard and rear order from the JSON, sorted the same way as the stored
	/// lists. For each slot whose uid differs, it renames the scene object and overwrites the
	/// stored SolParam in place, so the lists match the new order without being sorted again.
	/// </summary>
	private void checkVanguardDef(JSONObject lhs)
	{
		List<JSONObject> VglistT = new List<JSONObject>();//新リスト[vangurd]
		List<JSONObject> BglistT = new List<JSONObject>();//新リスト[back gurd]
		
		foreach(KeyValuePair<string, JSONValue> pair in lhs) {
			JSONObject l = pair.Value.Obj;
			if (l.GetObject("gvc_user_data").GetNumber("party_sequence") == 1) {
				VglistT.Add(l);
			}else if (l.GetObject("gvc_user_data").GetNumber("party_sequence") == 2) {
				BglistT.Add(l);
			}
		}

		listSort(VglistT);
		listSort(BglistT);
				
		// Slots are compared by index; slots beyond a shorter new list keep their member.
		changedSol.Clear();
		// Example: stored slots hold uids 5 and 7, and the new order is 7 and 5. Slot 0 renames
		// object 5 to 7 and records it. Slot 1 then looks for name 7, skips the just-renamed
		// object because changedSol already holds it, and renames the original object 7 to 5.
		for(int i=0;i<LHSVangurdList.Count && i<VglistT.Count;i++)
		{
			if (LHSVangurdList[i].Uid != (int)VglistT[i].GetObject("user_data").GetNumber("uid")) {
				// bkParam is the list slot itself. The scene object is renamed while the slot
				// still holds the old uid, and only then does updateParam overwrite the slot, Uid
				// included.
				SolParam bkParam = LHSVangurdList[i];
				changeVanSol(
					LHSVangurdList[i].Uid.ToString(),
					VglistT[i].GetObject("user_data").GetNumber("uid").ToString(),
					"lhs",
					VglistT[i].GetObject("user_data").GetNumber("job_mst_id").ToString()
					);
				updateParam(bkParam,VglistT[i]);
			}
		}
		for(int i=0;i<LHSBackList.Count && i<BglistT.Count;i++)
		{
			if (LHSBackList[i].Uid != (int)BglistT[i].GetObject("user_data").GetNumber("uid")) {
				SolParam bkParam = LHSBackList[i];
				changeBackSol(
					LHSBackList[i].Uid.ToString(),
					BglistT[i].GetObject("user_data").GetNumber("uid").ToString(),
					"lhs"
					);
				updateParam(bkParam,BglistT[i]);
			}
		}
	}

	private void listSort(List<JSONObject> list){
		
		list.Sort((JSONObject a, JSONObject b) => {
			if (a.GetObject("gvc_user_data").GetNumber("member_rank") < b.GetObject("gvc_user_data").GetNumber("member_rank")) return -1;
			if (a.GetObject("gvc_user_data").GetNumber("member_rank") > b.GetObject("gvc_user_data").GetNumber("member_rank")) return 1;
			return 0;
		});

	}

	/// <summary>
	/// Copies onto an existing SolParam the same user_data and gvc_user_data fields that
	/// setVanguard reads.
	/// </summary>
	private void updateParam(SolParam _data,JSONObject new_param)
	{
		_data.Name = new_param.GetObject("user_data").GetString("name");
		_data.JobMstId = (int)new_param.GetObject("user_data").GetNumber("job_mst_id");
		_data.Uid = (int)new_param.GetObject("user_data").GetNumber("uid");
		_data.Hp = (int)new_param.GetObject("gvc_user_data").GetNumber("hp");
		_data.HpMax = (int)new_param.GetObject("gvc_user_data").GetNumber("hp_max");
		_data.GvgSP = (int)new_param.GetObject("gvc_user_data").GetNumber("gvc_sp");
		_data.MemberRank = (int)new_param.GetObject("gvc_user_data").GetNumber("member_rank");
		_data.PartySequence = (int)new_param.GetObject("gvc_user_data").GetNumber("party_sequence");
	}
	 
	/// <summary>
	/// Searches the direct children of every object in mainClass.lhsList. Each renamed object also
	/// triggers ChangePosition, the job image coroutine and the job_fbchange animation.
	/// </summary>
	void changeVanSol(string target_uid,string new_uid,string side,string job_id){
		foreach (GameObject g in mainClass.lhsList)
		{
			foreach (Transform n in g.transform)
			{
				if(n.name == target_uid && changedSol.Add(n))
				{
					Debug.Log("child:"+n);
					mainClass.ChangePosition(new_uid);
					StartCoroutine(changeImage(n,job_id));
					n.name = new_uid;
					n.GetComponent<Animator>().Play("job_fbchange");
				}
			}
		}
	}
	/// <summary>
	/// Plays the change sound, waits 0.6 seconds, then switches the soldier's job graphic and moves
	/// the HP bar to the height that job needs.
	/// </summary>
	IEnumerator changeImage(Transform sol,string job_id) {
		SoundManager.Instance.PlaySE(SoundMapper.Solve("SE_GVG_PARTY_CHANGE_01"));
		yield return new WaitForSeconds(0.6f);
		sol.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<GvcSoldierLoad>().SolderChange(job_id);

		// ソルジャー切り替わったときのhpBarの位置調整。一部のタイプだけ画像サイズが違うためここで調整している
		GameObject hpBar = sol.FindChild("HP").gameObject;
		Vector3 hpPos = hpBar.transform.localPosition;
		// job_id comes from a JSON number's ToString, so 12 becomes "12". A value that is not a
		// whole number makes Int32.Parse throw.
		int jobNo = Int32.Parse(job_id);
		if(mainClass.AllData.adjustHpBar.Any(item => item == jobNo))
		{
			hpPos.y = -0.0945f;
		} else {
			hpPos.y = -0.1445f;
		}
		hpBar.transform.localPosition = hpPos;
		
	}
	 
	/// <summary>
	/// Rear soldiers are only renamed and reported through ChangePosition; no animation or job
	/// image change runs for them.
	/// </summary>
	void changeBackSol(string target_uid,string new_uid,string side){
		var parentTrans = LhsBack;
		foreach(Transform child in parentTrans.transform)
		{
			if(child.name == target_uid && changedSol.Add(child))
			{
				mainClass.ChangePosition(new_uid);
				child.name = new_uid;
			}
		}
	}
}
