/*
 * Displays the result of a table data comparison as a tree of difference groups beside a virtual
 * grid of rows, and lets the user choose which rows to synchronise. UpdateStatusTree builds group
 * nodes from the held DataCompare's Added, Missing and Changed lists. Selecting a group in
 * TreeView_AfterSelect points syncItems at that list, rebuilds the columns through FormatGrid and
 * sets RowCount, after which the grid pulls each cell through DataGrid_CellValueNeeded. Checkbox
 * edits and toolbar commands write Sync flags back into the items and rebuild the tree so its
 * counts follow. The Sync and export commands only raise events for a host to handle.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Studio.Interfaces;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Holds one DataCompare at a time and keeps syncItems on whichever of its result lists is
    /// shown; the group node fields outlive each tree rebuild so their checked state can be carried
    /// over.
    /// </summary>
    internal class CompareResults : UserControl, ISyncChanges
    {
        /// <summary>
        /// Raised by the Synchronise toolbar command, and only when a handler is attached; the
        /// control performs no sync work of its own.
        /// </summary>
        public event EventHandler SyncChanges;
        /// <summary>
        /// The two export events follow the same pattern, raised from the export commands in
        /// barManager1_CommandClick.
        /// </summary>
        public event EventHandler SyncExportResults;
        public event EventHandler SyncExportResultsXml;

        /// <summary>
        /// Setting pushes the value into the statistics panel and redraws it at once; getting reads
        /// back whatever the panel holds.
        /// </summary>
        public DataStatistic Statistics
        {
            get { return compareResultsStatistics1.Statistics; }
            set
            {
                compareResultsStatistics1.Statistics = value;
                compareResultsStatistics1.UpdateView();
            }
        }

        /// <summary>
        /// The rest of the class reaches the designer-created tree and grid through these two
        /// properties, so they always name the same instances as treeView1 and dataGridView1.
        /// </summary>
        public TreeView TreeView => treeView1;
        public DataGridView DataGrid => dataGridView1;

        /// <summary>
        /// Replaced only through the DataCompare setter and cleared only in Dispose, the two places
        /// that dispose it.
        /// </summary>
        private DataCompare _dataCompare;

        /// <summary>
        /// Group nodes from the last tree rebuild. They stay referenced after Nodes.Clear, which
        /// lets UpdateStatusTree read their earlier Checked state, and stay null until a group with
        /// at least one row has been built.
        /// </summary>
        private TreeNode addedNode;
        private TreeNode missingNode;
        private TreeNode changedNode;

        /// <summary>
        /// The result list bound to the grid, one item per grid row. It is one of DataCompare's own
        /// lists, not a copy, so Sync changes made here reach the compare and the tree counts. It
        /// is null until a group node is chosen and again after the compare is replaced.
        /// </summary>
        private IList<DataCompareItem> syncItems;

        private IContainer components;
        private BarManager barManager1;
        private SplitContainer splitContainer1;
        private TreeView treeView1;
        private DataGridView dataGridView1;
        private BarDockArea barDockArea3;
        private BarDockArea barDockArea1;
        private BarDockArea barDockArea4;
        private BarDockArea barDockArea2;
        private ImageList imageList1;
        private CompareResultsStatistics compareResultsStatistics1;

        /// <summary>
        /// Positions into imageList1, so each value must match the order of images in its stream;
        /// keys 0 to 7 are named in InitializeComponent.
        /// </summary>
        private enum ImageIndex
        {
            Folder = 0,
            Table = 1,
            Error = 2,
            Warning = 3,
            Information = 4,
            Add = 5,
            Delete = 6,
            Update = 7
        }

        /// <summary>
        /// Assigning a different compare disposes the previous one, so this control owns the
        /// DataCompare it holds. Reassigning the same instance keeps it alive.
        /// </summary>
        public DataCompare DataCompare
        {
            get { return _dataCompare; }
            set
            {
                // The grid is disabled until a tree node is selected again; rows from a replaced
                // compare are cleared with its lists.
                DataGrid.Enabled = false;

                // The statistics panel fills the same area as the grid, so showing it hides the
                // grid, whose rows may belong to the previous compare.
                compareResultsStatistics1.Visible = true;

                // syncItems is dropped and the row count zeroed before disposing, so the virtual
                // grid cannot ask for cell values from lists of the compare being thrown away.
                if (_dataCompare != null && _dataCompare != value)
                {
                    syncItems = null;
                    DataGrid.RowCount = 0;
                    // After this, the replaced compare must not be used by whoever passed it in.
                    _dataCompare.Dispose();
                }

                _dataCompare = value;
            }
        }

        public ProjectAutomationBase Automation { get; set; }

        /// <summary>
        /// These report the tree's group checkboxes, not the items' Sync flags; a group that has
        /// never appeared in the tree reads as false.
        /// </summary>
        public bool SyncChanged => changedNode != null && changedNode.Checked;
        public bool SyncAdded => addedNode != null && addedNode.Checked;
        public bool SyncMissing => missingNode != null && missingNode.Checked;

        /// <summary>
        /// The message lists last passed to UpdateStatusTree; the parameterless rebuild runs only
        /// when all three are non-null.
        /// </summary>
        public List<string> ErrorList { get; set; }
        public List<string> WarningList { get; set; }
        public List<string> InformationList { get; set; }

        /// <summary>
        /// Leaves DataCompare null; it must be assigned and the tree built before a group node can
        /// be selected.
        /// </summary>
        public CompareResults()
        {
            InitializeComponent();
            SetUp();
        }

        /// <summary>
        /// DataCompare must be set before SetUp so the grid handlers see it; Automation is stored
        /// but not used in this file.
        /// </summary>
        public CompareResults(DataCompare dc, ProjectAutomationBase automation)
        {
            // Assigning through the property runs the setter, which has nothing to dispose yet
            // because no compare is held.
            InitializeComponent();
            DataCompare = dc;
            Automation = automation;
            SetUp();
        }

        /// <summary>
        /// Wires the tree and grid events and switches the grid to virtual mode; each constructor
        /// calls it exactly once, after InitializeComponent has created the controls.
        /// </summary>
        void SetUp()
        {
            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();

            TreeView.AfterSelect += TreeView_AfterSelect;
            DataGrid.CellValueNeeded += DataGrid_CellValueNeeded;
            DataGrid.CellValuePushed += DataGrid_CellValuePushed;
            // Virtual mode means cell values come only from CellValueNeeded/CellValuePushed and
            // are never stored in the grid.
            DataGrid.VirtualMode = true;
            DataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        /// <summary>
        /// -1 marks "not scaled yet"; FormatGrid treats it as a factor of 1.
        /// </summary>
        private float scaleX = -1;

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Only the first scale factor is kept, so later rescale passes never compound the
            // column width multiplier used by FormatGrid.
            if (scaleX == -1)
            {
                scaleX = factor.Width;
            }

            base.ScaleControl(factor, specified);
        }

        /// <summary>
        /// In virtual mode the grid raises this when the user commits an edit; e.RowIndex indexes
        /// syncItems directly because rows are never sorted or filtered.
        /// </summary>
        void DataGrid_CellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex == 0)
            {
                // Only the Sync checkbox column is editable; pushing its value back into the item
                // and rebuilding the tree keeps the per-node "(n)" sync counts current.
                syncItems[e.RowIndex].Sync = Convert.ToBoolean(e.Value);
                UpdateStatusTree();
            }
        }

        /// <summary>
        /// Supplies every visible cell on demand. Which of DataCompare's lists syncItems currently
        /// is decides how a grid column index is turned into a field of the item.
        /// </summary>
        void DataGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // CellValueNeeded can fire before a node has been selected or after the compare is
            // cleared; returning leaves the cell blank.
            if (syncItems == null || DataCompare == null)
                return;

            if (e.ColumnIndex == 0)
            {
                // Reads the same Sync flag that DataGrid_CellValuePushed and the toolbar commands
                // write.
                e.Value = syncItems[e.RowIndex].Sync;
            }
            else
            {
                // Changed rows use a two-column layout per mapped field: grid column 0 is the Sync
                // checkbox, then odd columns hold one side's value and even columns the other's.
                // Reference equality against DataCompare.Changed picks this layout, so syncItems
                // must be the same list instance, not a copy.
                if (syncItems.Equals(DataCompare.Changed))
                {
                    // SourceRow holds the full row from the source side; Row below is searched by
                    // column name, and a field absent from it counts as unchanged.
                    DataCompareColumnItemList sourceItem = syncItems[e.RowIndex].SourceRow;

                    // Odd grid columns show the source row value. Example: columns 1 and 2 both
                    // map to (1 + 1) / 2 = 1, so SourceIndex[0]; columns 3 and 4 map to
                    // SourceIndex[1].
                    if ((e.ColumnIndex & 1) == 1)
                    {
                        int dataCompareColumnIndex = (e.ColumnIndex + 1) / 2;
                        e.Value = ValueForDisplay(sourceItem[DataCompare.SourceIndex[dataCompareColumnIndex - 1].ColumnIndexA].BeforeColumnValue);
                    }
                    else
                    {
                        // Even grid columns show the differing value when the row recorded a
                        // change for that field, else fall back to the source value. Column 4
                        // gives 4 / 2 = 2, so SourceIndex[1], pairing it with odd column 3.
                        int dataCompareColumnIndex = e.ColumnIndex / 2;
                        string diffColumnName = DataCompare.SourceIndex[dataCompareColumnIndex - 1].ColumnName;
                        // Find returns null when the row has no entry for this column name, which
                        // selects the unhighlighted fallback branch.
                        DataCompareColumnItem diffItem = syncItems[e.RowIndex].Row.Find(p => p.ColumnName == diffColumnName);

                        if (diffItem != null)
                        {
                            e.Value = ValueForDisplay(diffItem.BeforeColumnValue);
                            // The highlight is set on the cell style while the value is being
                            // fetched, so it is applied lazily as rows scroll into view.
                            DataGrid.Rows[e.RowIndex].Cells[e.ColumnIndex].Style.BackColor = Color.Yellow;
                        }
                        else
                        {
                            // An unchanged field shows the source value in both columns of its
                            // pair, with no highlight.
                            e.Value = ValueForDisplay(sourceItem[DataCompare.SourceIndex[dataCompareColumnIndex - 1].ColumnIndexA].BeforeColumnValue);
                        }
                    }
                }
                else if (syncItems.Equals(DataCompare.Added))
                {
                    // Added rows exist only in table B, so values are read through ColumnIndexB;
                    // the "- 1" skips the Sync checkbox column at index 0.
                    e.Value = ValueForDisplay(syncItems[e.RowIndex].SourceRow[DataCompare.SourceIndex[e.ColumnIndex - 1].ColumnIndexB].BeforeColumnValue);
                }
                else if (syncItems.Equals(DataCompare.Missing))
                {
                    // Missing rows exist only in table A, so values are read through ColumnIndexA,
                    // again offset by one for the Sync column.
                    e.Value = ValueForDisplay(syncItems[e.RowIndex].SourceRow[DataCompare.SourceIndex[e.ColumnIndex - 1].ColumnIndexA].BeforeColumnValue);
                }
            }
        }

        /// <summary>
        /// Only strings longer than 32768 characters are cut, to exactly 32768; other values and
        /// null pass through unchanged.
        /// </summary>
        object ValueForDisplay(object value)
        {
            if (value != null && value is string stringVal)
            {
                // Example: a 40000-character string comes back as its first 32768 characters,
                // while a string of exactly 32768 characters is returned whole.
                if (stringVal.Length > 32768)
                {
                    // Safety measure to stop the control crashing on too big text.
                    return stringVal.Substring(0, 32768);
                }
            }

            return value;
        }

        /// <summary>
        /// Rebuilds the grid for the selected node. The try/finally re-enables the grid and
        /// restores the cursor on every path, including a failure while building columns.
        /// </summary>
        private void TreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                // Rows are cleared before columns so the virtual grid does not request values for
                // column layouts that are about to change.
                DataGrid.Enabled = false;
                // Removing all rows also discards per-cell styles such as the yellow highlight
                // from CellValueNeeded, so each selection starts unhighlighted.
                DataGrid.RowCount = 0;
                DataGrid.Columns.Clear();

                // Add Sync Check Box Column.
                var checkboxColumn = new DataGridViewCheckBoxColumn
                {
                    Name = "___Sync",
                    HeaderText = "Sync",
                    Width = 50,
                    DefaultCellStyle = { Alignment = DataGridViewContentAlignment.MiddleCenter }
                };
                // The Sync column is centred and given a grey back colour, which sets it apart
                // from the data columns that follow it.
                checkboxColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                checkboxColumn.DefaultCellStyle.BackColor = Color.LightSlateGray;

                // The Sync checkbox is always column 0; every value lookup and FormatGrid's "index
                // + 1" depend on that offset.
                DataGrid.Columns.Insert(0, checkboxColumn);

                // Only child nodes tagged Added, Missing or Changed show rows; the root, the
                // message group and its entries show the statistics panel instead.
                if (e.Node != null && e.Node.Parent != null && e.Node.Tag != null)
                {
                    // Tags are set only on the three group nodes in UpdateStatusTree. Message
                    // entries have a null Tag and take the outer else branch, and the default case
                    // covers any other tag.
                    switch (e.Node.Tag.ToString())
                    {
                        case "Added":
                            {
                                // Added rows exist only in table B, so the columns come from
                                // TableB, matching the ColumnIndexB lookup in CellValueNeeded.
                                syncItems = DataCompare.Added;
                                // One text column per view column of the table, in order, so view
                                // column n lands at grid column n + 1 as FormatGrid expects.
                                DataGrid.Columns.AddRange(DataCompare.TableB.ViewColumns.Select(dc => new DataGridViewTextBoxColumn
                                {
                                    DataPropertyName = dc.ColumnName,
                                    HeaderText = dc.ColumnName,
                                    FillWeight = 1.0f,
                                    AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                    SortMode = DataGridViewColumnSortMode.NotSortable,
                                    Visible = false
                                }).ToArray());

                                FormatGrid(DataCompare.TableB, DataGrid, true);

                                // RowCount is set only after columns are formatted, because it
                                // triggers CellValueNeeded calls that need the final layout.
                                DataGrid.RowCount = syncItems.Count;
                                compareResultsStatistics1.Visible = false;
                            }
                            break;

                        case "Missing":
                            {
                                // Mirrors the Added case with table A, matching the ColumnIndexA
                                // lookup used for Missing rows.
                                syncItems = DataCompare.Missing;
                                DataGrid.Columns.AddRange(DataCompare.TableA.ViewColumns.Select(dc => new DataGridViewTextBoxColumn
                                {
                                    DataPropertyName = dc.ColumnName,
                                    HeaderText = dc.ColumnName,
                                    FillWeight = 1.0f,
                                    AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                    SortMode = DataGridViewColumnSortMode.NotSortable,
                                    Visible = false
                                }).ToArray());

                                FormatGrid(DataCompare.TableA, DataGrid, true);

                                DataGrid.RowCount = syncItems.Count;
                                compareResultsStatistics1.Visible = false;
                            }
                            break;

                        case "Changed":
                            {
                                // Changed rows show both sides next to each other, so the columns
                                // are built from the schema map rather than from either table.
                                syncItems = DataCompare.Changed;

                                // This table is built only to produce paired "(A)"/"(B)" column
                                // definitions for FormatGrid and is disposed once the grid columns
                                // exist. The source side is placed first, matching the odd/even
                                // lookup in CellValueNeeded.
                                using (var diffDt = new DataTableStore())
                                {
                                    // Example: with the source on side A and a map of Id and Name,
                                    // the columns after Sync read "Id (A)", "Id (B)", "Name (A)",
                                    // "Name (B)", so grid columns 1 and 2 are the first field's
                                    // pair.
                                    if (DataCompare.SourceObject.Side == DataSchemaSide.A)
                                    {
                                        foreach (DataSchemaItem item in DataCompare.Schema.Map)
                                        {
                                            diffDt.Columns.Add($"{item.ColumnDisplayNameA} (A)", item.DataType);
                                            diffDt.Columns.Add($"{item.ColumnDisplayNameB} (B)", item.DataType);
                                        }
                                    }
                                    else
                                    {
                                        foreach (DataSchemaItem item in DataCompare.Schema.Map)
                                        {
                                            diffDt.Columns.Add($"{item.ColumnDisplayNameB} (B)", item.DataType);
                                            diffDt.Columns.Add($"{item.ColumnDisplayNameA} (A)", item.DataType);
                                        }
                                    }

                                    DataGrid.Columns.AddRange(diffDt.ViewColumns.Select(dc => new DataGridViewTextBoxColumn
                                    {
                                        DataPropertyName = dc.ColumnName,
                                        HeaderText = dc.ColumnName,
                                        FillWeight = 1.0f,
                                        AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                                        SortMode = DataGridViewColumnSortMode.NotSortable,
                                        Visible = false
                                    }).ToArray());

                                    FormatGrid(diffDt, DataGrid, true);
                                }

                                // The temporary table is already disposed here; the grid keeps its
                                // own column objects, so only the row count still has to be set.
                                DataGrid.RowCount = syncItems.Count;
                                compareResultsStatistics1.Visible = false;
                            }
                            break;

                        default:
                            {
                                // With no rows or columns to show for an unknown tag, the
                                // statistics panel takes the area instead.
                                DataGrid.DataSource = null;
                                compareResultsStatistics1.Visible = true;
                            }
                            break;
                    }
                }
                else
                {
                    DataGrid.DataSource = null;
                    compareResultsStatistics1.Visible = true;
                }
            }
            finally
            {
                // Runs on every path, including the statistics cases, so a selection never leaves
                // the grid disabled.
                DataGrid.Enabled = true;
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Assumes grid column index + 1 matches view column index in dt, i.e. columns were added
        /// from dt.ViewColumns right after the Sync column.
        /// </summary>
        void FormatGrid(DataTableStore dt, DataGridView dg, bool readOnly)
        {
            // Scale based on how big the UI scales (1 when it was never scaled).
            int widthScale = (int)(Convert.ToDouble(Global.Instance.ApplicationSettings.ColumnWidth) * (scaleX == -1 ? 1 : scaleX));

            // Walks view columns by position, with index + 1 skipping the Sync column. Example:
            // with a ColumnWidth setting of 100 and a first scale factor of 1.5, every column gets
            // width 150.
            for (int index = 0; index < dt.ViewColumns.Count; index++)
            {
                var colView = dg.Columns[index + 1];
                // The view column's Index points into dt.Columns, so view order may differ from
                // the table's own column order.
                var colDef = dt.Columns[dt.ViewColumns[index].Index];
                DataSchemaItem schemaItem = colDef != null ? DataCompare.Schema.GetDataSchemaItem(colDef.ColumnName) : null;

                colView.SortMode = DataGridViewColumnSortMode.NotSortable;
                // A column with a schema entry is titled with the display name of the side
                // opposite the source; for example, with the source on side A it shows
                // ColumnDisplayNameB. Otherwise the table's column name is kept.
                colView.HeaderText = schemaItem == null
                    ? colDef.ColumnName
                    : DataCompare.SourceObject.Side == DataSchemaSide.A
                        ? schemaItem.ColumnDisplayNameB
                        : schemaItem.ColumnDisplayNameA;

                colView.Width = widthScale;
                colView.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                colView.ReadOnly = readOnly;
                colView.DefaultCellStyle.NullValue = "(null)";
                colView.FillWeight = 1.0f;

                // Date, DateTimeOffset and DateTime only get a format string on the existing text
                // column; the remaining typed cases replace the column outright and take their
                // header from colDef.DisplayName instead of the header set above.
                if (colDef.DataType == typeof(Date))
                {
                    colView.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateFormat;
                }
                else if (colDef.DataType == typeof(DateTimeOffset))
                {
                    colView.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeOffsetFormat;
                }
                else if (colDef.DataType == typeof(DateTime))
                {
                    colView.DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeFormat;
                }
                else if (colDef.DataType == typeof(bool))
                {
                    // The true argument makes this a three-state checkbox column, so a null value
                    // can be shown apart from true and false.
                    var checkboxColumn = new DataGridViewCheckBoxColumn(true)
                    {
                        DataPropertyName = colDef.ColumnName,
                        HeaderText = colDef.DisplayName,
                        ReadOnly = readOnly,
                        Width = widthScale,
                        FillWeight = 1.0f,
                        Visible = false
                    };

                    checkboxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    // Typed columns are swapped in place at the same index so the positional
                    // mapping with the view columns is kept.
                    dg.Columns.RemoveAt(index + 1);
                    dg.Columns.Insert(index + 1, checkboxColumn);
                }
                else if (colDef.DataType == typeof(byte[]))
                {
                    var binaryColumn = new DataGridViewTextBoxColumn
                    {
                        DataPropertyName = colDef.ColumnName,
                        HeaderText = colDef.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        ReadOnly = readOnly,
                        Width = widthScale,
                        FillWeight = 1.0f,
                        Visible = false
                    };

                    dg.Columns.RemoveAt(index + 1);
                    dg.Columns.Insert(index + 1, binaryColumn);
                }
                else if (colDef.DataType == typeof(string[]))
                {
                    // These array column types are created without setting ReadOnly, so they keep
                    // that column type's default rather than the readOnly argument.
                    var binaryColumn = new DataGridViewTextBoxStringArrayColumn
                    {
                        DataPropertyName = colDef.ColumnName,
                        HeaderText = colDef.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = widthScale,
                        FillWeight = 1.0f,
                        Visible = false
                    };

                    dg.Columns.RemoveAt(index + 1);
                    dg.Columns.Insert(index + 1, binaryColumn);
                }
                else if (colDef.DataType == typeof(int[]))
                {
                    var binaryColumn = new DataGridViewTextBoxIntegerArrayColumn
                    {
                        DataPropertyName = colDef.ColumnName,
                        HeaderText = colDef.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = widthScale,
                        FillWeight = 1.0f,
                        Visible = false
                    };

                    dg.Columns.RemoveAt(index + 1);
                    dg.Columns.Insert(index + 1, binaryColumn);
                }
                else if (colDef.DataType == typeof(long[]))
                {
                    var binaryColumn = new DataGridViewTextBoxLongArrayColumn
                    {
                        DataPropertyName = colDef.ColumnName,
                        HeaderText = colDef.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = widthScale,
                        FillWeight = 1.0f,
                        Visible = false
                    };

                    dg.Columns.RemoveAt(index + 1);
                    dg.Columns.Insert(index + 1, binaryColumn);
                }
            }

            // New columns are created hidden and all are shown at the end, so the grid lays out
            // once instead of on every insert.
            foreach (DataGridViewColumn col in dg.Columns)
            {
                col.Visible = true;
            }
        }

        /// <summary>
        /// Rebuilds with the messages stored by the previous full rebuild; until the three-list
        /// overload has run once, this does nothing.
        /// </summary>
        public void UpdateStatusTree()
        {
            if (ErrorList != null && WarningList != null && InformationList != null)
            {
                UpdateStatusTree(ErrorList, WarningList, InformationList);
            }
        }

        /// <summary>
        /// Rebuilds against the held DataCompare, which must already be set.
        /// </summary>
        public void UpdateStatusTree(List<string> errorList, List<string> warningList, List<string> informationList)
        {
            UpdateStatusTree(TreeView, DataCompare, errorList, warningList, informationList);
        }

        /// <summary>
        /// Each node's checked state is carried across rebuilds; the destination's enable flags are
        /// used only the first time a node appears. Note the flags cross over: Missing rows become
        /// adds and Added rows become deletes in the target.
        /// </summary>
        private void UpdateStatusTree(TreeView tree, DataCompare dc, List<string> errorList, List<string> warningList, List<string> informationList)
        {
            // Store History.
            bool syncMissingEnabled = dc.DestObject.EnableAdd;
            bool syncAddedEnabled = dc.DestObject.EnableDelete;
            bool syncChangedEnabled = dc.DestObject.EnableUpdate;

            // Example: if the user unticked the Only in Target node, addedNode.Checked is false
            // and the rebuilt node starts unticked even when EnableDelete is true.
            if (missingNode != null)
                syncMissingEnabled = missingNode.Checked;

            if (addedNode != null)
                syncAddedEnabled = addedNode.Checked;

            if (changedNode != null)
                syncChangedEnabled = changedNode.Checked;

            // Reset the tree.
            tree.Nodes.Clear();
            // The image list is assigned again on every rebuild; all node image indexes come from
            // the ImageIndex enum.
            tree.ImageList = imageList1;
            tree.CheckBoxes = true;

            int missingCount = 0;
            int addedCount = 0;
            int changedCount = 0;

            // A null list counts as zero, so its group node is not created and any node reference
            // from an earlier rebuild is kept.
            if (dc.Missing != null) { missingCount = dc.Missing.Count; }
            if (dc.Added != null) { addedCount = dc.Added.Count; }
            if (dc.Changed != null) { changedCount = dc.Changed.Count; }

            // The lists are stored so the parameterless UpdateStatusTree can rebuild with the same
            // messages later.
            ErrorList = errorList;
            WarningList = warningList;
            InformationList = informationList;

            // Example: 3 missing, 2 changed and 0 added give a root titled "Results (5)" with
            // image 1. The N0 format adds group separators, so 1234 reads as "1,234" in a culture
            // that uses commas.
            var rootNode = new TreeNode($"{"Results"} ({(missingCount + changedCount + addedCount):N0})", 1, 1) { Checked = true };

            // Any source side other than A is shown as B, and any destination side other than B is
            // shown as A.
            string sourceSide = dc.SourceObject.Side == DataSchemaSide.A ? "A" : "B";
            string destSide = dc.DestObject.Side == DataSchemaSide.B ? "B" : "A";

            // Example: with the target on side B, 10 added items of which 7 are still ticked give
            // "10 Record(s) Only in Target (B) DELETE (7) from Target (B)".
            if (addedCount > 0)
            {
                // "Added" means present only in the target, so the node offers to delete those
                // rows from it. The number in brackets counts only items still ticked for sync.
                addedNode = new TreeNode($@"{addedCount:N0} Record(s) Only in Target ({destSide}) DELETE ({dc.Added.Count(p => p.Sync):N0}) from Target ({destSide})",
                    (int)ImageIndex.Delete, (int)ImageIndex.Delete) { Checked = syncAddedEnabled, Tag = "Added" };
                rootNode.Nodes.Add(addedNode);
            }

            if (missingCount > 0)
            {
                // "Missing" means present only in the source, so the node offers to add those rows
                // to the target.
                missingNode = new TreeNode($@"{missingCount:N0} Record(s) Only in Source ({sourceSide}) ADD ({dc.Missing.Count(p => p.Sync):N0}) to Target ({destSide})",
                    (int)ImageIndex.Add, (int)ImageIndex.Add) { Checked = syncMissingEnabled, Tag = "Missing" };
                rootNode.Nodes.Add(missingNode);
            }

            if (changedCount > 0)
            {
                changedNode = new TreeNode($@"{changedCount:N0} Record(s) Different UPDATE ({dc.Changed.Count(p => p.Sync):N0}) in Target ({destSide})",
                    (int)ImageIndex.Update, (int)ImageIndex.Update) { Checked = syncChangedEnabled, Tag = "Changed" };
                rootNode.Nodes.Add(changedNode);
            }

            // The root goes into the tree only after its group nodes are attached, and it is
            // expanded so the groups show at once.
            tree.Nodes.Add(rootNode);

            rootNode.Expand();

            // The message group appears only when at least one list is non-empty. Its icon shows
            // the most severe kind present: error, then warning, then information.
            if (errorList.Count > 0 || warningList.Count > 0 || informationList.Count > 0)
            {
                // These lists are read without null checks, so callers of the three-list overload
                // must pass non-null lists. Example: 0 errors, 2 warnings and 1 information entry
                // give the title "Errors (0), Warnings (2), Information (1)" with the warning
                // icon.
                string title = $"Errors ({errorList.Count:N0}), Warnings ({warningList.Count:N0}), Information ({informationList.Count:N0})";
                var rootImageIndex = (int)ImageIndex.Information;

                if (errorList.Count > 0)
                {
                    rootImageIndex = (int)ImageIndex.Error;
                }
                else if (warningList.Count > 0)
                {
                    rootImageIndex = (int)ImageIndex.Warning;
                }

                // The message group and its entries get no Tag, so selecting any of them shows the
                // statistics panel rather than rows.
                var errorNode = new TreeNode(title, rootImageIndex, rootImageIndex);

                foreach (string item in errorList)
                {
                    errorNode.Nodes.Add(new TreeNode(item, (int)ImageIndex.Error, (int)ImageIndex.Error));
                }

                foreach (string item in warningList)
                {
                    errorNode.Nodes.Add(new TreeNode(item, (int)ImageIndex.Warning, (int)ImageIndex.Warning));
                }

                foreach (string item in informationList)
                {
                    errorNode.Nodes.Add(new TreeNode(item, (int)ImageIndex.Information, (int)ImageIndex.Information));
                }

                rootNode.Nodes.Add(errorNode);
            }

            // Sync is disabled when there are no differences at all, regardless of which nodes are
            // checked.
            barManager1.Commands["Compare.Sync"].Enabled = addedCount > 0 || changedCount > 0 || missingCount > 0;
        }

        /// <summary>
        /// Handles every toolbar command. The cases match each command's category and name joined
        /// by a dot, as they are created in InitializeComponent.
        /// </summary>
        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            // Committing a pending checkbox edit first pushes it into the item before the command
            // reads or changes Sync values.
            DataGrid.EndEdit();

            switch (e.Command.FullName)
            {
                case "Compare.ToggleSelected":
                    // With no group selected, syncItems is null and the three row commands do
                    // nothing.
                    if (syncItems != null)
                    {
                        foreach (DataGridViewRow gridRow in DataGrid.SelectedRows)
                        {
                            // Selected row indexes map directly to syncItems because the virtual
                            // grid is neither sorted nor filtered.
                            syncItems[gridRow.Index].Sync = !Convert.ToBoolean(syncItems[gridRow.Index].Sync);
                        }
                        // Refresh repaints the grid, which asks for the checkbox cells again
                        // through CellValueNeeded so the new flags appear.
                        DataGrid.Refresh();
                    }
                    break;
                case "Compare.UnCheckAll":
                    if (syncItems != null)
                    {
                        foreach (DataCompareItem item in syncItems)
                        {
                            item.Sync = false;
                        }
                        DataGrid.Refresh();
                    }
                    break;
                case "Compare.CheckAll":
                    if (syncItems != null)
                    {
                        foreach (DataCompareItem item in syncItems)
                        {
                            item.Sync = true;
                        }
                        DataGrid.Refresh();
                    }
                    break;
                case "Compare.Sync":
                    // Handlers run before the tree rebuild below, so any Sync flags they change
                    // are reflected in the rebuilt counts.
                    if (SyncChanges != null)
                    {
                        SyncChanges(this, EventArgs.Empty);
                    }
                    break;
                case "Compare.SyncExportResults":
                    if (SyncExportResults != null)
                    {
                        SyncExportResults(this, EventArgs.Empty);
                    }
                    break;
                case "Compare.SyncExportResultsXml":
                    if (SyncExportResultsXml != null)
                    {
                        SyncExportResultsXml(this, EventArgs.Empty);
                    }
                    break;
            }

            // The tree is rebuilt after every command so node counts reflect the changed Sync
            // flags.
            UpdateStatusTree();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The held compare is disposed with the control, in line with the ownership taken
                // in the DataCompare setter.
                if (_dataCompare != null)
                {
                    _dataCompare.Dispose();
                    _dataCompare = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar, the split layout and the image list. The same six commands are
        /// linked twice, once as the toolbar's current links and once as its default links, with
        /// matching group breaks before Check All and Export Results.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            var compareSyncBarButtonCommand = new BarButtonCommand("Compare", "Sync", "Synchronise", -1);
            var resources = new ComponentResourceManager(typeof(CompareResults));
            var compareCheckAllBarButtonCommand = new BarButtonCommand("Compare", "CheckAll", "Check All", -1);
            var compareUnCheckAllBarButtonCommand = new BarButtonCommand("Compare", "UnCheckAll", "Clear All", -1);
            var compareToggleSelectedBarButtonCommand = new BarButtonCommand("Compare", "ToggleSelected", "Toggle Selected", -1);
            var compareSyncExportResultsBarButtonCommand = new BarButtonCommand("Compare", "SyncExportResults", "Export Results", -1);
            var compareSyncExportResultsXmlBarButtonCommand = new BarButtonCommand("Compare", "SyncExportResultsXml", "Export Results Xml", -1);
            var compareResultsMenuToolBar = new DockableToolBar("Compare Results Menu");
            var syncLink = new BarButtonLink(compareSyncBarButtonCommand);
            var checkAllLink = new BarButtonLink(compareCheckAllBarButtonCommand);
            var unCheckAllLink = new BarButtonLink(compareUnCheckAllBarButtonCommand);
            var toggleSelectedLink = new BarButtonLink(compareToggleSelectedBarButtonCommand);
            var exportResultsLink = new BarButtonLink(compareSyncExportResultsBarButtonCommand);
            var exportResultsXmlLink = new BarButtonLink(compareSyncExportResultsXmlBarButtonCommand);
            var defaultSyncLink = new BarButtonLink(compareSyncBarButtonCommand);
            var defaultCheckAllLink = new BarButtonLink(compareCheckAllBarButtonCommand);
            var defaultUnCheckAllLink = new BarButtonLink(compareUnCheckAllBarButtonCommand);
            var defaultToggleSelectedLink = new BarButtonLink(compareToggleSelectedBarButtonCommand);
            var defaultExportResultsLink = new BarButtonLink(compareSyncExportResultsBarButtonCommand);
            var defaultExportResultsXmlLink = new BarButtonLink(compareSyncExportResultsXmlBarButtonCommand);
            barManager1 = new BarManager(components);
            barDockArea1 = new BarDockArea();
            barDockArea2 = new BarDockArea();
            barDockArea3 = new BarDockArea();
            barDockArea4 = new BarDockArea();
            splitContainer1 = new SplitContainer();
            treeView1 = new TreeView();
            compareResultsStatistics1 = new CompareResultsStatistics();
            dataGridView1 = new DataGridView();
            imageList1 = new ImageList(components);
            ((ISupportInitialize)barManager1).BeginInit();
            ((ISupportInitialize)splitContainer1).BeginInit();
            splitContainer1.Panel1.SuspendLayout();
            splitContainer1.Panel2.SuspendLayout();
            splitContainer1.SuspendLayout();
            ((ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();
            //
            // barManager1
            //
            compareSyncBarButtonCommand.Image = (Image)resources.GetObject("compareSyncBarButtonCommand.Image");
            compareSyncBarButtonCommand.Text = "Synchronise";
            compareCheckAllBarButtonCommand.Image = (Image)resources.GetObject("compareCheckAllBarButtonCommand.Image");
            compareCheckAllBarButtonCommand.Text = "Check All";
            compareUnCheckAllBarButtonCommand.Image = (Image)resources.GetObject("compareUnCheckAllBarButtonCommand.Image");
            compareUnCheckAllBarButtonCommand.Text = "Clear All";
            compareToggleSelectedBarButtonCommand.Image = (Image)resources.GetObject("compareToggleSelectedBarButtonCommand.Image");
            compareToggleSelectedBarButtonCommand.Text = "Toggle Selected";
            compareSyncExportResultsBarButtonCommand.Image = (Image)resources.GetObject("compareSyncExportResultsBarButtonCommand.Image");
            compareSyncExportResultsBarButtonCommand.Text = "Export Results";
            compareSyncExportResultsXmlBarButtonCommand.Image = (Image)resources.GetObject("compareSyncExportResultsXmlBarButtonCommand.Image");
            compareSyncExportResultsXmlBarButtonCommand.Text = "Export Results Xml";
            barManager1.Commands.AddRange(new BarCommand[]
            {
                compareSyncBarButtonCommand,
                compareCheckAllBarButtonCommand,
                compareUnCheckAllBarButtonCommand,
                compareToggleSelectedBarButtonCommand,
                compareSyncExportResultsBarButtonCommand,
                compareSyncExportResultsXmlBarButtonCommand
            });
            barManager1.CustomizeEnabled = false;
            compareResultsMenuToolBar.Active = true;
            compareResultsMenuToolBar.CanClose = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanDockHostBottom = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanDockHostLeft = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanDockHostRight = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanDockHostTop = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanDrag = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            compareResultsMenuToolBar.CanFloat = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            syncLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            checkAllLink.BeginAGroup = true;
            checkAllLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            unCheckAllLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            toggleSelectedLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            exportResultsLink.BeginAGroup = true;
            exportResultsLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            exportResultsXmlLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            compareResultsMenuToolBar.CommandLinks.AddRange(new BarCommandLink[]
            {
                syncLink,
                checkAllLink,
                unCheckAllLink,
                toggleSelectedLink,
                exportResultsLink,
                exportResultsXmlLink
            });
            defaultSyncLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            defaultCheckAllLink.BeginAGroup = true;
            defaultCheckAllLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            defaultUnCheckAllLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            defaultToggleSelectedLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            defaultExportResultsLink.BeginAGroup = true;
            defaultExportResultsLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            defaultExportResultsXmlLink.DisplayStyle = BarCommandLinkDisplayStyle.ImageAndText;
            compareResultsMenuToolBar.DefaultCommandLinks.AddRange(new BarCommandLink[]
            {
                defaultSyncLink,
                defaultCheckAllLink,
                defaultUnCheckAllLink,
                defaultToggleSelectedLink,
                defaultExportResultsLink,
                defaultExportResultsXmlLink
            });
            compareResultsMenuToolBar.DockedRow = 0;
            compareResultsMenuToolBar.RequiresFullRow = true;
            barManager1.DockableToolBars.Add(compareResultsMenuToolBar);
            barManager1.HostContainerControl = this;
            barManager1.CommandClick += barManager1_CommandClick;
            //
            // barDockArea1
            //
            barDockArea1.BarManager = barManager1;
            barDockArea1.Dock = DockStyle.Left;
            barDockArea1.Location = new Point(0, 25);
            barDockArea1.Name = "barDockArea1";
            barDockArea1.Size = new Size(0, 359);
            barDockArea1.TabIndex = 0;
            barDockArea1.TabStop = false;
            //
            // barDockArea2
            //
            barDockArea2.BarManager = barManager1;
            barDockArea2.Dock = DockStyle.Top;
            barDockArea2.Location = new Point(0, 0);
            barDockArea2.Name = "barDockArea2";
            barDockArea2.Size = new Size(609, 25);
            barDockArea2.TabIndex = 1;
            barDockArea2.TabStop = false;
            //
            // barDockArea3
            //
            barDockArea3.BarManager = barManager1;
            barDockArea3.Dock = DockStyle.Right;
            barDockArea3.Location = new Point(609, 25);
            barDockArea3.Name = "barDockArea3";
            barDockArea3.Size = new Size(0, 359);
            barDockArea3.TabIndex = 2;
            barDockArea3.TabStop = false;
            //
            // barDockArea4
            //
            barDockArea4.BarManager = barManager1;
            barDockArea4.Dock = DockStyle.Bottom;
            barDockArea4.Location = new Point(0, 384);
            barDockArea4.Name = "barDockArea4";
            barDockArea4.Size = new Size(609, 0);
            barDockArea4.TabIndex = 3;
            barDockArea4.TabStop = false;
            //
            // splitContainer1
            //
            splitContainer1.Dock = DockStyle.Fill;
            splitContainer1.FixedPanel = FixedPanel.Panel1;
            splitContainer1.Location = new Point(0, 25);
            splitContainer1.Name = "splitContainer1";
            splitContainer1.Orientation = Orientation.Horizontal;
            splitContainer1.Panel1.Controls.Add(treeView1);
            splitContainer1.Panel2.Controls.Add(compareResultsStatistics1);
            splitContainer1.Panel2.Controls.Add(dataGridView1);
            splitContainer1.Size = new Size(609, 359);
            splitContainer1.SplitterDistance = 100;
            splitContainer1.TabIndex = 4;
            //
            // treeView1
            //
            treeView1.Dock = DockStyle.Fill;
            treeView1.Indent = 20;
            treeView1.Location = new Point(0, 0);
            treeView1.Name = "treeView1";
            treeView1.Size = new Size(609, 100);
            treeView1.TabIndex = 0;
            //
            // compareResultsStatistics1
            //
            compareResultsStatistics1.AutoScroll = true;
            compareResultsStatistics1.BackColor = SystemColors.Window;
            compareResultsStatistics1.BackgroundImage = (Image)resources.GetObject("compareResultsStatistics1.BackgroundImage");
            compareResultsStatistics1.BackgroundImageLayout = ImageLayout.None;
            compareResultsStatistics1.Dock = DockStyle.Fill;
            compareResultsStatistics1.Location = new Point(0, 0);
            compareResultsStatistics1.Name = "compareResultsStatistics1";
            compareResultsStatistics1.Size = new Size(609, 255);
            compareResultsStatistics1.Statistics = null;
            compareResultsStatistics1.TabIndex = 1;
            //
            // dataGridView1
            //
            dataGridView1.AllowUserToAddRows = false;
            dataGridView1.AllowUserToDeleteRows = false;
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.RowTemplate.Height = 26;
            dataGridView1.Size = new Size(609, 255);
            dataGridView1.TabIndex = 0;
            //
            // imageList1
            //
            imageList1.ImageStream = (ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            imageList1.TransparentColor = Color.Fuchsia;
            imageList1.Images.SetKeyName(0, "folder_blue_small.png");
            imageList1.Images.SetKeyName(1, "results.gif");
            imageList1.Images.SetKeyName(2, "error.gif");
            imageList1.Images.SetKeyName(3, "warning.gif");
            imageList1.Images.SetKeyName(4, "info.gif");
            imageList1.Images.SetKeyName(5, "add.gif");
            imageList1.Images.SetKeyName(6, "delete.gif");
            imageList1.Images.SetKeyName(7, "update.gif");
            imageList1.Images.SetKeyName(8, "add.gif");
            imageList1.Images.SetKeyName(9, "delete.gif");
            imageList1.Images.SetKeyName(10, "update.gif");
            //
            // CompareResults
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(splitContainer1);
            Controls.Add(barDockArea3);
            Controls.Add(barDockArea1);
            Controls.Add(barDockArea4);
            Controls.Add(barDockArea2);
            Name = "CompareResults";
            Size = new Size(609, 384);
            ((ISupportInitialize)barManager1).EndInit();
            splitContainer1.Panel1.ResumeLayout(false);
            splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)splitContainer1).EndInit();
            splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
        }
    }
}
