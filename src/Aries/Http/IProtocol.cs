/*
 * Turns request data into post bytes and a WWW answer into a response object.
 */
using UnityEngine;

namespace Aries.Http
{
    public interface IProtocol
    {
        byte[] SerializeRequest<Req>(Req reqData) where Req : ReqBase;

        Res DeserializeResponse<Res>(WWW resData);
    }
}
