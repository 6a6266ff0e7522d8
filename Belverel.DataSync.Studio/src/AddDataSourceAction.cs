/*
 * Adds a data source through the studio UI. It first checks that the global settings hold a source
 * reader. It then shows a schema dialog and uses reflection to build two objects from type names
 * fetched by StringLookup: a registry helper and a reader. Both are configured from the dialog's
 * ProjectSettings. If the reader is an IDataSourceRegistry with no key, the user picks one and the
 * result is saved. Cancelling either check or the schema dialog returns Modal; success loads the
 * reader into the context and returns Continue.
 */
#pragma warning disable CS1591

using Belverel.DataSync.Interfaces;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal sealed class AddDataSourceAction : global::ActionBase
{
    public AddDataSourceAction ()
    {
    }
    public override global::ActionResult2 Execute ( global::Belverel.DataSync.Studio.Actions.IUIContext context )
    {
        // Without a source reader, nothing is opened. The user only gets a message, and the action
        // stays Modal.
        if ((object)global::SyncSettings.GetInstance().GetSourceReader() == null)
        {
            global::System.Windows.Forms.MessageBox.Show((global::System.Windows.Forms.IWin32Window)context.MainForm, global::StringLookup.o(-85463546) ,  global::Resources2.ErrorTitle(), global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Asterisk);
            return global::ActionResult2.Modal;
        }
        global::ProjectSettings settings;
        global::System.Type registryType;
        object reader;
        global::DataSourcePickerDialog pickerDialog;
        global::System.Type readerType;
        global::Belverel.DataSync.Interfaces.IDataSourceRegistry registry;
        // The dialog is created before the try so that the finally disposes it on every exit path,
        // including the early return inside.
        global::SchemaTabbedForm dialog = new global::SchemaTabbedForm(context.GetDataSchema( true ));
        try
        {
            if (dialog.ShowDialog((global::System.Windows.Forms.IWin32Window)context.MainForm) == global::System.Windows.Forms.DialogResult.OK)
            {
                settings = (global::ProjectSettings)dialog.akn();
                object registryFactory;
                // The name includes the current culture's LCID (for example 1033 under en-US), so
                // the same settings give a different connectionName under another UI culture.
                string connectionName = string.Format(global::StringLookup.o(-85463382), (object)settings.GetDisplayName() ,  (object)global::System.Globalization.CultureInfo.CurrentCulture.LCID);
                // Both types must resolve here, because the results are used below without a null
                // check.
                registryType = global::System.Type.GetType(global::StringLookup.o(-85463191));
                readerType = global::System.Type.GetType(global::StringLookup.o(-85463246));
                // NonPublic is included so a non-public parameterless constructor also works. This
                // single instance is the target of all three method calls that follow.
                registryFactory = registryType.InvokeMember(registryType.Name,  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, (Binder)null, (object)null, (object[])null, global::System.Globalization.CultureInfo.CurrentCulture);
                // This call runs only when the display name is not the path of an existing file.
                if ( ! File.Exists( settings.GetDisplayName() ))
                {
                    registryType.InvokeMember( global::StringLookup.o(-85463087), global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.InvokeMethod, (global::System.Reflection.Binder)null, registryFactory, (object[])new object[1]
                    {
                        (object) connectionName
                    } );
                }
                // The result is taken with "as", so a non-string return reaches the next call as a
                // null text.
                string text = registryType.InvokeMember( global::StringLookup.o(-85463108), global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.InvokeMethod, (global::System.Reflection.Binder)null, registryFactory, (object[])new object[2]
                {
                    (object) settings.GetSchema(),
                    (object) settings.GetTitle()
                } ) as string;
                // This must come after the previous call because it needs the text that call
                // returned, paired with the same connectionName.
                registryType.InvokeMember( global::StringLookup.o(-85463157), global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.InvokeMethod, (global::System.Reflection.Binder)null, registryFactory, (object[])new object[2]
                {
                    (object) connectionName,
                    (object) text
                } );
                // The reader is built the same way and gets two properties, the display name and
                // then the title, before anything reads it.
                reader = readerType.InvokeMember(readerType.Name,  BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, (Binder)null, (object)null, (object[])null, global::System.Globalization.CultureInfo.CurrentCulture);
                readerType.InvokeMember( global::StringLookup.o(-85462896), global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.SetProperty, (global::System.Reflection.Binder)null, reader, (object[])new object[1]
                {
                    (object) settings.GetDisplayName()
                } );
                readerType.InvokeMember( global::StringLookup.o(-85463151), global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.SetProperty, (global::System.Reflection.Binder)null, reader, (object[])new object[1]
                {
                    (object) settings.GetTitle()
                } );
                registry = reader as IDataSourceRegistry;
                // The picker appears only for registry readers whose key is still empty. If the
                // picker is cancelled, the key stays empty, but the reader is still loaded below.
                if (registry != null && string.IsNullOrEmpty( registry.RegistryKey))
                {
                    pickerDialog = new global::DataSourcePickerDialog(reader.GetType());
                    try
                    {
                        if (pickerDialog.ShowDialog((global::System.Windows.Forms.IWin32Window)context.MainForm) == global::System.Windows.Forms.DialogResult.OK)
                        {
                            // The key is assigned before FromDataProvider receives the registry,
                            // so the saved item is built from the updated reader.
                            registry.RegistryKey = pickerDialog.GetSelectedItem();
                            global::Belverel.DataSync.ConnectionRegistryItem item = global::Belverel.DataSync.ConnectionRegistryItem.FromDataProvider(pickerDialog.GetSelectedItem(), pickerDialog.GetDescription(), registry);
                            global::SyncSettings.GetInstance().GetRegistryProvider().Save(item);
                        }
                    }
                    finally
                    {
                        ((global::System.IDisposable)pickerDialog).Dispose();
                    }
                }
                // The reader must also implement IDataSourceReader, or this cast throws.
                context.LoadDataDestination((IDataSourceReader)reader);
                return global::ActionResult2.Continue;
            }
        }
        finally
        {
            ((global::System.IDisposable)dialog).Dispose();
        }
        // Reached only when the schema dialog closes with a result other than OK.
        return global::ActionResult2.Modal;
    }
}

#pragma warning restore CS1591
