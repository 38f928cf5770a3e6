/*
 * Room join data read from JSON. active_member_uuids is rebuilt as a fresh array on each update.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class RoomJoinInfo : JsonBasedModel
	{
		public string room_id;
		public int entry_number;
		public string[] active_member_uuids;
		public string master_client_uuid;


		public RoomJoinInfo(JSONObject joinInfoObj)
		: base(joinInfoObj)
		{ }
	}
}
