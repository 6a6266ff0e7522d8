/*
 * Creates a SharePoint list whose columns follow the schema of Data Source (A), then loads that
 * list as the destination with a one-to-one column map. The action requires loaded source data and
 * works on a copy of the schema, which it passes to the dialog, to CreateList and finally to
 * LoadMap. The reader type comes from the chosen connection, or from a fixed SharePoint reader
 * type name when no connection is chosen, and CreateList is called by reflection. Errors are shown
 * in a message box, and the cursor is reset in finally.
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
    internal class ActionCreateSharePointList : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Without loaded source data there is no schema to build the list from, so the action
            // stops here.
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, String.Format("To create a SharePoint list you must first load your data source into Data Source (A)."), Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            try
            {
                state.MainForm.Cursor = Cursors.WaitCursor;
                var registry = Project.Current.ConnectionRegistry;

                // The copy is the object the dialog sees, CreateList receives, and LoadMap finally
                // installs.
                var dataschema = state.GetDataSchema(true).Copy();

                using (var frm = new FCreateSharePointList(registry.Items.Values, dataschema))
                {
                    if (frm.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        // The cursor is set again once the dialog has closed, before the slow
                        // provider calls.
                        state.MainForm.Cursor = Cursors.WaitCursor;

                        var sharepointreaderParameters = new List<ProviderParameter>();

                        sharepointreaderParameters.Add(new ProviderParameter("RegistryKey", frm.Connection));
                        sharepointreaderParameters.Add(new ProviderParameter("ListName", frm.ListName));

                        // With no connection chosen, the registry lookup is skipped, the fixed
                        // provider type is used, and the RegistryKey parameter passed below is
                        // null.
                        var readerType = Type.GetType(frm.Connection != null ? registry.Items[frm.Connection].DataType : "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010");

                        var sharepointDataReader = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance |
                                                                         BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;
                        
                        // Token store, security, value store and project properties are all
                        // supplied before the parameters and the registry check.
                        sharepointDataReader.Initialize(state.GetTokenStoreService());
                        sharepointDataReader.Initialize(state.GetSecurityService());
                        sharepointDataReader.Initialize(state.GetValueStoreService());
                        sharepointDataReader.Initialize(state.ProjectProperties);

                        sharepointDataReader.Initialize(sharepointreaderParameters);

                        if (sharepointDataReader is IDataSourceRegistry regDataSource && !String.IsNullOrEmpty(regDataSource.RegistryKey))
                        {
                            regDataSource.InitializeFromRegistry(registry);
                        }

                        var url = readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, sharepointDataReader, null) as string;

                        // The comparison ignores case. If the typed site differs from the reader's
                        // URL, the reader drops its registry key and uses the typed site.
                        if (!frm.SharePointSite.Equals(url, StringComparison.OrdinalIgnoreCase))
                        {
                            readerType.InvokeMember("RegistryKey", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { null });
                            readerType.InvokeMember("SharePointUrl", BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, sharepointDataReader, new object[] { frm.SharePointSite });
                        }

                        // Arguments are the schema copy, list name, title column and list type, in
                        // that order.
                        readerType.InvokeMember("CreateList", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, sharepointDataReader, new object[] { dataschema, frm.ListName, frm.TitleColumn, frm.ListType });

                        state.LoadDataDestination(sharepointDataReader);

                        // The new list's columns come from this same schema, so each B column is
                        // named after its A column. For example, a source column "Price" maps to
                        // destination column "Price".
                        foreach (var column in dataschema.Map)
                        {
                            column.ColumnNameB = column.ColumnNameA;
                        }

                        // The map is loaded after the destination, so it refers to the list just
                        // created.
                        state.LoadMap(dataschema);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }

            return UIActionResult.Failure;
        }
    }
}
