/*
 * A skill attack fact type, built from JSON through its base.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SamkinCardAttackFactInfo : SkillAttackFactInfo
	{
		public SamkinCardAttackFactInfo(JSONObject skillInfo)
		:	base(skillInfo)
		{ }
	}
}
