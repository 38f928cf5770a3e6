/*
 * Tracks the enemies still alive in a battle, keyed by usolo_battle_enemy_data_id.
 * UpdateEnemiesInfo merges server data into existing entries and drops any whose hp is 0 or less.
 * WorkEmemies picks, on each tick, the enemies whose action interval divides the tick count and
 * passes them to the caller's attack action. The interval can be replaced per enemy by the
 * ActionSpeedStateAction held in AbnormalStatusManager.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace SingleCampaign.Structure {
	/// <summary>
	/// バトル中に生存している敵情報を保持します
	/// </summary>
	public class ActiveEnemiesInfo{
		public Dictionary<int,EnemyInfo> active_enemies;
		
		public ActiveEnemiesInfo(EnemyInfo[] enemies)
		{
			SetActiveEnemies(enemies);
		}
		
		// 一定間隔で動く敵からのattack処理
		public void WorkEmemies(double tickCount, Action<EnemyInfo[]> attackAction)
		{
			if(active_enemies == null || active_enemies.Count == 0)return;
			
			List<EnemyInfo> list = new List<EnemyInfo>();
			
			foreach(EnemyInfo enemy in active_enemies.Values)
			{
				// Casting truncates: an interval of 2.5 becomes 2.
				int action_interval = (int)enemy.action_interval;

				if(AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>() != null
					&& AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>().HasTargetEnemyAction(enemy.usolo_battle_enemy_data_id))
				{
					// 状態異常による速度変化
					action_interval = (int)AbnormalStatusManager.Instance.GetStateAction<ActionSpeedStateAction>().GetProsessedEnemyActionInterval(enemy.usolo_battle_enemy_data_id, enemy.action_interval);
				}
				
				// With interval 3, ticks 3, 6 and 9 select the enemy and tick 7 does not; an
				// interval of 0 gives NaN here, so that enemy is never selected.
				if(tickCount % action_interval == 0)
				{
					list.Add(enemy);
				}
			}
			// Called even when no enemy is due, with an empty array.
			attackAction(list.ToArray());
		}

		public void UpdateEnemiesInfo(EnemyInfo[] enemies){
			// When no set exists yet, the whole set is replaced, and dead enemies in it are
			// kept.
			if(active_enemies == null){
				SetActiveEnemies(enemies);
				return;
			}
			
			foreach(EnemyInfo enemy in enemies)
			{
				if(active_enemies.ContainsKey(enemy.usolo_battle_enemy_data_id)){
					// The stored instance is kept and refreshed from the incoming enemy's JSON;
					// the incoming object itself is stored only when its id is new.
					active_enemies[enemy.usolo_battle_enemy_data_id].Update(enemy.OriginalJsonObject);
				}else{
					active_enemies.Add(enemy.usolo_battle_enemy_data_id, enemy);
				}
				
				// hpが0以下のものは破棄
				if(active_enemies[enemy.usolo_battle_enemy_data_id].hp <= 0){
					active_enemies.Remove(enemy.usolo_battle_enemy_data_id);
				}
			}
		}
		
		// 敵情報をクリア
		public void ClearEnemy()
		{
			active_enemies.Clear();
		}

		// usolo_battle_enemy_data_idから敵情報を取得
		public EnemyInfo GetEnemyInfoById(int usolo_battle_enemy_data_id){
			if(active_enemies == null || active_enemies.Count == 0)return null;
			if(!active_enemies.ContainsKey(usolo_battle_enemy_data_id))return null;
			return active_enemies[usolo_battle_enemy_data_id];
		}
		
		// 敵情報をListで返す
		public EnemyInfo[] GetEnemiesArray(){
			// Returns a new array, so callers can't change the set through it; order follows the
			// dictionary's enumeration.
			var list = new List<EnemyInfo>(active_enemies.Values);
			return list.ToArray();
		}
		
		private void SetActiveEnemies(EnemyInfo[] enemiesArray){
			active_enemies = new Dictionary<int, EnemyInfo>();
			foreach(EnemyInfo enemy in enemiesArray)
			{
				// A repeated id in the array throws ArgumentException from Add.
				active_enemies.Add(enemy.usolo_battle_enemy_data_id, enemy);
			}
		}
	}
}
