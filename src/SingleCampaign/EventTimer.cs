/*
 * Keeps a client-side estimate of server time and runs a once-per-second tick loop.
 * SynchronizeServerTime records the client clock alongside the server time from UsoloDataStore's
 * InitializeTimeInfo, or the last backed-up time if there is none, and it stops any running tick
 * loop. StartTickTimer then runs a coroutine that invokes OnTick every second until StopTickTimer
 * or the next sync. RegisterEventAtServerTime turns a server timestamp into a client-side wait
 * before calling back. TickCount is reset to zero only while InitializeBattleCount is at most 1.
 */
using System;
using UnityEngine;
using System.Collections;

namespace SingleCampaign
{
    public class EventTimer : MonoBehaviour
    {
        public double TickCount { get; private set; }
        public System.Action OnTick;

        public static EventTimer Instance { get { return instance; } }
        private static EventTimer instance;

        IEnumerator runningTimer;
        /// <summary>
        /// Starts as the client clock in Awake and is overwritten each time the store has
        /// InitializeTimeInfo, so it falls back to the last server time seen.
        /// </summary>
        DateTime lastBackedUpServerTime;

        DateTime synchronizedClientTime;
        /// <summary>
        /// Client time minus server time at the moment of sync; it is positive when the client
        /// clock is ahead.
        /// </summary>
        TimeSpan synchronizedServerClientDifference;

        void Awake()
        {
            instance = this;
            lastBackedUpServerTime = DateTime.Now;
        }

        DateTime getSynchronizedServerTime()
        {
            var initializeTimeInfo = UsoloDataStore.Instance.GetModel<SingleCampaign.Structure.InitializeTimeInfo>();
            if (initializeTimeInfo == null)
            {
                return lastBackedUpServerTime;
            }
            // The assignment both caches the store's time as the new fallback and returns it.
            return lastBackedUpServerTime = initializeTimeInfo.current_time;
        }
        public bool IsWorkingTickTimer { get; private set; }

        public void SynchronizeServerTime()
        {
            DateTime serverTime = getSynchronizedServerTime();
            synchronizedClientTime = DateTime.Now;
            // For example, client 12:00:05 against server 12:00:00 gives a difference of 5
            // seconds.
            synchronizedServerClientDifference = synchronizedClientTime - serverTime; //誤差が0かもしれない(64ms)

            // Once InitializeBattleCount exceeds 1, TickCount carries over across syncs instead of
            // restarting.
            if (UsoloDataStore.Instance.InitializeBattleCount <= 1)
            {
                TickCount = 0;
            }

            // Syncing always stops the tick loop, so StartTickTimer must be called again
            // afterwards.
            IsWorkingTickTimer = false;
            if (runningTimer != null)
            {
                StopCoroutine(runningTimer);
                runningTimer = null;
            }
            Debug.Log("synchronizedClientTime " + synchronizedClientTime);
            Debug.Log("synchronizedServerClientDifference: " + synchronizedServerClientDifference);
            Debug.Log("serverTime " + serverTime);
        }

        public void StartTickTimer()
        {
            // The flag guard makes repeated calls harmless while the loop is running.
            if (IsWorkingTickTimer)
            {
                //start済みなのでスルー
                return;
            }

            if (UsoloDataStore.Instance.InitializeBattleCount <= 1)
            {
                TickCount = 0;
            }

            IsWorkingTickTimer = true;
            // The coroutine is kept by reference so that StopTickTimer and SynchronizeServerTime
            // can stop exactly this instance.
            runningTimer = startTickTimer();
            StartCoroutine(runningTimer);
        }
        public void StopTickTimer()
        {
            IsWorkingTickTimer = false;
            if (runningTimer != null)
            {
                StopCoroutine(runningTimer);
                runningTimer = null;
            }
        }

        /// <summary>
        /// Get the server's current time.
        /// </summary>
        /// <returns></returns>
        public DateTime GetServerCurrentTime()
        {
            // This is the stored server time plus client time elapsed since the sync. For example,
            // syncing at client 10:00:00 against server 09:59:50 and calling at client 10:00:30
            // returns 10:00:20.
            var elapsedTime = DateTime.Now - synchronizedClientTime;
            return getSynchronizedServerTime() + elapsedTime;
        }

        public void RegisterEventAtServerTime(DateTime targetServerTime, System.Action OnEventTime)
        {
            var sync_server_time = getSynchronizedServerTime();
            var targetTime = targetServerTime - sync_server_time;

            var elapsedTime = DateTime.Now - synchronizedClientTime;
            // A target at or before the current estimated server time schedules nothing, and the
            // callback is never invoked.
            if (elapsedTime >= targetTime)
            {
                //すでに過去の時刻を指定しているのか？
                //個別でのhandleが必要になるのでスルー

                return;
            }

            StartCoroutine(registerEventAtServerTime(targetServerTime, OnEventTime));
        }

        /// <summary>
        /// The tick loop does not call this, so TickCount advances only through explicit calls
        /// here.
        /// </summary>
        public void InclementTickCount()
        {
            this.TickCount++;
            if (this.TickCount >= double.MaxValue)
            {
                this.TickCount = 0;
            }
        }

        IEnumerator registerEventAtServerTime(DateTime targetServerTime, System.Action OnEventTime)
        {
            // The wait is the target's offset from the synced server time minus the time already
            // elapsed. For example, a target of 10:01:00, a synced time of 10:00:00 and 20 s
            // elapsed give a 40 s wait. WaitForSeconds counts scaled game time.
            var elapsedTime = DateTime.Now - synchronizedClientTime;
            var targetElapsedTime = targetServerTime - getSynchronizedServerTime();
            var waitTime = targetElapsedTime - elapsedTime;

            yield return new WaitForSeconds((float)waitTime.TotalSeconds);

            OnEventTime.Invoke();
        }

        IEnumerator startTickTimer()
        {
            while (true)
            {
                // The flag is checked each pass as well, so clearing it ends the loop even without
                // StopCoroutine.
                if (!IsWorkingTickTimer)
                {
                    yield break;
                }

                //毎秒ごとにイベントを呼び出し
                if (OnTick != null)
                {
                    // Exceptions from handlers are logged so the loop keeps ticking. Within a
                    // multicast delegate, though, a throwing handler skips the handlers after it
                    // for that tick.
                    try
                    {
                        OnTick();
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("[exception in tick event] " + e.ToString());
                    }
                }

                // The first tick fires as soon as the coroutine starts, then one follows after
                // each second of waiting.
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
