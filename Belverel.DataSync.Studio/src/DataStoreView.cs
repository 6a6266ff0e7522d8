/*
 * Shows a DataTableStore in a read-only virtual-mode grid, with a status bar and an export
 * toolbar. BindDataStore takes ownership of the store and disposes the previous one. It builds one
 * hidden text column per view column, sets the row count and status, then RefreshColumns swaps in
 * type-specific columns and makes every column visible. The grid holds no cell data:
 * CellValueNeeded reads each value from the store on demand. Toolbar buttons pass their tag to
 * OnToolbarItemClicked, which runs the matching exporter on the bound store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Belverel.DataSync;

internal sealed partial class DataStoreView : UserControl
{
    /// <summary>
    /// Owned by this view: it is disposed when a different store is bound, and in Dispose.
    /// </summary>
    DataTableStore store = null;
    ToolbarBinder toolbar;
    StatusBarBinder statusBar;

    public DataStoreView()
    {
        InitializeComponent();

        FormStyler.ApplyTo(this);

        // Theme overrides
        toolStrip.Renderer = AppContext.GetInstance().GetStyleManager().GetMenuStripRenderer();
        statusStrip.Renderer = AppContext.GetInstance().GetStyleManager().GetStatusStripRenderer();

        toolbar = new ToolbarBinder(toolStrip);
        // Scale factor relative to 96 DPI, e.g. 144 DPI gives 1.5. The same factor is used for the
        // status bar, the grid heights and the column widths.
        toolbar.Rebuild(this.DeviceDpi / 96f);
        toolbar.AddItemClickedHandler(OnToolbarItemClicked);

        statusBar = new StatusBarBinder(statusStrip);
        // This call also creates the two status labels that SetStatus writes to, so it has to run
        // before any store is bound.
        statusBar.ApplyScaleFactor(this.DeviceDpi / 96f);

        dataGridView1.CellValueNeeded += dataGridView1_CellValueNeeded;
        // With VirtualMode on, the grid asks for every displayed cell through CellValueNeeded
        // instead of storing values itself.
        dataGridView1.VirtualMode = true;

        dataGridView1.ColumnHeadersHeight = DpiScaler.ScaleInt(22, this.DeviceDpi / 96f);
        dataGridView1.RowTemplate.Height = DpiScaler.ScaleInt(22, this.DeviceDpi / 96f);

        // Overrides the header colors set in InitializeComponent.
        header.BackColor = Color.FromArgb(245, 204, 132);
        header.ForeColor = Color.Black;
    }

    public DataTableStore GetDataStore()
    {
        return store;
    }

    public void BindDataStore(DataTableStore dataStore)
    {
        // Ensure we clear down any previous data.
        dataGridView1.RowCount = 0;
        dataGridView1.Columns.Clear();

        // Dispose of any previous DataStore, make sure to release all files.
        if (store != null && store != dataStore)
            store.Dispose();

        // The previous store was disposed just above unless it is the same instance being bound
        // again, which then stays alive as the current store.
        store = dataStore;

        // Passing null leaves an empty grid with no columns, and the status bar is not updated on
        // this path.
        if (store == null)
            return;

        dataGridView1.RowCount = 0;
        dataGridView1.Columns.Clear();

        // Columns start hidden and unsortable. ApplyToDataGrid replaces some of them by data type
        // and then makes all of them visible.
        dataGridView1.Columns.AddRange(store.ViewColumns.Select(v => new DataGridViewTextBoxColumn()
        {
            DataPropertyName = v.ColumnName,
            HeaderText = v.ColumnName,
            FillWeight = 1,
            AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
            SortMode = DataGridViewColumnSortMode.NotSortable,
            Visible = false
        }).ToArray());

        // Set before SetStatus, which reads the record count back from the grid.
        dataGridView1.RowCount = GetDataStore().Rows.Count;

        SetStatus();

        RefreshColumns();
    }

    public string GetHeaderText()
    {
        return header.Text;
    }

    public void SetHeaderText(string text)
    {
        header.Text = text;
    }

    private DataGridView DataGridView
    {
        get
        {
            return dataGridView1;
        }
    }

    /// <summary>
    /// e.ColumnIndex is a grid position. ViewColumns maps it to the column's index within the store
    /// row, so the grid can show a subset or reordering of the store's columns.
    /// </summary>
    void dataGridView1_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
    {
        // Hit the store for the value 
        var val = this.GetDataStore().Rows[e.RowIndex][this.GetDataStore().ViewColumns[e.ColumnIndex].Index];

        if ((val != null) && (val is string))
        {
            // Strings longer than 32768 characters are cut to their first 32768 characters, and
            // only the displayed value is shortened.
            string v = (string)val;

            if (v.Length > 32768)
                e.Value = v.Substring(0, 32768);
            else
                e.Value = val;
        }
        else
        {
            e.Value = val;
        }

        // Applies only when the store has key columns. A duplicate row gets an error marker whose
        // text shows the duplicated key, or NULL when the key is null.
        if (GetDataStore().KeyColumns.Count > 0 && GetDataStore().DuplicateKeys.ContainsKey(e.RowIndex))
        {
            this.dataGridView1.Rows[e.RowIndex].ErrorText = string.Format("Duplicate Key '{0}'", GetDataStore().DuplicateKeys[e.RowIndex] ?? "NULL");
        }
    }

    private void SetStatus()
    {
        if (this.dataGridView1 != null && GetDataStore() != null)
        {
            // Example: 120 rows with 3 duplicate keys shows "Records: 117 of 120" and "Duplicate
            // Keys: 3".
            if (GetDataStore().KeyColumns.Count > 0 && GetDataStore().HasDuplicates)
            {
                // GetStatusStrip here is the binder's own method and returns the left status
                // label, not the strip.
                statusBar.GetStatusStrip().Text = string.Format("Records: {0} of {1}", this.dataGridView1.RowCount - GetDataStore().DuplicateKeys.Count, this.dataGridView1.RowCount);
                statusBar.SpringLabel().Text = string.Format("Duplicate Keys: {0}", GetDataStore().DuplicateKeys.Count);
            }
            else
            {
                statusBar.GetStatusStrip().Text = string.Format("Records: {0}", this.dataGridView1.RowCount);
                statusBar.SpringLabel().Text = string.Empty;
            }
        }
        else
        {
            statusBar.GetStatusStrip().Text = string.Empty;
            statusBar.SpringLabel().Text = string.Empty;
        }
    }

    public void RefreshColumns()
    {
        ApplyToDataGrid(GetDataStore(), dataGridView1, true);
    }

    private void ApplyToDataGrid(DataTableStore dataStore, DataGridView grid, bool readOnly)
    {
        if (dataStore == null)
            return;

        if (grid == null)
            return;

        var styleManager = AppContext.GetInstance().GetStyleManager();
        // Every column gets one width: the style manager's default width scaled by the DPI factor.
        int width = DpiScaler.ScaleInt(styleManager.GetDefaultColumnWidth(), this.DeviceDpi / 96f);

        // Requires the grid to already hold at least ViewColumns.Count columns in view order, as
        // BindDataStore creates them.
        for (int i = 0; i < dataStore.ViewColumns.Count; i++)
        {
            DataTableStoreColumn column = dataStore.Columns[dataStore.ViewColumns[i].Index];

            grid.Columns[i].HeaderText = column.DisplayName;
            grid.Columns[i].Width = width;
            grid.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            grid.Columns[i].DefaultCellStyle.NullValue = "NULL";
            grid.Columns[i].FillWeight = 1;

            // Date, DateTimeOffset and DateTime columns keep the text column and only get a
            // display format from the style manager.
            if (column.DataType == typeof(Date))
            {
                grid.Columns[i].DefaultCellStyle.Format = styleManager.GetDateFormat();
            }
            else if (column.DataType == typeof(DateTimeOffset))
            {
                grid.Columns[i].DefaultCellStyle.Format = styleManager.GetDateTimeOffsetFormat();
            }
            else if (column.DataType == typeof(DateTime))
            {
                grid.Columns[i].DefaultCellStyle.Format = styleManager.GetDateTimeFormat();
            }
            else if (column.DataType == typeof(bool))
            {
                // The true argument makes the check box three-state, so a null value can be shown
                // as indeterminate.
                var checkBoxColumn = new DataGridViewCheckBoxColumn(true)
                {
                    DataPropertyName = column.ColumnName,
                    HeaderText = column.DisplayName,
                    ReadOnly = readOnly,
                    Width = width,
                    FillWeight = 1,
                    Visible = false
                };
                checkBoxColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                // Insert at i followed by RemoveAt(i + 1) swaps the column in place. The old
                // column shifts to i + 1 and is removed, so positions and count stay aligned with
                // ViewColumns. Settings made above on the old column are lost, which is why each
                // replacement sets its own width and null text.
                grid.Columns.Insert(i, checkBoxColumn);
                grid.Columns.RemoveAt(i + 1);
            }
            else if (column.DataType == typeof(byte[]))
            {
                var textColumn = new DataGridViewTextBoxColumn()
                {
                    DataPropertyName = column.ColumnName,
                    HeaderText = column.DisplayName,
                    Visible = false
                };
                textColumn.DefaultCellStyle.NullValue = "NULL";
                textColumn.Width = width;
                textColumn.FillWeight = 1;

                grid.Columns.Insert(i, textColumn);
                grid.Columns.RemoveAt(i + 1);
            }
            else if (column.DataType == typeof(string[]))
            {
                var stringArrayColumn = new TemplateTextColumn()
                {
                    DataPropertyName = column.ColumnName,
                    HeaderText = column.DisplayName,
                    DefaultCellStyle = { NullValue = "NULL" },
                    Width = width,
                    FillWeight = 1,
                    Visible = false
                };

                grid.Columns.Insert(i, stringArrayColumn);
                grid.Columns.RemoveAt(i + 1);
            }
            else if (column.DataType == typeof(int[]))
            {
                var intArrayColumn = new TextBoxGridColumn()
                {
                    DataPropertyName = column.ColumnName,
                    HeaderText = column.DisplayName,
                    DefaultCellStyle = { NullValue = "NULL" },
                    Width = width,
                    FillWeight = 1,
                    Visible = false
                };

                grid.Columns.Insert(i, intArrayColumn);
                grid.Columns.RemoveAt(i + 1);
            }
            else if (column.DataType == typeof(long[]))
            {
                var longArrayColumn = new TemplatedTextBoxColumn()
                {
                    DataPropertyName = column.ColumnName,
                    HeaderText = column.DisplayName,
                    DefaultCellStyle = { NullValue = "NULL" },
                    Width = width,
                    FillWeight = 1,
                    Visible = false
                };

                grid.Columns.Insert(i, longArrayColumn);
                grid.Columns.RemoveAt(i + 1);
            }

            // When a replacement was inserted, grid.Columns[i] now refers to it.
            if (readOnly)
                grid.Columns[i].ReadOnly = true;
        }

        if (readOnly)
            grid.ReadOnly = true;

        // All columns were created hidden and are shown only after every replacement is done.
        foreach (DataGridViewColumn gridColumn in grid.Columns)
            gridColumn.Visible = true;
    }

    #region Commands

    void OnToolbarItemClicked(object sender, ToolStripBuilder2.ItemClickedArgs e)
    {
        // Without a bound store, every toolbar click is ignored.
        if (GetDataStore() == null)
            return;

        // The tags match those registered by ToolbarBinder. An unknown tag does nothing.
        switch (e.GetTag())
        {
            case "ExportCsv":
                new DataTableCsvExporter().ExportToCsv(GetDataStore());
                break;
            case "ExportExcel":
                new DataTableExporter().Export(GetDataStore());
                break;
            case "ExportJson":
                new JsonExporter().ExportToJson(GetDataStore());
                break;
            case "ExportXml":
                new DataTableExporter2().ExportToXml(GetDataStore());
                break;
        }
    }

    #endregion

    private sealed class StatusBarBinder : StatusStripController
    {
        /// <summary>
        /// Both labels stay null until ApplyScaleFactor runs.
        /// </summary>
        private ToolStripStatusLabel statusLabel;
        private ToolStripStatusLabel springLabel;

        public StatusBarBinder(StatusStrip statusStrip) : base(statusStrip)
        {
        }

        /// <summary>
        /// Hides the base method, so callers through this type get the left label, while
        /// base.GetStatusStrip() is still used to reach the strip's items.
        /// </summary>
        public new ToolStripStatusLabel GetStatusStrip()
        {
            return statusLabel;
        }

        public ToolStripStatusLabel SpringLabel()
        {
            return springLabel;
        }

        public override void ApplyScaleFactor(float scale)
        {
            base.ApplyScaleFactor(scale);

            statusLabel = new ToolStripStatusLabel();
            // Spring makes this label take the strip's remaining width. Each call to
            // ApplyScaleFactor adds another pair of labels.
            springLabel = new ToolStripStatusLabel() { Spring = true };

            base.GetStatusStrip().Items.AddRange(new ToolStripItem[] { statusLabel, springLabel });
        }
    }

    private sealed class ToolbarBinder : ToolStripBuilder2
    {
        public ToolbarBinder(ToolStrip toolStrip) : base(toolStrip)
        {
        }

        public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
        {
            // The second argument is the tag that OnToolbarItemClicked switches on.
            layout.AddImageTextButton(this.toolStrip, "Excel", "ExportExcel", Image.FromStream(OpenImageStream("export_excel.png")));
            layout.AddImageTextButton(this.toolStrip, "CSV", "ExportCsv", Image.FromStream(OpenImageStream("export_csv.png")));
            layout.AddImageTextButton(this.toolStrip, "XML", "ExportXml", Image.FromStream(OpenImageStream("export_xml.png")));
            layout.AddImageTextButton(this.toolStrip, "JSON", "ExportJson", Image.FromStream(OpenImageStream("export_json.png")));
        }
    }
}
