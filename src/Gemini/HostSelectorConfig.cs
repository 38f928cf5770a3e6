/*
 * Builds the debug host-group list request as a JSON connection to the given URL. It sends an
 * empty AppReqBase and hands the returned HostGroup array to the groups callback.
 */
using System;
using UnityEngine;
using Aries.Http;
using Gemini;
using Gemini.Structure;

namespace Gemini
{
	public class HostSelectorConfig :  Aries.DebugUtilities.IHostSelectorConfig
	{
		public Aries.Http.APIRequest GetDebugHostGroupListAPI<ConnectionAPI> (string DebugApiUrl, Action<Aries.DebugUtilities.IHostGroupRes[]> OnReceiveGroups, Action<Exception> OnError, IProtocol protocol)
		{
			return JsonAPI.CreateConnection<AppReqBase, HostGroup[]>(DebugApiUrl, new AppReqBase(), (HostGroup[] groups) => { OnReceiveGroups(groups); }, OnError);
		}
	}
}
