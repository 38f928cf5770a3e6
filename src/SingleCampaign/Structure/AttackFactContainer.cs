/*
 * Walks a server response's "attack" array, turning each object into a SkillAttackFactInfo for
 * attackAction, and then its "miss" array, passing each object to missAction.
 */
using Boomlagoon.JSON;
using UnityEngine;

using System;

namespace SingleCampaign.Structure {
	///<summary>
	/// 攻撃事実リストを解析し、各攻撃事実、ミスした事実に対して、逐次、外部から規定される処理を行います
	///</summary>
	public class AttackFactContainer {
		//Factの解析処理
		public static void EachParseAttackContainer(JSONObject targetResponse, Func<SkillAttackFactInfo, bool> attackAction, Action<JSONObject> missAction)
		{
			JSONArray attackFactsArray = targetResponse.GetArray("attack");
			if(attackFactsArray != null){
				foreach(JSONValue attackFact in attackFactsArray){
					if(attackFact.Obj == null)continue;//攻撃以外のJSONObjectは存在しないはずです
					bool continueFlag = attackAction(new SkillAttackFactInfo(attackFact.Obj));
					// Returning false from attackAction stops everything, including the miss pass.
					if(!continueFlag){return;}
				}
			}
			
			JSONArray missFactsArray = targetResponse.GetArray("miss");
			if(missFactsArray != null){
				foreach(JSONValue missFact in missFactsArray){
					// Non-object miss entries are logged and skipped; a missing array is simply
					// passed over.
					if(missFact.Obj == null){
						Debug.LogError("miss value parse error: " + missFact.ToString());
					}else{
						missAction(missFact.Obj);
					}
				}
			}
		}
	}
}
