/*
 * Lets the user pick a registered data source, turns the dialog's values and the current schema's
 * columns into a provider parameter list, creates the ADO reader by reflection, initializes it and
 * hands it to the context as the data destination. Success is returned only when the dialog is
 * confirmed and the reader is loaded. A cancel, a missing source reader or any exception returns
 * Failed, and the cursor is reset on every path out of the try block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;

sealed class DataSourceSetupAction : ActionBase
{
    public DataSourceSetupAction() : base ()
    {
        
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // This check runs before the try block, so the cursor is never changed when nothing is
        // registered.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, "There are no data sources registered, please add at least one before connecting.", Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return ActionResult2.Failed;
        }

        try
        {
            context.MainForm.Cursor = Cursors.WaitCursor;

            IDataSourceRegistryProvider registryProvider = SyncSettings.GetInstance().GetRegistryProvider();
            // Each item in the schema's Map becomes one "Column" parameter further down.
            DataSchema schema = context.GetDataSchema(true).Copy();

            using (DataSourceSelectionForm dialog = new DataSourceSelectionForm(registryProvider.Items.Values))
            {
                if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    context.MainForm.Cursor = Cursors.WaitCursor;

                    var parameters = new List<ProviderParameter>();
                    parameters.Add(new ProviderParameter("ProviderConnectionString", dialog.GetConnectionName()));
                    parameters.Add(new ProviderParameter("DataSourceName", dialog.GetKey()));
                    parameters.Add(new ProviderParameter("SchemaName", dialog.GetName()));
                    parameters.Add(new ProviderParameter("CommandTimeout", dialog.GetSummary()));
                    parameters.Add(new ProviderParameter("TableName", dialog.GetMode()));
                    parameters.Add(new ProviderParameter("QueryMode", dialog.GetComment()));
                    parameters.Add(new ProviderParameter("LookupMode", dialog.GetSchema()));
                    parameters.Add(new ProviderParameter("ReadMode", dialog.GetNotes()));

                    foreach (DataSchemaItem item in schema.Map)
                    {
                        // Each column is encoded as its display name and CLR type name joined by a
                        // bar, e.g. a decimal column "Amount" becomes "Amount|System.Decimal".
                        parameters.Add(new ProviderParameter("Column", string.Concat(item.ColumnDisplayNameA, "|", item.DataType.FullName)));
                    }

                    Type readerType = Type.GetType("Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado");
                    // CreateInstance with NonPublic allows a non-public constructor. The as cast
                    // gives null if the created object is not an IDataSourceReader. Exceptions
                    // from loading or creating the type are caught below and shown in a message
                    // box.
                    IDataSourceReader dataSourceReader = readerType.InvokeMember(readerType.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                    dataSourceReader.Initialize(context.GetTokenStoreService());
                    dataSourceReader.Initialize(context.GetSecurityService());
                    dataSourceReader.Initialize(context.GetValueStoreService());
                    dataSourceReader.Initialize(context.ProjectProperties);
                    dataSourceReader.Initialize(parameters);

                    // Registry support is optional. Only a reader that implements
                    // IDataSourceRegistry and has a non-empty RegistryKey is filled from the
                    // registry provider, and this happens after all Initialize calls.
                    IDataSourceRegistry registry = dataSourceReader as IDataSourceRegistry;

                    if (registry != null && !string.IsNullOrEmpty(registry.RegistryKey))
                    {
                        registry.InitializeFromRegistry(registryProvider);
                    }

                    context.LoadDataDestination(dataSourceReader);
                    return ActionResult2.Success;
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // Runs on success, cancel and error alike, undoing both wait-cursor assignments.
            context.MainForm.Cursor = Cursors.Default;
        }

        // Reached when the dialog is cancelled or after an exception was reported.
        return ActionResult2.Failed;
    }
}
