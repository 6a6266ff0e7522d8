/*
 * Adds a data destination from a named connection and loads a writable map from the current
 * schema. It stops with a message when no source reader is configured, and stops quietly when the
 * connection dialog is cancelled. Otherwise it builds a reader by reflection, initializes it with
 * services, project properties, parameters and optionally registry settings, and then runs a named
 * method on it with the schema. The reader is loaded as the destination before the map is loaded.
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

internal sealed class ImportDataSourceAction : ActionBase
{
    public ImportDataSourceAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader there is nothing to map from, so the action ends before any
        // dialog is shown.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, StringLookup.o(-85463623), Resources2.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Cancel;
        }

        IDataSourceRegistryProvider registryProvider = SyncSettings.GetInstance().GetRegistryProvider();
        DataSchema schema = context.GetDataSchema(true).Copy();

        using (var dialog = new ConnectionNameDialog(registryProvider.Items.Values))
        {
            if (dialog.ShowDialog(context.MainForm) != DialogResult.OK)
            {
                return ActionResult2.Cancel;
            }

            Type readerType = Type.GetType(StringLookup.o(-85464483));
            // CreateInstance with NonPublic lets a non-public constructor be used. The `as` cast
            // gives null if the created object is not an IDataSourceReader.
            var reader = readerType.InvokeMember(
                readerType.Name,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                null,
                null,
                null,
                CultureInfo.CurrentCulture) as IDataSourceReader;

            var parameters = new List<ProviderParameter>
            {
                new ProviderParameter(StringLookup.o(-85459547), dialog.GetSelectedConnection()),
                new ProviderParameter(StringLookup.o(-85462687), dialog.GetLowerName())
            };

            // The Initialize overloads run in this order, with the dialog's connection and lower
            // name passed last as parameters.
            reader.Initialize(context.GetTokenStoreService());
            reader.Initialize(context.GetSecurityService());
            reader.Initialize(context.GetValueStoreService());
            reader.Initialize(context.ProjectProperties);
            reader.Initialize(parameters);

            var registryReader = reader as IDataSourceRegistry;
            // Registry settings are applied only when the reader implements IDataSourceRegistry
            // and has a non-empty key.
            if (registryReader != null && !string.IsNullOrEmpty(registryReader.RegistryKey))
            {
                registryReader.InitializeFromRegistry(registryProvider);
            }

            // Calls a public instance method by name, passing the lower name and the schema
            // obtained above.
            readerType.InvokeMember(
                StringLookup.o(-85463497),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                null,
                reader,
                new object[] { dialog.GetLowerName(), schema });

            context.LoadDataDestination(reader);

            // Each map item gets its B column name copied from its A name and is made editable
            // before the map is loaded.
            foreach (DataSchemaItem item in schema.Map)
            {
                item.ColumnNameB = item.ColumnNameA;
                item.ReadOnly = false;
            }

            context.LoadMap(schema);
            return ActionResult2.Success;
        }
    }
}
