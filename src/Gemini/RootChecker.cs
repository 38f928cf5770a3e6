/*
 * Asks a native plugin whether the device is rooted, then caches the answer in a static field and
 * in PlayerPrefs under "is_rooted".
 */
using UnityEngine;
using Aries.NativeInterfaces;

namespace Gemini
{
	public class RootChecker : MonoBehaviour
	{

		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}
		
		public void CheckIsRootUser()
		{
			// The plugin answers by calling the named method on the GameObject with this object's
			// name, so renaming the object breaks the callback.
			NativeUtilitiesPluginInterface.IsRooted(gameObject.name, "CheckIsRootUser_DetectedCallback");
		}

		public void CheckIsRootUser_DetectedCallback(string message)
		{
			int isRootedNew;
			if (int.TryParse(message, out isRootedNew))
			{
				isRooted = isRootedNew;
			}
			else
			{
				Debug.LogError("Parse Error, Root checker result value is unparseable, value is '" + message + "'");
				// An unparseable answer counts as 0 and is saved just like a real result.
				isRooted = 0;
			}
			PlayerPrefs.SetInt("is_rooted", isRooted);
		}

		/// <summary>
		/// A value of -1 means not yet known in this run; GetIsRooted then falls back to the saved
		/// value, which defaults to 0.
		/// </summary>
		private static int isRooted = -1;

		public static int GetIsRooted()
		{
			if (isRooted == -1)
			{
				isRooted = PlayerPrefs.GetInt("is_rooted", 0);
			}
			return isRooted;
		}

	}
}
