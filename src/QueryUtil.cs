using System.Collections.Generic;
using System.Text.RegularExpressions;

public class QueryUtil
{
	public static string GetQueryString(List<KeyValuePair<string, string>> paramlist)
	{
		string str = string.Empty;
		foreach(var pair in paramlist)
		{
			str += UrlEncode(pair.Key) + "=" + UrlEncode(pair.Value);
			if((paramlist.Count-1) > paramlist.IndexOf(pair))
			{
				str += "&";
			}
		}

		return str;
	}

	public static string UrlEncode(string str)
	{
		var encoded = UnityEngine.WWW.EscapeURL(str);
        // Upper-cases the hex digits of each escape, so "%2f" becomes "%2F".
        var pattern = new Regex(@"%[a-f0-9]{2}");
	    encoded = pattern.Replace(encoded, m => m.Value.ToUpperInvariant());
	    return encoded;
	}
}
