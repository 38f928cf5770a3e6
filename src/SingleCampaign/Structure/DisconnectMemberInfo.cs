/*
 * Model of a member disconnect: room, the leaving member's uuid and entry number, and the master
 * client's uuid.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class DisconnectMemberInfo : JsonBasedModel {

		public string room_id;
		public string uuid;
		public int entry_number;
		public string master_client_uuid;

		public DisconnectMemberInfo(JSONObject memberInfoObj) : base(memberInfoObj) {}
	}
}
