using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public static class StringUtil
{
	/// <summary>
	/// Produces "MM/dd HH:mm" with no year, so month 1, day 3 at 9:05 gives "01/03 09:05";
	/// includeSeconds appends ":ss".
	/// </summary>
	public static string ShortenDateTime(DateTime time, bool includeSeconds = false)
	{
		StringBuilder builder = new StringBuilder();
		builder.Append(time.Month.ToString("D2"));
		builder.Append("/");
		builder.Append(time.Day.ToString("D2"));
		builder.Append(" ");
		builder.Append(time.Hour.ToString("D2"));
		builder.Append(":");
		builder.Append(time.Minute.ToString("D2"));
		if(includeSeconds)
		{
			builder.Append(":");
			builder.Append(time.Second.ToString("D2"));
		}

		return builder.ToString();
	}

	public static string StripJsonMetaChars(this string jsonString)
	{
		string output = jsonString;
		if (!string.IsNullOrEmpty(output))
		{
			output = output.Replace(@"\/", "/");
		}
		return output;
	}

	public static string UnescapeJson(string jsonString)
	{
		if(string.IsNullOrEmpty(jsonString))
		{
			return jsonString;
		}

		return jsonString.Replace("\\\"", "\"");
	}

	public static string HtmlToNative(this string html)
	{
		string text = html;
		text = text.Replace("<br>", "\n");
		// Replaces the two-character sequence backslash-n, not an actual newline; html must not be
		// null.
		text = text.Replace(@"\n", "\n");

		return text;
	}

	public static string UnicodeEscape(string text)
    {
        var sb = new StringBuilder();
        foreach (var c in text)
        {
            sb.Append(string.Format(@"\u{0:x4}", (int)c));
        }
        return sb.ToString();
    }

	public static int CharWidth(char c)
	{
		if( '\u0000' <= c && c <= '\u0019' )
		{
			return 0;
		}
		else if( '\u0020' <= c && c <= '\u1fff' )
		{
			return 1;
		}
		else if( '\u2000' <= c && c <= '\uff60' )
		{
			return 2;
		}
		else if( '\uff61' <= c && c <= '\uff9f' )
		{
			return 1;
		}
		else if( '\uffa0' <= c )
		{
			return 2;
		}

		// Reached only by U+001A to U+001F, which fall between the first two ranges.
		return 0;
	}

	public static int StringWidth(string text)
	{
		if(string.IsNullOrEmpty(text))
		{
			return 0;
		}

		int width = 0;
		foreach (var c in text)
		{
			width += CharWidth(c);
		}

		return width;
	}

	public static string WrapByStringWidth(string input, int numWrapWidth, string wrapBy="\n")
	{
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        var strList = new List<string>();
        var index = 0;
        var totalCount = input.Length;

        while (index < totalCount)
        {
            var sb = new StringBuilder();
            var subText = input.Substring(index);
            foreach (var c in subText)
            {
                sb.Append(c);
                // A chunk closes once its width reaches the target, so a wide character can
                // overshoot. With a width of 3, "abあい" splits into "abあ" (width 4) and "い". Every
                // chunk holds at least one char, so the loop always advances.
                if (numWrapWidth <= StringWidth(sb.ToString()))
                {
                    break;
                }
            }
            strList.Add(sb.ToString());
            index += sb.Length;
        }
        return String.Join(wrapBy, strList.ToArray());
	}
	
	public static string CorrectDirectorySeparator(this string path)
	{
		if(string.IsNullOrEmpty(path))
		{
			return string.Empty;
		}

		if(Path.DirectorySeparatorChar.Equals('/'))
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}
		if(Path.DirectorySeparatorChar.Equals('\\'))
		{
			return path.Replace('/', Path.DirectorySeparatorChar);
		}

		return path;
	}

	public static string CombinePath(params string[] parts)
	{
		if(parts == null)
		{
			return string.Empty;
		}

		var buf = new StringBuilder();
		char separator = Path.DirectorySeparatorChar;
		for(int i = 0; i < parts.Length; i++)
		{
			buf.Append(separator);
			buf.Append(parts[i]);
		}
		// Each part gets a leading separator and the leading separators are then trimmed, so
		// ("a","b") gives "a/b" on '/' systems, but a first part of "/x" also loses its separator.
		return buf.ToString().TrimStart(separator);
	}
}
