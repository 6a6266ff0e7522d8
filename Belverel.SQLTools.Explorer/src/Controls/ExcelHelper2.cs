/*
 * Writes a DataTable to an Excel workbook through OLE DB on Windows. It opens a connection to the
 * file, runs one CREATE TABLE built from the column types, then runs one INSERT per row and
 * reports progress after each. GetCreateTable maps each column's type name to NUMBER, DATETIME or
 * TEXT. GetInsertTable renders each cell as a literal, using a similar mapping. The sheet takes
 * the table's name, and its header row takes the column names.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
    public class ExcelHelper2
    {
        int[] types;

        public ExcelHelper2()
        {
        }

        /// <summary>
        /// Returns true only after the table and all rows are written. A failure while opening or
        /// executing propagates as an exception rather than returning false. On platforms other
        /// than Windows it throws PlatformNotSupportedException before touching the file.
        /// </summary>
        public bool CreateExcelFile(string fileName, DataTable dt, IProgressUpdate fProgress)
        {
            bool retVal = false;

            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
            using (OleDbConnection connection = new OleDbConnection(GetConnectionString(fileName)))
            {
                connection.Open();

                // The table must exist before any insert, so CREATE TABLE runs first on the same
                // open connection.
                using (OleDbCommand command = new OleDbCommand(GetCreateTable(dt), connection))
                {
                    command.ExecuteNonQuery();
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Each row is sent as its own statement with literal values, so a table of
                    // 1000 rows executes 1000 inserts.
                    using (OleDbCommand command = new OleDbCommand(GetInsertTable(dt, dt.Rows[i]), connection))
                    {
                        command.ExecuteNonQuery();
                    }

                    if (fProgress != null)
                    {
                        // Passes 0 as the minimum, the row count as the maximum and the zero-based
                        // index of the row just written, so the last call for 5 rows passes 0, 5,
                        // 4.
                        fProgress.Progress(0, dt.Rows.Count, i);
                    }
                }

                retVal = true;
            }

            return retVal;
        }

        string GetCreateTable(DataTable dt)
        {
            StringBuilder builder = new StringBuilder();

            // Reallocated on every call with one entry per column: 0 for number and date columns,
            // 1 for text.
            types = new int[dt.Columns.Count];

            builder.AppendFormat("CREATE TABLE [{0}] (\n", dt.TableName);

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // Matches the lower-cased type name, so System.Int32 gives "int32". Any unmatched
                // type, such as Boolean, Guid or a byte array, becomes TEXT.
                switch (dt.Columns[i].DataType.Name.ToLower())
                {
                    case "single":
                    case "byte":
                    case "decimal":
                    case "numeric":
                    case "money":
                    case "int16":
                    case "float":
                    case "int32":
                    case "int64":
                    case "double":
                    case "int":
                    case "long":
                        builder.AppendFormat("[{0}] NUMBER NULL", dt.Columns[i].ColumnName);
                        types[i] = 0;
                        break;
                    case "datetime":
                        builder.AppendFormat("[{0}] DATETIME NULL", dt.Columns[i].ColumnName);
                        types[i] = 0;
                        break;
                    default:
                        builder.AppendFormat("[{0}] TEXT NULL", dt.Columns[i].ColumnName);
                        types[i] = 1;
                        break;
                }

                // Commas go only between columns, so the last column is followed directly by the
                // closing parenthesis.
                if (i < dt.Columns.Count - 1)
                {
                    builder.Append(",\n");
                }
            }

            builder.Append(")\n");

            return builder.ToString();
        }

        string GetInsertTable(DataTable dt, DataRow row)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendFormat("INSERT INTO [{0}] (", dt.TableName);

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                builder.AppendFormat("[{0}]", dt.Columns[i].ColumnName);

                if (i < dt.Columns.Count - 1)
                {
                    builder.Append(", ");
                }
            }
            builder.Append(") VALUES (");
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // DBNull cells write the NULL keyword whatever the column type.
                if (row[i] != DBNull.Value)
                {
                    switch (dt.Columns[i].DataType.Name.ToLower())
                    {
                        // Byte-array cells are written as an empty string instead of their
                        // content.
                        case "byte[]":
                            builder.Append("''");
                            break;
                        case "single":
                        case "byte":
                        case "decimal":
                        case "numeric":
                        case "money":
                        case "int16":
                        case "float":
                        case "int32":
                        case "int64":
                        case "double":
                        case "int":
                            // Invariant culture keeps the decimal separator a period, so 3.5 is
                            // written as 3.5 even under a culture that uses commas.
                            builder.AppendFormat("{0}", Convert.ToString(row[i], CultureInfo.InvariantCulture));
                            break;
                        case "datetime":
                            // The inner Format builds a pattern such as {0:yyyy-MM-dd} from the
                            // configured DateTimeFormat, then applies it to the cell, and the
                            // result is written quoted.
                            builder.AppendFormat("'{0}'",
                                                 String.Format(string.Format("{{0:{0}}}", Global.ApplicationSettings.DateTimeFormat),
                                                               row[i]));
                            break;
                        default:
                            // Single quotes are doubled, so it's becomes 'it''s' inside the
                            // literal.
                            builder.AppendFormat("'{0}'", row[i].ToString().Replace("'", "''"));
                            break;
                    }

                }
                else
                {
                    builder.Append("NULL");
                }

                if (i < dt.Columns.Count - 1)
                {
                    builder.Append(", ");
                }

            }
            builder.Append(")");

            return builder.ToString();
        }

        /// <summary>
        /// HDR=YES makes the first sheet row hold column names, and Excel 12.0 Xml selects the xlsx
        /// workbook format.
        /// </summary>
        string GetConnectionString(string fileName)
        {
            return
                string.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=\"Excel 12.0 Xml;HDR=YES\"", fileName);
        }
    }
}
