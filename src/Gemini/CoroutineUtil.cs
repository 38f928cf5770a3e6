/*
 * Runs a callback once after a delay in seconds, as a coroutine hosted on a MonoBehaviour the
 * caller supplies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Gemini
{
	public class CoroutineUtil
	{
		public CoroutineUtil ()
		{
		}
		
		public static void InvokeWaitDelay(MonoBehaviour targetObject, float waitTime, System.Action callback)
		{
			// Destroying targetObject or deactivating its GameObject before the delay ends stops
			// the callback.
			targetObject.StartCoroutine(waitDelay(waitTime, callback));
		}

		private static IEnumerator waitDelay(float waitTime, System.Action callback)
		{
			yield return new WaitForSeconds(waitTime);
			callback.Invoke();
		}
	}
}
