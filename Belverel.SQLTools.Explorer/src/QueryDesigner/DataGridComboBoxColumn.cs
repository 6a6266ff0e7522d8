/*
 * Shows a DataGrid column as text and edits it through a ComboBox hosted among the grid's child
 * controls. Edit places and shows the combo over the cell and attaches a change handler that
 * matches the combo's style; that handler marks the column as editing and tells the grid. Commit
 * or Abort then hides the combo and detaches the handler. Commit writes the combo's text into the
 * row only when a change was seen.
 */
namespace Belverel.SQLTools.QueryDesigner
{
    using System;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;

    public class DataGridComboBoxColumn : DataGridColumnStyle
    {
        /// <summary>
        /// Set only by the two change handlers and cleared by Commit and Abort; Commit skips
        /// writing when it is false.
        /// </summary>
        private bool isEditing;
        private ComboBox myCombo = new DataGridComboBox();

        public DataGridComboBoxColumn()
        {
            this.myCombo.Visible = false;
        }

        public DataGridComboBoxColumn(ComboBoxStyle style)
        {
            this.myCombo.DropDownStyle = style;
            this.myCombo.Visible = false;
        }

        /// <summary>
        /// Discards the edit without writing: the flag is cleared, the handler attached in Edit is
        /// detached and the combo is hidden.
        /// </summary>
        protected override void Abort(int rowNum)
        {
            this.isEditing = false;
            if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDown)
            {
                this.myCombo.TextChanged -= new EventHandler(this.ComboBoxTextChanged);
            }
            if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                this.myCombo.SelectedIndexChanged -= new EventHandler(this.myCombo_SelectedIndexChanged);
            }
            this.myCombo.Visible = false;
            base.Invalidate();
        }

        /// <summary>
        /// Detaches and hides the combo before checking the flag, so the combo is removed even when
        /// nothing changed and true is returned without a write. Any failure while writing,
        /// including a list item that is not a DataRowView, runs Abort and returns false.
        /// </summary>
        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            this.myCombo.Bounds = Rectangle.Empty;
            if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDown)
            {
                this.myCombo.TextChanged -= new EventHandler(this.ComboBoxTextChanged);
            }
            if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDownList)
            {
                this.myCombo.SelectedIndexChanged -= new EventHandler(this.myCombo_SelectedIndexChanged);
            }
            this.myCombo.Visible = false;
            if (!this.isEditing)
            {
                return true;
            }
            this.isEditing = false;
            try
            {
                string text = this.myCombo.Text;
                // Mono's DataGrid is not told by ColumnStartedEditing, so a pick in the new row
                // finds no row in the list yet, or the row the grid added on entry and cancels
                // when the row is left: it is added here if missing, and ended after the value.
                if (rowNum == dataSource.Count)
                    dataSource.AddNew();
                base.SetColumnValueAtRow(dataSource, rowNum, text);
                if (((DataRowView)dataSource.List[rowNum]).IsNew)
                    dataSource.EndCurrentEdit();
            }
            catch (Exception)
            {
                this.Abort(rowNum);
                return false;
            }
            base.Invalidate();
            return true;
        }

        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            // A value that is not a string yields null text. When the cell is not visible, the
            // combo only takes the text and stays hidden; otherwise it covers the cell bounds,
            // gets focus, and the cell area is repainted.
            string str = base.GetColumnValueAtRow(source, rowNum) as string;
            if (cellIsVisible)
            {
                this.myCombo.Bounds = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                this.myCombo.Text = str;
                this.myCombo.Visible = true;
                if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDown)
                {
                    this.myCombo.TextChanged += new EventHandler(this.ComboBoxTextChanged);
                }
                if (this.myCombo.DropDownStyle == ComboBoxStyle.DropDownList)
                {
                    this.myCombo.SelectedIndexChanged += new EventHandler(this.myCombo_SelectedIndexChanged);
                }
                this.myCombo.Focus();
            }
            else
            {
                this.myCombo.Text = str;
                this.myCombo.Visible = false;
            }
            if (this.myCombo.Visible)
            {
                base.DataGridTableStyle.DataGrid.Invalidate(bounds);
            }
        }

        protected override int GetMinimumHeight()
        {
            return this.myCombo.PreferredHeight;
        }

        protected override int GetPreferredHeight(Graphics g, object value)
        {
            return this.myCombo.PreferredHeight;
        }

        /// <summary>
        /// Width is fixed at 100, and every height here comes from the combo's preferred height so
        /// that rows fit it.
        /// </summary>
        protected override Size GetPreferredSize(Graphics g, object value)
        {
            return new Size(100, this.myCombo.PreferredHeight);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            this.Paint(g, bounds, source, rowNum, false);
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
        {
            // Without given brushes, the cell is painted with a red background and blue text.
            this.Paint(g, bounds, source, rowNum, Brushes.Red, Brushes.Blue, alignToRight);
        }

        /// <summary>
        /// A null value is drawn as NullText, with the text area moved 2 pixels down and made 2
        /// pixels shorter than the filled background.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            string str = base.GetColumnValueAtRow(source, rowNum) as string;
            if (str == null)
            {
                str = this.NullText;
            }
            Rectangle rect = bounds;
            g.FillRectangle(backBrush, rect);
            rect.Offset(0, 2);
            rect.Height -= 2;
            g.DrawString(str, base.DataGridTableStyle.DataGrid.Font, foreBrush, (RectangleF) rect);
        }

        /// <summary>
        /// Moves the combo from any previous parent into the new grid, so it sits in at most one
        /// grid's controls; a null grid just removes it.
        /// </summary>
        protected override void SetDataGridInColumn(DataGrid value)
        {
            base.SetDataGridInColumn(value);
            if (this.myCombo.Parent != null)
            {
                this.myCombo.Parent.Controls.Remove(this.myCombo);
            }
            if (value != null)
            {
                value.Controls.Add(this.myCombo);
            }
        }

        private void ComboBoxTextChanged(object sender, EventArgs e)
        {
            this.isEditing = true;
            base.ColumnStartedEditing(this.myCombo);
        }

        /// <summary>
        /// Exposes the hosted combo so callers can fill its items or read its state.
        /// </summary>
        public ComboBox ComboBox
        {
            get
            {
                return this.myCombo;
            }
        }

        private void myCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.isEditing = true;
            base.ColumnStartedEditing(this.myCombo);
        }

        /// <summary>
        /// Reports the key-up of Tab as handled without passing it to the base ComboBox; every
        /// other key message goes through the normal processing.
        /// </summary>
        public class DataGridComboBox : ComboBox
        {
            private const int VK_TAB = 9;
            private const int WM_KEYUP = 0x101;

            protected override bool ProcessKeyMessage(ref Message message)
            {
                if ((message.Msg == WM_KEYUP) && (message.WParam.ToInt32() == VK_TAB))
                {
                    return true;
                }
                return base.ProcessKeyMessage(ref message);
            }
        }
    }
}
