/*
 * Turns a comma-separated sort list into a SQL ORDER BY fragment. TokenFilter splits the text,
 * ValidateTokens checks each bare name against the allowed columns, and ToSQL brackets each name
 * and adds ASC, or DESC when the name starts with a minus.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library
{
    public class OrderByExpression
    {
        /// <summary>
        /// Tokens "[Name]" and "-Age" give "[Name] ASC,[Age] DESC"; a ']' inside a name is doubled
        /// so it stays within the bracketed identifier.
        /// </summary>
        public static string ToSQL(List<string> tokens)
        {
            var sql = string.Empty;
            var comma = false;

            foreach (var token in tokens)
            {
                if (comma) sql += ",";

                //Strip brackets
                var value = StripBrackets(token);

                //Handle sort order.
                if (!String.IsNullOrEmpty(value) && value.StartsWith("-"))
                    sql += $"[{StripSortOrder(value).Replace("]", "]]")}] DESC";
                else
                    sql += $"[{value?.Replace("]", "]]")}] ASC";

                comma = true;
            }

            return sql;
        }

        /// <summary>
        /// Brackets come off before minus signs, so "[-Age]" matches the column Age. The comparison
        /// ignores case, and an empty token list passes.
        /// </summary>
        public static bool ValidateTokens(List<string> columns, List<string> tokens)
        {
            foreach (var t in tokens)
            {
                if (!columns.Exists(o => o.Equals(StripSortOrder(StripBrackets(t)), StringComparison.OrdinalIgnoreCase)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Commas inside quotes or square brackets do not split, and the quote and bracket
        /// characters stay in the token: "a,'b,c',[d,e]" gives a, 'b,c' and [d,e].
        /// </summary>
        public static List<string> TokenFilter(string filter)
        {
            var tokens = new List<string>();
            var val = string.Empty;
            var inquoted = false;

            Array.ForEach(filter.ToCharArray(), c =>
            {
                if (c == ',' && !inquoted)
                {
                    tokens.Add(val.Trim());
                    val = string.Empty;
                    return;
                }

                val += c;

                if (c == '\'' || c == '"')
                    inquoted = !inquoted;

                if (c == '[')
                    inquoted = true;

                if (c == ']')
                    inquoted = false;
            });

            // A trailing blank piece is dropped, but empty pieces between adjacent commas stay as
            // empty tokens.
            if (!String.IsNullOrWhiteSpace(val))
                tokens.Add(val.Trim());

            return tokens;
        }

        private static string StripBrackets(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("["))
                    return StripBrackets(value.Substring(1));

                if (value.EndsWith("]"))
                    return StripBrackets(value.Substring(0, value.Length - 1));
            }

            return value;
        }

        private static string StripSortOrder(string value)
        {
            if (!string.IsNullOrEmpty(value) && value.StartsWith("-"))
                return StripSortOrder(value.Substring(1));

            return value;
        }
    }
}
