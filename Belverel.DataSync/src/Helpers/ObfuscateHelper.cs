/*
 * Masks a string by replacing each character with the first character of its run, cased to match
 * the character it replaces. Characters found in the fixed set pass through unchanged and start a
 * new run. For example, if none of a, b or B is in the set, abB becomes aaA. Null or empty input
 * is returned as is.
 */
using System;

namespace Belverel.DataSync.Helpers
{
    public static class ObfuscateHelper
    {
        private static readonly string xorChars = "C755N5hfvJvdgDD27UkNZeEGAXyp8g68";

        public static string SimpleObfuscateValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            string current = null;
            bool init = true;
            string result = string.Empty;

            for (int i = 0; i < value.Length; i++)
            {
                if (init)
                {
                    current = (value[i]).ToString();
                    init = false;
                }

                if (xorChars.IndexOf(value[i]) > -1)
                {
                    result += (value[i]).ToString();
                    init = true;
                }
                else if (Char.IsUpper(value[i]))
                {
                    result += (current.ToUpperInvariant());
                }
                else
                {
                    result += (current.ToLowerInvariant());
                }
            }

            return result;
        }
    }
}
