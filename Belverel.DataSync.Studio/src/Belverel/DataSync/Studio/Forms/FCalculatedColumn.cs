using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Adds or edits a calculated column: its name, data type and C# expression.
    /// </summary>
    internal class FCalculatedColumn : DialogBase
    {
        private readonly TextBox textName;
        private readonly ComboBox comboType;
        private readonly TextBox textExpression;
        private string originalName;

        public FCalculatedColumn() : base("Calculated Column", 520)
        {
            textName = AddRow("Column Name:", new TextBox());
            comboType = AddRow("Data Type:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDown });
            comboType.Items.AddRange(new object[] { "System.String", "System.Int32", "System.Int64", "System.Decimal", "System.Double", "System.Boolean", "System.DateTime", "System.DateTimeOffset", "System.Guid", "System.Byte[]" });
            comboType.Text = "System.String";
            textExpression = AddRow("Expression:", new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true }, 120);
        }

        public List<string> ExistingCalculatedColumnNames { get; set; } = new List<string>();

        public string TransformCode { get; set; }

        public DataSchema Schema { get; set; }

        public string CalculatedColumnName
        {
            get { return textName.Text.Trim(); }
            set { textName.Text = value; originalName = value; }
        }

        public string CalculatedColumnDataType
        {
            get { return comboType.Text; }
            set { comboType.Text = value; }
        }

        public string CalculatedColumnExpression
        {
            get { return textExpression.Text; }
            set { textExpression.Text = value; }
        }

        protected override string GetValidationError()
        {
            if (CalculatedColumnName.Length == 0)
                return "Enter a column name.";
            if (CalculatedColumnName != originalName && ExistingCalculatedColumnNames != null && ExistingCalculatedColumnNames.Any(n => string.Equals(n, CalculatedColumnName, System.StringComparison.OrdinalIgnoreCase)))
                return $"A column named '{CalculatedColumnName}' already exists.";
            if (System.Type.GetType(CalculatedColumnDataType) == null)
                return $"'{CalculatedColumnDataType}' is not a known data type.";
            if (CalculatedColumnExpression.Trim().Length == 0)
                return "Enter an expression.";
            return null;
        }
    }
}
