/*
 * Card entry, merged in arrays by usolo_battle_uattack_card_data_id.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class UattackCardInfo : JsonBasedModel
	{
		[IdentityFieldAttribute] public int usolo_battle_uattack_card_data_id;
						public int card_mst_id;
						public string	name;
						public int attribute;
						public int sex;
						public string description;
		
		
		public UattackCardInfo(JSONObject uattackCardInfoObj)
		:	base(uattackCardInfoObj)
		{ }
	}
}
