using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Defines a lookup: a source column matched against a key column of another data source.
    /// </summary>
    internal class FLookup : DialogBase
    {
        private readonly TextBox textName;
        private readonly TextBox textSource;
        private readonly ComboBox comboTarget;
        private readonly TextBox textDataType;
        private string originalName;

        public FLookup() : base("Lookup", 460)
        {
            textName = AddRow("Lookup Name:", new TextBox());
            textSource = AddRow("Source Column:", new TextBox { ReadOnly = true });
            comboTarget = AddRow("Lookup Key Column:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            textDataType = AddRow("Data Type:", new TextBox());
        }

        public IDataSourceReader DatasourceObject { get; set; }

        public List<string> ExistingLookupNames { get; set; } = new List<string>();

        public string LookupName
        {
            get { return textName.Text.Trim(); }
            set { textName.Text = value; originalName = value; }
        }

        public string LookupSourceColumn
        {
            get { return textSource.Text; }
            set { textSource.Text = value; }
        }

        public string LookupDataType
        {
            get { return textDataType.Text; }
            set { textDataType.Text = value; }
        }

        public string LookupTargetColumn
        {
            get { return comboTarget.SelectedItem as string; }
            set { comboTarget.SelectedItem = value; }
        }

        public void LoadTargetColumns(List<string> columns)
        {
            comboTarget.Items.Clear();
            comboTarget.Items.AddRange(columns.Cast<object>().ToArray());
            if (comboTarget.Items.Count > 0)
                comboTarget.SelectedIndex = 0;
        }

        protected override string GetValidationError()
        {
            if (LookupName.Length == 0)
                return "Enter a lookup name.";
            if (LookupName != originalName && ExistingLookupNames != null && ExistingLookupNames.Contains(LookupName))
                return $"A lookup named '{LookupName}' already exists.";
            if (LookupTargetColumn == null)
                return "Choose the key column of the lookup.";
            return null;
        }
    }
}
