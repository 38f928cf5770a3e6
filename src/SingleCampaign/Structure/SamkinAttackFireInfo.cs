/*
 * One fired attack's result: card attacks, enemies, members and wave, with flags for a finished
 * wave or stage.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class SamkinAttackFireInfo : JsonBasedModel
	{
		public double id;
		public int combo;
		public int buff_damage;
		public SamkinCardAttackFactInfo[] card_attacks;
		public SamkinCardAttackEnemyInfo[] enemies;
		public MemberInfo[] members;
		public SamkinAttackInfo[] samkin_attack;
		public WaveInfo wave;
		public bool is_finish_wave;
		public bool is_finish_stage;


		public SamkinAttackFireInfo(JSONObject samkinAttackFireObj)
		: base(samkinAttackFireObj)
		{ }
	}
}
