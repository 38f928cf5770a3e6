/*
 * Message category and text read from JSON by field name.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MessageInfo: JsonBasedModel
	{
		public double category;
		public string message;

		public MessageInfo(JSONObject messageInfoObj)
		: base(messageInfoObj)
		{
		}
	}
}
