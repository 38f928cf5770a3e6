/*
 * Skill entry, merged in arrays by usolo_battle_skill_data_id.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SkillInfo : JsonBasedModel
	{
		[IdentityFieldAttribute] public int usolo_battle_skill_data_id;
						public int sp;
						public double action_interval;
						public string img;


		public SkillInfo(JSONObject skillInfoObj)
		:	base(skillInfoObj)
		{ }
	}
}
