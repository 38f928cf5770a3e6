/*
 * Removes every UTF-16 surrogate char, so each character beyond the basic plane vanishes whole.
 */
using System.Text;

namespace SingleCampaign
{
    /// <summary>
    /// Strips characters outside the basic plane (emoji) from text.
    /// </summary>
    public static class EmojiUtil
    {
        public static string TrimSurrogates(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var builder = new StringBuilder();
            // Both halves of a pair are surrogates, so "a" + U+1F600 + "b" gives "ab". Null or
            // empty text is returned unchanged.
            foreach (var c in text)
            {
                if (!char.IsSurrogate(c))
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}
