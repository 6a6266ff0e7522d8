/*
 * Creates a web store list named in a dialog, using the schema of Data Source (A), then loads it
 * as the destination with a one-to-one writable map. The reader type is resolved by name from the
 * web store provider assembly, initialized with services, parameters and, if keyed, registry
 * settings, and then CreateList is called by reflection. No exceptions are caught here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Properties;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateWebStoreList : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a Web Store List you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            var registry = Project.Current.ConnectionRegistry;

            // The copy is passed to CreateList and then edited and installed as the map.
            var dataschema = state.GetDataSchema(true).Copy();

            using (var createWebStoreList = new FCreateWebStoreList(registry.Items.Values))
            {
                // Cancelling ends the action before any reader is created.
                if (createWebStoreList.ShowDialog(state.MainForm) != DialogResult.OK)
                    return UIActionResult.Failure;
                
                var readerType = Type.GetType("Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore");

                var webstoreDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                var webstoreReaderParameters = new List<ProviderParameter>
                {
                    new ProviderParameter("RegistryKey", createWebStoreList.Connection),
                    new ProviderParameter("ListName", createWebStoreList.ListName)
                };

                // Services and project properties are supplied before the parameters; the registry
                // load follows only when the parameters leave a non-empty key.
                webstoreDataReader.Initialize(state.GetTokenStoreService());
                webstoreDataReader.Initialize(state.GetSecurityService());
                webstoreDataReader.Initialize(state.GetValueStoreService());
                webstoreDataReader.Initialize(state.ProjectProperties);

                webstoreDataReader.Initialize(webstoreReaderParameters);

                if (webstoreDataReader is IDataSourceRegistry reg && !string.IsNullOrEmpty(reg.RegistryKey))
                {
                    reg.InitializeFromRegistry(registry);
                }

                // The argument order is the list name, then the schema.
                readerType.InvokeMember("CreateList", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, webstoreDataReader, new object[] { createWebStoreList.ListName, dataschema });

                state.LoadDataDestination(webstoreDataReader);

                // The list's columns come from this schema, so B names copy A names, and ReadOnly
                // is cleared so every mapped column can be written.
                foreach (var column in dataschema.Map)
                {
                    column.ColumnNameB = column.ColumnNameA;
                    column.ReadOnly = false;
                }

                state.LoadMap(dataschema);

                return UIActionResult.Success;
            }
        }
    }
}
