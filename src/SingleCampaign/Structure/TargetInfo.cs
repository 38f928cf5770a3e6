/*
 * Maps a user's battle data id to the enemy data id it targets. The map is filled from JSON whose
 * keys are numeric strings and written back by ToString. GetMyTarget reads the player's own id
 * from the shared data store.
 */
namespace SingleCampaign.Structure
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	using Boomlagoon.JSON;
	
	public class TargetInfo
	{
		/// <summary>
		/// At most one target per user; Set replaces an existing one.
		/// </summary>
		private Dictionary<double, double> targetDic;

		public TargetInfo()
		{
			targetDic = new Dictionary<double, double>();
		}

		public TargetInfo(JSONObject targetDicJson)
		{
			targetDic = new Dictionary<double, double>();
			this.Update(targetDicJson);
		}

		public virtual void Set(double usoloBattleUserDataId, double usoloBattleEnemyDataId)
		{
			targetDic[usoloBattleUserDataId] = usoloBattleEnemyDataId;
		}

		/// <summary>
		/// Null when the player has no entry. The store must already hold a MainViewInfo with a
		/// user.
		/// </summary>
		public double? GetMyTarget()
		{
			double myUsoloBattleUserDataId = UsoloDataStore.Instance.GetModel<MainViewInfo>().user.usolo_battle_user_data_id;
			if (targetDic.ContainsKey(myUsoloBattleUserDataId) == true) {
				return targetDic[myUsoloBattleUserDataId];
			}
			return null;
		}

		/// <summary>
		/// Example: map {1→9, 2→9, 3→5} with id 9 gives 2.
		/// </summary>
		public virtual int GetCount(double usoloEnemyDataId)
		{
			int count = 0;
			foreach(double enemyId in targetDic.Values) {
				if (usoloEnemyDataId == enemyId) {
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// A non-number value is logged and skipped. A key that is not numeric makes double.Parse
		/// throw.
		/// </summary>
		public virtual void Update(JSONObject targetDicJson) {
			foreach(KeyValuePair<string, JSONValue> pair in targetDicJson) {
				if(pair.Value.Type == JSONValueType.Number) {
					targetDic[double.Parse(pair.Key)] = pair.Value.Number;
				} else {
					Debug.LogError("failed type is " 
							+ pair.Key 
							+ "(" + pair.Value.Type + ") in " 
							+ "EnemyTargetInfo Constructor.");
				}
			}
		}

		public virtual void Remove(double usoloBattleUserDataId)
		{
			targetDic.Remove(usoloBattleUserDataId);
		}


		/// <summary>
		/// Iterates over a copy of the keys, because removing entries while enumerating the
		/// dictionary would throw.
		/// </summary>
		public virtual void RemoveByTargetId(double usoloEnemyDataId)
		{
			var keys = new List<double>(targetDic.Keys);
			foreach(double key in keys) {
				if (targetDic[key] == usoloEnemyDataId) {
					targetDic.Remove(key);
				}
			}
		}


		public override string ToString()
		{
			var targetDicJson = new JSONObject();
			foreach(KeyValuePair<double, double> pair in targetDic) {
				targetDicJson.Add(pair.Key.ToString(), new JSONValue(pair.Value));
			}
			return targetDicJson.ToString();
		}
	}
}
