/*
 * Wraps a named host list for IHostGroupRes; GetHosts returns the stored array itself, not a copy.
 */
using Aries.DebugUtilities;

namespace Gemini.Structure
{
	public class HostGroup : IHostGroupRes
	{
		public string group_name;
		public string[] hosts;
		
		public string GetEnvName()
		{
			return group_name;
		}
		
		public string[] GetHosts()
		{
			return hosts;
		}
	}
}
