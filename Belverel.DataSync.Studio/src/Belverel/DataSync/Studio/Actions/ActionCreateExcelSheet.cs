/*
 * Exports the current data schema's rows to a new .xlsx workbook and then loads that workbook as
 * the destination data source. The nested helper writes the sheet through OLE DB. It builds a
 * CREATE TABLE statement for the visible columns, prepares one INSERT whose positional parameters
 * follow the same column order, and runs it once per row. The destination reader is created by
 * reflection from a separate assembly and given the file path through its ExcelFileName property.
 * Any failure is shown to the user in a message box and the action ends with Failure.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateExcelSheet : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {

                System.Windows.Forms.MessageBox.Show(state.MainForm, @"To create an Excel Datasource you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                return UIActionResult.Failure;
            }

            try
            {
                using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    dlg.FileName = String.Format("{0}.xlsx", "Export");
                    dlg.Filter = "Excel Documents (*.xlsx)|*.xlsx";

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ExcelHelper excelHelper = new ExcelHelper();

                        // The workbook is written in full before the reader is created and pointed
                        // at it.
                        excelHelper.CreateExcelFile(dlg.FileName, state.GetDataSchema(true).GetDataTable());

                        Type commandRunner = Type.GetType("Belverel.DataSync.Sample.ExcelDataSourceReader, Belverel.DataSync.Sample");

                        // Uses the type's parameterless constructor, public or not; a null type
                        // from a missing assembly makes this call throw, which the catch reports.
                        object command = commandRunner.InvokeMember(commandRunner.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, System.Globalization.CultureInfo.CurrentCulture);

                        // The path is assigned through the public ExcelFileName property setter,
                        // which is looked up by name at run time.
                        commandRunner.InvokeMember("ExcelFileName", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public, null, command, new object[] { dlg.FileName });

                        var datasource = command as IDataSourceReader;

                        state.LoadDataDestination(datasource);

                        return UIActionResult.Success;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// Writes a data table into a new workbook through an OLE DB Excel provider; both statement
        /// builders walk ViewColumns in the same order, so table columns and insert parameters line
        /// up.
        /// </summary>
        private class ExcelHelper
        {
            /// <summary>
            /// Refilled by GetCreateTable with one entry per view column: 0 for number and date
            /// columns, 1 for text columns.
            /// </summary>
            private int[] types;

            /// <summary>
            /// Create an Excel file based on the data synchronization datatable
            /// </summary>
            public void CreateExcelFile(string fileName, DataTableStore dt)
            {
                // System.Data.OleDb works only on Windows; elsewhere this throws
                // PlatformNotSupportedException, which the caller shows as a message.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    throw new PlatformNotSupportedException();
                // An existing file at the path is removed so the export starts from an empty
                // workbook rather than an old one that may already hold an Export sheet.
                if (File.Exists(fileName)) File.Delete(fileName);

                using (OleDbConnection con = new OleDbConnection(GetConnectionString(fileName)))
                {
                    con.Open();

                    // The table must exist before the insert command runs.
                    using (OleDbCommand command = new OleDbCommand(GetCreateTable(dt), con))
                    {
                        command.ExecuteNonQuery();
                    }

                    using (OleDbCommand command = new OleDbCommand(GetInsertTableCommand(dt), con))
                    {
                        // Setup the Parameters
                        for (int i = 0; i < dt.ViewColumns.Count; i++)
                        {
                            // OLE DB binds ? placeholders by position, not by name, so parameters
                            // are added in ViewColumns order to match the column list in
                            // GetInsertTableCommand.
                            string colName = dt.Columns[dt.ViewColumns[i].Index].DisplayName;

                            // Matches the lower-cased CLR type name, e.g. Int32 becomes int32; a
                            // name not listed, such as string or boolean, is sent as VarWChar
                            // text.
                            switch (dt.Columns[dt.ViewColumns[i].Index].DataType.Name.ToLower())
                            {
                                case "single":
                                    command.Parameters.Add(colName, OleDbType.Single);
                                    break;
                                case "byte":
                                    command.Parameters.Add(colName, OleDbType.UnsignedTinyInt);
                                    break;
                                case "decimal":
                                case "numeric":
                                case "money":
                                    command.Parameters.Add(colName, OleDbType.Decimal);
                                    break;
                                case "int16":
                                    command.Parameters.Add(colName, OleDbType.SmallInt);
                                    break;
                                case "double":
                                case "float":
                                    command.Parameters.Add(colName, OleDbType.Double);
                                    break;
                                case "int64":
                                    command.Parameters.Add(colName, OleDbType.BigInt);
                                    break;
                                case "int32":
                                case "int":
                                    command.Parameters.Add(colName, OleDbType.Integer);
                                    break;
                                case "datetime":
                                    // Date values are sent as Date, which carries both the date
                                    // and the time of day.
                                    command.Parameters.Add(colName, OleDbType.Date);
                                    break;
                                case "guid":
                                    command.Parameters.Add(colName, OleDbType.Guid);
                                    break;
                                default:
                                    command.Parameters.Add(colName, OleDbType.VarWChar);
                                    break;
                            }
                        }

                        // The same prepared command runs once per row; a table with no rows leaves
                        // a sheet holding only the column names.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            for (int x = 0; x < dt.ViewColumns.Count; x++)
                            {
                                // Each value is read through the view column's underlying index,
                                // and a null cell is sent as DBNull.Value, the OLE DB
                                // representation of a database null.
                                command.Parameters[x].Value = dt.Rows[i][dt.ViewColumns[x].Index] ?? DBNull.Value;
                            }
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }

            /// <summary>
            /// For an Int32 column Id and a String column Name this returns "CREATE TABLE [Export]
            /// (\n[Id] NUMBER NULL,\n[Name] TEXT NULL)\n".
            /// </summary>
            private string GetCreateTable(DataTableStore dt)
            {
                StringBuilder sb = new StringBuilder();

                types = new int[dt.ViewColumns.Count];

                sb.AppendFormat("CREATE TABLE [{0}] (\n", "Export");

                for (int i = 0; i < dt.ViewColumns.Count; i++)
                {
                    string colName = dt.Columns[dt.ViewColumns[i].Index].DisplayName;

                    // Numeric names map to NUMBER and datetime to DATETIME, and every other type
                    // becomes TEXT, matching the VarWChar parameter chosen for it.
                    switch (dt.Columns[dt.ViewColumns[i].Index].DataType.Name.ToLower())
                    {
                        case "single":
                        case "double":
                        case "byte":
                        case "decimal":
                        case "numeric":
                        case "money":
                        case "int64":
                        case "int16":
                        case "float":
                        case "int32":
                        case "int":
                            sb.AppendFormat("[{0}] NUMBER NULL", colName);
                            types[i] = 0;
                            break;
                        case "datetime":
                            sb.AppendFormat("[{0}] DATETIME NULL", colName);
                            types[i] = 0;
                            break;
                        default:
                            sb.AppendFormat("[{0}] TEXT NULL", colName);
                            types[i] = 1;
                            break;
                    }

                    // A separator follows every column except the last.
                    if (i < dt.ViewColumns.Count - 1)
                    {
                        sb.Append(",\n");
                    }
                }

                sb.Append(")\n");

                return sb.ToString();
            }

            /// <summary>
            /// Emits one placeholder per view column, e.g. INSERT INTO [Export] ([Id], [Name])
            /// VALUES (?, ?) for two columns.
            /// </summary>
            private string GetInsertTableCommand(DataTableStore dt)
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendFormat("INSERT INTO [{0}] (", "Export");

                for (int i = 0; i < dt.ViewColumns.Count; i++)
                {
                    sb.AppendFormat("[{0}]", dt.Columns[dt.ViewColumns[i].Index].DisplayName);
                    if (i < dt.ViewColumns.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }

                sb.Append(") VALUES (");

                for (int i = 0; i < dt.ViewColumns.Count; i++)
                {
                    sb.Append("?");
                    if (i < dt.ViewColumns.Count - 1)
                    {
                        sb.Append(", ");
                    }
                }

                sb.Append(")");

                return sb.ToString();
            }

            /// <summary>
            /// HDR=YES makes the first sheet row the header, which is where the column names from
            /// CREATE TABLE are written.
            /// </summary>
            private string GetConnectionString(string fileName)
            {
                // The ACE provider is used whenever the process is 64-bit, even if ACE is not
                // detected; otherwise a 32-bit process falls back to the Jet Excel provider.
                if (Environment.Is64BitProcess || Ace12Installed.IsInstalled)
                {
                    // Default Office 64Bit Provider
                    return string.Format(@"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={0};Extended Properties=""Excel 12.0 Xml;HDR=YES""", fileName);
                }
                
                // Fall back Office 32Bit Provider
                return string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=""Excel 8.0;HDR=YES""", fileName);
            }
        }
    }
}
