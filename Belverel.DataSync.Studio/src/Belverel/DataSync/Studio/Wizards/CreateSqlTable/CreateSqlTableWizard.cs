/*
 * Builds a three-page wizard sheet: a start page, a server page, then a database page. All three
 * pages share one controller, which holds an optional schema. Each constructor runs designer
 * setup, then font setup, then Setup.
 */
using Belverel.DataSync.Studio.Wizards.CreateSqlTable.Pages;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateSqlTable
{
    internal partial class CreateSqlTableWizard : WizardSheet
    {
        public CreateSqlTableWizard()
        {
            InitializeComponent();
            UIHelper.SetFont(this);
            Setup(null);
        }

        public CreateSqlTableWizard(DataSchema schema)
        {
            InitializeComponent();
            UIHelper.SetFont(this);
            Setup(schema);
        }

        private void Setup(DataSchema schema)
        {
            // A null schema, as passed by the parameterless constructor, is stored unchanged as
            // Datasource.
            SharedData = new CreateSqlTableController();
            ((CreateSqlTableController)SharedData).Datasource = schema;

            Pages.Add(new SqlPageStart());
            Pages.Add(new SqlPageServer());
            Pages.Add(new SqlPageDatabase());
        }
    }
}
