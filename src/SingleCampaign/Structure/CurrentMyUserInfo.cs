/*
 * Builds an empty user model with no JSON, then fills it by merging myUser.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;
	
	public class CurrentMyUserInfo : MyUserInfo
	{
		public CurrentMyUserInfo(MyUserInfo myUser)
		: base(null)
		{
			this.Merge(myUser);
		}
	}
}
