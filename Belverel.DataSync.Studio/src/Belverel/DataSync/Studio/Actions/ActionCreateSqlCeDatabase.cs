/*
 * Creates an SQL CE database file if it does not exist, adds a table shaped like the wizard's
 * chosen data source, and loads a reader for that table as the destination. The helper and reader
 * types live in a provider assembly resolved by name, so every call to them goes through
 * reflection. If the new reader has no registry key, the user is offered a dialog to save the
 * connection. No exceptions are caught, so failures reach the caller.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Reflection;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateSqlCeDatabase : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Without loaded source data, the wizard has no schema to work from.
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a Sql Ce Datbase you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }
            
            using (var wizard = new CreateSqlCeDatabaseWizard(state.GetDataSchema(true)))
            {
                if (wizard.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // SharedData is the controller whose location, data source and table name the
                    // wizard pages filled in.
                    var command = (CreateSqlCeDatabaseController)wizard.SharedData;
                    // The location is wrapped in single quotes, and the LCID of the current
                    // culture is appended. Under en-US, location x.sdf gives "Data
                    // Source='x.sdf';Persist Security Info=False;Lcid=1033".
                    var connectionString = string.Format("Data Source='{0}';Persist Security Info=False;Lcid={1}", command.Location, CultureInfo.CurrentCulture.LCID);

                    var helperType = Type.GetType(@"Belverel.DataSync.Providers.SqlCe.SqlCeDatabaseHelper, Belverel.DataSync.Providers.SqlCe");

                    var sqlCeDbHelper = helperType.InvokeMember(helperType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                               null, null, null, CultureInfo.CurrentCulture);

                    // An existing file is kept, and only the table script runs against it.
                    if (!File.Exists(command.Location))
                    {
                        helperType.InvokeMember("CreateDatabase", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, sqlCeDbHelper, new object[] { connectionString });
                    }

                    // The script is generated from the chosen data source's structure and the
                    // table name; it is null if the helper does not return a string.
                    var script = helperType.InvokeMember("GetTableScript", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, sqlCeDbHelper, new object[] { command.Datasource, command.TableName }) as string;

                    helperType.InvokeMember("ExecuteNonQuery", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, sqlCeDbHelper, new object[] { connectionString, script });

                    var readerType = Type.GetType(@"Belverel.DataSync.Providers.SqlCe.SqlCeDataSourceReader, Belverel.DataSync.Providers.SqlCe");

                    var sqlCeDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                                               null, null, null, CultureInfo.CurrentCulture);

                    // The reader is pointed at the database file and at the table just created.
                    readerType.InvokeMember("FileName", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sqlCeDataReader, new object[] { command.Location });
                    readerType.InvokeMember("SourceTable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sqlCeDataReader, new object[] { command.TableName });

                    // Only a reader that implements IDataSourceRegistry and has no key yet
                    // triggers the save prompt.
                    if (sqlCeDataReader is IDataSourceRegistry regDataSource && string.IsNullOrEmpty(regDataSource.RegistryKey))
                    {
                        using (var frm = new FRegistrySave(sqlCeDataReader.GetType()))
                        {
                            if (frm.ShowDialog(state.MainForm) == DialogResult.OK)
                            {
                                // The key is set to the title first, so the reader matches the
                                // registry item saved next.
                                regDataSource.RegistryKey = frm.Title;

                                var item = ConnectionRegistryItem.FromDataProvider(frm.Title, frm.Description, regDataSource);
                                Project.Current.ConnectionRegistry.Save(item);
                            }
                        }
                    }

                    // The reader becomes the destination whether or not the user saved it to the
                    // registry.
                    state.LoadDataDestination((IDataSourceReader)sqlCeDataReader);

                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }
    }
}
