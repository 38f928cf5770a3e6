/*
 * Pairs a party member with an attack card.
 */
using Boomlagoon.JSON;

namespace SingleCampaign.Structure {
	public class BushinKyogekiMemberAlignInfo {

		public BushinKyogekiMemberAlignInfo(MemberInfo _user, UattackCardInfo _card)
		{
			user = _user;
			card = _card;
		}
		
		public MemberInfo user;
		public UattackCardInfo card;
		
	}
}
