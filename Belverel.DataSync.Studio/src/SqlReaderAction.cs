/*
 * Loads a SQL table as the data destination. It stops when no source reader is configured, asks
 * for connection settings through a schema form, then builds and initializes a
 * SqlDataSourceReader. When that reader has no registry key, it offers to register one, then
 * passes the reader to the UI context. Cancelling either of the first two dialogs returns Cancel,
 * and every other path returns OK.
 */
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.SQLClient;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

internal sealed class SqlReaderAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext iuiContext)
    {
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(iuiContext.MainForm, Resources.CannotLoadDataDestinationNotConfigured, Resources2.ErrorTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            return ActionResult2.Cancel;
        }

        using (SchemaForm dlg = new SchemaForm(iuiContext.GetDataSchema(true)))
        {
            if (dlg.ShowDialog(iuiContext.MainForm) != DialogResult.OK)
                return ActionResult2.Cancel;

            // The cast throws InvalidCastException if the form returns any other settings type.
            var result = (SqlConnectionSettings)dlg.GetResult();

            // SourceTable puts each name in brackets: server "S" and instance "T" give "[S].[T]".
            SqlDataSourceReader sqlDataSource = new SqlDataSourceReader
            {
                ConnectionString = new DataSyncSqlConnectionString(iuiContext.GetSecurityService(),
                    result.BuildConnectionStringFor(result.GetDatabase())),
                SourceTable = $"[{result.GetServer()}].[{result.GetInstance()}]"
            };

            sqlDataSource.Initialize(iuiContext.GetSecurityService());

            var provider = sqlDataSource as IDataSourceRegistry;

            // Choosing a key saves the connection to the registry, but cancelling the picker still
            // loads the reader below without a key.
            if (provider != null && string.IsNullOrEmpty(provider.RegistryKey))
            {
                using (DataSourcePickerDialog dialog = new DataSourcePickerDialog(sqlDataSource.GetType()))
                {
                    if (dialog.ShowDialog(iuiContext.MainForm) == DialogResult.OK)
                    {
                        provider.RegistryKey = dialog.GetSelectedItem();

                        var saveItem = ConnectionRegistryItem.FromDataProvider(dialog.GetSelectedItem(), dialog.GetDescription(), provider);
                        SyncSettings.GetInstance().GetRegistryProvider().Save(saveItem);
                    }
                }
            }

            iuiContext.LoadDataDestination(sqlDataSource);
        }

        return ActionResult2.OK;
    }
}
