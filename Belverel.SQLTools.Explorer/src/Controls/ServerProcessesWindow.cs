/*
 * Shows the sessions on a SQL Server in a grid, highlights the session this tool itself uses, and
 * lets the user kill selected sessions. UpdateDisplay sends SELECT @@SPID and sp_who2 as one batch
 * to master. OnData receives each result table: a single-cell table sets processId, and any other
 * table is bound to the grid. The grid's RowsAdded handler then paints the matching row yellow.
 * Killing sends one KILL per selected row and then reloads the grid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Controls
{
    public class ServerProcessesWindow : StdControl
    {
        private int processId;
        private SqlServer server;

        private IContainer components;
        private ToolStrip toolStrip1;
        private DataGridView gridProcesses;
        private ToolStripButton buttonRefresh;
        private ToolStripButton buttonKillProcess;

        public ServerProcessesWindow(string name, SqlServer server)
            : base(name)
        {
            InitializeComponent();
            this.server = server;
            this.gridProcesses.RowsAdded += new DataGridViewRowsAddedEventHandler(gridProcesses_RowsAdded);
            this.gridProcesses.SelectionChanged += new EventHandler(gridProcesses_SelectionChanged);
            // The handlers are attached before the first load, so the first rows bound already get
            // highlighted.
            this.UpdateDisplay();
        }

        /// <summary>
        /// Refresh our view of the server processes
        /// </summary>
        public override void RefreshData()
        {
            UpdateDisplay();
        }

        private void gridProcesses_SelectionChanged(object sender, EventArgs e)
        {
            buttonKillProcess.Enabled = gridProcesses.SelectedRows.Count > 0;
        }

        private void gridProcesses_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            SelectCurrentProcessId();
        }

        private void gridProcesses_DataSourceChanged(object sender, EventArgs e)
        {
            SelectCurrentProcessId();
        }

        public void UpdateDisplay()
        {
            this.Cursor = Cursors.WaitCursor;

            try
            {
                // Two result tables are expected: the one-cell SPID result first, then the sp_who2
                // listing.
                const string ssql = "SELECT @@SPID\nGO\nsp_who2\n";
                if (server != null)
                {
                    // OnData is passed in to receive each result table. The timeout comes from
                    // application settings.
                    server.Databases["master"].ExecuteSql(Explorer.Global.ApplicationSettings.QueryTimeout, ssql, OnData, null);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        private void OnData(string name, DataTable t, bool bReadonly)
        {
            // Tables are told apart by shape. A 1x1 table holding 57 sets processId to 57, while
            // sp_who2's many-column result goes to the grid even when it has a single row.
            if (t.Rows.Count == 1 && t.Columns.Count == 1)
            {
                processId = Convert.ToInt32(t.Rows[0][0]);
            }
            else
            {
                this.gridProcesses.DataSource = t;
                FormatGrid(t, this.gridProcesses);
            }
        }

        /// <summary>
        /// Paints each grid row whose bound data row has a first column matching the stored
        /// session id.
        /// </summary>
        private void SelectCurrentProcessId()
        {
            DataTable dataSource = gridProcesses.DataSource as DataTable;
            if (dataSource != null)
            {
                for (int i = 0; i < gridProcesses.Rows.Count; i++)
                {
                    DataRowView rowView = gridProcesses.Rows[i].DataBoundItem as DataRowView;
                    // In the sp_who2 listing the first column holds the session id. The match only
                    // works if the one-cell table has set processId before the rows are added.
                    if (rowView != null && Convert.ToInt32(rowView[0]) == processId)
                    {
                        gridProcesses.Rows[i].DefaultCellStyle.BackColor = Color.Yellow;
                    }
                }
            }
        }

        private void FormatGrid(DataTable dt, DataGridView dg)
        {
            foreach (DataColumn column in dt.Columns)
            {
                var name = column.ColumnName.ToUpper();
                // Names are upper-cased before comparing, so 'RequestId' and 'REQUESTID' are both
                // hidden.
                if (name == "REQUESTID" || name == "SPID1")
                {
                    dg.Columns[column.ColumnName].Visible = false;
                }
            }
        }

        private void ServerProcessesWindow_Resize(object sender, EventArgs e)
        {
            // Keeps the grid filling the control below the toolbar. For example, 480x318 gives a
            // 480x293 grid under the 25-pixel toolbar.
            gridProcesses.Width = Width;
            gridProcesses.Height = Height - toolStrip1.Height;
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        private void buttonKillProcess_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                // An exception from any KILL stops the loop, which skips the remaining rows and
                // the reload, and the error is shown in a message box.
                foreach (DataGridViewRow row in this.gridProcesses.SelectedRows)
                {
                    // The first cell is converted to an int, so each statement is KILL followed by
                    // a number, such as 'KILL 57'. No result table is read back.
                    var process = Convert.ToInt32(row.Cells[0].Value);
                    var ssql = string.Format("KILL {0}", process);
                    if (server != null)
                    {
                        server.Databases["master"].ExecuteSql(Explorer.Global.ApplicationSettings.QueryTimeout, ssql, null, null);
                    }
                }
                UpdateDisplay();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and a read-only grid with full-row selection, placed 25 pixels down
        /// under the toolbar.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ServerProcessesWindow));
            this.toolStrip1 = new ToolStrip();
            this.buttonRefresh = new ToolStripButton();
            this.buttonKillProcess = new ToolStripButton();
            this.gridProcesses = new DataGridView();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)this.gridProcesses).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.buttonRefresh, this.buttonKillProcess });
            this.toolStrip1.Location = new Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(480, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Image = (Image)resources.GetObject("buttonRefresh.Image");
            this.buttonRefresh.ImageTransparentColor = Color.Magenta;
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new Size(65, 22);
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.Click += new EventHandler(this.buttonRefresh_Click);
            // 
            // buttonKillProcess
            // 
            this.buttonKillProcess.Image = (Image)resources.GetObject("buttonKillProcess.Image");
            this.buttonKillProcess.ImageTransparentColor = Color.Magenta;
            this.buttonKillProcess.Name = "buttonKillProcess";
            this.buttonKillProcess.Size = new Size(79, 22);
            this.buttonKillProcess.Text = "Kill Process";
            this.buttonKillProcess.Click += new EventHandler(this.buttonKillProcess_Click);
            // 
            // gridProcesses
            // 
            this.gridProcesses.AllowUserToAddRows = false;
            this.gridProcesses.AllowUserToDeleteRows = false;
            this.gridProcesses.AllowUserToOrderColumns = true;
            this.gridProcesses.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            this.gridProcesses.BorderStyle = BorderStyle.None;
            this.gridProcesses.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridProcesses.Location = new Point(0, 25);
            this.gridProcesses.Name = "gridProcesses";
            this.gridProcesses.ReadOnly = true;
            this.gridProcesses.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.gridProcesses.Size = new Size(464, 254);
            this.gridProcesses.TabIndex = 1;
            // 
            // ServerProcessesWindow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.gridProcesses);
            this.Controls.Add(this.toolStrip1);
            this.Name = "ServerProcessesWindow";
            this.Size = new Size(480, 318);
            this.Resize += new EventHandler(this.ServerProcessesWindow_Resize);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)this.gridProcesses).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
