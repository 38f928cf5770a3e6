/*
 * BattleInfo is the JSON-backed model of one battle: waves, timings, rewards so far and connection
 * settings. CurrentBattleInfo extends it with running state for the stage in progress. That state
 * covers money and experience gains capped by limits set through the UpdateAcquirable methods, a
 * finished flag that stops further gains, and counts of obtained drops per rarity.
 */
using Boomlagoon.JSON;
using System;

namespace SingleCampaign.Structure {
	public class BattleInfo : JsonBasedModel {
		public const int INVALID_USOLO_BATTLE_DATA_ID = -1;
		[IdentityField]
		public int usolo_battle_data_id;
		public string background;			//背景
		public string bgm;					//bgm
		public int current_combo;			//敵に与えたダメージを3秒間計算
		public double buff_damage;

		public int total_wave_num;			//総合波数
		public int current_wave_num;		//現在の波数
		public DateTime start_time;			//挑戦開始時間
		public DateTime limit_time;			//挑戦終了時間

		public int asset_bundle_id;			//アセットバンドルID
		public int virtual_money;			//獲得金額
		public int exp;						//獲得経験値

		public double ws_connection_timeout;	// WebSocketのタイムアウト待ち時間
		public double status_update_sec;		// websocketのpingPong再送時間
		public double lock_sec;					// 行動不可になる時間

		public double watch_wait_seconds;				// ~/watch遅延、戦闘観戦時は参照。
		public string watch_failure_transition_url = string.Empty;

		public BattleInfo(JSONObject battleInfoObj) : base(battleInfoObj) {}
	}

	public class CurrentBattleInfo : BattleInfo {

		private double acquirableVirtualMoneyMax;	// 獲得可能Zeny最大値
		private double acquirableExpMax;			// 獲得可能経験値最大値

		/// <summary>
		/// Starts from an empty base, then takes the given battle's values through Merge;
		/// ObtainedDropObjectCounts keeps the caller's dictionary, not a copy.
		/// </summary>
		public CurrentBattleInfo(BattleInfo battle, bool isFinishedStage,  System.Collections.Generic.Dictionary<double, double> obtainedDropObjects) : base(null)
		{
			is_finish_stage = isFinishedStage;
			this.Merge(battle);
			ObtainedDropObjectCounts = obtainedDropObjects;
		}

		public bool is_finish_stage {
			get;
			private set;
		}

		public System.Collections.Generic.Dictionary<double, double> ObtainedDropObjectCounts {
			get;
			private set;
		}

		public void UpdateIsFinishStage(bool flag)
		{
			// The flag can only move from false to true; passing false changes nothing.
			if (!flag) {return;}
			is_finish_stage = flag;
		}

		public void UpdateAcquirableVirtualMoneyMax(double acquirableVirtualMoneyMax)
		{
			// The cap is the current total plus the allowance: virtual_money 100 with allowance 50
			// gives 150. Until this is called the cap is 0, so positive amounts are rejected.
			this.acquirableVirtualMoneyMax = this.virtual_money + acquirableVirtualMoneyMax;
		}

		public void UpdateAcquirableExpMax(double acquirableExpMax)
		{
			this.acquirableExpMax = this.exp + acquirableExpMax;
		}

		public void AddMoney(int money)
		{
			if(this.is_finish_stage){return;}
			// Additions that would pass the cap are dropped whole, not clipped: at 130 with cap
			// 150, adding 30 is ignored.
			if(virtual_money + money <= this.acquirableVirtualMoneyMax){
				virtual_money += money;
			}
		}

		public void AddExp(int exp)
		{
			if(this.is_finish_stage){return;}
			if(this.exp + exp <= this.acquirableExpMax){
				this.exp += exp;
			}
		}

		public void AddObtainedDropObjectCounts(System.Collections.Generic.Dictionary<double, double> addObjects)
		{
			ObtainedDropObjectCounts = ObtainedDropObjectCounts ?? new System.Collections.Generic.Dictionary<double, double>();

            foreach (System.Collections.Generic.KeyValuePair<double, double> kv in addObjects) 
			{
				if( !ObtainedDropObjectCounts.ContainsKey( kv.Key) ) 
				{
					ObtainedDropObjectCounts[kv.Key] = 0;
				}

				// Sums per key: {3:2} plus {3:1, 5:4} gives {3:3, 5:4}.
				ObtainedDropObjectCounts[kv.Key] += kv.Value;
            }
		}

		public double GetObtainedDropCounts(double rarity)
		{
			ObtainedDropObjectCounts = ObtainedDropObjectCounts ?? new System.Collections.Generic.Dictionary<double, double>();

			if( !ObtainedDropObjectCounts.ContainsKey( rarity ) ) 
			{
				// Unseen rarities count as 0.
				return 0;
			}
			return ObtainedDropObjectCounts[rarity];
		}
		
	}
}
