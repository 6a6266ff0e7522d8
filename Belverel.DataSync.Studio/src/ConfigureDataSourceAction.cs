/*
 * Lets the user pick a connection and query, then builds the matching data source reader by
 * reflection. The reader loads the chosen table into a schema copy, and both the reader and the
 * map go back to the UI context. Execute stops early unless SyncSettings already has a source
 * reader. It then shows ConnectionPickerDialog and creates the reader from the type named in the
 * registry entry. The reader is initialized with the context's services and parameters, given the
 * dialog's connection value, and asked to run LoadDataTable. The finally block resets the wait
 * cursor on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Properties;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;

sealed class ConfigureDataSourceAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, $"{Registry.ShortName} cannot be loaded.\nCheck Log.", Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return ActionResult2.Failed;
        }

        try
        {
            context.MainForm.Cursor = Cursors.WaitCursor;

            var reg = SyncSettings.GetInstance().GetRegistryProvider();
            // The dialog and the load work on the result of Copy(), and that result reaches the
            // context through LoadMap only when the load succeeds.
            var schema = context.GetDataSchema(true).Copy();

            using (var frm = new ConnectionPickerDialog(reg.Items.Values, schema))
            {

                if (frm.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    context.MainForm.Cursor = Cursors.WaitCursor;

                    var parameterList = new List<ProviderParameter>();
                    parameterList.Add(new ProviderParameter(ProviderParameterKeys.ConnectionKey, frm.GetConnectionName()));
                    parameterList.Add(new ProviderParameter(ProviderParameterKeys.QueryString, frm.GetKey()));

                    // With no connection name chosen, the type name falls back to the SQL reader.
                    // Otherwise the registry entry's DataType supplies it. Type.GetType returns
                    // null for a name it cannot resolve, so the next call throws and the catch
                    // shows the message.
                    var type = Type.GetType(frm.GetConnectionName() != null ? reg.Items[frm.GetConnectionName()].DataType : "Belverel.DataSync.Providers.SqlDataSourceReader");

                    // CreateInstance runs the parameterless constructor, whether public or not.
                    // The 'as' cast gives null for a type that does not implement
                    // IDataSourceReader.
                    IDataSourceReader prov = type.InvokeMember(type.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, System.Globalization.CultureInfo.CurrentCulture) as IDataSourceReader;

                    prov.Initialize(context.GetTokenStoreService());
                    prov.Initialize(context.GetSecurityService());
                    prov.Initialize(context.GetValueStoreService());
                    prov.Initialize(context.ProjectProperties);
                    prov.Initialize(parameterList);

                    if(prov is IDataSourceRegistry infReg && !String.IsNullOrEmpty(infReg.RegistryKey))
                    {
                        infReg.InitializeFromRegistry(reg);
                    }

                    // The reader's current connection key is read by property name. If it differs
                    // from the dialog's value, ignoring case, one key property is cleared and the
                    // other is set to the dialog's value.
                    var connKey = type.InvokeMember(Schema.DataSourceKeys.ConnectionKey, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, prov, null) as string;

                    if (!frm.GetValue().Equals(connKey, StringComparison.OrdinalIgnoreCase))
                    {
                        type.InvokeMember(ProviderParameterKeys.ConnectionKey, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, prov, new object[] { null });
                        type.InvokeMember(Schema.DataSourceKeys.ConnectionKey, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, prov, new object[] { frm.GetValue() });
                    }

                    // LoadDataTable is invoked by name with the schema plus the key, column name
                    // and mode chosen in the dialog.
                    type.InvokeMember("LoadDataTable", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, prov, new object[] { schema, frm.GetKey(), frm.GetColumnName(), frm.GetMode() });

                    context.LoadDataDestination(prov);

                    // After loading, each map item's ColumnNameB is set to its ColumnNameA, so
                    // every column starts out mapped to the same name on both sides.
                    foreach (DataSchemaItem item in schema.Map)
                    {
                        item.ColumnNameB = item.ColumnNameA;
                    }

                    context.LoadMap(schema);
                    return ActionResult2.Success;
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }
        finally
        {
            context.MainForm.Cursor = Cursors.Default;
        }

        // Reached on a cancelled dialog or an error; a successful load returns Success above.
        return ActionResult2.Failed;
    }
}
