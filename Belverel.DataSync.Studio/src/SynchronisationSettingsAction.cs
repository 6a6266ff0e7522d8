/*
 * Lets the user edit synchronisation settings in a property grid. Values are copied from the
 * SyncSettings singleton into a CompareOptions object, shown in PropertyGridDialog, and written
 * back on OK. Each setting maps to a CompareOptions property with a different name, and the same
 * pairs are used in both directions. Changes apply only when the edited SyncOption text parses,
 * ignoring case, to OperationsOnly or OperationsWithPreview. Any other text shows an error, leaves
 * the settings unchanged and still returns Success. Closing the dialog without OK returns
 * Cancelled.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;

internal sealed class SynchronisationSettingsAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        var options = new CompareOptions();

        options.IgnoreCase = SyncSettings.GetInstance().GetAutoStart();
        options.IgnoreWhiteSpace = SyncSettings.GetInstance().GetValidateOnSave();
        options.IgnoreInvalidXmlChars = SyncSettings.GetInstance().GetIsEnabled();
        // The mode is shown as text so the grid edits a string, which is parsed and checked again
        // after OK.
        options.SyncOption = SyncSettings.GetInstance().GetSynchronisationOption().ToString();
        options.SyncFailOnError = SyncSettings.GetInstance().GetShowPreview();
        options.OverrideSSLCheck = SyncSettings.GetInstance().GetIncludeDeleted();
        options.EmptyStringAndNullAreEqual = SyncSettings.GetInstance().GetDryRun();
        options.DuplicateKeyMode = SyncSettings.GetInstance().GetDuplicateKeyMode();

        // New lists filled with new ProjectProperty objects mean that edits in the grid do not
        // touch the live settings until OK and a valid mode.
        options.Properties = new List<ProjectProperty>();
        options.Assembiles = new List<string>();

        foreach (var prop in SyncSettings.GetInstance().GetProjectProperties())
        {
            options.Properties.Add(new ProjectProperty { Name = prop.Name, Value = prop.Value });
        }

        foreach (string assm in SyncSettings.GetInstance().GetIgnoredColumns())
        {
            options.Assembiles.Add(assm);
        }

        using (var statisticsForm = new PropertyGridDialog())
        {
            statisticsForm.SetSelectedObject(options);

            if (statisticsForm.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                SynchronisationOption mode;

                // TryParse also accepts numeric text, so "2" parses to whichever member has value
                // 2. The check that follows still limits the result to the two allowed members.
                if (Enum.TryParse<SynchronisationOption>(statisticsForm.GetSelectedObject().SyncOption, true, out mode) &&
                    (mode == SynchronisationOption.OperationsOnly || mode == SynchronisationOption.OperationsWithPreview))
                {
                    SyncSettings.GetInstance().SetSynchronisationOption(mode);

                    SyncSettings.GetInstance().SetAutoStart(statisticsForm.GetSelectedObject().IgnoreCase);
                    SyncSettings.GetInstance().SetValidateOnSave(statisticsForm.GetSelectedObject().IgnoreWhiteSpace);
                    SyncSettings.GetInstance().SetIsEnabled(statisticsForm.GetSelectedObject().IgnoreInvalidXmlChars);
                    SyncSettings.GetInstance().SetShowPreview(statisticsForm.GetSelectedObject().SyncFailOnError);
                    SyncSettings.GetInstance().SetIncludeDeleted(statisticsForm.GetSelectedObject().OverrideSSLCheck);
                    SyncSettings.GetInstance().SetDryRun(statisticsForm.GetSelectedObject().EmptyStringAndNullAreEqual);
                    SyncSettings.GetInstance().SetDuplicateKeyMode(statisticsForm.GetSelectedObject().DuplicateKeyMode);

                    // Project properties and ignored columns are replaced wholesale, and
                    // calculated columns are reset.
                    SyncSettings.GetInstance().SetProjectProperties(new List<ProjectProperty>());
                    SyncSettings.GetInstance().SetCalculatedColumns(new List<string>());
                    // Ignored columns are cleared in place instead of being replaced, so any code
                    // holding this list sees the new contents.
                    SyncSettings.GetInstance().GetIgnoredColumns().Clear();

                    // New objects are added to the empty list that was set just above.
                    foreach (var prop in statisticsForm.GetSelectedObject().Properties)
                    {
                        SyncSettings.GetInstance().GetProjectProperties().Add(new ProjectProperty { Name = prop.Name, Value = prop.Value });
                    }
                    foreach (var assembly in statisticsForm.GetSelectedObject().Assembiles)
                    {
                        SyncSettings.GetInstance().GetIgnoredColumns().Add(assembly);
                    }

                    context.Dirty(true);
                    context.UpdateAssemblies();
                    context.SetApplicationStatus(null);
                    // Certificate mode follows IncludeDeleted, which was just taken from the
                    // grid's OverrideSSLCheck value.
                    CertificateValidation.SetCertificateMode(SyncSettings.GetInstance().GetIncludeDeleted());
                }
                else
                {
                    // On this path no setting changes at all, and everything edited in the grid,
                    // including properties and columns, is discarded.
                    MessageBox.Show(context.MainForm, "'" + statisticsForm.GetSelectedObject().SyncOption + "' is not a valid mode", "Invalid Mode", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return ActionResult2.Success;
            }
        }

        return ActionResult2.Cancelled;
    }
}
