/*
 * Member stats read from JSON by field name. statuses holds StatusInfo models, which merge by
 * their status_effect identity.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MemberDetail : JsonBasedModel
	{
		/// <summary>
		/// Members are matched by uuid in list merges.
		/// </summary>
							public double				   hp;
							public double				   sp;
		[IdentityField]		public string				   uuid;
							public string			       name;
									public int usolo_battle_user_data_id;
							public double   			   attack;
								public double   			   defense;
									public StatusInfo[] statuses;
		
		
		public MemberDetail(JSONObject json)
		:	base(json)
		{ }
	}
}
