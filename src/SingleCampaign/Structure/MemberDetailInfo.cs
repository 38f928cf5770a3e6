namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MemberDetailInfo : JsonBasedModel
	{
		/// <summary>
		/// Merged by the uuid identity of MemberDetail.
		/// </summary>
		public MemberDetail[]     members;
		
		
		public MemberDetailInfo(JSONObject json)
		:	base(json)
		{ }
	}
}
