using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase.Pages
{
    /// <summary>
    /// Asks for the database file (.sdf) and the table name.
    /// </summary>
    internal class SqlCeDatabaseLocation : InternalWizardPage
    {
        private readonly TextBox textFileName;
        private readonly TextBox textTableName;

        protected CreateSqlCeDatabaseController SharedData
        {
            get { return (CreateSqlCeDatabaseController)Wizard.SharedData; }
        }

        protected WizardSheet Wizard
        {
            get { return ParentForm as WizardSheet; }
        }

        public SqlCeDatabaseLocation()
        {
            Name = "SqlCeDatabaseLocation";
            Title = "Database Location";
            SubTitle = "Choose the file of the new database and the name of its table.";

            textFileName = new TextBox { Location = new Point(20, 100), Width = 360 };
            var buttonBrowse = new Button { Location = new Point(390, 98), Text = "Browse..." };
            textTableName = new TextBox { Location = new Point(20, 150), Width = 360, Text = "Table1" };
            Controls.Add(new Label { Location = new Point(20, 80), AutoSize = true, Text = "Database File:" });
            Controls.Add(new Label { Location = new Point(20, 130), AutoSize = true, Text = "Table Name:" });
            Controls.Add(textFileName);
            Controls.Add(buttonBrowse);
            Controls.Add(textTableName);

            textFileName.TextChanged += (s, e) => UpdateView();
            textTableName.TextChanged += (s, e) => UpdateView();
            buttonBrowse.Click += buttonBrowse_Click;
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            if (!DesignMode)
            {
                textTableName.Text = SharedData.TableName;
                UpdateView();
            }
        }

        private void UpdateView()
        {
            if (!string.IsNullOrEmpty(textFileName.Text) && !string.IsNullOrEmpty(textTableName.Text) && Directory.Exists(Path.GetDirectoryName(textFileName.Text)))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
                return;
            }

            SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.CheckPathExists = true;
                dialog.CheckFileExists = false;
                dialog.Filter = "SQL Compact Database (*.sdf)|*.sdf";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    textFileName.Text = dialog.FileName;
                }
            }
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            SharedData.Location = textFileName.Text;
            SharedData.TableName = textTableName.Text;
            base.OnWizardFinish(e);
        }
    }
}
