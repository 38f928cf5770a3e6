/*
 * Performs one HTTP request through Unity's WWW on a throwaway GameObject that destroys itself.
 * StartConnection only creates the component and stores the arguments. Unity then calls Start,
 * which builds the headers (form headers, session cookie, User-Agent), picks a WWW constructor by
 * method and body, and launches the connect coroutine. connect polls WWW each frame and applies a
 * no-progress timeout. It then invokes at most one of onError or onFinish, disposes the WWW and
 * destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Aries.Http
{
    public class URLConnection : MonoBehaviour
    {
        public enum HttpRequestMethodType
        {
            POST = 1,
            GET = 2,

        }

        /// <summary>
        /// Stall limit in seconds: the clock restarts whenever progress rises, so a slow but
        /// advancing download never times out.
        /// </summary>
        public const float TIME_OUT = 15f;
        private Transform parent;
        private string url;
        private float timeout;
        private Dictionary<string, string> headers;
        private WWWForm form;
        private byte[] postData;
        private Action<float> onProgress;
        private Action<WWW> onFinish;
        private Action<Exception> onError;
        private HttpRequestMethodType httpMethodType;
        /// <summary>
        /// Overwritten at every Start with the LoginManager's current session id.
        /// </summary>
        public static string sessionId;


        /// <summary>
        /// This container is never read here; the session travels only through the Cookie header
        /// built from the LoginManager's session id.
        /// </summary>
        static System.Net.CookieContainer cookie = new System.Net.CookieContainer();

        public static void StartConnection(string url = "", Action<float> onProgress = null,
            Action<WWW> onFinish = null, Action<Exception> onError = null,
            Dictionary<string, string> headers = null, WWWForm form = null, byte[] postData = null,
            Transform parent = null, HttpRequestMethodType methodType = HttpRequestMethodType.POST)
        {
            // All fields are assigned right after AddComponent returns, before Unity runs Start
            // for the new component, so Start sees the full configuration. A null parent leaves
            // the object at the scene root.
            URLConnection urlConnection = new GameObject("URLConnection").AddComponent<URLConnection>();
            urlConnection.transform.parent = parent;
            urlConnection.url = url;
            urlConnection.headers = headers;
            urlConnection.form = form;
            urlConnection.postData = postData;
            urlConnection.onProgress = onProgress;
            urlConnection.onFinish = onFinish;
            urlConnection.onError = onError;
            urlConnection.httpMethodType = methodType;
        }

        void Start()
        {
            //ここでheaderの初期化
            //if we have a form
            if (headers == null)
            {
                // Form headers, such as its Content-Type, are copied only when the caller passed
                // no headers and no raw body; caller-supplied headers replace them entirely.
                if (form != null && postData == null)
                {
                    headers = form.headers.ToDictionary(t => t.Key, t => t.Value);
                }
                else
                {
                    headers = new Dictionary<string, string>();
                }
            }

            //ここでcookieを追加
            sessionId = Aries.Login.LoginManager.Instance().GetSessionId();
			// The cookie is added only for a non-empty session id and replaces any Cookie header
			// the caller gave.
			if(!string.IsNullOrEmpty(sessionId)){
				Debug.Log("URLConnection Start SessionID set");
				headers ["Cookie"] = "PHPSESSID=" + sessionId +";";
			}

            // Set unconditionally, overriding a caller's User-Agent; this throws
            // NullReferenceException if APIConfigManager.SetConfig was never called.
            headers["User-Agent"] = APIConfigManager.GetConfig().GetUserAgent();

            WWW www;
            if(httpMethodType == HttpRequestMethodType.GET){
                // GET uses the URL alone, so headers, form and postData are not sent.
                www = new WWW(url);
            }else{
                if (postData != null)
                {
                    //we are sending a post and want to override the form's data
                    if (headers == null)
                    {
                        www = new WWW(url, postData);
                    }
                    else
                    {
                        // Raw postData takes precedence over any form.
                        www = new WWW(url, postData, headers);
                    }
                }
                else if (form == null && headers == null)
                {
                    www = new WWW(url, new byte[1]);
                }
                else if (headers == null)
                {
                    www = new WWW(url, form);
                }
                else if (form == null)
                {
                    // With no form, a one-byte zero body keeps the request a POST, since WWW only
                    // posts when it is given body data.
                    www = new WWW(url, new byte[1], headers);
                }
                else
                {
                    // Sends the form's encoded body with the assembled headers.
                    www = new WWW(url, form.data, headers);
                }
            }

            StartCoroutine(connect(www));
        }

        /// <summary>
        /// HTTP Connection
        /// </summary>
        /// <returns>The connect.</returns>
        /// <param name="www">Www.</param>
        private IEnumerator connect(WWW www)
        {
            bool timeout = false;
            // startTime marks the last time progress increased, not when the request began.
            float startTime = Time.time;
            float progress = 0;
            while (!www.isDone)
            {
                if (www.progress > progress)
                {
                    startTime = Time.time;
                    progress = www.progress;
                }
                // Example: progress rises at 3 s and then stalls; at 18 s the difference reaches
                // 15 and the loop breaks.
                if (Time.time - startTime >= TIME_OUT)
                {
                    //timedout - WWW hasn't made any progress in timout seconds
                    timeout = true;
                    break;
                }
                if (onProgress != null)
                {
                    // Called every frame with the last recorded progress, even when it has not
                    // changed.
                    onProgress(progress);
                }
                yield return null;
            }
            //has an error occurred? if we timedout and www has an error at the same time
            //ew want to give preference to timedout as an error as www gets stuck on 0.9 if disconnected
            if (www.error != null)
            {
                if (onError != null)
                {
                    //being overly HTTP in nature and reporting codes
                    Debug.LogWarning(www.error);
                    onError(new AriesHttpException(www.error));
                }
            }
            else if (timeout)
            {
                if (onError != null)
                {
                    Debug.LogWarning("408 Request Timeout");
                    // A timeout is reported with this fixed message; no HTTP status came from the
                    // server.
                    onError(new AriesHttpException("408 Request Timeout"));
                }
            }
            else
            {
                if (onFinish != null)
                {
                    // The WWW is disposed right after this returns, so the callback must read its
                    // text or bytes synchronously.
                    onFinish(www);
                }
            }
            www.Dispose();
            www = null;
            // Destroying the GameObject triggers OnDestroy, which drops the stored callbacks and
            // request data.
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            onProgress = null;
            onFinish = null;
            onError = null;
            url = null;
            headers = null;
            form = null;
            postData = null;
        }
    }
}
