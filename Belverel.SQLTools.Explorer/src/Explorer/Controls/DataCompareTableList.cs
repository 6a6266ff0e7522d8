using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer.Controls
{
    /// <summary>
    /// The list of table pairs to compare: a grid the data compare window fills and reads.
    /// </summary>
    public class DataCompareTableList : UserControl
    {
        private readonly DataGridView dataGrid;

        public DataCompareTableList()
        {
            dataGrid = new DataGridView();
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.AllowUserToAddRows = false;
            dataGrid.AllowUserToDeleteRows = false;
            dataGrid.RowHeadersVisible = false;
            dataGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Controls.Add(dataGrid);
        }

        public DataGridView DataGrid
        {
            get { return dataGrid; }
        }
    }
}
