/*
 * Model of one dropped card: its id and drop rarity.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class DropCardInfo : JsonBasedModel {
	
		public string id;
		public double drop_rarity;
		public DropCardInfo(JSONObject dropCardInfoObj) : base(dropCardInfoObj) {}
	}
}
