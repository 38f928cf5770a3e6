/*
 * Static front door to the dispatcher singleton. Every call goes to APIDispatcher.Instance, so the
 * first use creates the dispatcher's GameObject. Requests are queued in the order given, and the
 * finish and error handlers are multicast delegates on the dispatcher. IsWorking reports whether
 * anything is still queued or running.
 */
using System;
using UnityEngine;

namespace Aries.Http
{
    public static class APIClient
    {
        /// <summary>
        /// Each request is enqueued separately, so queue order matches argument order; a null array
        /// throws at apis.Length.
        /// </summary>
        public static void RegistAPI(params APIRequest[] apis)
        {
            for (int i = 0, n = apis.Length; i < n; ++i)
            {
                APIDispatcher.Instance.RegistAPI(apis[i]);
            }
        }

        public static void UnRegistAPI(APIRequest api)
        {
            APIDispatcher.Instance.UnRegistAPI(api);
        }

        public static void RegistFinishHander(Action<APIRequest> onFinish)
        {
            APIDispatcher.Instance.OnFinish += onFinish;
        }

        /// <summary>
        /// Passing no handler assigns null to the delegate field, which drops every finish handler
        /// at once, including ones added by other callers.
        /// </summary>
        public static void UnRegistFinishHander(Action<APIRequest> onFinish = null)
        {
            if (onFinish != null)
            {
                APIDispatcher.Instance.OnFinish -= onFinish;
            }
            else
            {
                APIDispatcher.Instance.OnFinish = null;
            }
        }

        public static void RegistErrorHandler(Action<APIRequest, Exception> onError)
        {
            APIDispatcher.Instance.OnError += onError;
        }

        /// <summary>
        /// Same rule as for finish handlers: a null argument clears all error handlers.
        /// </summary>
        public static void UnRegistErrorHandler(Action<APIRequest, Exception> onError = null)
        {
            if (onError != null)
            {
                APIDispatcher.Instance.OnError -= onError;
            }
            else
            {
                APIDispatcher.Instance.OnError = null;
            }
        }

        public static bool IsWorking { get { return APIDispatcher.Instance.IsWorking; } }
    }
}
