/*
 * A grid control that shows a DataTable-bound DataGridView under a fixed toolbar, and lets the
 * user build that table by drag and drop and reorder or delete its rows. Dropped DataSchemaItem or
 * DataLookupColumn objects either set the value of a combo-box cell or append a new row to the
 * bound DataTable, and each change raises MapChanged. The Up, Down and Delete toolbar commands
 * change the DataTable directly, while any other command is passed on through CommandBarCommand.
 * Most of this only works when DataSource is a DataTable.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Studio.Properties;

#endregion

namespace Belverel.DataSync.Studio.Controls
{
    internal partial class NavDataGrid : UserControl
    {
        public NavDataGrid()
        {
            InitializeComponent();
            // SetUp subscribes the drag handlers, so each extra call adds another pair of them.
            SetUp();
        }

        /// <summary>
        /// The inner grid is exposed so owners can bind a DataSource and set up columns; the drop
        /// and toolbar logic expects that source to be a DataTable.
        /// </summary>
        public DataGridView DataGrid
        {
            get { return dataGridView1; }
        }

        public void SetUp()
        {
            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            DataGrid.AllowDrop = true;
            DataGrid.DragOver += DataGrid_DragOver;
            DataGrid.DragDrop += DataGrid_DragDrop;
        }

        /// <summary>
        /// Ends an active cell edit so that the typed value is written to the cell and its data
        /// source before the caller reads the table.
        /// </summary>
        public void CommitChanges()
        {
            if (DataGrid != null && DataGrid.IsCurrentCellInEditMode)
            {
                DataGrid.EndEdit();
            }
        }

        /// <summary>
        /// The two payload types are checked independently, so a data object that offers both
        /// formats goes through both blocks in turn.
        /// </summary>
        private void DataGrid_DragDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof (DataSchemaItem)))
            {
                var data = (DataSchemaItem) e.Data.GetData(typeof (DataSchemaItem));

                Point clientLocation = DataGrid.PointToClient(new Point(e.X, e.Y));
                DataGridView.HitTestInfo hit = DataGrid.HitTest(clientLocation.X, clientLocation.Y);
                if (hit != null)
                {
                    if (hit.Type == DataGridViewHitTestType.Cell)
                    {
                        // The exact type is compared, so a column derived from
                        // DataGridViewComboBoxColumn does not accept the drop.
                        if (DataGrid.Columns[hit.ColumnIndex].GetType() == typeof (DataGridViewComboBoxColumn))
                        {
                            var cbColumn = DataGrid.Columns[hit.ColumnIndex] as DataGridViewComboBoxColumn;
                            if (cbColumn != null)
                                for (int count = 0; count < cbColumn.Items.Count; count++)
                                {
                                    // The value is only assigned if the dragged name is one of the
                                    // column's items, which keeps the combo cell from holding a
                                    // value outside its list. After the first match the cell
                                    // already equals the name, so MapChanged fires at most once
                                    // for each drop.
                                    if (cbColumn.Items[count].ToString() == data.ColumnDisplayNameA &&
                                        DataGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex].Value as string !=
                                        data.ColumnDisplayNameA)
                                    {
                                        DataGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex].Value =
                                            data.ColumnDisplayNameA;
                                        if (MapChanged != null)
                                        {
                                            MapChanged(this, EventArgs.Empty);
                                        }
                                    }
                                }
                        }
                    }
                    else if (hit.Type == DataGridViewHitTestType.None)
                    {
                        // A drop on empty grid space appends a row instead; with no DataTable
                        // bound, the drop does nothing.
                        DataTable dt = DataGrid.DataSource as DataTable;

                        if (dt != null)
                        {
                            var draggedItem = e.Data.GetData(typeof (DataSchemaItem)) as DataSchemaItem;

                            if (draggedItem != null && dt != null)
                            {
                                // Values are matched to columns by position, so this order has to
                                // follow the column order of the bound table.
                                dt.Rows.Add(draggedItem.ColumnDisplayNameA, draggedItem.Unique, draggedItem.DataType.FullName,
                                    draggedItem.Length, draggedItem.AllowNull, draggedItem.ColumnDisplayNameB, false, draggedItem.ReadOnly,
                                    draggedItem.Dynamic, draggedItem.Lookup, draggedItem.LookupName, draggedItem.LookupColumnName);

                                if (MapChanged != null)
                                {
                                    MapChanged(this, EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
            }

            if (e.Data.GetDataPresent(typeof(DataLookupColumn)))
            {
                var data = (DataLookupColumn)e.Data.GetData(typeof(DataLookupColumn));

                Point clientLocation = DataGrid.PointToClient(new Point(e.X, e.Y));
                DataGridView.HitTestInfo hit = DataGrid.HitTest(clientLocation.X, clientLocation.Y);
                if (hit != null)
                {
                    if (hit.Type == DataGridViewHitTestType.Cell)
                    {
                        if (DataGrid.Columns[hit.ColumnIndex].GetType() == typeof(DataGridViewComboBoxColumn))
                        {
                            var cbColumn = DataGrid.Columns[hit.ColumnIndex] as DataGridViewComboBoxColumn;
                            if (cbColumn != null)
                                for (int count = 0; count < cbColumn.Items.Count; count++)
                                {
                                    if (cbColumn.Items[count].ToString() == data.Name &&
                                        DataGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex].Value as string != data.Name)
                                    {
                                        DataGrid.Rows[hit.RowIndex].Cells[hit.ColumnIndex].Value = data.Name;
                                        if (MapChanged != null)
                                        {
                                            MapChanged(this, EventArgs.Empty);
                                        }
                                    }
                                }
                            // Returns after a combo-cell drop, so a lookup column dropped on a
                            // cell never falls through to adding a row.
                            return;
                        }
                    }
                    else if (hit.Type == DataGridViewHitTestType.None)
                    {
                        DataTable dt = DataGrid.DataSource as DataTable;

                        if (dt != null)
                        {
                            var draggedItem = e.Data.GetData(typeof(DataLookupColumn)) as DataLookupColumn;

                            if (draggedItem != null && dt != null)
                            {
                                // A lookup column fills the same positions as a schema item, but
                                // with fixed values: false in the Unique slot, -1 for Length, null
                                // for the second display name, then ReadOnly true, Dynamic false
                                // and Lookup true.
                                dt.Rows.Add(draggedItem.Name, false, draggedItem.DataType.FullName,-1, 
                                    draggedItem.AllowNull, null, false, true, false, true, draggedItem.LookupName, draggedItem.LookupColumnName);

                                if (MapChanged != null)
                                {
                                    MapChanged(this, EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Shows the Copy cursor only where DataGrid_DragDrop has something to do: over a combo-box
        /// column cell or over empty grid space. Any other spot, or any other payload, gets None.
        /// </summary>
        private void DataGrid_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof (DataSchemaItem)) || e.Data.GetDataPresent(typeof(DataLookupColumn)))
            {
                Point clientLocation = DataGrid.PointToClient(new Point(e.X, e.Y));
                DataGridView.HitTestInfo hit = DataGrid.HitTest(clientLocation.X, clientLocation.Y);
                if (hit != null)
                {
                    if (hit.Type == DataGridViewHitTestType.Cell)
                    {
                        if (DataGrid.Columns[hit.ColumnIndex].GetType() == typeof(DataGridViewComboBoxColumn))
                        {
                            e.Effect = DragDropEffects.Copy;
                            return;
                        }
                    }
                    else if (hit.Type == DataGridViewHitTestType.None)
                    {
                        e.Effect = DragDropEffects.Copy;
                        return;
                    }
                }
            }

            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Raised after a Delete, and for every command other than Up and Down; handlers receive
        /// the original toolbar event arguments.
        /// </summary>
        public event EventHandler<BarCommandLinkEventArgs> CommandBarCommand;

        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            // Ends the pending edit first, so an uncommitted cell value is not lost when rows are
            // removed or rebuilt below.
            if (DataGrid != null && DataGrid.IsCurrentCellInEditMode)
            {
                DataGrid.EndEdit();
            }

            var dt = DataGrid.DataSource as DataTable;

            // With no DataTable bound, no command runs and nothing is forwarded.
            if (dt != null)
            {
                switch (e.Command.FullName)
                {
                    case "Navigation.Delete":
                        // An empty table returns before CommandBarCommand is raised.
                        if (dt.Rows.Count <= 0) return;

                        // With several rows selected, the rows are removed through the grid one at
                        // a time; each removal shrinks SelectedRows, so index 0 always names the
                        // next selected row.
                        if (DataGrid.SelectedRows.Count > 1)
                        {
                            while (DataGrid.SelectedRows.Count > 0)
                            {
                                DataGrid.Rows.Remove(DataGrid.SelectedRows[0]);
                            }
                        }
                        else
                        {
                            // This assumes the grid's row index matches the DataTable row index. A row picked by
                            // its header is taken first: Mono's grid doesn't make it the current row.
                            dt.Rows.RemoveAt((DataGrid.SelectedRows.Count > 0 ? DataGrid.SelectedRows[0] : DataGrid.CurrentRow).Index);
                        }

                        if (CommandBarCommand != null)
                        {
                            CommandBarCommand(this, e);
                        }
                        break;
                    // Moves the first contiguous run of selected rows down by one by taking the
                    // row just below the run and reinserting a copy above it. Example: selection
                    // 1,2,5,6 gives the run 1..2, so row 3 is removed and reinserted at 1, and the
                    // old rows 1 and 2 become 2 and 3.
                    case "Navigation.Down":
                    {
                        if (DataGrid.SelectedRows.Count <= 0) return;
                        var minMax = GetMinMaxDown(DataGrid.SelectedRows);
                        // Nothing happens when the run already ends at the last grid row.
                        if (minMax.Item2 >= DataGrid.Rows.Count - 1) return;

                        DataRow item = dt.Rows[minMax.Item2 + 1];

                        // Only the values are carried over, because a DataRow that has been
                        // removed cannot be inserted again. A new row with the same ItemArray
                        // takes its place.
                        var replacement = item.ItemArray;
                        dt.Rows.RemoveAt(minMax.Item2 + 1);

                        DataRow newItem = dt.NewRow();
                        newItem.ItemArray = replacement;

                        dt.Rows.InsertAt(newItem, minMax.Item1);

                        break;
                    }
                    // Moves the last contiguous run of selected rows up by one. Example: selection
                    // 1,2,5,6 gives the run 5..6. Row 4 is removed, rows 5 and 6 shift to 4 and 5,
                    // and the copy is inserted at 6, just below them.
                    case "Navigation.Up":
                    {
                        if (DataGrid.SelectedRows.Count <= 0) return;
                        var minMax = GetMinMaxUp(DataGrid.SelectedRows);

                        // Nothing happens when the run already starts at row 0.
                        if (minMax.Item1 <= 0) return;

                        DataRow item = dt.Rows[minMax.Item1 - 1];

                        var replacement = item.ItemArray;
                        dt.Rows.RemoveAt(minMax.Item1 - 1);

                        DataRow newItem = dt.NewRow();
                        newItem.ItemArray = replacement;

                        dt.Rows.InsertAt(newItem, minMax.Item2);

                        break;
                    }
                    default:
                        if (CommandBarCommand != null)
                        {
                            CommandBarCommand(this, e);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the lowest and highest index of the leading contiguous run found by
        /// GetListOfIndexesDown. Item1 is where the moved row is reinserted, and Item2 + 1 is the
        /// row taken.
        /// </summary>
        private Tuple<int, int> GetMinMaxDown(DataGridViewSelectedRowCollection collection)
        {
            List<int> indexes = GetListOfIndexesDown(collection);
            return new Tuple<int, int>(indexes.Min(), indexes.Max());
        }

        private Tuple<int, int> GetMinMaxUp(DataGridViewSelectedRowCollection collection)
        {
            List<int> indexes = GetListOfIndexesUp(collection);
            return new Tuple<int, int>(indexes.Min(), indexes.Max());
        }

        /// <summary>
        /// Walks the sorted indexes upward and stops at the first gap. Example: 1,2,5,6 gives 1,2.
        /// The list is never empty here, because the caller checks that some row is selected.
        /// </summary>
        List<int> GetListOfIndexesDown(DataGridViewSelectedRowCollection collection)
        {
            List<int> indexes = GetListOfIndexes(collection);

            for (int i = 0; i < indexes.Count; i++)
            {
                if (i > 0 && indexes[i] != indexes[i - 1] + 1)
                {
                    return indexes.Take(i).ToList();
                }
            }

            return indexes;
        }

        /// <summary>
        /// Walks the sorted indexes downward from the highest and keeps only values one below the
        /// last one kept. The first value is always taken, whatever lastValue starts as. Example:
        /// 1,2,5,6 gives 6,5, since 2 is not 4.
        /// </summary>
        List<int> GetListOfIndexesUp(DataGridViewSelectedRowCollection collection)
        {
            List<int> indexes = GetListOfIndexes(collection);

            int lastValue = 0;

            var results = new List<int>();
            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                if (results.Count == 0 || indexes[i] == lastValue - 1)
                {
                    lastValue = indexes[i];

                    results.Add(lastValue);
                }
            }

            return results;
        }

        /// <summary>
        /// Sorting is needed because SelectedRows follows selection order, not row order, and both
        /// run finders rely on ascending indexes.
        /// </summary>
        List<int> GetListOfIndexes(DataGridViewSelectedRowCollection collection)
        {
            var indexes = new List<int>();
            foreach (DataGridViewRow row in collection)
            {
                indexes.Add(row.Index);
            }
            indexes.Sort();
            return indexes;
        }

        /// <summary>
        /// Raised when a drop changes a combo cell or appends a row; toolbar moves and deletes do
        /// not raise it.
        /// </summary>
        public event EventHandler MapChanged;
    }
}
