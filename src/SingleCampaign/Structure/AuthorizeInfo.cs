/*
 * Authorization response model with room_id and whether authorization succeeded; the constructor
 * only passes the JSON to JsonBasedModel.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class AuthorizeInfo : JsonBasedModel {


		public int room_id;

		// auth済みか否かを取得する。
		public bool success;

		public AuthorizeInfo(JSONObject authorizeInfoObj) : base(authorizeInfoObj) {
		}
	}
}
