/*
 * Builds a SQL Server CREATE TABLE script from a schema's included columns. It names each column
 * by its A-side name and picks the SQL type from the column's .NET type name, with nullability
 * from AllowNull and Unique.
 */
using System;
using System.Text;

namespace Belverel.DataSync.Run
{
    class SchemaGenerator
    {
        public static String GetTableScript(DataSchema schema, String tableName)
        {
            var script = new StringBuilder();

            // Names are bracketed and any "]" is doubled by EscapeName, so a table "a]b" becomes
            // [a]]b].
            script.AppendFormat("CREATE TABLE [{0}] (\r\n", EscapeName(tableName));

            bool hasValue = false;

            foreach (var field in schema.GetIncludedColumns())
            {
                // Columns without an A-side name are skipped entirely and add no comma.
                if (!String.IsNullOrEmpty(field.ColumnNameA))
                {

                    // hasValue puts a separator before every written column except the first.
                    if (hasValue)
                        script.Append(",\r\n");

                    script.AppendFormat("[{0}] ", EscapeName(field.ColumnNameA));

                    // Matches on the lowercased Type.Name, so System.Int32 becomes "int32" and
                    // System.Byte[] becomes "byte[]".
                    switch (field.DataType.Name.ToLower())
                    {
                        case "datetime":
                            script.Append("datetime"); break;
                        case "guid":
                            script.Append("uniqueidentifier");

                            // This test uses ColumnName rather than ColumnNameA; a Guid column
                            // called DSID in any letter case gets a newid() default.
                            if (field.ColumnName.Equals("DSID", StringComparison.OrdinalIgnoreCase))
                                script.Append(" DEFAULT(newid())");

                            break;
                        case "boolean":
                            script.Append("bit"); break;
                        case "int16":
                            script.Append("smallint"); break;
                        case "byte":
                            script.Append("tinyint"); break;
                        case "byte[]":
                            script.Append("image"); break;
                        case "int32":
                        case "int":
                            script.Append("int"); break;
                        case "int64":
                        case "long":
                            script.Append("bigint"); break;
                        case "double":
                            script.Append("float"); break;
                        case "decimal":
                            script.Append("decimal(38, 8)"); break;
                        default:
                            // Strings and any unmatched type use nvarchar for lengths 1 to 999 and
                            // ntext otherwise, e.g. 50 gives nvarchar(50) while 0, -1 or 4000 give
                            // ntext.
                            if (field.Length > 0 && field.Length < 1000)
                            {
                                script.AppendFormat("nvarchar({0})", field.Length);
                            }
                            else
                            {
                                script.AppendFormat("ntext");
                            }

                            break;
                    }

                    // Unique columns are always NOT NULL, even when they allow nulls.
                    if (field.AllowNull && !field.Unique)
                    {
                        script.Append(" NULL");
                    }
                    else
                    {
                        script.Append(" NOT NULL");
                    }

                    hasValue = true;
                }
            }

            script.AppendFormat(")\r\n");

            return script.ToString();
        }

        private static String EscapeName(String name)
        {
            // A null name is returned as null and AppendFormat writes it as empty text.
            return name == null ? name : name.Replace("]", "]]");
        }
    }
}
