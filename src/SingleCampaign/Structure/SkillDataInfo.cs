/*
 * Skill data fields read from JSON by name.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SkillDataInfo : JsonBasedModel
	{
		public double usolo_battle_skill_data_id;
		public string name;
		public string note;
		public double sp;
		public double action_interval;


		public SkillDataInfo(JSONObject data)
		:	base(data)
		{ }
	}
}
