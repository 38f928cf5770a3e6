/*
 * Model of a continue prompt: its text, whether continuing is allowed and a deadline value.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class ContinueInfo : JsonBasedModel {

		public string text;
		public bool can_continue;
		public double deadline;

		public ContinueInfo (JSONObject data) : base(data) {
		}
	}
}
