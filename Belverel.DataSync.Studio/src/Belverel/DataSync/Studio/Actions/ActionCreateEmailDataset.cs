/*
 * Creates an email report destination shaped like the current source data. After checking that a
 * source is loaded, it lets the user pick a registered connection and the message fields, and
 * builds a parameter list from those fields plus one entry per mapped column. The email reader is
 * created by reflection from its own assembly and receives the application's services and then the
 * parameters. It is linked to the connection registry when it has a key, and then loaded as the
 * destination.
 */
using System;
using System.Collections.Generic;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateEmailDataset : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Without a loaded source the user is told to load Data Source (A) and nothing else
            // happens.
            if (Project.Current.SourceData == null)
            {

                System.Windows.Forms.MessageBox.Show(state.MainForm, @"To create a Email Dataset connection you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                return UIActionResult.Failure;
            }

            try
            {
                // Set Cursor state to Busy
                state.MainForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                IDataSourceRegistryProvider registries = Project.Current.ConnectionRegistry;

                var dataschema = state.GetDataSchema(true).Copy();

                // The dialog receives every connection held in the project's registry.
                using (FCreateEmailDataset frm = new FCreateEmailDataset(registries.Items.Values))
                {
                    if (frm.ShowDialog(state.MainForm) == System.Windows.Forms.DialogResult.OK)
                    {
                        // Set Cursor state to Busy
                        state.MainForm.Cursor = System.Windows.Forms.Cursors.WaitCursor;

                        List<ProviderParameter> parameters = new List<ProviderParameter>();

                        parameters.Add(new ProviderParameter("RegistryKey", frm.Connection));
                        parameters.Add(new ProviderParameter("ToAddress", frm.ToAddress));
                        parameters.Add(new ProviderParameter("Subject", frm.Subject));
                        parameters.Add(new ProviderParameter("HeaderText", frm.HeaderText));
                        parameters.Add(new ProviderParameter("Body", frm.Body));
                        parameters.Add(new ProviderParameter("FooterText", frm.FooterText));
                        parameters.Add(new ProviderParameter("Attachment", frm.Attachment));
                        parameters.Add(new ProviderParameter("AttachmentName", frm.AttachmentName));

                        // Each mapped column adds a Column parameter of the form display name;type
                        // full name, e.g. Amount;System.Decimal.
                        foreach (var item in dataschema.Map)
                        {
                            parameters.Add(new ProviderParameter("Column", item.ColumnDisplayNameA + ";" + item.DataType.FullName));
                        }

                        // The type is found by its assembly-qualified name. If that assembly can't
                        // be resolved, Type.GetType returns null and the next call throws, which
                        // the catch below reports.
                        Type commandRunner = Type.GetType("Belverel.DataSync.Providers.Email.EmailReport.EmailReportDataSourceReader, Belverel.DataSync.Providers.Email");

                        IDataSourceReader command = commandRunner.InvokeMember(commandRunner.Name, System.Reflection.BindingFlags.CreateInstance | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, null, null, System.Globalization.CultureInfo.CurrentCulture) as IDataSourceReader;

                        // Each service goes through its own Initialize overload before the
                        // parameter list is passed.
                        command.Initialize(state.GetTokenStoreService());
                        command.Initialize(state.GetSecurityService());
                        command.Initialize(state.GetValueStoreService());
                        command.Initialize(state.ProjectProperties);
                        command.Initialize(parameters);

                        var registry = command as IDataSourceRegistry;

                        // Registry settings are applied only when the reader supports a registry
                        // and reports a non-empty key.
                        if (registry != null && !String.IsNullOrEmpty(registry.RegistryKey))
                        {
                            registry.InitializeFromRegistry(registries);
                        }

                        state.LoadDataDestination(command);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or loading the reader is shown in a message box and
                // not passed on to the caller.
                System.Windows.Forms.MessageBox.Show(ex.Message, Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
            finally
            {
                // Restore the cursor state
                state.MainForm.Cursor = System.Windows.Forms.Cursors.Default;
            }

            return UIActionResult.Failure;
        }
    }
}
