using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateAccessDatabase
{
    /// <summary>
    /// Wizard for a new Access table (in a new or existing .mdb/.accdb file) from schema A.
    /// </summary>
    internal class CreateAccessDatabaseWizard : WizardSheet
    {
        public CreateAccessDatabaseWizard(DataSchema schema)
        {
            Text = "Create Access Table";
            UIHelper.SetFont(this);
            SharedData = new CreateAccessDatabaseController { Datasource = schema };
            Pages.Add(new AccessDatabaseStart());
            Pages.Add(new AccessDatabaseLocation());
        }

        private class AccessDatabaseStart : FirstWizardPage
        {
            public AccessDatabaseStart()
            {
                Name = "AccessDatabaseStart";
                lblExplanationOne.Text = "This wizard creates a table in a Microsoft Access database from the schema of Data Source (A), and connects it as Data Target (B).";
            }

            public override void OnSetActive(CancelEventArgs e)
            {
                base.OnSetActive(e);
                if (!DesignMode)
                    SetWizardButtons(WizardButtons.Next);
            }
        }

        private class AccessDatabaseLocation : InternalWizardPage
        {
            private readonly TextBox textFileName;
            private readonly TextBox textTableName;

            private CreateAccessDatabaseController Data => (CreateAccessDatabaseController)((WizardSheet)ParentForm).SharedData;

            public AccessDatabaseLocation()
            {
                Name = "AccessDatabaseLocation";
                Title = "Database Location";
                SubTitle = "Choose the Access database file and the name of the new table.";
                textFileName = new TextBox { Location = new Point(20, 100), Width = 360 };
                var browse = new Button { Location = new Point(390, 98), Text = "Browse..." };
                textTableName = new TextBox { Location = new Point(20, 150), Width = 360 };
                Controls.Add(new Label { Location = new Point(20, 80), AutoSize = true, Text = "Database File:" });
                Controls.Add(new Label { Location = new Point(20, 130), AutoSize = true, Text = "Table Name:" });
                Controls.AddRange(new Control[] { textFileName, browse, textTableName });
                textFileName.TextChanged += (s, e) => UpdateView();
                textTableName.TextChanged += (s, e) => UpdateView();
                browse.Click += (s, e) =>
                {
                    using (var dialog = new SaveFileDialog { CheckPathExists = true, CheckFileExists = false, OverwritePrompt = false, Filter = "Access Database (*.mdb;*.accdb)|*.mdb;*.accdb" })
                    {
                        if (dialog.ShowDialog() == DialogResult.OK)
                            textFileName.Text = dialog.FileName;
                    }
                };
            }

            public override void OnSetActive(CancelEventArgs e)
            {
                base.OnSetActive(e);
                if (!DesignMode)
                {
                    textTableName.Text = Data.TableName;
                    UpdateView();
                }
            }

            private void UpdateView()
            {
                var ok = !string.IsNullOrEmpty(textFileName.Text) && !string.IsNullOrEmpty(textTableName.Text) && Directory.Exists(Path.GetDirectoryName(textFileName.Text));
                SetWizardButtons(WizardButtons.Back | (ok ? WizardButtons.Finish : WizardButtons.DisabledFinish));
            }

            public override void OnWizardFinish(CancelEventArgs e)
            {
                Data.Location = textFileName.Text;
                Data.TableName = textTableName.Text;
                base.OnWizardFinish(e);
            }
        }
    }
}
