/*
 * Maps database column types to CLR type names, either from a column's resolved data type or from
 * a type name string.
 */
using System;
using System.Data.SqlClient;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Common
{
    public class SqlTypeConverter
    {
        public static string ToTypeName(SqlColumn c)
        {
            // Uses the full name of the ClrType resolved by the schema provider, e.g.
            // System.Int32.
            return c.DataType.ClrType.FullName;
        }

        public static string ToTypeName(string s)
        {
            // Lower-casing makes the match case-insensitive, so "MONEY" and "Money" both give
            // System.Decimal. Any name not listed, such as varchar or nvarchar, falls to the
            // default and maps to System.String.
            switch (s.ToLower())
            {
                case "single":
                case "real":
                    return "System.Single";
                case "float":
                    return "System.Double";
                case "decimal":
                case "numeric":
                case "smallmoney":
                case "money":
                    return "System.Decimal";
                case "smalldatetime":
                case "date":
                case "datetime":
                    return "System.DateTime";
                case "uniqueidentifier":
                    return "System.Guid";
                case "bigint":
                    return "System.Int64";
                case "int":
                    return "System.Int32";
                case "smallint":
                    return "System.Int16";
                case "tinyint":
                    return "System.Byte";
                case "bit":
                    return "System.Boolean";
                case "image":
                case "varbinary":
                case "binary":
                    return "System.Byte[]";
                default:
                    return "System.String";
            }
        }
    }
}
