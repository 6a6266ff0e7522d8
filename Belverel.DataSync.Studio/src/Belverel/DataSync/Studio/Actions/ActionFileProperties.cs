/*
 * Edits project settings on a detached copy. The current project's flags, custom properties and
 * assembly list are copied into a ProjectProperties object, shown in an FProperties dialog, and
 * written back only when the dialog returns OK. After writing back, the project is marked dirty,
 * and assemblies, status and certificate checking are refreshed.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileProperties : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            ProjectProperties projectProperties = new ProjectProperties()
            {
                IgnoreCase = Project.Current.IgnoreCase,
                IgnoreWhiteSpace = Project.Current.IgnoreWhiteSpace,
                IgnoreInvalidXmlChars = Project.Current.IgnoreInvalidXmlChars,
                SyncOption = Project.Current.SyncOption,
                SyncFailOnError = Project.Current.SyncFailOnError,
                OverrideSSLCheck = Project.Current.OverrideSSLCheck,
                EmptyStringAndNullAreEqual = Project.Current.EmptyStringAndNullAreEqual,
                DuplicateKeyMode = Project.Current.DuplicateKeyMode,
                Properties = new List<ProjectProperty>(),
                Assembiles = new List<string>()
            };

            // Each property is copied into a new ProjectProperty, and both lists are new. Edits
            // made in the dialog therefore do not reach the project when the dialog is cancelled.
            foreach (ProjectProperty property in Project.Current.Properties)
            {
                projectProperties.Properties.Add(new ProjectProperty()
                {
                    Name = property.Name,
                    Value = property.Value
                });
            }

            // Assembly names are strings, so copying them gives the dialog its own list, separate
            // from the project's list.
            foreach (string assembile in Project.Current.Assembiles)
            {
                projectProperties.Assembiles.Add(assembile);
            }

            using (FProperties fProperties = new FProperties())
            {
                fProperties.TheProperties = projectProperties;
                
                if (fProperties.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    Project.Current.IgnoreCase = fProperties.TheProperties.IgnoreCase;
                    Project.Current.IgnoreWhiteSpace = fProperties.TheProperties.IgnoreWhiteSpace;
                    Project.Current.IgnoreInvalidXmlChars = fProperties.TheProperties.IgnoreInvalidXmlChars;
                    Project.Current.SyncOption = fProperties.TheProperties.SyncOption;
                    Project.Current.SyncFailOnError = fProperties.TheProperties.SyncFailOnError;
                    Project.Current.OverrideSSLCheck = fProperties.TheProperties.OverrideSSLCheck;
                    Project.Current.EmptyStringAndNullAreEqual = fProperties.TheProperties.EmptyStringAndNullAreEqual;
                    Project.Current.DuplicateKeyMode = fProperties.TheProperties.DuplicateKeyMode;
                    // The project gets fresh lists, which are then filled from the dialog, so
                    // entries removed in the dialog are dropped rather than merged.
                    Project.Current.Properties = new List<ProjectProperty>();
                    Project.Current.Assembiles = new List<string>();

                    foreach (ProjectProperty property in fProperties.TheProperties.Properties)
                    {
                        Project.Current.Properties.Add(new ProjectProperty()
                        {
                            Name = property.Name,
                            Value = property.Value
                        });
                    }

                    foreach (string assembile in fProperties.TheProperties.Assembiles)
                    {
                        Project.Current.Assembiles.Add(assembile);
                    }

                    // The project is marked as changed. SetCertificateMode receives the
                    // OverrideSSLCheck value just written back, so that call has to stay after the
                    // assignment.
                    state.Dirty(true);
                    state.UpdateAssemblies();
                    state.SetApplicationStatus(null);
                    CertificateValidation.SetCertificateMode(Project.Current.OverrideSSLCheck);
                    return UIActionResult.Success;
                }
            }

            // Cancelling reports Failure and leaves Project.Current as it was.
            return UIActionResult.Failure;
        }
    }
}
