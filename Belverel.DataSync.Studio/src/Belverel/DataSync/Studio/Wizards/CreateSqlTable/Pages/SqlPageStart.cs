/*
 * First page of the SQL table wizard, showing only the explanation text. Outside the designer,
 * activating it offers only the Next button.
 */
using System.ComponentModel;

using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlPageStart : FirstWizardPage
    {
        public SqlPageStart()
        {
            InitializeComponent();
        }

        public override void OnSetActive(CancelEventArgs e)
        {
            base.OnSetActive(e);

            if (!DesignMode)
            {
                SetWizardButtons(WizardButtons.Next);
            }
        }
    }
}
