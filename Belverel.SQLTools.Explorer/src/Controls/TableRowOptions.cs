using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// The panel under the table designer's grid for the selected column's precision, scale and
    /// GUID-column flag. IsPrecisionScale and IsGuidCol enable the inputs that apply to the
    /// column's data type.
    /// </summary>
    public class TableRowOptions : UserControl
    {
        private readonly Label labelColumn = new Label();
        private readonly NumericUpDown numericPrecision = new NumericUpDown();
        private readonly NumericUpDown numericScale = new NumericUpDown();
        private readonly CheckBox checkGuidCol = new CheckBox();
        private string _columnName;

        public TableRowOptions()
        {
            labelColumn.Location = new Point(8, 8);
            labelColumn.AutoSize = true;

            Label labelPrecision = new Label { Text = "Precision", Location = new Point(8, 36), AutoSize = true };
            numericPrecision.Location = new Point(100, 34);
            numericPrecision.Maximum = 38;

            Label labelScale = new Label { Text = "Scale", Location = new Point(8, 64), AutoSize = true };
            numericScale.Location = new Point(100, 62);
            numericScale.Maximum = 38;

            checkGuidCol.Text = "Is RowGuid Column";
            checkGuidCol.Location = new Point(8, 90);
            checkGuidCol.AutoSize = true;

            Controls.AddRange(new Control[] { labelColumn, labelPrecision, numericPrecision, labelScale, numericScale, checkGuidCol });
            IsPrecisionScale = false;
            IsGuidCol = false;
        }

        public string ColumnName
        {
            get { return _columnName; }
            set
            {
                _columnName = value;
                labelColumn.Text = value == null ? string.Empty : string.Format("Column: {0}", value);
            }
        }

        public int ColumnPrecision
        {
            get { return (int)numericPrecision.Value; }
            set { numericPrecision.Value = System.Math.Max(numericPrecision.Minimum, System.Math.Min(numericPrecision.Maximum, value)); }
        }

        public int ColumnScale
        {
            get { return (int)numericScale.Value; }
            set { numericScale.Value = System.Math.Max(numericScale.Minimum, System.Math.Min(numericScale.Maximum, value)); }
        }

        public bool ColumnIsGuidCol
        {
            get { return checkGuidCol.Checked; }
            set { checkGuidCol.Checked = value; }
        }

        public bool IsPrecisionScale
        {
            get { return numericPrecision.Enabled; }
            set
            {
                numericPrecision.Enabled = value;
                numericScale.Enabled = value;
            }
        }

        public bool IsGuidCol
        {
            get { return checkGuidCol.Enabled; }
            set { checkGuidCol.Enabled = value; }
        }
    }
}
