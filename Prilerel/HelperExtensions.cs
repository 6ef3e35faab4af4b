/*
 * String helpers: a case-insensitive membership test under the current culture, a filter that
 * keeps only letters, digits and, if asked, spaces up to a length cap, and a bounded integer parse
 * that reports any failure as -1.
 */
using System.Collections.Generic;
using System.Text;

namespace Prilerel
{
    public static class HelperExtensions
    {
        public static bool HasDuplicate(this IEnumerable<string> set, string name)
        {
            foreach (string s in set)
            {
                if (s.Equals(name, System.StringComparison.CurrentCultureIgnoreCase)) return true;
            }
            return false;
        }
        public static string AlphaNumeric(this string text, int maxLength)
        {
            return AlphaNumeric(text, maxLength, false);
        }
        public static string AlphaNumeric(this string text, int maxLength, bool includeSpaces)
        {
            if (string.IsNullOrEmpty(text)) return string.Empty;
            StringBuilder sb = new StringBuilder(maxLength);
            int i = 0;
            // The cap counts kept characters, not scanned ones; e.g. "a-b-c" with maxLength 2
            // keeps a, skips '-', keeps b, then stops with "ab".
            while (i < text.Length && sb.Length < maxLength )
            {
                char c = text[i++];
                if (char.IsLetterOrDigit(c) || (includeSpaces && c == ' '))
                {
                    sb.Append(c);
                }
            }
            // Trim only matters when spaces are kept, and a trimmed edge space has already used up
            // part of maxLength.
            return sb.ToString().Trim();
        }
        public static int Numeric(this string text, int maxValue)
        {
            int nums;
            // Accepts only 1 through maxValue - 1; e.g. with maxValue 10, "9" returns 9 while
            // "10", "0" or "x" return -1.
            if (int.TryParse(text, out nums) && nums < maxValue && nums > 0)
                return nums ;
            return -1;
        }
    }

}
