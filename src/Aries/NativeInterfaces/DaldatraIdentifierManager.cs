/*
 * Obtains a pair of identifiers (uuid and ttid), caches them, and reports results to caller
 * components through Unity's SendMessage. FetchUUID answers at once from the cache when both
 * values are present. While a request is pending, it queues later callers. Otherwise it starts a
 * request through a platform plugin, which reports back by calling OnSuccessFetchUUID or
 * OnFailFetchUUID on this component. Each handler clears the pending flag, parses the
 * comma-separated result string, and notifies the starting caller first, then every queued caller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Aries.NativeInterfaces
{
	public class DaldatraIdentifierManager : MonoBehaviour
	{
        /// <summary>
        /// Both uuid and ttid stay null until a successful fetch, and FetchUUID serves from the
        /// cache only when both are non-null.
        /// </summary>
        private string uuid = null;
        private string ttid = null;
        private static DaldatraIdentifierManager instance;
		/// <summary>
		/// Set when a request starts and cleared by either result handler, so at most one plugin
		/// request runs at a time.
		/// </summary>
		private bool isFetching = false;
        /// <summary>
        /// Holds the caller that started the current request; it is notified apart from the queued
        /// callers and is not cleared after notification.
        /// </summary>
        private MonoBehaviour callbackGameObject;
        private readonly List<MonoBehaviour> waitingCallbacks = new List<MonoBehaviour>();

        /// <summary>
        /// Takes a snapshot of the queue and clears it before anyone is notified, so a FetchUUID
        /// issued from inside a callback joins the next round rather than this one.
        /// </summary>
        private MonoBehaviour[] TakeWaitingCallbacks()
        {
            var taken = this.waitingCallbacks.ToArray();
            this.waitingCallbacks.Clear();
            return taken;
        }

		void Awake ()
		{
            // Any instance that wakes becomes the shared one, and a later Awake replaces an
            // earlier instance.
            instance = this;
		}

		/// <summary>
		///  Get Instance
		/// </summary>
		/// <returns>DaldatraIdentifierManager.</returns>
		public static DaldatraIdentifierManager Instance()
		{
			if (instance != null) {
				return instance;
			}

			// AddComponent runs Awake, which assigns instance as well; the assignment here stores
			// the same object.
			instance = Aries.Common.AriesRootObject.Instance ().gameObject.AddComponent<DaldatraIdentifierManager> ();

			return instance;
		}

		// Use this for initialization
		void Start ()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

        /// <summary>
        /// Fetch ID from ID Manager Server
        /// </summary>
        public void FetchUUID()
        {
            this.FetchUUID(null);
        }

        /// <summary>
        /// Fetch ID from ID Manager Server with callback function.
        /// </summary>
        public void FetchUUID(MonoBehaviour targetCallbackManager)
        {
            // Can get only to cached value.
            if (this.uuid != null && this.ttid != null)
            {
                // A null caller is allowed; the cached values then stay available through the
                // getters.
                if (targetCallbackManager != null)
                {
                    targetCallbackManager.SendMessage("OnSuccessFetchUUID", this);
                }
                return;
            }

            // Duplicate access check.
            if (this.isFetching)
            {
                if (targetCallbackManager != null)
                {
                    // Null callers are not queued, but they can still read the result through
                    // GetUUID and GetTTID once it arrives.
                    this.waitingCallbacks.Add(targetCallbackManager);
                }
                return;
            }

            // While a fetch is pending, later callers are queued and hear the same result.
            this.isFetching = true;

            // This field is assigned only after the cache and pending checks pass, so it never
            // replaces the caller of a request that is still in flight.
            this.callbackGameObject = targetCallbackManager;

            // Off an Android device the default plugin answers with the debug ids.
            if (Application.platform != RuntimePlatform.Android)
            {
                // The default plugin calls OnSuccessFetchUUID synchronously, so the whole fetch
                // finishes before this method returns.
                DaldatraIdentifierPluginDefault plugin = new DaldatraIdentifierPluginDefault();
                plugin.Init();
                plugin.FetchUUID(this);
                return;
            }

            // On Android the result arrives later, as a message sent to this component's
            // GameObject by name.
            DaldatraIdentifierPluginAndroid bridge = new DaldatraIdentifierPluginAndroid();
            bridge.Init();
            bridge.FetchUUID(this);
        }

        /// <summary>
        /// get uuid
        /// </summary>
        public string GetUUID()
        {
            return uuid;
        }

        /// <summary>
        /// get ttid
        /// </summary>
        public string GetTTID()
        {
            return ttid;
        }

        /// <summary>
        /// fetch success.
        /// </summary>
        public void OnSuccessFetchUUID(string resultString)
        {
            this.isFetching = false;

            // Expects "uuid,ttid": for example "a,b" gives uuid "a" and ttid "b", and any parts
            // after the second are ignored. Input with no comma throws at resultPairs[1] after
            // isFetching has already been cleared.
            var resultPairs = resultString.Split(',');

            this.uuid = resultPairs[0];
            this.ttid = resultPairs[1];

            var waiting = this.TakeWaitingCallbacks();
            if (this.callbackGameObject != null)
            {
                this.callbackGameObject.SendMessage("OnSuccessFetchUUID", this);
            }
            foreach (var callback in waiting)
            {
                if (callback != null)
                {
                    callback.SendMessage("OnSuccessFetchUUID", this);
                }
            }
        }

        /// <summary>
        /// fetch fail.
        /// </summary>
        public void OnFailFetchUUID(string errorResult)
        {
            this.isFetching = false;

            // Splits at the first comma only, so the message may contain commas. For example,
            // "3,timeout, retry" gives code "3" and message "timeout, retry"; a non-numeric code
            // makes int.Parse throw.
            var errorInfoPairs = errorResult.Split(new Char[]{','},2);
            var errorInfo = new DaldatraIdentifierFetchErrorInfo ();
            int errorCode = int.Parse (errorInfoPairs [0]);
            // Numeric codes that are not members of ErrorCodeTypes are reported as UnKnownError.
            if (Enum.IsDefined (typeof(DaldatraIdentifierFetchErrorInfo.ErrorCodeTypes), errorCode)) {
                errorInfo.ErrorCode = (DaldatraIdentifierFetchErrorInfo.ErrorCodeTypes)errorCode;
            } else {
                errorInfo.ErrorCode = DaldatraIdentifierFetchErrorInfo.ErrorCodeTypes.UnKnownError;
            }
            errorInfo.ErrorMessage = errorInfoPairs [1];
            Debug.Log ("OnFailFetchUUID : " + errorInfo.ErrorMessage);

            var waiting = this.TakeWaitingCallbacks();
            if (this.callbackGameObject != null)
            {
                this.callbackGameObject.SendMessage("OnFailFetchUUID", errorInfo);
            }
            foreach (var callback in waiting)
            {
                if (callback != null)
                {
                    callback.SendMessage("OnFailFetchUUID", errorInfo);
                }
            }
        }
	}
}
