/*
 * Grid text column whose cells are created from an IntArrayTextCell template.
 */
using System.Windows.Forms;

internal sealed class TextBoxGridColumn : DataGridViewTextBoxColumn
{
    public TextBoxGridColumn()
    {
        CellTemplate = new IntArrayTextCell();
    }
}
