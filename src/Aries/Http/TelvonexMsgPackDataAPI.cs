/*
 * Has the same factory shape as JsonAPI, but the given IProtocol both encodes the request into
 * post bytes and decodes the whole WWW answer, not just its text, into ResponseDataT before
 * onFinish gets it. The new component is parented under APIDispatcher's object and sends nothing
 * by itself.
 */
using System;
using UnityEngine;

namespace Aries.Http
{
    /// <summary>
    /// A request that posts its data through the given MsgPack protocol and reads the answer with it.
    /// </summary>
    public class TelvonexMsgPackDataAPI : AppAPIDefaultRequest
    {
        public static TelvonexMsgPackDataAPI CreateConnection<RequestDataT, ResponseDataT>(string url, RequestDataT reqData, Action<ResponseDataT> onFinish, Action<Exception> onError, IProtocol protocol)
            where RequestDataT : AppReqBase
            where ResponseDataT : AppResBase
        {
            TelvonexMsgPackDataAPI api = new GameObject("TelvonexMsgPackDataAPI").AddComponent<TelvonexMsgPackDataAPI>();
            // Set first, because the post data on the next lines and the answer handler both read
            // api.protocol.
            api.protocol = protocol;
            api.transform.parent = APIDispatcher.Instance.transform;
            api.url = url;
            api.postData = api.protocol.SerializeRequest(reqData);
            api.onFinish += delegate(WWW obj)
            {
                onFinish(api.protocol.DeserializeResponse<ResponseDataT>(obj));
            };
            api.onError += onError;
            return api;
        }
    }
}
