/*
 * JoinedMemberInfo adds attack_card to a member. deadline is a DateTime, so a JSON number fills it
 * as a Unix timestamp in local time.
 */
namespace SingleCampaign.Structure
{
	using System;
	
	using Boomlagoon.JSON;
	
	public class JoinedMemberInfo : MemberInfo
	{
		public string attack_card;

		public JoinedMemberInfo(JSONObject memberInfoObj)
		: base(memberInfoObj)
		{
		}

	}
	
	public class SamkinAttackJoinInfo : JsonBasedModel
	{
		public double id;
		public JoinedMemberInfo[] members;
		public DateTime deadline;


		public SamkinAttackJoinInfo(JSONObject samkinAttackJoinObj)
		:	base(samkinAttackJoinObj)
		{ }
	}
}
