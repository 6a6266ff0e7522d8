using System.ComponentModel;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Grid columns for array values; their cells (IntArrayTextCell, LongArrayCell and the
    /// StringArrayCell below, taken from the other version's DBDialogs.cs) show the array as text.
    /// </summary>
    internal class DataGridViewTextBoxStringArrayColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextBoxStringArrayColumn()
        {
            CellTemplate = new StringArrayCell();
        }
    }

    internal class DataGridViewTextBoxIntegerArrayColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextBoxIntegerArrayColumn()
        {
            CellTemplate = new IntArrayTextCell();
        }
    }

    internal class DataGridViewTextBoxLongArrayColumn : DataGridViewTextBoxColumn
    {
        public DataGridViewTextBoxLongArrayColumn()
        {
            CellTemplate = new LongArrayCell();
        }
    }

    internal sealed class StringArrayCell : DataGridViewTextBoxCell
    {
        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Example: { "a", "b" } shows as "a; b".
            if (value != null && value.GetType() == typeof(string[]))
            {
                return string.Join("; ", (string[])value);
            }
            return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
        }
    }
}
