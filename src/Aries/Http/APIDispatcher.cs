/*
 * Runs queued requests with bounded concurrency from one persistent MonoBehaviour. Requests wait
 * in a FIFO queue, and each frame Update moves at most one into the in-flight set and starts it,
 * until five are running. Completion or failure is reported through FinishConnection or
 * FailLoadConnection. Those call the shared handlers, free the slot and destroy the request's
 * GameObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Aries.Http
{
    public class APIDispatcher : MonoBehaviour
    {
        public Action<APIRequest> OnFinish;
        public Action<APIRequest, Exception> OnError;
        private static APIDispatcher instance;
        private Queue<IAPIRequest> apiTaskQueue = new Queue<IAPIRequest>();
        private HashSet<IAPIRequest> apiInprocessingList = new HashSet<IAPIRequest>();
        public const int MAX_CONNECTION_NUM = 5;
        public const bool RETRY = false;

        /// <summary>
        /// Lazily creates the dispatcher GameObject and marks it DontDestroyOnLoad, so the queue
        /// and handlers survive scene changes.
        /// </summary>
        public static APIDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("APIDispatcher").AddComponent<APIDispatcher>();
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        void Update()
        {
            if (apiTaskQueue.Count <= 0) return;
            if (apiInprocessingList.Count >= MAX_CONNECTION_NUM) return;

            // One dequeue per frame: with ten requests queued and none running, filling all five
            // slots takes five frames. The other five wait until FinishConnection or
            // FailLoadConnection frees a slot.
            IAPIRequest api = apiTaskQueue.Dequeue();
            if (api != null)
            {
                apiInprocessingList.Add(api);
                api.StartConnection();
            }
        }

        public void FinishConnection(APIRequest api)
        {
            // Handlers run before removal and Destroy, so they can still inspect the request;
            // Unity destroys the object at the end of the frame.
            if (OnFinish != null) OnFinish(api);
            apiInprocessingList.Remove(api);
            Destroy(api.gameObject);
        }

        public void FailLoadConnection(APIRequest api, Exception exception = null)
        {
            if (OnError != null) OnError(api, exception);
            apiInprocessingList.Remove(api);
            Destroy(api.gameObject);
        }

        public void RegistAPI(APIRequest api)
        {
            apiTaskQueue.Enqueue(api);
        }

        public void UnRegistAPI(APIRequest api)
        {
            // Rebuilds the queue without that request, keeping the others in order; a request
            // already started is not stopped.
            apiTaskQueue = new Queue<IAPIRequest>(apiTaskQueue.Where(p => p != api));
        }


        public bool IsWorking { get { return apiTaskQueue.Count > 0 || apiInprocessingList.Count > 0; } }
    }
}
