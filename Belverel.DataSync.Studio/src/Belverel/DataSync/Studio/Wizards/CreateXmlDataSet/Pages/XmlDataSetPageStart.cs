/*
 * Opening page of the XML DataSet wizard; once shown, it offers only the Next button.
 */
using System.ComponentModel;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateXmlDataSet.Pages
{
    internal partial class XmlDataSetPageStart
    {
        public XmlDataSetPageStart()
        {
            InitializeComponent();
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            // Skipped at design time, so the buttons are set only in a running wizard.
            if (!DesignMode)
            {
                SetWizardButtons(WizardButtons.Next);
            }
        }
    }
}
