using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Creates a mapping rule from the loaded data sources: its name and description, the
    /// properties and columns that must match (conditions) and the properties it sets (actions).
    /// </summary>
    internal class FMappingRule : DialogBase
    {
        private readonly TextBox textName;
        private readonly TextBox textDescription;
        private readonly CheckedListBox listAPropertyConditions;
        private readonly CheckedListBox listBPropertyConditions;
        private readonly CheckedListBox listASchemaConditions;
        private readonly CheckedListBox listBSchemaConditions;
        private readonly CheckedListBox listAPropertyActions;
        private readonly CheckedListBox listBPropertyActions;

        public FMappingRule(List<string> datasourceAProperties, List<string> datasourceBProperties, List<string> datasourceASchema, List<string> datasourceBSchema,
            List<string> datasourceALastProperties, List<string> datasourceBLastProperties, List<string> datasourceSchemaA, List<string> datasourceSchemaB)
            : base("Create Mapping Rule", 640)
        {
            textName = AddRow("Rule Name:", new TextBox());
            textDescription = AddRow("Description:", new TextBox());

            var tabs = new TabControl { Location = new Point(12, 76), Size = new Size(616, 300) };
            listAPropertyConditions = AddPage(tabs, "A Property Conditions", datasourceAProperties, null);
            listBPropertyConditions = AddPage(tabs, "B Property Conditions", datasourceBProperties, null);
            // Columns in the current map are checked by default.
            listASchemaConditions = AddPage(tabs, "A Column Conditions", datasourceASchema, datasourceSchemaA);
            listBSchemaConditions = AddPage(tabs, "B Column Conditions", datasourceBSchema, datasourceSchemaB);
            listAPropertyActions = AddPage(tabs, "A Property Actions", datasourceALastProperties, null);
            listBPropertyActions = AddPage(tabs, "B Property Actions", datasourceBLastProperties, null);
            Controls.Add(tabs);

            ClientSize = new Size(640, 424);
            buttonCancel.Location = new Point(548, 388);
            buttonOK.Location = new Point(460, 388);
        }

        private static CheckedListBox AddPage(TabControl tabs, string title, List<string> items, List<string> checkedItems)
        {
            var page = new TabPage(title);
            var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };
            foreach (var item in items ?? new List<string>())
            {
                list.Items.Add(item, checkedItems != null && checkedItems.Contains(item));
            }
            page.Controls.Add(list);
            tabs.TabPages.Add(page);
            return list;
        }

        private static List<string> Checked(CheckedListBox list) => list.CheckedItems.Cast<string>().ToList();

        public string RuleName => textName.Text.Trim();
        public string RuleDescription => textDescription.Text;
        public List<string> SelectedDatasourceAPropertyConditions => Checked(listAPropertyConditions);
        public List<string> SelectedDatasourceBPropertyConditions => Checked(listBPropertyConditions);
        public List<string> SelectedDatasourceASchemaConditions => Checked(listASchemaConditions);
        public List<string> SelectedDatasourceBSchemaConditions => Checked(listBSchemaConditions);
        public List<string> SelectedDatasourceAPropertyActions => Checked(listAPropertyActions);
        public List<string> SelectedDatasourceBPropertyActions => Checked(listBPropertyActions);

        protected override string GetValidationError() => RuleName.Length == 0 ? "Enter a name for the rule." : null;
    }
}
