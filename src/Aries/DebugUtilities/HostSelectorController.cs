using UnityEngine;

namespace Aries.DebugUtilities
{
    /// <summary>
    /// The debug panel that picks the server host.
    /// </summary>
    public class HostSelectorController : MonoBehaviour
    {
    }
}
