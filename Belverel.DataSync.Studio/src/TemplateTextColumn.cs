/*
 * A text box column whose cells are cloned from a StringArrayCell template.
 */
using System.Windows.Forms;

internal sealed class TemplateTextColumn : DataGridViewTextBoxColumn
{
 public TemplateTextColumn()
 {
  this.CellTemplate = new StringArrayCell();
 }
}
