/*
 * Wraps a DataGrid with up and down buttons that reorder the rows of the DataTable bound to it. A
 * click moves the current row one place through MoveRow, reselects it, then reruns the
 * current-cell handler. That handler enables each button only where CanMove allows a move, and it
 * raises ColumnsMoved. Setting DataTable and calling DataTable_Updated run the same handler, so
 * the button states follow the bound table.
 */
namespace Belverel.SQLTools.QueryDesigner
{
    using Belverel.SQLTools.Controls;
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Resources;
    using System.Windows.Forms;

    public class DataGrid2 : UserControl
    {
        private Button buttonUP;
        private Button buttonDown;
        private DataGrid Grid;
        private Container components;

        /// <summary>
        /// Raised from the current-cell handler, so it fires on every current-cell change, on each
        /// button move, and whenever DataTable is set or DataTable_Updated is called, not only
        /// after a move.
        /// </summary>
        public event EventHandler ColumnsMoved;

        public DataGrid2()
        {
            this.InitializeComponent();
            this.DataGrid.CurrentCellChanged += new EventHandler(this.DataGrid_CurrentCellChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ResourceManager manager = new ResourceManager(typeof(DataGrid2));
            this.buttonUP = new Button();
            this.buttonDown = new Button();
            this.Grid = new StdDataGrid();
            ((ISupportInitialize) this.Grid).BeginInit();
            base.SuspendLayout();
            this.buttonUP.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.buttonUP.FlatStyle = FlatStyle.Flat;
            this.buttonUP.ForeColor = SystemColors.Control;
            this.buttonUP.Image = (Image) manager.GetObject("buttonUP.Image");
            this.buttonUP.Location = new Point(0x13c, 4);
            this.buttonUP.Name = "buttonUP";
            this.buttonUP.Size = new Size(0x20, 0x20);
            this.buttonUP.TabIndex = 7;
            this.buttonUP.Click += new EventHandler(this.buttonUP_Click);
            this.buttonDown.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonDown.FlatStyle = FlatStyle.Flat;
            this.buttonDown.ForeColor = SystemColors.Control;
            this.buttonDown.Image = (Image) manager.GetObject("buttonDown.Image");
            this.buttonDown.Location = new Point(0x13c, 100);
            this.buttonDown.Name = "buttonDown";
            this.buttonDown.Size = new Size(0x20, 0x20);
            this.buttonDown.TabIndex = 6;
            this.buttonDown.Click += new EventHandler(this.buttonDown_Click);
            this.Grid.AllowDrop = true;
            this.Grid.AllowSorting = false;
            this.Grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.Grid.CaptionVisible = false;
            this.Grid.DataMember = "";
            this.Grid.HeaderForeColor = SystemColors.ControlText;
            this.Grid.Location = new Point(4, 4);
            this.Grid.Name = "Grid";
            this.Grid.Size = new Size(0x134, 0x80);
            this.Grid.TabIndex = 5;
            this.Controls.Add(this.buttonUP);
            this.Controls.Add(this.buttonDown);
            this.Controls.Add(this.Grid);
            this.Name = "DataGrid2";
            this.Size = new Size(0x160, 0x88);
            ((ISupportInitialize) this.Grid).EndInit();
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Swaps the row at index with the row at index + direction. It copies every row's
        /// ItemArray, clears the table, re-adds the rows in the new order and returns the new
        /// index. For rows A, B, C with index 2 and direction -1, the table becomes A, C, B and 1
        /// is returned. A null table, or any exception such as a neighbour index outside the rows,
        /// returns 0.
        /// </summary>
        private int MoveRow(DataTable dt, int index, int direction)
        {
            try
            {
                if (dt != null)
                {
                    object[] rowValues = new object[dt.Rows.Count];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        rowValues[i] = dt.Rows[i].ItemArray;
                    }
                    object movedRow = rowValues[index];
                    rowValues[index] = rowValues[index + direction];
                    rowValues[index + direction] = movedRow;
                    dt.Rows.Clear();
                    foreach (object[] itemArray in rowValues)
                    {
                        dt.Rows.Add(itemArray);
                    }
                    return (index + direction);
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Down (direction &gt; 0) needs a row after index, and up needs one before it: with 3 rows
        /// and index 2, down is false and up is true.
        /// </summary>
        private bool CanMove(int count, int index, int direction)
        {
            if ((direction > 0) && ((index + 1) <= (count - 1)))
            {
                return true;
            }
            return (((direction <= 0) && ((index - 1) >= 0)) ? true : false);
        }

        private void buttonUP_Click(object sender, EventArgs e)
        {
            int index = this.MoveRow(this.DataTable, this.DataGrid.CurrentRowIndex, -1);
            this.DataGrid.CurrentRowIndex = index;
            this.DataGrid.Select(index);
            // Called directly after reselecting, so the enabled state of both buttons matches the
            // moved row.
            this.DataGrid_CurrentCellChanged(this, EventArgs.Empty);
        }

        private void buttonDown_Click(object sender, EventArgs e)
        {
            int index = this.MoveRow(this.DataTable, this.DataGrid.CurrentRowIndex, 1);
            this.DataGrid.CurrentRowIndex = index;
            this.DataGrid.Select(index);
            this.DataGrid_CurrentCellChanged(this, EventArgs.Empty);
        }

        private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            DataTable dataTable = this.DataTable;
            if (dataTable != null)
            {
                this.buttonUP.Enabled = this.CanMove(dataTable.Rows.Count, this.DataGrid.CurrentRowIndex, -1);
                this.buttonDown.Enabled = this.CanMove(dataTable.Rows.Count, this.DataGrid.CurrentRowIndex, 1);
            }
            if (this.ColumnsMoved != null)
            {
                this.ColumnsMoved(sender, e);
            }
        }

        public void DataTable_Updated()
        {
            this.DataGrid_CurrentCellChanged(this, EventArgs.Empty);
        }

        public DataGrid DataGrid
        {
            get
            {
                return this.Grid;
            }
        }

        public DataTable DataTable
        {
            get
            {
                return (this.DataGrid.DataSource as DataTable);
            }
            set
            {
                // A null value is ignored and leaves the current source bound.
                if (value != null)
                {
                    this.DataGrid.DataSource = value;
                    this.DataGrid_CurrentCellChanged(this, EventArgs.Empty);
                }
            }
        }
    }
}
