/*
 * Splits a SQL Server table reference into schema and table name, defaulting the schema to dbo.
 */
using System.Text.RegularExpressions;

namespace Belverel.SQLTools.Tasks
{
    class Helper
    {
        /// <summary>
        /// Tries "[schema].[name]" first (the brackets may enclose spaces), then "schema.name", and
        /// otherwise treats the whole text as a name. Examples: "[Sales Data].[Order Items]" gives
        /// Sales Data and Order Items, "sales.orders" gives sales and orders, and "[Orders]" gives
        /// dbo and Orders.
        /// </summary>
        public static void GetTableName(out string schema, out string name, string tableName)
        {
            if (Regex.IsMatch(tableName, @"[\[][\w\s]+[\]][.][\[][\w\s]+[\]]", RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(tableName, @"[\[]([\w\s]+)[\]][.][\[]([\w\s]+)[\]]", RegexOptions.IgnoreCase);

                schema = FixUpTableParts(m.Result("$1"));
                name = FixUpTableParts(m.Result("$2"));
            }
            else if (Regex.IsMatch(tableName, @"\w+[.]\w+", RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(tableName, @"(\w+)[.](\w+)", RegexOptions.IgnoreCase);

                schema = FixUpTableParts(m.Result("$1"));
                name = FixUpTableParts(m.Result("$2"));
            }
            else
            {
                schema = "dbo";
                name = FixUpTableParts(tableName);
            }
        }

        /// <summary>
        /// Strips brackets; only the last branch of GetTableName can still pass text containing
        /// any.
        /// </summary>
        static string FixUpTableParts(string s)
        {
            return s.Replace("[", string.Empty).Replace("]", string.Empty);
        }
    }
}
