/*
 * Copies a message's fields onto a blank model through Merge, then attaches the target member.
 */
namespace SingleCampaign.Structure
{
	using Boomlagoon.JSON;

	public class PostMessageCommandInfo : MessageInfo
	{
		public MemberInfo targetMember;

		public PostMessageCommandInfo(MessageInfo message, MemberInfo target)
		: base(null)
		{
			this.Merge(message);

			this.targetMember = target;
		}
	}
}
