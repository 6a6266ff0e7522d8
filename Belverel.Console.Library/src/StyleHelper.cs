/*
 * Edits a space-separated class string: AddClass removes any existing copies of a style and
 * appends it once, and RemoveClass removes every copy.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library
{
    public static class StyleHelper
    {
        public static string AddClass(string value, string style)
        {
            if (value == null)
                return style;

            List<string> classList = new List<string>();

            foreach (string s in value.Split(' '))
            {
                if (!s.Equals(style))
                    classList.Add(s);
            }

            // Appending after filtering moves an existing style to the end, so AddClass("a b",
            // "a") gives "b a".
            classList.Add(style);

            return string.Join(" ", classList);
        }

        public static string RemoveClass(string value, string style)
        {
            if (value == null)
                return value;

            List<string> classList = new List<string>();

            foreach (string s in value.Split(' '))
            {
                if (!s.Equals(style))
                    classList.Add(s);
            }

            return string.Join(" ", classList);
        }
    }
}
