using System;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Addin.Installer.Pages
{
    /// <summary>
    /// First install page: picks the add-in package (zip); Next unpacks it and checks its
    /// Install.xml.
    /// </summary>
    public class InstallPageStart : InstallInternalWizardPage
    {
        private readonly Label labelTitle = new Label { Text = "Select the Add-in package (.zip) to install.", AutoSize = true, Location = new System.Drawing.Point(20, 80) };
        private readonly TextBox textFileName = new TextBox { Name = "textFileName", Location = new System.Drawing.Point(20, 110), Size = new System.Drawing.Size(380, 23) };
        private readonly Button buttonBrowse = new Button { Text = "...", Location = new System.Drawing.Point(410, 109), Size = new System.Drawing.Size(40, 25) };

        public InstallPageStart()
        {
            Name = "InstallPageStart";
            buttonBrowse.Click += ButtonBrowseClick;
            Controls.AddRange(new Control[] { labelTitle, textFileName, buttonBrowse });
        }

        private void ButtonBrowseClick(object sender, EventArgs e)
        {
            using (var ofd = new OpenFileDialog { Filter = "Add-in Package (*.zip)|*.zip" })
            {
                if (ofd.ShowDialog(this) == DialogResult.OK)
                    textFileName.Text = ofd.FileName;
            }
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            SetWizardButtons(WizardButtons.Next);
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            SharedData.FileName = textFileName.Text;

            if (!System.IO.File.Exists(SharedData.FileName) || !SharedData.UnzipAndValidate())
            {
                MessageBox.Show(this, "The file is not an Add-in package.", "Belverel.DataSync.Addin.Installer", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
            }
        }
    }

    /// <summary>
    /// Second install page: copies the add-in files and updates the add-in list.
    /// </summary>
    public class InstallFilePage : InstallInternalWizardPage
    {
        private readonly Label labelStatus = new Label { Name = "labelStatus", AutoSize = true, Location = new System.Drawing.Point(20, 80) };

        public InstallFilePage()
        {
            Name = "InstallFilePage";
            Controls.Add(labelStatus);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            SharedData.Install();
            labelStatus.Text = "The Add-in has been installed.";
            SetWizardButtons(WizardButtons.Finish);
        }
    }

    /// <summary>
    /// First uninstall page: lists the installed add-ins; the one given on the command line is
    /// selected.
    /// </summary>
    public class UnInstallPageStart : InstallInternalWizardPage
    {
        private readonly Label labelTitle = new Label { Text = "Select the Add-in to remove.", AutoSize = true, Location = new System.Drawing.Point(20, 80) };
        private readonly ListBox listAddins = new ListBox { Name = "listAddins", Location = new System.Drawing.Point(20, 110), Size = new System.Drawing.Size(430, 180), DisplayMember = "Name" };

        public UnInstallPageStart()
        {
            Name = "UnInstallPageStart";
            Controls.AddRange(new Control[] { labelTitle, listAddins });
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            listAddins.Items.Clear();
            foreach (var addin in SharedData.GetCurrentAddins())
            {
                listAddins.Items.Add(addin);
                if (addin.ID == SharedData.ID)
                    listAddins.SelectedItem = addin;
            }
            SetWizardButtons(WizardButtons.Next);
        }

        public override void OnWizardNext(WizardPageEventArgs e)
        {
            if (listAddins.SelectedItem == null)
            {
                e.Cancel = true;
                return;
            }
            SharedData.ID = ((Belverel.DataSync.Addins.Addin)listAddins.SelectedItem).ID;
        }
    }

    /// <summary>
    /// Second uninstall page: removes the chosen add-in's files and its entry in the add-in list.
    /// </summary>
    public class UnInstallAddInPage : InstallInternalWizardPage
    {
        private readonly Label labelStatus = new Label { Name = "labelStatus", AutoSize = true, Location = new System.Drawing.Point(20, 80) };

        public UnInstallAddInPage()
        {
            Name = "UnInstallAddInPage";
            Controls.Add(labelStatus);
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            var addin = SharedData.GetCurrentAddins().Find(a => a.ID == SharedData.ID);
            if (addin != null)
                SharedData.UnInstall(addin);
            labelStatus.Text = "The Add-in has been removed.";
            SetWizardButtons(WizardButtons.Finish);
        }
    }
}
