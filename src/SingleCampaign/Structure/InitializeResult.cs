/*
 * Holds three start-up results. InitializeFactInfo carries the server time, battle, wave, members
 * and enemies, plus a new_member entry for a player who joined midway; InitializeWaveInfo carries
 * the same without the time and new_member. InitializeTimeInfo is not JSON-based and only wraps a
 * server time given directly.
 */
using System;


namespace SingleCampaign.Structure
{
	public class InitializeFactInfo : JsonBasedModel
	{
		public DateTime current_time;				// サーバー時刻
		public BattleInfo battle;					// バトル情報
		public WaveInfo wave;						// 波情報
		public MemberInfo[] members;				// メンバー情報
		public EnemyInfo[] enemies;					// 倒すべき敵の情報...が入ってます
		public MemberInfo new_member;				// 途中参加した場合のメンバー情報。とりあえずこいつは使わない
		
		
		public InitializeFactInfo(Boomlagoon.JSON.JSONObject initializeFactInfoObj) : base(initializeFactInfoObj) {}
		
	}
	
	public class InitializeTimeInfo
	{
		public DateTime current_time;				// サーバー時刻

		public InitializeTimeInfo(DateTime time) {
			current_time = time;
		}
	}

	public class InitializeWaveInfo : JsonBasedModel
	{
		public BattleInfo battle;					// バトル情報
		public WaveInfo wave;						// 波情報
		public MemberInfo[] members;				// メンバー情報
		public EnemyInfo[] enemies;					// 倒すべき敵の情報...が入ってます

		public InitializeWaveInfo(Boomlagoon.JSON.JSONObject initializeWaveInfoObj) : base(initializeWaveInfoObj) {}
	}
}
