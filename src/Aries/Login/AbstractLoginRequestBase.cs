/*
 * Base for login request payloads; it turns its own public fields into name/value string pairs by
 * reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Aries.Login
{
    public abstract class AbstractLoginRequestBase : Aries.Http.AppReqBase
    {
        public List<KeyValuePair<string, string>> GetParam()
        {
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();

            var type = this.GetType();
            // Only public instance fields are read, so properties and non-public fields are
            // skipped, and GetFields does not guarantee declaration order. Example: fields x = "a"
            // and y = null yield (x, "a") and (y, "").
            var fieldList = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
            foreach (var field in fieldList)
            {
                var kvp = new KeyValuePair<string, string>(field.Name, ToStringSafe(field.GetValue(this)));
                list.Add(kvp);
            }

            return list;
        }

        public static string ToStringSafe(object obj)
        {
            return obj != null ? obj.ToString() : string.Empty;
        }
    }
}
