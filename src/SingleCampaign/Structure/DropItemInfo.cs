/*
 * Model of one dropped item: its id and drop rarity.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class DropItemInfo : JsonBasedModel {
	
		public string id;
		public double drop_rarity;
		public DropItemInfo(JSONObject dropItemInfoObj) : base(dropItemInfoObj) {}
	}
}
