/*
 * Holds the members that respawn, merged by uuid.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class RespawnUserInfo : JsonBasedModel
	{
		public MemberInfo[] respawn_user;


		public RespawnUserInfo(JSONObject data)
		: base(data)
		{ }
	}
}
