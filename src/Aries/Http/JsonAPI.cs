/*
 * Builds a JsonAPI component on a new GameObject under APIDispatcher's object, with the url as its
 * target and the request serialised by LitJson into UTF-8 bytes as its post data. The answer's
 * text is parsed into ResponseDataT and handed to onFinish, and errors go to onError. The factory
 * itself sends nothing.
 */
using System;
using LitJson;
using UnityEngine;

namespace Aries.Http
{
    /// <summary>
    /// A request that posts its data as JSON and reads the answer from JSON.
    /// </summary>
    public class JsonAPI : AppAPIDefaultRequest
    {
        public static JsonAPI CreateConnection<RequestDataT, ResponseDataT>(string url, RequestDataT reqData, Action<ResponseDataT> onFinish, Action<Exception> onError)
            where RequestDataT : AppReqBase
        {
            JsonAPI api = new GameObject("JsonAPI").AddComponent<JsonAPI>();
            api.transform.parent = APIDispatcher.Instance.transform;
            api.url = url;
            api.postData = System.Text.Encoding.UTF8.GetBytes(JsonMapper.ToJson(reqData));
            api.onFinish += delegate(WWW obj)
            {
                onFinish(JsonMapper.ToObject<ResponseDataT>(obj.text));
            };
            api.onError += onError;
            return api;
        }
    }
}
