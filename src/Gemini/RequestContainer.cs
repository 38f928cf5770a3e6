using System;
using System.Collections;
using UnityEngine;

namespace Gemini
{
    /// <summary>
    /// One HTTP request of WWWClient: how its WWW is made, whether it may be retried and its timeout.
    /// </summary>
    public class RequestContainer : MonoBehaviour, IDisposable
    {
        public bool IsRetry;
        public Func<WWW> WWWCreateFunc;
        public float TimeoutSec;

        private WWW www;

        /// <summary>
        /// The server answered with a redirect instead of the data.
        /// </summary>
        public bool IsRedirected
        {
            get { return www != null && www.isDone && www.responseHeaders.ContainsKey("STATUS") && www.responseHeaders["STATUS"].Split(' ')[1].StartsWith("3"); }
        }

        /// <summary>
        /// Sends the request and waits for its answer; a failed request is sent again while IsRetry
        /// is set, until TimeoutSec has passed.
        /// </summary>
        public IEnumerator WaitForResponse()
        {
            float start = Time.time;
            while (true)
            {
                www = WWWCreateFunc();
                while (!www.isDone && Time.time - start < TimeoutSec)
                {
                    yield return null;
                }
                if (www.isDone && www.error == null)
                {
                    yield break;
                }
                if (!IsRetry || Time.time - start >= TimeoutSec)
                {
                    Debug.LogWarning("request failed: " + www.url + " " + www.error);
                    yield break;
                }
                yield return new WaitForSeconds(1.0f);
            }
        }

        public WWW GetWWW()
        {
            return www;
        }

        public void Dispose()
        {
            Destroy(gameObject);
        }
    }
}
