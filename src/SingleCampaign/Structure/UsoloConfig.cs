/*
 * User configuration holding a menu position.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class UsoloConfig : JsonBasedModel
	{
		public double usolo_menu_position;


		public UsoloConfig(JSONObject usoloConfigObj)
		: base(usoloConfigObj)
		{
		}
	}
}
