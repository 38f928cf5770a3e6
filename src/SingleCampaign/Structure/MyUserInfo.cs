/*
 * The player's own battle user data read from JSON. Skills merge by their identity; config and
 * preset messages are nested models.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class MyUserInfo : JsonBasedModel
	{
		public string       uuid;
		public int			uid;
		public int       usolo_battle_user_data_id;
		public double       action_interval;
		public double exp_bonus;
		public SkillInfo[] skills;
		public UsoloConfig usolo_config;
        public MessageInfo[] preset_messages;


		public MyUserInfo(JSONObject userInfoObj)
		:	base(userInfoObj)
		{ }
	}
}
