/*
 * Once the table wizard completes, builds an SQL Server reader for the table it describes, offers
 * to save the connection to the registry, and loads the reader as the destination. The action
 * stops early when no source data is loaded.
 */
using System;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Wizards.CreateSqlTable;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateSqlTable : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a SQL Table you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            using (var wizard = new CreateSqlTableWizard(state.GetDataSchema(true)))
            {
                if (wizard.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // The controller collected server, database, owner and table name on the
                    // wizard pages.
                    var command = (CreateSqlTableController)wizard.SharedData;

                    // The connection string targets the wizard's database. SourceTable brackets
                    // both parts, so owner dbo and table Orders give "[dbo].[Orders]".
                    var datasource = new Providers.SQLClient.SqlDataSourceReader()
                    {
                        ConnectionString = new DataSyncSqlConnectionString(state.GetSecurityService(), command.GetConnectionString(command.DatabaseName)),
                        SourceTable = $"[{command.TableOwner}].[{command.TableName}]"
                    };

                    // The security service is passed to the connection string and to the reader
                    // separately.
                    datasource.Initialize(state.GetSecurityService());

                    // The reader is new, so its key is normally empty and the save prompt appears;
                    // cancelling it still loads the destination.
                    if (datasource is IDataSourceRegistry regDataSource && string.IsNullOrEmpty(regDataSource.RegistryKey))
                    {
                        using (var frm = new FRegistrySave(datasource.GetType()))
                        {
                            if (frm.ShowDialog(state.MainForm) == DialogResult.OK)
                            {
                                regDataSource.RegistryKey = frm.Title;

                                var item = ConnectionRegistryItem.FromDataProvider(frm.Title, frm.Description, regDataSource);
                                Project.Current.ConnectionRegistry.Save(item);
                            }
                        }
                    }

                    state.LoadDataDestination(datasource);

                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }
    }
}
