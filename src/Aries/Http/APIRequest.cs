using UnityEngine;

namespace Aries.Http
{
    /// <summary>
    /// A request the APIDispatcher queues; its GameObject is destroyed once the result is reported.
    /// </summary>
    public abstract class APIRequest : MonoBehaviour, IAPIRequest
    {
        public abstract void StartConnection();
    }
}
