/*
 * Creates a table in an SQLite database, either one from a saved connection or a file path typed
 * in the dialog, with columns shaped like the Data Source (A) schema. The table is then loaded as
 * the destination. The reader type lives in a provider assembly resolved by name, so its
 * connection string, table script, execution and source table are reached by reflection. Any
 * exception is shown in a message box, and the action reports failure.
 */
using System;
using System.Globalization;
using System.Reflection;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Wizards.CreateSQLiteDatabase;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateSqliteDatabase : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create an SQLite Database Table Datasource you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            try
            {
                var registry = Project.Current.ConnectionRegistry;

                // The dialog receives a copy; the table script below uses a fresh schema from the
                // state instead.
                var dataschema = state.GetDataSchema(true).Copy();

                using (FCreateSQLiteDatabase frm = new FCreateSQLiteDatabase(registry.Items.Values, dataschema))
                {
                    if (frm.ShowDialog(state.MainForm) == DialogResult.OK)
                    {

                        var readerType = Type.GetType(@"Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite");
                        // This is null if the resolved type is not an IDataSourceReader. If the
                        // type cannot be resolved at all, InvokeMember on null throws and the
                        // catch block reports it.
                        IDataSourceReader sqlDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                        // A null reader skips all work and falls through to the failure result.
                        if (sqlDataReader != null)
                        {
                            var sql = string.Empty;

                            // A chosen saved connection takes priority over the typed file name,
                            // and its settings come from the registry.
                            if (!string.IsNullOrEmpty(frm.Connection))
                            {
                                (sqlDataReader as IDataSourceRegistry).RegistryKey = frm.Connection;

                                (sqlDataReader as IDataSourceRegistry).InitializeFromRegistry(Project.Current.ConnectionRegistry);
                            }
                            else
                            {
                                // The file name is wrapped in double quotes. For example, x.db
                                // gives Data Source="x.db".
                                var connectionString = $"Data Source=\"{frm.DatabaseFileName}\"";
                                readerType.InvokeMember("ConnectionString", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sqlDataReader, new object[] { connectionString });
                            }

                            // The script is built for the table name entered in the dialog.
                            sql = readerType.InvokeMember("GetTableScript", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, sqlDataReader, new object[] { state.GetDataSchema(true), frm.TableName }) as string;

                            readerType.InvokeMember("ExecuteNonQuery", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, sqlDataReader, new object[] { sql });
                            // SourceTable is set after the table exists, so the destination reads
                            // the new table.
                            readerType.InvokeMember("SourceTable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sqlDataReader, new object[] { frm.TableName });

                            state.LoadDataDestination(sqlDataReader);

                            return UIActionResult.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return UIActionResult.Failure;
        }
    }
}
