/*
 * Makes the file manager always force internal storage on Android.
 */
using UnityEngine;
using Aries.FileManager;

namespace Gemini
{
	public class FileManagerConfig : IFileManagerConfig
	{
		public virtual bool GetAndroidUseForceInternalStorage()
		{
			return true;
		}
	}
}
