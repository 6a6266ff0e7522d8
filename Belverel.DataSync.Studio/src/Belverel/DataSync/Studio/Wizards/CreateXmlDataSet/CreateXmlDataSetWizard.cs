/*
 * Builds a two-page wizard sheet: a start page, then a location page. Both pages share one
 * controller, which holds an optional schema. Setup runs after the designer and font setup.
 */
using Belverel.DataSync.Studio.Wizards.CreateXmlDataSet.Pages;
using Belverel.DataSync.Wizard;

namespace Belverel.DataSync.Studio.Wizards.CreateXmlDataSet
{
    internal partial class CreateXmlDataSetWizard : WizardSheet
    {
        public CreateXmlDataSetWizard()
        {
            InitializeComponent();
            UIHelper.SetFont(this);
            Setup(null);
        }

        public CreateXmlDataSetWizard(DataSchema schema)
        {
            InitializeComponent();
            UIHelper.SetFont(this);
            Setup(schema);
        }

        private void Setup(DataSchema schema)
        {
            // The parameterless constructor passes null here, so Datasource starts out null.
            SharedData = new CreateXmlDataSetController();
            ((CreateXmlDataSetController)SharedData).Datasource = schema;

            Pages.Add(new XmlDataSetPageStart());
            Pages.Add(new XmlDataSetPageLocation());
        }
    }
}
