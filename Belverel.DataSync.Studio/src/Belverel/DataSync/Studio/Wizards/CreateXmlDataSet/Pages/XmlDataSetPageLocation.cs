/*
 * Lets the user choose where the XML DataSet file is written, either by typing a path or through a
 * save dialog. Finish is enabled only while the directory of that path exists. The path is checked
 * again when the page becomes active and on every text change. On Finish, the text is copied into
 * the shared controller's Location.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateXmlDataSet.Pages
{
    internal partial class XmlDataSetPageLocation
    {
        protected CreateXmlDataSetController SharedData
        {
            get { return (CreateXmlDataSetController)Wizard.SharedData; }
        }

        protected WizardSheet Wizard
        {
            get { return ParentForm as WizardSheet; }
        }

        public XmlDataSetPageLocation()
        {
            InitializeComponent();
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            if (!DesignMode)
            {
                UpdateView();
            }
        }

        private void UpdateView()
        {
            // For example, "C:\out\data.xml" enables Finish if C:\out exists. Empty text, or a
            // bare "data.xml" whose directory part is empty, leaves Finish disabled.
            if (!string.IsNullOrEmpty(textFileName.Text) && Directory.Exists(Path.GetDirectoryName(textFileName.Text)))
            {
                SetWizardButtons(WizardButtons.Back | WizardButtons.Finish);
                return;
            }

            SetWizardButtons(WizardButtons.Back | WizardButtons.DisabledFinish);
        }

        private void textFileName_TextChanged(object sender, EventArgs e)
        {
            UpdateView();
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.CheckPathExists = true;
                dialog.CheckFileExists = false;
                dialog.Filter = "Xml Files (*.xml)|*.xml";

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    // Setting the text raises TextChanged, which runs UpdateView again.
                    textFileName.Text = dialog.FileName;
                }
            }
        }

        public override void OnWizardFinish(CancelEventArgs e)
        {
            // Stores the raw text as typed; the path is not checked again at this point.
            SharedData.Location = textFileName.Text;
            base.OnWizardFinish(e);
        }
    }
}
