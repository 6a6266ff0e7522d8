/*
 * Lets the user pick a registered data-source connection in a picker dialog, then has the chosen
 * reader build a data schema from the picked item through reflection. Execute and GetConnections
 * build the reader in the same steps. They resolve the type named by the registry entry of the
 * selected connection and create it, allowing non-public constructors. They initialize it with the
 * security service, then with the connection parameters, and last from the registry when the
 * reader has a registry key. The picker is given GetConnections as a callback that returns a
 * string list from such a reader. Errors in Execute end in a message box, and the cursor is reset
 * on every path.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;
using Belverel.DataSync.Studio.Strings;

internal sealed class ConnectionDialogAction : ActionBase
{
    /// <summary>
    /// Always returns ActionResult2.None, whether the dialog is cancelled, the schema call succeeds
    /// or an exception is shown.
    /// </summary>
    public override ActionResult2 Execute(IUIContext context)
    {
        try
        {
            // Set before any work so the wait cursor covers registry access and reflection; the
            // finally block puts it back even when an exception is caught.
            context.MainForm.Cursor = Cursors.WaitCursor;
            var registry = SyncSettings.GetInstance().GetRegistryProvider();
            // The form lists every registry item and gets GetConnections as a callback; the using
            // block disposes it on every path out of the dialog.
            using (var connectForm = new ConnectionPickerForm(registry.Items.Values, GetConnections))
            {
                if (connectForm.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    var parameters = new List<ProviderParameter>();
                    parameters.Add(new ProviderParameter(ProviderStrings.ParamConnectionName, connectForm.GetSelectedConnection()));
                    parameters.Add(new ProviderParameter(ProviderStrings.ParamRegistryKey, connectForm.GetSelectedValue()));

                    // The registry is indexed by the selected connection name, and the entry's
                    // DataType string names the reader type to load.
                    var type = System.Type.GetType(registry.Items[connectForm.GetSelectedConnection()].DataType);

                    // Passing type.Name with CreateInstance runs the parameterless constructor,
                    // public or not; the result is used only as an IDataSourceReader.
                    var inst = type.InvokeMember(type.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, null) as IDataSourceReader;
                    inst.Initialize(SyncSettings.GetInstance().GetSecurityService());
                    // Security service first, then parameters: the registry step below reads
                    // RegistryKey, which these parameters can set from the form's selected value.
                    inst.Initialize(parameters);
                    if ((inst as IDataSourceRegistry) != null && !string.IsNullOrEmpty((inst as IDataSourceRegistry).RegistryKey))
                    {
                        (inst as IDataSourceRegistry).InitializeFromRegistry(registry);
                    }

                    // The default database is read by property name through reflection, so the
                    // reader type needs a public instance property of that name.
                    string instProp = type.InvokeMember(ProviderStrings.ProviderParamDefaultDatabase, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, inst, null) as string;
                    // When the form's value differs from the reader's default database, ignoring
                    // case, the connection name is cleared and the default database is set from
                    // the form's value.
                    if (!connectForm.GetParameterValue().Equals(instProp, StringComparison.OrdinalIgnoreCase))
                    {
                        type.InvokeMember(ProviderStrings.ParamConnectionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty, null, inst, new object[] { null });
                        type.InvokeMember(ProviderStrings.ProviderParamDefaultDatabase, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty, null, inst, new object[] { connectForm.GetParameterValue() });
                    }

                    // Calls the method named by MethodGetDataSchemaCount with the selected value,
                    // a DataSchemaItem built from the form's name, data type and second option,
                    // and the form's first option; the return value is not used.
                    type.InvokeMember(ProviderStrings.MethodGetDataSchemaCount, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, inst, new object[] { connectForm.GetSelectedValue(), new DataSchemaItem(connectForm.GetName(), System.Type.GetType(connectForm.GetDataType()), false, false, connectForm.IsSecondOptionChecked(), 255), connectForm.IsFirstOptionChecked() });

                    MessageBox.Show(string.Format(Messages.GenerateDataSchemaFromTablePrompt, connectForm.GetName()), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure in the steps above, including a missing registry entry or a type that
            // cannot be resolved, is shown to the user and not rethrown.
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            context.MainForm.Cursor = Cursors.Default;
        }

        return ActionResult2.None;
    }

    /// <summary>
    /// Builds a separate reader from the form's current selection in the same steps as Execute, so
    /// its list reflects what the form shows when it calls back.
    /// </summary>
    private IList<string> GetConnections(ConnectionPickerForm form)
    {
        var registry = SyncSettings.GetInstance().GetRegistryProvider();
        var parameters = new List<ProviderParameter>();
        parameters.Add(new ProviderParameter(ProviderStrings.ParamConnectionName, form.GetSelectedConnection()));
        parameters.Add(new ProviderParameter(ProviderStrings.ParamRegistryKey, form.GetSelectedValue()));

        System.Type type = System.Type.GetType(registry.Items[form.GetSelectedConnection()].DataType);

        var inst = type.InvokeMember(type.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.CreateInstance, null, null, null) as IDataSourceReader;
        inst.Initialize(SyncSettings.GetInstance().GetSecurityService());
        inst.Initialize(parameters);
        
        if ((inst as IDataSourceRegistry) != null && !string.IsNullOrEmpty((inst as IDataSourceRegistry).RegistryKey))
        {
            (inst as IDataSourceRegistry).InitializeFromRegistry(registry);
        }

        string instProp = type.InvokeMember(ProviderStrings.ProviderParamDefaultDatabase, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty, null, inst, null) as string;
        if (!form.GetParameterValue().Equals(instProp, StringComparison.OrdinalIgnoreCase))
        {
            type.InvokeMember(ProviderStrings.ParamConnectionName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty, null, inst, new object[] { null });
            type.InvokeMember(ProviderStrings.ProviderParamDefaultDatabase, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.SetProperty, null, inst, new object[] { form.GetParameterValue() });
        }

        // Returns whatever the reader method gives back, cast to IList<string>; a return value of
        // another type comes out as null.
        return type.InvokeMember(ProviderStrings.MethodGetDataSetVersusOleDbSchemaTable, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, inst, null) as IList<string>;
    }
}
