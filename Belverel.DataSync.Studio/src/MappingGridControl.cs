/*
 * A Windows Forms user control that pairs a toolbar with a DataGridView bound to a DataTable of
 * column mappings. Toolbar clicks arrive in tsbBar_StructureChanged, which removes rows or moves a
 * contiguous selected block one row up or down. Clicks it does not handle go to subscribers of
 * ContentsChangedHandler. Drag-and-drop of DataSchemaItem or DataLookupColumn objects either fills
 * a combo box cell or appends a row, then raises ContentsCheckedChangedHandler. The constructor
 * must run InitializeComponent before ConfigureGrid, because ConfigureGrid uses the toolbar and
 * grid that InitializeComponent creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;

internal sealed class MappingGridControl : UserControl
{
    /// <summary>
    /// Subscribers to toolbar actions; raised after rows are removed and for every action this
    /// control does not handle itself, with the click arguments passed through unchanged.
    /// </summary>
    private EventHandler<ToolStripBuilder2.ItemClickedArgs> ContentsChangedHandler;
    /// <summary>
    /// Subscribers told that a drop changed the grid contents; raised with EventArgs.Empty after a
    /// cell value is written or a row is appended.
    /// </summary>
    private EventHandler ContentsCheckedChangedHandler;

    /// <summary>
    /// Builds the toolbar buttons and reports their clicks; created and wired in ConfigureGrid.
    /// </summary>
    private MappingToolStripRenderer tsbBar;

    private IContainer components;

    private ToolStrip toolStrip1;

    private DataGridView dgView;

    /// <summary>
    /// Creating the controls first matters: ConfigureGrid reads toolStrip1 and the grid, which are
    /// null until InitializeComponent has run.
    /// </summary>
    public MappingGridControl()
    {
        InitializeComponent();
        ConfigureGrid();
    }

    /// <summary>
    /// Delegate.Combine keeps duplicates, so a handler added twice is invoked twice per action and
    /// needs two removals.
    /// </summary>
    public void AddActionRequestedHandler(EventHandler<ToolStripBuilder2.ItemClickedArgs> handler)
    {
        EventHandler<ToolStripBuilder2.ItemClickedArgs> handler2 = ContentsChangedHandler;
        EventHandler<ToolStripBuilder2.ItemClickedArgs> handler3;
        do
        {
            handler3 = handler2;
            // Lock-free add: the combined delegate is stored only if the field still holds the
            // value it was built from, otherwise the loop retries with the newer value.
            EventHandler<ToolStripBuilder2.ItemClickedArgs> value = (EventHandler<ToolStripBuilder2.ItemClickedArgs>)Delegate.Combine(handler3, handler);
            handler2 = System.Threading.Interlocked.CompareExchange(ref ContentsChangedHandler, value, handler3);
        }
        while ((object)handler2 != handler3);
    }

    /// <summary>
    /// Delegate.Remove drops the last occurrence of the handler; if it was never added, the list is
    /// unchanged, the exchange succeeds at once and the loop ends after one pass.
    /// </summary>
    public void RemoveActionRequestedHandler(EventHandler<ToolStripBuilder2.ItemClickedArgs> handler)
    {
        EventHandler<ToolStripBuilder2.ItemClickedArgs> handler2 = ContentsChangedHandler;
        EventHandler<ToolStripBuilder2.ItemClickedArgs> handler3;
        do
        {
            handler3 = handler2;
            // Same compare-and-swap loop as the add, so a concurrent add or remove is not lost.
            EventHandler<ToolStripBuilder2.ItemClickedArgs> value = (EventHandler<ToolStripBuilder2.ItemClickedArgs>)Delegate.Remove(handler3, handler);
            handler2 = System.Threading.Interlocked.CompareExchange(ref ContentsChangedHandler, value, handler3);
        }
        while ((object)handler2 != handler3);
    }

    /// <summary>
    /// This overload subscribes to the drag-and-drop change notification, not to the toolbar
    /// action.
    /// </summary>
    public void AddActionRequestedHandler(EventHandler handler)
    {
        EventHandler handler2 = this.ContentsCheckedChangedHandler;
        EventHandler handler3;
        do
        {
            handler3 = handler2;
            EventHandler value = (EventHandler)Delegate.Combine(handler3, handler);
            handler2 = System.Threading.Interlocked.CompareExchange(ref this.ContentsCheckedChangedHandler, value, handler3);
        }
        while ((object)handler2 != handler3);
    }

    /// <summary>
    /// Unsubscribes from the drop notification using the same retry loop; removing an absent
    /// handler leaves the list as it was.
    /// </summary>
    public void RemoveActionRequestedHandler(EventHandler handler)
    {
        EventHandler handler2 = ContentsCheckedChangedHandler;
        EventHandler handler3;
        do
        {
            handler3 = handler2;
            EventHandler value = (EventHandler)Delegate.Remove(handler3, handler);
            handler2 = System.Threading.Interlocked.CompareExchange(ref ContentsCheckedChangedHandler, value, handler3);
        }
        while ((object)handler2 != handler3);
    }

    /// <summary>
    /// The other methods reach the grid through this accessor rather than the field.
    /// </summary>
    public DataGridView GetMappingGrid()
    {
        return this.dgView;
    }

    /// <summary>
    /// Runs from the constructor. Each extra call would subscribe the click and drag handlers
    /// again, so a single click or drop would then be handled more than once.
    /// </summary>
    public void ConfigureGrid()
    {
        FormStyler.o(this);
        toolStrip1.Renderer = AppContext.o().amz().aox();
        this.tsbBar = new MappingToolStripRenderer(toolStrip1);
        // The toolbar is rebuilt for the current DPI; a factor of 1.0 means 96 DPI.
        this.tsbBar.Rebuild(this.DeviceDpi / 96.0f);
        // Every toolbar click is routed to tsbBar_StructureChanged, which decides from the item's
        // tag what to do.
        this.tsbBar.AddItemClickedHandler(tsbBar_StructureChanged);
        // Without AllowDrop the grid raises neither DragOver nor DragDrop, and both handlers below
        // would stay silent.
        this.GetMappingGrid().AllowDrop = true;
        // 22 pixels at 96 DPI becomes 33 at 144 DPI (factor 1.5), which replaces the unscaled
        // heights set in InitializeComponent.
        this.GetMappingGrid().ColumnHeadersHeight = DpiScaler.ScaleInt(22, this.DeviceDpi / 96.0f);
        this.GetMappingGrid().RowTemplate.Height = DpiScaler.ScaleInt(22, this.DeviceDpi / 96.0f);
        this.GetMappingGrid().DragOver += TableStoreDesignerPanel_DragOver;
        this.GetMappingGrid().DragDrop += TableStoreDesignerPanel_DragDrop;
    }

    /// <summary>
    /// Dispatches on the clicked item's tag. Three tags are handled here; any other tag is
    /// forwarded to ContentsChangedHandler subscribers.
    /// </summary>
    private void tsbBar_StructureChanged(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        // A pending cell edit is committed first so that row moves and deletes act on the
        // committed values.
        if (this.GetMappingGrid() != null && this.GetMappingGrid().IsCurrentCellInEditMode)
        {
            this.GetMappingGrid().EndEdit();
        }

        // When the grid is not bound to a DataTable, the method does nothing at all, and even
        // unrecognised actions are not forwarded.
        DataTable dt = GetMappingGrid().DataSource as DataTable;
        if (dt != null)
        {
            string action = e.GetTag();
            // These lookup values are the same ones passed as the second argument to the first
            // three buttons in MappingToolStripRenderer, which is what ties each of those buttons
            // to its branch here.
            if (action == StringLookup.o(-85475009))
            {
                // An empty table removes nothing and raises no event.
                if (dt.Rows.Count > 0)
                {
                    // With several rows selected, rows are removed through the grid until nothing
                    // is left selected; with one row, the current row is removed from the table.
                    if (this.GetMappingGrid().SelectedRows.Count > 1)
                    {
                        while (this.GetMappingGrid().SelectedRows.Count > 0)
                        {
                            // Index 0 is taken each time because the selection shrinks after every
                            // removal; the loop ends when the collection is empty.
                            this.GetMappingGrid().Rows.Remove(this.GetMappingGrid().SelectedRows[0]);
                        }
                    }
                    else
                    {
                        // With zero or one selected row, the grid's current row decides which
                        // table row is removed.
                        dt.Rows.RemoveAt(GetMappingGrid().CurrentRow.Index);
                    }
                    // Listeners are told only when rows were removed, while unrecognised actions
                    // are always passed on below.
                    ContentsChangedHandler?.Invoke(this, e);
                }
            }
            else if (action == StringLookup.o(-85475612))
            {
                if (GetMappingGrid().SelectedRows.Count > 0)
                {
                    // Moving down takes the row just below the first contiguous block and
                    // reinserts it at the top of that block. Selection 3..5 moves row 6 to index
                    // 3, so the block ends up at 4..6.
                    Tuple<int, int> indexRange = GetSelectedRowSpan(this.GetMappingGrid().SelectedRows);
                    // A block that already ends at the last grid row has nothing below it, so
                    // nothing moves.
                    if (indexRange.Item2 < this.GetMappingGrid().Rows.Count - 1)
                    {
                        // The row is moved by copying its values into a new row, so the moved row
                        // is a fresh DataRow whose RowState is Added.
                        object[] cells = dt.Rows[indexRange.Item2 + 1].ItemArray;
                        dt.Rows.RemoveAt(indexRange.Item2 + 1);
                        DataRow row = dt.NewRow();
                        row.ItemArray = cells;
                        dt.Rows.InsertAt(row, indexRange.Item1);
                    }
                }
            }
            else if (action == StringLookup.o(-85475755))
            {
                if (this.GetMappingGrid().SelectedRows.Count > 0)
                {
                    // Moving up takes the row just above the last contiguous block and reinserts
                    // it at the block's last index. Selection 3..5 moves row 2 to index 5, so the
                    // block ends up at 2..4.
                    Tuple<int, int> indexRange = GetReverseSelectedRowSpan(this.GetMappingGrid().SelectedRows);
                    // A block starting at index 0 has nothing above it, so nothing moves; this
                    // branch and the move-down branch raise no event.
                    if (indexRange.Item1 > 0)
                    {
                        object[] cells = dt.Rows[indexRange.Item1 - 1].ItemArray;
                        dt.Rows.RemoveAt(indexRange.Item1 - 1);
                        DataRow row = dt.NewRow();
                        row.ItemArray = cells;
                        dt.Rows.InsertAt(row, indexRange.Item2);
                    }
                }
            }
            else
            {
                // Tags not matched above, including those of the last four toolbar buttons, reach
                // subscribers here without any change to the table.
                ContentsChangedHandler?.Invoke(this, e);
            }
        }
    }

    /// <summary>
    /// Gives the lowest and highest index of the first contiguous run. An empty selection makes Min
    /// throw, so callers check for a selection first.
    /// </summary>
    internal static Tuple<int, int> GetSelectedRowSpan(DataGridViewSelectedRowCollection list)
    {
        var selected = GetLeadingContiguousRows(list);
        return new Tuple<int, int>(selected.Min(), selected.Max());
    }

    /// <summary>
    /// Lowest and highest index of the run that ends at the highest selected index. For 2,4,5 this
    /// gives (4,5); like GetSelectedRowSpan, it throws if the selection is empty.
    /// </summary>
    internal static Tuple<int, int> GetReverseSelectedRowSpan(DataGridViewSelectedRowCollection list)
    {
        var selected = GetDescendingRunRows(list);
        return new Tuple<int, int>(selected.Min(), selected.Max());
    }

    /// <summary>
    /// Cuts the sorted indexes at the first gap: 2,3,5 gives 2,3.
    /// </summary>
    internal static List<int> GetLeadingContiguousRows(DataGridViewSelectedRowCollection list)
    {
        List<int> selected = GetSortedRowIndexes(list);
        // The first index is always kept; the first gap returns the indexes before it.
        for (int idx = 0; idx < selected.Count; idx++)
        {
            if (idx > 0 && selected[idx] != selected[idx - 1] + 1)
            {
                return selected.Take(idx).ToList();
            }
        }
        return selected;
    }

    /// <summary>
    /// Walks the sorted indexes from the top and keeps only the run that ends at the highest one:
    /// 2,4,5 gives 5,4. The starting 0 for previous is never compared because the first item is
    /// always taken.
    /// </summary>
    internal static List<int> GetDescendingRunRows(DataGridViewSelectedRowCollection list)
    {
        // Example: 2,4,5 walks 5 (taken), 4 (equals 5-1, taken), 2 (not 4-1, skipped) and returns
        // 5,4. Indexes below a gap are skipped without ending the loop.
        List<int> selected = GetSortedRowIndexes(list);
        int previous = 0;
        List<int> range = new List<int>();
        for (int idx = selected.Count - 1; idx >= 0; idx--)
        {
            if (range.Count == 0 || selected[idx] == previous - 1)
            {
                previous = selected[idx];
                range.Add(previous);
            }
        }

        return range;
    }

    /// <summary>
    /// Sorting makes both run helpers independent of the order in which the grid lists its selected
    /// rows; an empty selection gives an empty list.
    /// </summary>
    internal static List<int> GetSortedRowIndexes(DataGridViewSelectedRowCollection list)
    {
        List<int> selected = new List<int>();
        foreach (DataGridViewRow row in list)
        {
            selected.Add(row.Index);
        }
        selected.Sort();
        return selected;
    }

    /// <summary>
    /// Same commit as at the start of tsbBar_StructureChanged, so the bound DataTable holds the
    /// value still being typed before callers read it.
    /// </summary>
    public void CommitEdits()
    {
        if (this.GetMappingGrid() != null && this.GetMappingGrid().IsCurrentCellInEditMode)
        {
            this.GetMappingGrid().EndEdit();
        }
    }

    /// <summary>
    /// Handles the two accepted payload types in two separate blocks. Each block writes into a
    /// combo box cell under the cursor or appends a row when the drop lands on empty grid space.
    /// </summary>
    private void TableStoreDesignerPanel_DragDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(typeof(DataSchemaItem)))
        {
            DataSchemaItem column = (DataSchemaItem)e.Data.GetData(typeof(DataSchemaItem));

            // DragEventArgs carries screen coordinates; HitTest needs grid client coordinates.
            Point clientPoint = this.GetMappingGrid().PointToClient(new Point(e.X, e.Y));
            // Empty grid area yields the type None, which selects the append-a-row branch below.
            DataGridView.HitTestInfo hitTest = this.GetMappingGrid().HitTest(clientPoint.X, clientPoint.Y);

            if (hitTest != null)
            {
                if (hitTest.Type == DataGridViewHitTestType.Cell)
                {
                    // Drops onto a cell are accepted only in combo box columns, and only when the
                    // dragged name is one of the column's items.
                    if (this.GetMappingGrid().Columns[hitTest.ColumnIndex].GetType() == typeof(DataGridViewComboBoxColumn))
                    {
                        DataGridViewComboBoxColumn cmbColumn = this.GetMappingGrid().Columns[hitTest.ColumnIndex] as DataGridViewComboBoxColumn;
                        if (cmbColumn != null)
                        {
                            // The loop keeps running after a match, but once the cell holds the
                            // new name the second test fails, so a column that lists the name
                            // twice still raises only one event.
                            for (int i = 0; i < cmbColumn.Items.Count; i++)
                            {
                                // Writing only when the value differs avoids raising a change
                                // notice for a drop that changes nothing.
                                if (cmbColumn.Items[i].ToString() == column.ColumnDisplayNameA && (this.GetMappingGrid().Rows[hitTest.RowIndex].Cells[hitTest.ColumnIndex].Value as string) != column.ColumnDisplayNameA)
                                {
                                    this.GetMappingGrid().Rows[hitTest.RowIndex].Cells[hitTest.ColumnIndex].Value = column.ColumnDisplayNameA;
                                    ContentsCheckedChangedHandler?.Invoke(this, EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
                else if (hitTest.Type == DataGridViewHitTestType.None)
                {
                    object dataSource = this.GetMappingGrid().DataSource;
                    DataTable table = dataSource as DataTable;
                    if (table != null)
                    {
                        DataSchemaItem dataColumn = e.Data.GetData(typeof(DataSchemaItem)) as DataSchemaItem;
                        if (dataColumn != null && table != null)
                        {
                            // The twelve values are matched by position to the bound table's
                            // columns, so their order must follow that table's column order; the
                            // seventh value is always false.
                            table.Rows.Add(new object[] { dataColumn.ColumnDisplayNameA, dataColumn.Unique, dataColumn.DataType.FullName, dataColumn.Length, dataColumn.AllowNull, dataColumn.ColumnDisplayNameB, false, dataColumn.ReadOnly, dataColumn.Dynamic, dataColumn.Lookup, dataColumn.LookupName, dataColumn.LookupColumnName });
                            ContentsCheckedChangedHandler?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }

            }
        }

        // This is not an else branch, so a data object that carries both types is applied twice,
        // once for each type.
        if (e.Data.GetDataPresent(typeof(DataLookupColumn)))
        {
            DataLookupColumn column = (DataLookupColumn)e.Data.GetData(typeof(DataLookupColumn));

            Point clientPoint = this.GetMappingGrid().PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo hitTest = this.GetMappingGrid().HitTest(clientPoint.X, clientPoint.Y);

            if (hitTest != null)
            {
                if (hitTest.Type == DataGridViewHitTestType.Cell)
                {
                    if (this.GetMappingGrid().Columns[hitTest.ColumnIndex].GetType() == typeof(DataGridViewComboBoxColumn))
                    {
                        DataGridViewComboBoxColumn cmbColumn = this.GetMappingGrid().Columns[hitTest.ColumnIndex] as DataGridViewComboBoxColumn;
                        if (cmbColumn != null)
                        {
                            for (int i = 0; i < cmbColumn.Items.Count; i++)
                            {
                                // Same rule as for schema items, but matched by the lookup
                                // column's Name.
                                if (cmbColumn.Items[i].ToString() == column.Name && (this.GetMappingGrid().Rows[hitTest.RowIndex].Cells[hitTest.ColumnIndex].Value as string) != column.Name)
                                {
                                    this.GetMappingGrid().Rows[hitTest.RowIndex].Cells[hitTest.ColumnIndex].Value = column.Name;
                                    ContentsCheckedChangedHandler?.Invoke(this, EventArgs.Empty);
                                }
                            }
                        }
                    }
                }
                else if (hitTest.Type == DataGridViewHitTestType.None)
                {
                    object dataSource = this.GetMappingGrid().DataSource;
                    DataTable table = dataSource as DataTable;
                    if (table != null)
                    {
                        DataLookupColumn dataColumn = e.Data.GetData(typeof(DataLookupColumn)) as DataLookupColumn;
                        if (dataColumn != null && table != null)
                        {
                            // Lookup columns get length -1, no second column name, and read-only
                            // and lookup flags set to true.
                            table.Rows.Add(new object[] { dataColumn.Name, false, dataColumn.DataType.FullName, -1, dataColumn.AllowNull, null, false, true, false, true, dataColumn.LookupName, dataColumn.LookupColumnName });
                            ContentsCheckedChangedHandler?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Must agree with TableStoreDesignerPanel_DragDrop. If it allowed Copy in places the drop
    /// handler ignores, a drop would show success and change nothing.
    /// </summary>
    private void TableStoreDesignerPanel_DragOver(object sender, DragEventArgs e)
    {
        // Copy is shown only where the drop handler would act: a combo box cell or empty grid
        // space.
        if (e.Data.GetDataPresent(typeof(DataSchemaItem)) || e.Data.GetDataPresent(typeof(DataLookupColumn)))
        {
            Point clientPoint = this.GetMappingGrid().PointToClient(new Point(e.X, e.Y));
            DataGridView.HitTestInfo hitTest = this.GetMappingGrid().HitTest(clientPoint.X, clientPoint.Y);

            if (hitTest != null)
            {
                if (hitTest.Type == DataGridViewHitTestType.Cell)
                {
                    if (this.GetMappingGrid().Columns[hitTest.ColumnIndex].GetType() == typeof(DataGridViewComboBoxColumn))
                    {
                        e.Effect = DragDropEffects.Copy;
                        return;
                    }
                }
                else if (hitTest.Type == DataGridViewHitTestType.None)
                {
                    e.Effect = DragDropEffects.Copy;
                    return;
                }
            }
        }

        // Any other payload or position, such as a header or a non-combo cell, refuses the drop.
        e.Effect = DragDropEffects.None;
    }

    /// <summary>
    /// Releases the designer container when it exists, then lets the base class dispose the child
    /// controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the toolbar and the grid with sizes at 96 DPI; ConfigureGrid later replaces the
    /// 22-pixel header and row heights with DPI-scaled values. The grid fills the space left below
    /// the toolbar.
    /// </summary>
    private void InitializeComponent()
    {
        this.toolStrip1 = new ToolStrip();
        this.dgView = new DataGridView();
        ((System.ComponentModel.ISupportInitialize)this.dgView).BeginInit();
        this.SuspendLayout();
        // 
        // toolStrip1
        // 
        this.toolStrip1.Location = new System.Drawing.Point(0, 0);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStrip1.Size = new System.Drawing.Size(543, 25);
        this.toolStrip1.TabIndex = 5;
        this.toolStrip1.Text = "toolStrip1";
        // 
        // dgView
        // 
        this.dgView.BorderStyle = System.Windows.Forms.BorderStyle.None;
        this.dgView.ColumnHeadersHeight = 22;
        this.dgView.RowTemplate.Height = 22;
        this.dgView.Dock = DockStyle.Fill;
        this.dgView.Location = new System.Drawing.Point(0, 25);
        this.dgView.Name = "dgView";
        this.dgView.Size = new System.Drawing.Size(543, 242);
        this.dgView.TabIndex = 6;
        // 
        // TableStoreDesignerPanel
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = SystemColors.Window;
        this.Controls.Add(this.dgView);
        this.Controls.Add(this.toolStrip1);
        this.Name = "TableStoreDesignerPanel";
        this.Size = new System.Drawing.Size(543, 267);
        ((System.ComponentModel.ISupportInitialize)this.dgView).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    /// <summary>
    /// Fills the toolbar: seven image-and-text buttons split into three groups by two separators.
    /// </summary>
    private sealed class MappingToolStripRenderer : ToolStripBuilder2
    {
        public MappingToolStripRenderer(ToolStrip strip) : base(strip)
        {
        }

        /// <summary>
        /// Each button gets text, a tag and an image, all from lookup values. The tags of the first
        /// three buttons match the branches in tsbBar_StructureChanged.
        /// </summary>
        public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
        {
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475769), StringLookup.o(-85475755), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475807))));
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475820), StringLookup.o(-85475612), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475598))));
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475677), StringLookup.o(-85475009), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475658))));
            // This tag and those of the three buttons below match no branch in
            // tsbBar_StructureChanged, so their clicks go only to ContentsChangedHandler
            // subscribers.
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85460662), StringLookup.o(-85474834), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475487))));
            layout.AddSeparator(toolStrip);
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475508), StringLookup.o(-85474957), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475492))));
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475575), StringLookup.o(-85474987), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475559))));
            layout.AddSeparator(toolStrip);
            layout.AddImageTextButton(toolStrip, StringLookup.o(-85475382), StringLookup.o(-85475065), Image.FromStream(this.OpenImageStream(StringLookup.o(-85475364))));
        }
    }
}
