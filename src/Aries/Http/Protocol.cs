/*
 * Base for request serializers and response deserializers; both defaults only log a warning naming
 * the method, so subclasses override them.
 */
using System.Reflection;
using UnityEngine;

namespace Aries.Http
{
    public abstract class Protocol : IProtocol
    {
        public virtual byte[] SerializeRequest<Req>(Req reqData)
            where Req : ReqBase
        {
            Debug.LogWarning("Implement " + MethodBase.GetCurrentMethod());
            return null;
        }

        public virtual Res DeserializeResponse<Res>(WWW resData)
        {
            Debug.LogWarning("Implement " + MethodBase.GetCurrentMethod());
            // The cast succeeds only when Res is WWW or one of its base types; otherwise it throws
            // InvalidCastException.
            return (Res)(object)resData;
        }
    }
}
