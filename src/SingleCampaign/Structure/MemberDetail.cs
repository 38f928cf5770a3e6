namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MemberDetail : JsonBasedModel
	{
		/// <summary>
		/// Members are matched by hp in list merges, so two members with equal hp merge into one.
		/// </summary>
		[IdentityField]		public double				   hp;
							public double				   sp;
							public string				   uuid;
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
