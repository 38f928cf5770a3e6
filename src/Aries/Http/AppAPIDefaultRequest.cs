/*
 * StartConnection posts postData to url through URLConnection. On success, onFinish subscribers
 * run and the dispatcher is then told the request is finished; on failure, onError runs and the
 * dispatcher is then told the request failed.
 */
using System;
using UnityEngine;

namespace Aries.Http
{
    /// <summary>
    /// Posts postData to url through URLConnection and reports the result to its handlers and the
    /// dispatcher.
    /// </summary>
    public class AppAPIDefaultRequest : APIRequest
    {
        public IProtocol protocol;
        public string url;
        public byte[] postData;

        public event Action<WWW> onFinish;
        public event Action<Exception> onError;

        public override void StartConnection()
        {
            URLConnection.StartConnection(url, null,
                (WWW www) =>
                {
                    // Subscribers run before the dispatcher call, which reports the result and
                    // leads to this request's GameObject being destroyed.
                    if (onFinish != null) onFinish(www);
                    APIDispatcher.Instance.FinishConnection(this);
                },
                (Exception e) =>
                {
                    if (onError != null) onError(e);
                    APIDispatcher.Instance.FailLoadConnection(this, e);
                },
                null, null, postData, transform);
        }
    }
}
