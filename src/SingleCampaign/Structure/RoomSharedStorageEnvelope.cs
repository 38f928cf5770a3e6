/*
 * Keyed, versioned storage value. The copy constructor goes through Merge, so only fields the
 * source recorded are copied.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;

	public class RoomSharedStorageEnvelope : JsonBasedModel
	{
		public string key;
		public int version;
		public string value;


		public RoomSharedStorageEnvelope(RoomSharedStorageEnvelope roomSharedStorageEnvelope)
		:	base(roomSharedStorageEnvelope)
		{ }


		public RoomSharedStorageEnvelope(JSONObject roomSharedStorageEnvelopeObj)
		:	base(roomSharedStorageEnvelopeObj)
		{ }
	}
}
