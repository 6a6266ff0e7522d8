/*
 * Creates a new column in an existing SharePoint list chosen through a dialog. ExecuteAppAction
 * shows FCreateSharePointColumn and passes it GetListsCallback, so the dialog can fetch list names
 * for the connection and site currently selected in it. Both methods build a reader whose type
 * comes from the chosen connection-registry entry, initialize it, and point it at the site typed
 * in the dialog when that differs from the reader's own URL. The reader type is only known at run
 * time, so SharePointUrl, RegistryKey, CreateColumn and GetLists are all reached through
 * InvokeMember. Any exception is shown in a message box, and the finally block restores the cursor
 * on every exit.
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
    internal class ActionCreateSharePointColumn : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            try
            {
                // The wait cursor stays on while the dialog is open and during column creation;
                // the finally block resets it even after a cancel or an error.
                state.MainForm.Cursor = Cursors.WaitCursor;
                var registry = Project.Current.ConnectionRegistry;

                using (var createSharePointDataSourceControl = new FCreateSharePointColumn(registry.Items.Values, GetListsCallback))
                {
                    // On cancel, nothing is created; the using block still disposes the form.
                    if (createSharePointDataSourceControl.ShowDialog(state.MainForm) != DialogResult.OK)
                        return UIActionResult.Failure;


                    // The selected connection is both the RegistryKey parameter and the key used
                    // to look up registry.Items just below.
                    var sharepointreaderParameters = new List<ProviderParameter>
                    {
                        new ProviderParameter("RegistryKey", createSharePointDataSourceControl.Connection),
                        new ProviderParameter("ListName", createSharePointDataSourceControl.ListName)
                    };

                    // DataType holds an assembly-qualified type name. If it cannot be resolved,
                    // Type.GetType returns null, the next call throws, and the catch block shows
                    // the error.
                    var readerType = Type.GetType(registry.Items[createSharePointDataSourceControl.Connection].DataType);

                    // CreateInstance runs a parameterless constructor, public or not. The member
                    // name is ignored for construction, and the result is null if the type does
                    // not implement IDataSourceReader.
                    var sharepointDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance |
                                                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                    sharepointDataReader.Initialize(state.GetSecurityService());
                    sharepointDataReader.Initialize(sharepointreaderParameters);

                    // Only readers that implement IDataSourceRegistry and end up with a non-empty
                    // RegistryKey after Initialize load their settings from the registry.
                    if (sharepointDataReader is IDataSourceRegistry regDataSource && !String.IsNullOrEmpty(regDataSource.RegistryKey))
                    {
                        regDataSource.InitializeFromRegistry(registry);
                    }

                    // This is the URL the reader holds after the registry load. It is compared
                    // with the site the user typed.
                    var url = readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, sharepointDataReader, null) as string;

                    // The comparison ignores case. When the typed site differs, the reader is
                    // detached from the saved entry (RegistryKey set to null) and retargeted at
                    // the typed site.
                    if (!createSharePointDataSourceControl.SharePointSite.Equals(url, StringComparison.OrdinalIgnoreCase))
                    {
                        readerType.InvokeMember("RegistryKey", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { null });
                        readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { createSharePointDataSourceControl.SharePointSite });
                    }

                    // CreateColumn receives the list name, a DataSchemaItem built from the dialog,
                    // and the Hidden flag. The DataSchemaItem takes the column name, a type
                    // resolved from DataTypeName, the AllowNull setting and a length of 255.
                    readerType.InvokeMember("CreateColumn", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, sharepointDataReader, new object[] { createSharePointDataSourceControl.ListName, new DataSchemaItem(createSharePointDataSourceControl.ColumnName, Type.GetType(createSharePointDataSourceControl.DataTypeName), false, false, createSharePointDataSourceControl.AllowNull, 255), createSharePointDataSourceControl.Hidden });

                    // This message is reached only when CreateColumn returned without throwing.
                    MessageBox.Show($"SharePoint Column '{createSharePointDataSourceControl.ColumnName}' created successfully!", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside members called through InvokeMember arrive wrapped in
                // TargetInvocationException, so ex.Message is the wrapper's text.
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// Repeats the reader setup from ExecuteAppAction using the dialog's current values, but
        /// takes the security service from Project.Current. It returns the result of GetLists, or
        /// null if that result is not an IList&lt;string&gt;. Exceptions are not caught here, so
        /// they reach the dialog that invoked the callback.
        /// </summary>
        private IList<string> GetListsCallback(FCreateSharePointColumn fCreateSharePointColumn)
        {
            var registry = Project.Current.ConnectionRegistry;

            var sharepointreaderParameters = new List<ProviderParameter>();

            sharepointreaderParameters.Add(new ProviderParameter("RegistryKey", fCreateSharePointColumn.Connection));
            sharepointreaderParameters.Add(new ProviderParameter("ListName", fCreateSharePointColumn.ListName));

            var readerType = Type.GetType(registry.Items[fCreateSharePointColumn.Connection].DataType);

            var sharepointDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance |
                                             BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

            sharepointDataReader.Initialize(Project.Current.SecurityService);
            sharepointDataReader.Initialize(sharepointreaderParameters);

            if (sharepointDataReader is IDataSourceRegistry regDataSource && !String.IsNullOrEmpty(regDataSource.RegistryKey))
            {
                regDataSource.InitializeFromRegistry(registry);
            }

            var url = readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, sharepointDataReader, null) as string;

            // The same retargeting as in ExecuteAppAction, so the lists come from the typed site
            // rather than the registry entry's site.
            if (!fCreateSharePointColumn.SharePointSite.Equals(url, StringComparison.OrdinalIgnoreCase))
            {
                readerType.InvokeMember("RegistryKey", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { null });
                readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { fCreateSharePointColumn.SharePointSite });
            }

            return readerType.InvokeMember("GetLists", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, sharepointDataReader, null) as IList<string>;
        }
    }
}
