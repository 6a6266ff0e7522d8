/*
 * A WinForms user control that shows a DataTableStore in a virtual-mode grid, with a toolbar of
 * export commands and a status strip for row and duplicate-key counts. Assigning DataSource
 * empties the grid, disposes any previous store, adds hidden text columns in ViewColumns order,
 * sets RowCount, refreshes the status text and then calls FormatGrid. FormatGrid swaps some typed
 * columns in place at the same index and finally makes every column visible. After that,
 * CellValueNeeded reads each cell from the store through the same ViewColumns mapping. Toolbar
 * clicks pass the current store to an export action, and the store is disposed when it is replaced
 * or when the control is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Studio.Actions;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Preview grid for a DataTableStore. The grid runs in virtual mode, so cell values are fetched
    /// from the store on demand rather than bound.
    /// </summary>
    internal class DataPreview : UserControl
    {
        /// <summary>
        /// The handler is attached and virtual mode is turned on only here, and every later store
        /// assignment reuses them. The toolbar renderer comes from the application settings.
        /// </summary>
        public DataPreview()
        {
            InitializeComponent();
            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();
            DataGrid.CellValueNeeded += DataGrid_CellValueNeeded;
            DataGrid.VirtualMode = true;
        }

        /// <summary>
        /// Dispose reads and clears this field directly instead of going through the property, so
        /// disposing does not also run the setter's grid reset.
        /// </summary>
        private DataTableStore _dataSource;

        public DataTableStore DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // The grid is emptied before the old store is disposed, so CellValueNeeded is not
                // asked for rows while the old store is being released. When null is assigned, the
                // setter stops after the next block with an empty grid, and the status labels keep
                // their previous text.
                DataGrid.RowCount = 0;
                DataGrid.Columns.Clear();
                // The control owns the store it is given. The previous store is disposed only when
                // a different one is assigned, so assigning the same instance again keeps it
                // alive.
                if (_dataSource != null && _dataSource != value)
                    _dataSource.Dispose();

                _dataSource = value;
                if (_dataSource != null)
                {
                    DataGrid.RowCount = 0;
                    DataGrid.Columns.Clear();

                    // Columns are added hidden and in ViewColumns order. The grid's column index i
                    // maps to DataSource.ViewColumns[i]. FormatGrid relies on this order and makes
                    // every column visible once formatting is done.
                    DataGrid.Columns.AddRange(DataSource.ViewColumns.Select(dc =>
                       new DataGridViewTextBoxColumn
                       {
                           DataPropertyName = dc.ColumnName,
                           HeaderText = dc.ColumnName,
                           FillWeight = 1f,
                           AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                           SortMode = DataGridViewColumnSortMode.NotSortable,
                           Visible = false
                       }).ToArray());

                    // Setting RowCount after the columns exist is what makes the grid start asking
                    // for cell values.
                    DataGrid.RowCount = DataSource.Rows.Count;

                    // This must come after RowCount is set, because the status text is built from
                    // DataGrid.RowCount.
                    DataGrid_DataSourceChanged();
                    // This runs last because it edits the columns added above by their index and
                    // only then makes them visible.
                    FormatGrid();
                }
            }
        }

        /// <summary>
        /// A value of -1 means no scale factor has been recorded yet. FormatGrid treats that case
        /// as a factor of 1.
        /// </summary>
        private float scaleX = -1;

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Only the first scale factor is recorded. Later rescaling does not change the width
            // that FormatGrid uses for columns.
            if (scaleX == -1)
                scaleX = factor.Width;

            base.ScaleControl(factor, specified);
        }

        private void DataGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // The grid column index is turned into the store's column index through ViewColumns.
            // Hidden store columns are never shown.
            var value = DataSource.Rows[e.RowIndex][DataSource.ViewColumns[e.ColumnIndex].Index];

            if (value != null && value is string)
            {
                var str = (string)value;

                // Long strings are cut to 32,768 characters for display only. The store keeps the
                // full value.
                e.Value = str.Length > 32768 ? str.Substring(0, 32768) : value;
            }
            else
            {
                // Non-string values go to the grid unchanged. A null value is then shown through
                // the column's NullValue, which FormatGrid sets to "(null)", and dates are shown
                // through the column's Format.
                e.Value = value;
            }

            // DuplicateKeys is looked up by row index. Its value is the key that repeats, and a
            // null key is shown as "(null)" in the row's error icon tooltip.
            if (DataSource.KeyColumns.Count > 0 && DataSource.DuplicateKeys.ContainsKey(e.RowIndex))
                DataGrid.Rows[e.RowIndex].ErrorText = $"Duplicate Row based on Key '{DataSource.DuplicateKeys[e.RowIndex] ?? "(null)"}'.";
        }

        /// <summary>
        /// This is a read-only alias for dataGridView1. The public FormatGrid() passes the field
        /// itself, which is the same grid.
        /// </summary>
        private DataGridView DataGrid => dataGridView1;

        /// <summary>
        /// The DataSource setter calls this directly after RowCount is set; it is not hooked to any
        /// event. Counts use the N0 format, so 1,000 rows with no duplicates shows "1,000 Rows",
        /// with the group separator of the current culture.
        /// </summary>
        private void DataGrid_DataSourceChanged()
        {
            if (DataGrid != null && DataSource != null)
            {
                if (DataSource.KeyColumns.Count > 0 && DataSource.HasDuplicates)
                {
                    // The count shown leaves out the duplicate rows. For example, 1,000 rows with
                    // 3 duplicate keys shows "997 of 1,000 Total Rows".
                    toolStripStatusLabel1.Text = $@"{(DataGrid.RowCount - DataSource.DuplicateKeys.Count):N0} of {DataGrid.RowCount:N0} Total Rows";
                    // The label's red text colour is set in InitializeComponent. The duplicate
                    // count here uses no number format.
                    toolStripStatusLabel2.Text = $@"Warning: Data Source contains {DataSource.DuplicateKeys.Count} duplicate key values which will be excluded from the compare.";
                }
                else
                {
                    toolStripStatusLabel1.Text = $@"{DataGrid.RowCount:N0} Rows";
                    toolStripStatusLabel2.Text = string.Empty;
                }
            }
            else
            {
                // This branch is reached only when there is no grid or no store, and it blanks
                // both labels.
                toolStripStatusLabel1.Text = string.Empty;
                toolStripStatusLabel2.Text = string.Empty;
            }
        }

        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            // Export commands do nothing while no store is assigned. Each case label is the
            // command's "Category.Name" as registered in InitializeComponent.
            if (DataSource != null)
            {
                // A command name that matches no case falls through the switch and does nothing.
                switch (e.Command.FullName)
                {
                    case "Preview.ExportCSV":
                        // Each action gets the store itself rather than the grid's display values,
                        // so the 32,768-character cut in CellValueNeeded does not apply to it.
                        new ActionPreviewCsv().WriteFile(DataSource);
                        break;

                    case "Preview.ExportExcel":
                        new ActionPreviewExcel().WriteFile(DataSource);
                        break;

                    case "Preview.ExportJson":
                        new ActionPreviewJson().WriteFile(DataSource);
                        break;

                    case "Preview.ExportXmlDataSet":
                        new ActionPreviewXmlDataSet().WriteFile(DataSource);
                        break;
                }
            }
        }

        /// <summary>
        /// This formats the current store's columns with every column read-only. It needs the
        /// columns the DataSource setter adds, and it does nothing when no store is assigned.
        /// </summary>
        public void FormatGrid() => FormatGrid(DataSource, dataGridView1, true);

        /// <summary>
        /// Applies headers, widths, formats and null text to columns that already exist. It assumes
        /// dg has one column per entry in dt.ViewColumns, in the same order.
        /// </summary>
        private void FormatGrid(DataTableStore dt, DataGridView dg, bool readOnly)
        {
            // If the store or the grid is null, the columns are left untouched.
            if (dt == null) return;
            if (dg == null) return;

            var dateTimeFormat = Global.Instance.ApplicationSettings.DateTimeFormat;
            // The configured width is multiplied by the recorded scale factor (1 when none has
            // been recorded). For example, a setting of 100 with a factor of 1.5 gives 150 pixels.
            var columnWidth = (int)(Convert.ToDouble(Global.Instance.ApplicationSettings.ColumnWidth) * (scaleX == -1 ? 1 : scaleX));

            for (var i = 0; i < dt.ViewColumns.Count; i++)
            {
                // col is the store column behind grid column i, found through
                // ViewColumns[i].Index, the same mapping CellValueNeeded uses.
                DataTableStoreColumn col = dt.Columns[dt.ViewColumns[i].Index];
                var gridview = new DataGridViewTextBoxColumn { DataPropertyName = col.ColumnName };
                // The header switches from the ColumnName the setter used to DisplayName.
                dg.Columns[i].HeaderText = col.DisplayName;
                dg.Columns[i].Width = columnWidth;
                dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
                dg.Columns[i].DefaultCellStyle.NullValue = "(null)";
                dg.Columns[i].FillWeight = 1f;

                // Date, DateTimeOffset and DateTime each take their own display format from the
                // application settings.
                if (col.DataType == typeof(Date))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateFormat;
                }
                else if (col.DataType == typeof(DateTimeOffset))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeOffsetFormat;
                }
                else if (col.DataType == typeof(DateTime))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeFormat;
                }
                else if (col.DataType == typeof(bool))
                {
                    // A bool column becomes a check box column. The constructor argument true
                    // makes it three-state, so a null value can be shown as indeterminate instead
                    // of unchecked.
                    var boolCol = new DataGridViewCheckBoxColumn(true)
                    {
                        DataPropertyName = col.ColumnName, HeaderText = col.DisplayName,
                        ReadOnly = readOnly, Width = columnWidth, FillWeight = 1f, Visible = false
                    };

                    boolCol.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    // Inserting the replacement at i and then removing the old column, now at i +
                    // 1, keeps index i aligned with ViewColumns[i]. The rest of this iteration and
                    // the later ones depend on that.
                    dg.Columns.Insert(i, boolCol);
                    dg.Columns.RemoveAt(i + 1);
                }
                else if (col.DataType == typeof(byte[]))
                {
                    // The replacement column brings its own default style. The MiddleLeft
                    // alignment set on the old column above is therefore not carried over, and
                    // only NullValue is set again.
                    var binCol = new DataGridViewTextBoxColumn
                    {
                        DataPropertyName = col.ColumnName, HeaderText = col.DisplayName, Visible = false
                    };

                    binCol.DefaultCellStyle.NullValue = "(null)";
                    binCol.Width = columnWidth;
                    binCol.FillWeight = 1f;

                    dg.Columns.Insert(i, binCol);
                    dg.Columns.RemoveAt(i + 1);
                }
                else if (col.DataType == typeof(string[]))
                {
                    // Array columns use dedicated column types so their values render as text. The
                    // new column is created hidden, like the others, until the final loop.
                    var strCol = new DataGridViewTextBoxStringArrayColumn
                    {
                        DataPropertyName = col.ColumnName, HeaderText = col.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = columnWidth,
                        FillWeight = 1f,
                        Visible = false,
                    };

                    dg.Columns.Insert(i, strCol);
                    dg.Columns.RemoveAt(i + 1);
                }
                else if (col.DataType == typeof(int[]))
                {
                    // This follows the same pattern as the string[] case, with a column type for
                    // int[] values.
                    var strCol = new DataGridViewTextBoxIntegerArrayColumn
                    {
                        DataPropertyName = col.ColumnName, HeaderText = col.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = columnWidth,
                        FillWeight = 1f,
                        Visible = false,
                    };

                    dg.Columns.Insert(i, strCol);
                    dg.Columns.RemoveAt(i + 1);
                }
                else if (col.DataType == typeof(long[]))
                {
                    // This follows the same pattern as the string[] case, with a column type for
                    // long[] values.
                    var strCol = new DataGridViewTextBoxLongArrayColumn
                    {
                        DataPropertyName = col.ColumnName, HeaderText = col.DisplayName,
                        DefaultCellStyle = { NullValue = "(null)" },
                        Width = columnWidth,
                        FillWeight = 1f,
                        Visible = false,
                    };

                    dg.Columns.Insert(i, strCol);
                    dg.Columns.RemoveAt(i + 1);
                }

                // readOnly only ever turns ReadOnly on. Passing false leaves whatever the grid
                // already had.
                if (readOnly)
                    dg.Columns[i].ReadOnly = readOnly;
            }

            // The grid as a whole is made read-only as well. With readOnly false, the grid keeps
            // the ReadOnly value set in InitializeComponent, which is true.
            if (readOnly)
                dg.ReadOnly = readOnly;

            // Columns stay hidden until every replacement is finished, and all are shown here at
            // the end.
            foreach (DataGridViewColumn col in dg.Columns)
            {
                col.Visible = true;
            }
        }

        /// <summary>
        /// This is the container passed to the bar manager's constructor, and it is disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;
        private BarManager barManager1;
        private BarDockArea barDockArea3;
        private BarDockArea barDockArea1;
        private BarDockArea barDockArea4;
        private BarDockArea barDockArea2;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private DataGridView dataGridView1;
        private ToolStripStatusLabel toolStripStatusLabel2;

        /// <summary>
        /// Builds four export commands and links each one twice: once into the toolbar's current
        /// links and once into its default links. Each command's category and name ("Preview" plus
        /// a name) form the FullName strings that barManager1_CommandClick matches. The grid is
        /// made read-only and does not let users add or delete rows. The second status label is
        /// given red text for the duplicate warning.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand1 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Preview", "ExportExcel", "Export Excel", -1);
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DataPreview));
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand2 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Preview", "ExportCSV", "Export CSV", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand3 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Preview", "ExportXmlDataSet", "Export Xml DataSet", -1);
            ActiproSoftware.UIStudio.Bar.BarButtonCommand barButtonCommand4 = new ActiproSoftware.UIStudio.Bar.BarButtonCommand("Preview", "ExportJson", "Export Json", -1);
            ActiproSoftware.UIStudio.Bar.DockableToolBar dockableToolBar1 = new ActiproSoftware.UIStudio.Bar.DockableToolBar("Preview Toolbar");
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink1 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand1);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink2 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand2);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink3 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand3);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink4 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand4);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink5 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand1);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink6 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand2);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink7 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand3);
            ActiproSoftware.UIStudio.Bar.BarButtonLink barButtonLink8 = new ActiproSoftware.UIStudio.Bar.BarButtonLink(barButtonCommand4);
            this.barManager1 = new ActiproSoftware.UIStudio.Bar.BarManager(this.components);
            this.barDockArea1 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea2 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea3 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.barDockArea4 = new ActiproSoftware.UIStudio.Bar.BarDockArea();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabel2 = new System.Windows.Forms.ToolStripStatusLabel();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).BeginInit();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // barButtonCommand1
            // 
            barButtonCommand1.Image = ((System.Drawing.Image)(resources.GetObject("previewExportExcelBarButtonCommand.Image")));
            barButtonCommand1.Text = "Export Excel";
            // 
            // barButtonCommand2
            // 
            barButtonCommand2.Image = ((System.Drawing.Image)(resources.GetObject("previewExportCSVBarButtonCommand.Image")));
            barButtonCommand2.Text = "Export CSV";
            // 
            // barButtonCommand3
            // 
            barButtonCommand3.Image = ((System.Drawing.Image)(resources.GetObject("previewExportXmlDataSetBarButtonCommand.Image")));
            barButtonCommand3.Text = "Export Xml DataSet";
            // 
            // barButtonCommand4
            // 
            barButtonCommand4.Image = ((System.Drawing.Image)(resources.GetObject("previewExportJsonBarButtonCommand.Image")));
            barButtonCommand4.Text = "Export Json";
            // 
            // barManager1
            // 
            this.barManager1.Commands.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommand[] {
            barButtonCommand1,
            barButtonCommand2,
            barButtonCommand3,
            barButtonCommand4});
            this.barManager1.CustomizeEnabled = false;
            dockableToolBar1.Active = true;
            barButtonLink1.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink2.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink3.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink4.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            dockableToolBar1.CommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink1,
            barButtonLink2,
            barButtonLink3,
            barButtonLink4});
            barButtonLink5.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink6.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink7.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            barButtonLink8.DisplayStyle = ActiproSoftware.UIStudio.Bar.BarCommandLinkDisplayStyle.ImageAndText;
            dockableToolBar1.DefaultCommandLinks.AddRange(new ActiproSoftware.UIStudio.Bar.BarCommandLink[] {
            barButtonLink5,
            barButtonLink6,
            barButtonLink7,
            barButtonLink8});
            dockableToolBar1.DockedRow = 0;
            dockableToolBar1.HasOptionsButton = ActiproSoftware.ComponentModel.DefaultableBoolean.False;
            dockableToolBar1.RequiresFullRow = true;
            dockableToolBar1.Text = "";
            this.barManager1.DockableToolBars.Add(dockableToolBar1);
            this.barManager1.HostContainerControl = this;
            this.barManager1.CommandClick += new ActiproSoftware.UIStudio.Bar.BarCommandLinkEventHandler(this.barManager1_CommandClick);
            // 
            // barDockArea1
            // 
            this.barDockArea1.BarManager = this.barManager1;
            this.barDockArea1.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockArea1.Location = new System.Drawing.Point(0, 25);
            this.barDockArea1.Name = "barDockArea1";
            this.barDockArea1.Size = new System.Drawing.Size(0, 321);
            this.barDockArea1.TabIndex = 0;
            this.barDockArea1.TabStop = false;
            // 
            // barDockArea2
            // 
            this.barDockArea2.BarManager = this.barManager1;
            this.barDockArea2.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockArea2.Location = new System.Drawing.Point(0, 0);
            this.barDockArea2.Name = "barDockArea2";
            this.barDockArea2.Size = new System.Drawing.Size(585, 25);
            this.barDockArea2.TabIndex = 1;
            this.barDockArea2.TabStop = false;
            // 
            // barDockArea3
            // 
            this.barDockArea3.BarManager = this.barManager1;
            this.barDockArea3.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockArea3.Location = new System.Drawing.Point(585, 25);
            this.barDockArea3.Name = "barDockArea3";
            this.barDockArea3.Size = new System.Drawing.Size(0, 321);
            this.barDockArea3.TabIndex = 2;
            this.barDockArea3.TabStop = false;
            // 
            // barDockArea4
            // 
            this.barDockArea4.BarManager = this.barManager1;
            this.barDockArea4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockArea4.Location = new System.Drawing.Point(0, 346);
            this.barDockArea4.Name = "barDockArea4";
            this.barDockArea4.Size = new System.Drawing.Size(585, 0);
            this.barDockArea4.TabIndex = 3;
            this.barDockArea4.TabStop = false;
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabel2});
            this.statusStrip1.Location = new System.Drawing.Point(0, 346);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(585, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 5;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            // 
            // toolStripStatusLabel2
            // 
            this.toolStripStatusLabel2.ForeColor = System.Drawing.Color.Red;
            this.toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            this.toolStripStatusLabel2.Size = new System.Drawing.Size(118, 17);
            this.toolStripStatusLabel2.Text = "toolStripStatusLabel2";
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.ColumnHeadersHeight = 26;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 25);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowTemplate.Height = 26;
            this.dataGridView1.Size = new System.Drawing.Size(585, 321);
            this.dataGridView1.TabIndex = 6;
            // 
            // DataPreview
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.barDockArea3);
            this.Controls.Add(this.barDockArea1);
            this.Controls.Add(this.barDockArea4);
            this.Controls.Add(this.barDockArea2);
            this.Controls.Add(this.statusStrip1);
            this.Name = "DataPreview";
            this.Size = new System.Drawing.Size(585, 368);
            ((System.ComponentModel.ISupportInitialize)(this.barManager1)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        protected override void Dispose(bool disposing)
        {
            // The container and the owned store are released only when disposing is true. On the
            // finalizer path, only the base class runs.
            if (disposing)
            {
                components?.Dispose();

                // The store is disposed together with the control, because the control owns it.
                // The field is cleared so the store cannot be disposed twice.
                if (_dataSource != null)
                {
                    _dataSource.Dispose();
                    _dataSource = null;
                }
            }
            // The base class is called last, after this control's own resources have been
            // released.
            base.Dispose(disposing);
        }
    }
}
