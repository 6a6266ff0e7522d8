/*
 * Shows values of type long[] in a text cell as one string with the elements joined by a fixed
 * separator, and leaves every other value to the base cell's formatting.
 */
using System.ComponentModel;
using System.Windows.Forms;

internal sealed class LongArrayCell : DataGridViewTextBoxCell
{
    protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
    {
        // The type must be exactly long[]; null and any other type go to the base formatting.
        if (value != null && value.GetType() == typeof(long[]))
        {
            return string.Join<long>("", (long[])value);
        }

        return base.GetFormattedValue(value, rowIndex, ref cellStyle, valueTypeConverter, formattedValueTypeConverter, context);
    }
}
