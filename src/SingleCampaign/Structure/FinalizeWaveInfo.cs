/*
 * Model of a wave's end: applied effects, member states and the battle state.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class FinalizeWaveInfo : JsonBasedModel {
		[IdentityField]
		public EffectInfo[] effects;
		public MemberInfo[] members;
		public BattleInfo battle;
		
		public FinalizeWaveInfo(JSONObject json) : base(json) {}

	}
}
