/*
 * Wave entry merged by usolo_battle_wave_data_id, carrying a rare flag and a -1 invalid-id
 * constant.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class WaveInfo : JsonBasedModel
	{
		public const int INVALID_USOLO_WAVE_DATA_ID = -1;
		[IdentityFieldAttribute] public int usolo_battle_wave_data_id;
		public bool is_rare;


		public WaveInfo(JSONObject waveInfoObj)
		:	base(waveInfoObj)
		{ }
	}
}
