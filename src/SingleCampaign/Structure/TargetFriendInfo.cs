/*
 * Plain holder for one friend target id, with no JSON handling.
 */
namespace SingleCampaign.Structure
{
	public class TargetFriendInfo
	{
		public double my_target_friend_id;
	}
}
