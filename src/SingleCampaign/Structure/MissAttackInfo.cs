/*
 * Details of a missed attack, read from JSON by field name.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MissAttackInfo : JsonBasedModel
	{
		public string uuid;
		public double usolo_battle_user_data_id;
		public string cause;
		
		
		public MissAttackInfo(JSONObject missAttackInfoObj)
		:	base(missAttackInfoObj)
		{ }
	}
}
