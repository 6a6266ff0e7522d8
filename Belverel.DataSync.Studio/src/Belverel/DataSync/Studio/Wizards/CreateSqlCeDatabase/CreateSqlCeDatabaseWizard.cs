/*
 * Wizard sheet whose pages share one CreateSqlCeDatabaseController as SharedData. Its Datasource
 * holds the schema passed to the constructor, or null for the parameterless one. The pages run in
 * order: the start page, then the location page.
 */
using System.Windows.Forms;
using Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase.Pages;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlCeDatabase
{
    internal partial class CreateSqlCeDatabaseWizard : WizardSheet
    {
        public CreateSqlCeDatabaseWizard()
        {
            InitializeComponent();

            UIHelper.SetFont(this);

            Setup(null);
        }

        public CreateSqlCeDatabaseWizard(DataSchema schema)
        {
            InitializeComponent();

            UIHelper.SetFont(this);

            Setup(schema);
        }

        private void Setup(DataSchema schema)
        {
            SharedData = new CreateSqlCeDatabaseController() {Datasource  = schema};

            Pages.Add(new SqlCeDatabaseStart());
            Pages.Add(new SqlCeDatabaseLocation());
        }
    }
}
