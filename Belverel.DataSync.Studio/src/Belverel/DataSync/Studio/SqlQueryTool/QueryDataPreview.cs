/*
 * Shows a DataTable in a grid, with the row count in a status strip. Assigning DataSource disposes
 * the previous table if it is a different one, then rebinds the grid and sets up each column from
 * application settings: caption, width scaled by the first scale factor the control received, null
 * text, date formats, alignment and read-only. ReadOnly is only read while columns are set up, so
 * set it before assigning DataSource. The control owns the current table and disposes it along
 * with itself.
 */
using Belverel.DataSync.Providers;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    internal class QueryDataPreview : UserControl
    {
        public Boolean ReadOnly { get; set; }
        private DataTable _dataSource;
        private System.ComponentModel.IContainer components;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel toolStripStatusLabel1;
        private DataGridView dataGridView1;
        private ToolStripStatusLabel toolStripStatusLabel2;

        public DataTable DataSource
        {
            get
            {
                return _dataSource;
            }
            set
            {
                // Assigning the same instance again only rebinds it. Assigning null disposes the
                // old table and leaves the grid empty.
                if(_dataSource != null && _dataSource != value)
                {
                    _dataSource.Dispose();
                }
                _dataSource = value;
                DataGrid_DataSourceChanged();
            }
        }

        private DataGridView DataGrid
        {
            get
            {
                return dataGridView1;
            }
        }

        /// <summary>
        /// Stays -1 until ScaleControl runs for the first time.
        /// </summary>
        float scaleX = -1f;

        public QueryDataPreview()
        {
            InitializeComponent();
            DataGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            // Only the first factor is kept, so later rescaling does not change the column widths.
            if(scaleX == -1f)
            {
                scaleX = factor.Width;
            }

            base.ScaleControl(factor, specified);
        }

        private void DataGrid_DataSourceChanged()
        {
            if (DataGrid != null && DataSource != null)
            {
                toolStripStatusLabel1.Text = string.Format("{0:N0} Rows", DataSource.Rows.Count);
                // The second, red label is cleared on every rebind.
                toolStripStatusLabel2.Text = string.Empty;
            }
            else
            {
                toolStripStatusLabel1.Text = string.Empty;
                toolStripStatusLabel2.Text = string.Empty;
            }

            // Unbinding and clearing the columns drops the columns generated for the old table.
            // The grid then generates new ones whose positions match dt.Columns, which FormatGrid
            // relies on.
            DataGrid.DataSource = null;
            DataGrid.Columns.Clear();
            DataGrid.DataSource = DataSource;
            FormatGrid(DataSource, DataGrid, ReadOnly);
        }

        private void FormatGrid(DataTable dt, DataGridView dg, Boolean readOnly)
        {
            if (dt == null || dg == null)
            {
                return;
            }

            // Column width is the setting multiplied by the first scale factor seen, so a setting
            // of 100 at a factor of 1.5 gives 150 pixels. If the control was never scaled, scaleX
            // is still -1 and a factor of 1 is used.
            int colWidth = (int)(Convert.ToDouble(Global.Instance.ApplicationSettings.ColumnWidth) * (scaleX == -1f ? 1f : scaleX));

            for (var i = 0; i < dt.Columns.Count; i++)
            {
                var dc = dt.Columns[i];

                dg.Columns[i].HeaderText = dc.Caption;
                dg.Columns[i].Width = colWidth;
                dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;

                // Boolean columns keep the grid's default null display instead of "(null)".
                if (dc.DataType != typeof(Boolean))
                {
                    dg.Columns[i].DefaultCellStyle.NullValue = "(null)";
                }

                if (dc.DataType == typeof(DateTime))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeFormat;
                }

                // This chain is separate from the DateTime check above. A DateTime column matches
                // no branch here.
                if (dc.DataType == typeof(DateTimeOffset))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.Instance.ApplicationSettings.DateTimeOffsetFormat;
                }
                else if (dc.DataType == typeof(Boolean))
                {
                    dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                else if (dc.DataType == typeof(byte[]))
                {
                    // The generated column for a byte[] field is replaced by a text box column.
                    // Inserting at i pushes the old column to i+1, where it is removed, so index i
                    // still matches dt.Columns[i]. Its header uses ColumnName, not Caption.
                    var new_col = new DataGridViewTextBoxColumn();
                    new_col.DataPropertyName = dt.Columns[i].ColumnName;
                    new_col.HeaderText = dt.Columns[i].ColumnName;
                    new_col.DefaultCellStyle.NullValue = "(null)";
                    dg.Columns.Insert(i, new_col);
                    dg.Columns.RemoveAt(i + 1);
                }

                // Only true is applied. When false, the grid's own setting is left unchanged.
                if (readOnly)
                {
                    dg.Columns[i].ReadOnly = readOnly;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }

                // The table is disposed here because the control owns whatever was last assigned
                // to DataSource.
                if(_dataSource != null)
                {
                    _dataSource.Dispose();
                    _dataSource = null;
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid fills the space above the 22-pixel status strip, which is docked at the bottom.
        /// </summary>
        private void InitializeComponent()
        {
            statusStrip1 = new StatusStrip();
            toolStripStatusLabel1 = new ToolStripStatusLabel();
            toolStripStatusLabel2 = new ToolStripStatusLabel();
            dataGridView1 = new DataGridView();
            statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).BeginInit();
            SuspendLayout();

            statusStrip1.Items.AddRange(new ToolStripItem[] { toolStripStatusLabel1, toolStripStatusLabel2 });
            statusStrip1.Location = new Point(0, 346);
            statusStrip1.Name = "statusStrip1";
            statusStrip1.Size = new Size(585, 22);
            statusStrip1.SizingGrip = false;
            statusStrip1.TabIndex = 5;
            statusStrip1.Text = "statusStrip1";
            toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            toolStripStatusLabel1.Size = new Size(118, 17);
            toolStripStatusLabel1.Text = "toolStripStatusLabel1";
            toolStripStatusLabel2.ForeColor = Color.Red;
            toolStripStatusLabel2.Name = "toolStripStatusLabel2";
            toolStripStatusLabel2.Size = new Size(118, 17);
            toolStripStatusLabel2.Text = "toolStripStatusLabel2";
            dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView1.Dock = DockStyle.Fill;
            dataGridView1.Location = new Point(0, 0);
            dataGridView1.Name = "dataGridView1";
            dataGridView1.Size = new Size(585, 346);
            dataGridView1.TabIndex = 6;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(dataGridView1);
            Controls.Add(statusStrip1);
            Name = "QueryDataPreview";
            Size = new Size(585, 368);
            statusStrip1.ResumeLayout(false);
            statusStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)dataGridView1).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
