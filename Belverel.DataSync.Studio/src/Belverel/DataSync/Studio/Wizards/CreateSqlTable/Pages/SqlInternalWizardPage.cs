/*
 * Base class for the SQL wizard pages, giving them typed access to the controller that their
 * hosting wizard sheet shares.
 */
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages
{
    internal partial class SqlInternalWizardPage
    {
        protected CreateSqlTableController SharedData
        {
            // Throws when no WizardSheet hosts the page, because Wizard is then null.
            get { return (CreateSqlTableController)Wizard.SharedData; }
        }

        protected WizardSheet Wizard
        {
            get { return ParentForm as WizardSheet; }
        }

        public SqlInternalWizardPage()
        {
        }
    }
}
