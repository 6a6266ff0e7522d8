using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Builds and checks the WHERE filter of a store table read. A filter holds column names (plain or
    /// in [brackets]), 'quoted' or "quoted" text, numbers, comparisons (= &lt;&gt; != &lt; &gt; &lt;= &gt;= or eq ne gt ge lt le),
    /// LIKE, IS [NOT] NULL, AND, OR, NOT and parentheses; e.g. "Name eq 'Bob' and [Age] &gt; 30".
    /// Every other word must be a column of the table.
    /// </summary>
    public class FilterExpression
    {
        private static readonly Dictionary<string, string> Operators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "=", "=" }, { "<>", "<>" }, { "!=", "<>" }, { "<", "<" }, { ">", ">" }, { "<=", "<=" }, { ">=", ">=" },
            { "eq", "=" }, { "ne", "<>" }, { "lt", "<" }, { "gt", ">" }, { "le", "<=" }, { "ge", ">=" },
            { "and", "AND" }, { "or", "OR" }, { "not", "NOT" }, { "like", "LIKE" }, { "is", "IS" }, { "null", "NULL" },
            { "(", "(" }, { ")", ")" }
        };

        public static List<string> TokenFilter(string filter)
        {
            var tokens = new List<string>();
            var i = 0;

            while (i < filter.Length)
            {
                var c = filter[i];

                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (c == '\'' || c == '"')
                {
                    // quoted text; a doubled quote stands for one quote
                    var sb = new StringBuilder().Append(c);
                    i++;
                    while (i < filter.Length)
                    {
                        if (filter[i] == c)
                        {
                            if (i + 1 < filter.Length && filter[i + 1] == c)
                            {
                                sb.Append(c).Append(c);
                                i += 2;
                                continue;
                            }
                            break;
                        }
                        sb.Append(filter[i++]);
                    }
                    if (i >= filter.Length)
                        throw new ArgumentException("Filter Expression has an unterminated string.");
                    sb.Append(c);
                    i++;
                    tokens.Add(sb.ToString());
                    continue;
                }

                if (c == '[')
                {
                    var end = filter.IndexOf(']', i);
                    if (end < 0)
                        throw new ArgumentException("Filter Expression has an unterminated column name.");
                    tokens.Add(filter.Substring(i, end - i + 1));
                    i = end + 1;
                    continue;
                }

                if (c == '(' || c == ')')
                {
                    tokens.Add(c.ToString());
                    i++;
                    continue;
                }

                if ("=<>!".IndexOf(c) >= 0)
                {
                    var op = (i + 1 < filter.Length && "=<>".IndexOf(filter[i + 1]) >= 0) ? filter.Substring(i, 2) : c.ToString();
                    tokens.Add(op);
                    i += op.Length;
                    continue;
                }

                var start = i;
                while (i < filter.Length && !char.IsWhiteSpace(filter[i]) && "=<>!()'\"[".IndexOf(filter[i]) < 0)
                    i++;
                tokens.Add(filter.Substring(start, i - start));
            }

            return tokens;
        }

        private static bool IsLiteral(string token)
        {
            return token.StartsWith("'") || token.StartsWith("\"") ||
                   decimal.TryParse(token, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
        }

        private static string StripBrackets(string token)
        {
            return token.StartsWith("[") && token.EndsWith("]") ? token.Substring(1, token.Length - 2) : token;
        }

        /// <summary>
        /// True when every word that is no operator, keyword or literal names one of the columns.
        /// </summary>
        public static bool ValidateTokens(List<string> columns, List<string> tokens)
        {
            foreach (var t in tokens)
            {
                if (Operators.ContainsKey(t) || IsLiteral(t))
                    continue;

                if (!columns.Exists(o => o.Equals(StripBrackets(t), StringComparison.OrdinalIgnoreCase)))
                    return false;
            }

            return true;
        }

        public static string ToSQL(List<string> tokens)
        {
            var sql = new List<string>();

            foreach (var t in tokens)
            {
                if (Operators.TryGetValue(t, out var op))
                    sql.Add(op);
                else if (t.StartsWith("\""))
                    sql.Add("N'" + t.Substring(1, t.Length - 2).Replace("\"\"", "\"").Replace("'", "''") + "'");
                else if (t.StartsWith("'"))
                    sql.Add("N" + t);
                else if (IsLiteral(t))
                    sql.Add(t);
                else
                    sql.Add($"[{StripBrackets(t).Replace("]", "]]")}]");
            }

            return string.Join(" ", sql);
        }
    }
}
