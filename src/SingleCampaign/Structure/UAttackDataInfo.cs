/*
 * Card data fields read from JSON by name.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class UAttackDataInfo : JsonBasedModel
	{
		public int usolo_battle_uattack_card_data_id;
		public int card_mst_id;
		public string	name;
		public int attribute;
		public int sex;
		public string description;
		

		public UAttackDataInfo(JSONObject data)
		:	base(data)
		{ }
	}
}
