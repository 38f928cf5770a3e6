/*
 * Result of a skill use. FindIndexOfMembers and FindIndexOfEnemies locate an entry by its battle
 * data id.
 */
namespace SingleCampaign.Structure
{
	using System;
	
	using Boomlagoon.JSON;
	
	public class SkillAttackFactInfo : JsonBasedModel
	{
		public double id;
		public int uskill_mst_id;
		public int attribute;
		public int combo;
		public double buff_damage;
		public EffectInfo[] effects;
		public EnemyInfo[] enemies;
		public MemberInfo[] members;
		public UseSkillInfo use_skill;
		public bool is_finish_wave;
		public bool is_finish_stage;
		public WaveInfo wave;
		
		
		public SkillAttackFactInfo(JSONObject skillAttackFactInfoObj)
		:	base(skillAttackFactInfoObj)
		{ }
		
		
		/// <summary>
		/// Returns -1 for a null or empty array or no match; otherwise returns the first match.
		/// </summary>
		public int FindIndexOfMembers(int usolo_battle_user_data_id)
		{
			if( members == null || members.Length == 0 )
				return -1;
			return Array.FindIndex(members, info => info.usolo_battle_user_data_id == usolo_battle_user_data_id);
		}
		
		
		public int FindIndexOfEnemies(int usolo_battle_enemy_data_id)
		{
			if( enemies == null || enemies.Length == 0 )
				return -1;
			return Array.FindIndex(enemies, info => info.usolo_battle_enemy_data_id == usolo_battle_enemy_data_id);
		}
	}
}
