/*
 * Which member used a skill on which enemy, with the resulting sp and gauge.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class UseSkillInfo : JsonBasedModel
	{
        public string uuid;
		public int			usolo_battle_user_data_id;
		public int			sp;
		public double			uattack_gage;
		public int			usolo_battle_enemy_data_id;
		public int			usolo_battle_uattack_card_data_id;
		
		
		public UseSkillInfo(JSONObject useSkillInfoObj)
		:	base(useSkillInfoObj)
		{ }
	}
}
