/*
 * Error details read from JSON. http_status_code is a string, so a JSON number leaves it unset.
 * user_message is the identity used in array merges.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class ReflectorCauseError : JsonBasedModel {
        [IdentityFieldAttribute] public string user_message;
        public string http_status_code;
        public string error_message;
        public string debug_error_response;
        public string from_uuid;

		public ReflectorCauseError(JSONObject obj) :
        base(obj)
		{
		}
    }
}
