/*
 * A text box grid column whose new cells are built from a LongArrayCell template.
 */
using System.Windows.Forms;

sealed class TemplatedTextBoxColumn : DataGridViewTextBoxColumn
{
    public TemplatedTextBoxColumn()
        : base()
    {
        CellTemplate = new LongArrayCell();
    }
}
