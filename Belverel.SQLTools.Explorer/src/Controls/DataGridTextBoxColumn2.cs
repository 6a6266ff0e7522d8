using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// The results grid's text column: NULL values show as "(null)".
    /// </summary>
    public class DataGridTextBoxColumn2 : DataGridTextBoxColumn
    {
        public DataGridTextBoxColumn2()
        {
            NullText = "(null)";
        }
    }
}
