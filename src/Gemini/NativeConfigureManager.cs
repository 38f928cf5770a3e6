using UnityEngine;
using Aries.NativeInterfaces;

namespace Gemini
{
    /// <summary>
    /// Every method here has an empty body, so calling them changes no state.
    /// </summary>
    public class NativeConfigureManager
	{
	    /// <summary>
	    /// Sets the API server URL.
	    /// </summary>
	    /// <param name="apiServerUrl">API server URL.</param>
	    public static void SetApiServerUrl(string apiServerUrl)
	    {
	    }
	
		/// <summary>
		/// Set UUID to iOS native plugin.
		/// </summary>
		/// <param name="uuid">Uuid.</param>
		public static void SetUuid(string uuid)
		{
		}

		/// <summary>
		/// Starts the payment observe.
		/// </summary>
		public static void StartPaymentObserve()
		{
		}
	}
}
