/*
 * Creates an Access table shaped like the current schema and loads it as the destination. A wizard
 * collects the file location and table name, the database file is created if it does not exist,
 * and the table script runs against it. A new Access reader pointing at the table may be saved to
 * the connection registry, and is then passed to LoadDataDestination.
 */
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Access;
using Belverel.DataSync.Studio.Wizards.CreateAccessDatabase;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionCreateAccessTable : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // The wizard is built from the schema, so side A must be loaded first.
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, "To create a Access Table you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
            }

            using (var wiz = new CreateAccessDatabaseWizard(state.GetDataSchema(true)))
            {
                if (wiz.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    var data = (CreateAccessDatabaseController)wiz.SharedData;

                    var dbHelper = new AccessDatabaseHelper();

                    // create the mdb file.
                    if (!File.Exists(data.Location))
                    {
                        dbHelper.CreateDatabase(data.Location);
                    }

                    // The table is created in either a new or an existing file; GetTableScript
                    // builds it from the wizard's chosen data source and table name.
                    dbHelper.ExecuteNonQuery(dbHelper.GetConnectionString(data.Location), dbHelper.GetTableScript(data.Datasource, data.TableName));

                    // Square brackets quote the table name in Access SQL, so names with spaces
                    // still work.
                    var folder = new AccessDataSourceReader
                    {
                        FileName = data.Location,
                         SourceTable = $"[{data.TableName}]"
                    };

                    var registry = folder as IDataSourceRegistry;

                    // The save dialog is offered only when the reader has no registry key;
                    // cancelling it still loads the reader.
                    if (registry != null && string.IsNullOrEmpty(registry.RegistryKey))
                    {
                        using (var sv = new FRegistrySave(folder.GetType()))
                        {
                            if (sv.ShowDialog(state.MainForm) == DialogResult.OK)
                            {
                                registry.RegistryKey = sv.Title;

                                var item = ConnectionRegistryItem.FromDataProvider(sv.Title, sv.Description, registry);

                                Project.Current.ConnectionRegistry.Save(item);
                            }
                        }
                    }

                    state.LoadDataDestination(folder);

                    return UIActionResult.Success;
                }
            }

	        // Reached when the wizard is cancelled.
	        return UIActionResult.Failure;
        }
    }
}
