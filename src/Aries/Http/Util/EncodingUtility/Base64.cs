/*
 * Thin wrappers over Convert's Base64 methods. Decode throws FormatException on malformed input,
 * and the Encode options can insert line breaks.
 */
using System;

namespace Aries.Http.Util.EncodingUtility
{
    public static class Base64
    {
        public static string Encode(byte[] data, Base64FormattingOptions opts)
        {
            return Convert.ToBase64String(data, opts);
        }

        public static byte[] Decode(string data)
        {
            return Convert.FromBase64String(data);
        }
    }
}
