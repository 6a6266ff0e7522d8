using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase.Pages
{
    /// <summary>
    /// Welcome page of the SQL Compact database wizard.
    /// </summary>
    internal class SqlCeDatabaseStart : FirstWizardPage
    {
        public SqlCeDatabaseStart()
        {
            Name = "SqlCeDatabaseStart";
            lblExplanationOne.Text = "This wizard creates a new SQL Server Compact database with a table built from the schema of Data Source (A), and connects it as Data Target (B).";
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
