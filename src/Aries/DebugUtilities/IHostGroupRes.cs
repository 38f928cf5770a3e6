/*
 * Exposes one environment name and its array of host strings.
 */
namespace Aries.DebugUtilities
{
    public interface IHostGroupRes
    {
        string GetEnvName();

        string[] GetHosts();
    }
}
