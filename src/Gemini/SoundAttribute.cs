/*
 * Loads per-sound timing attributes (offset and truncate) from a JSON file under persistent data
 * and answers lookups by sound name. FindItem calls initialize on first use, which runs
 * loadSoundAttribute once and then marks the cache as initialized, so later lookups reuse the
 * dictionary without touching the file. Reset clears both the flag and the dictionary, so the next
 * lookup reads the file again. An empty name, a name not in the file, or a missing file all give
 * SoundAttributeItem.Default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aries.FileManager;
using Boomlagoon.JSON;

namespace Gemini
{
	public static class SoundAttribute
	{
		private static bool initialized = false;
		private static Dictionary<string, SoundAttributeItem> soundAttributes = new Dictionary<string, SoundAttributeItem>();

		private static void loadSoundAttribute()
		{
			if (initialized)
			{
				return;
			}
			soundAttributes.Clear();

			string path = FileManager.GetPersistentDataPath(StringUtil.CorrectDirectorySeparator("unity_files/json/sound_attribute.json"));
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			if (!File.Exists(path))
			{
				return;
			}

			string json = string.Empty;

			using (StreamReader sr = new StreamReader(path))
			{
				json = sr.ReadToEnd();
			}

			JSONArray jsonArray = JSONArray.Parse(json);
			if (jsonArray == null || jsonArray.Length == 0)
			{
				return;
			}

			// Only the first element of the top-level array is read. All three groups share one
			// dictionary keyed by name, so if "se" and "voice" both define the same name, the
			// later group's values replace the earlier ones.
			foreach (string key in new string[] {"bgm", "se", "voice"})
			{
				JSONObject group = jsonArray[0].Obj.GetObject(key);
				if (group == null)
				{
					continue;
				}
				foreach (KeyValuePair<string, JSONValue> pair in group)
				{
					// Entries whose value is not a JSON object are skipped without error.
					if (pair.Value.Type == JSONValueType.Object)
					{
						string name = pair.Key;
						JSONObject item = pair.Value.Obj;
						if (string.IsNullOrEmpty(name) || item == null)
						{
							continue;
						}
						float offset = (float)item.GetNumber("offset");
						float truncate = (float)item.GetNumber("truncate");
						SoundAttributeItem soundAttribute = new SoundAttributeItem(offset, truncate);
						if (soundAttributes.ContainsKey(name))
						{
							soundAttributes[name] = soundAttribute;
						}
						else
						{
							soundAttributes.Add(name, soundAttribute);
						}
					}
				}
			}
		}

		// 初期化
		private static void initialize()
		{
			if (initialized)
			{
				return;
			}
			loadSoundAttribute();
			// The flag is set even when loading returned early because the file was missing or
			// empty, so the file is not retried until Reset is called.
			initialized = true;
		}

		public static void Reset()
		{
			initialized = false;
			soundAttributes.Clear();
		}

		public static SoundAttributeItem FindItem(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return SoundAttributeItem.Default;
			}
			if (!initialized)
			{
				initialize();
			}
			// Names are matched exactly and case-sensitively, as the dictionary uses its default
			// comparer.
			if (!soundAttributes.ContainsKey(name))
			{
				return SoundAttributeItem.Default;
			}
			return soundAttributes[name];
		}
	}
}
