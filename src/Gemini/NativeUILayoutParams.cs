/*
 * Android-only helpers that read display density and system UI height from a Java plugin class
 * through static JNI calls, creating a new AndroidJavaClass on every call.
 */
using UnityEngine;

namespace Gemini
{
	public class NativeUILayoutParams
	{
		private static readonly string PLUGIN_PACKAGE_NAME = "jp.co.daldatra.android.plugin.UILayoutParams";

		public static double GetDensityDpi()
		{
			AndroidJavaClass pluginObj = new AndroidJavaClass(PLUGIN_PACKAGE_NAME);
			return pluginObj.CallStatic<double>("GetDensity");
		}

		public static double GetSystemUiHeight()
		{
			AndroidJavaClass pluginObj = new AndroidJavaClass(PLUGIN_PACKAGE_NAME);
			return pluginObj.CallStatic<double>("getSysUIHeight");
		}
	}
}
