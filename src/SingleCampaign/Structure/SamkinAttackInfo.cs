/*
 * An attack's master id, attribute, effect level, name and affected enemies, read from JSON.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SamkinAttackInfo : JsonBasedModel
	{
		public int usolo_ucard_multi_attack_mst_id;
		public int attribute;
		public string effect_level;
		public string name;
		public EnemyInfo[] enemies;


		public SamkinAttackInfo(JSONObject samkinAttackObj)
		:	base(samkinAttackObj)
		{ }
	}
}
