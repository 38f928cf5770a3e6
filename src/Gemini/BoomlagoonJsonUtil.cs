/*
 * Copies a Hashtable's string, double and bool values into a Boomlagoon JSONObject under the same
 * keys.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;

namespace Gemini
{
	public class BoomlagoonJsonUtil
	{
		public BoomlagoonJsonUtil ()
		{
		}
		
		public static JSONObject ConvertHashtableToJsonObject (Hashtable dic)
		{
			JSONObject jsonObject = new JSONObject ();
			// Every key must be a string or the foreach cast throws.
			foreach (string key in dic.Keys) {
				object obj = dic[key];
				// Values of other types, including int, float and null, are skipped and leave no
				// key behind.
				if (obj is string) {
					jsonObject.Add(key, new JSONValue(obj as string));
				} else if (obj is double) {
					jsonObject.Add(key, new JSONValue((double)obj));
				} else if (obj is bool) {
					jsonObject.Add(key, new JSONValue((bool)obj));
				}
			}
			return jsonObject;
		}
	}
}
