/*
 * Supplies an APIRequest that fetches host groups, reporting groups or exceptions through
 * callbacks.
 */
using System;
using Aries.Http;

namespace Aries.DebugUtilities
{
    public interface IHostSelectorConfig
    {
        APIRequest GetDebugHostGroupListAPI<ConnectionAPI>(string DebugApiUrl, Action<IHostGroupRes[]> OnReceiveGroups, Action<Exception> OnError, IProtocol protocol);
    }
}
