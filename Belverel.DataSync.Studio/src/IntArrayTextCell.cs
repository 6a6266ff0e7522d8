/*
 * A grid text cell that shows int array values as a comma-separated list and passes every other
 * value to the default formatting.
 */
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class IntArrayTextCell : DataGridViewTextBoxCell
{
    public IntArrayTextCell() : base() { }

    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
        TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
        // Only an exact int[] type matches. For example, {1, 2, 3} renders as "1, 2, 3", and an
        // empty array renders as an empty string.
        if ((((value != null)) && (value.GetType() == typeof(int[]))))
        {
            return string.Join(", ", (int[])value);
        }
        return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
    }
}
