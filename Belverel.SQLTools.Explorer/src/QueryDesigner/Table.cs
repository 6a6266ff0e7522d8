/*
 * A designer box for one database table. It draws a navy header with the table name and a close
 * button above a CheckedListBox of columns. Dragging the body moves the control and raises
 * OnTableMoved. Dragging a column item starts a drag carrying a TableObject, and dropping it on
 * another Table's item raises OnJoinAdded there. Checking or unchecking items raises OnColumnAdded
 * or OnColumnRemoved. GetItemRect maps a column row to the parent's coordinates.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using DotNetMagic.Common;
using DotNetMagic.Controls;

namespace Belverel.SQLTools.QueryDesigner
{
	public class Table : SizeableControl
	{
		private System.ComponentModel.Container components = null;
		string _TableName;
		string __Database;
		Rectangle _CloseRectangle;
		Rectangle _HeaderRectangle;
		Point _LastTrackedPosistion;
		/// <summary>
		/// Tracks moving the whole control; this is separate from the base class's resize flag,
		/// which is read through IsResizing.
		/// </summary>
		bool moving;

		//Drag Drop
		CheckedListBox listColumns;
		Point currentPosition;
		/// <summary>
		/// Set to this Table when a drag starts from its own list, and cleared on DragDrop or
		/// DragLeave. While it is set, the list starts no new drag and ignores DragOver.
		/// </summary>
		Control _DragControl = null;

		public delegate void ColumnChanged(string tableName, string columnName);
		public event ColumnChanged OnColumnAdded;
		public event ColumnChanged OnColumnRemoved;
		
		public delegate void JoinChanged(string srcTable, string dstTable, string columnSource, string colummDst);
		public event JoinChanged OnJoinAdded;
		public event EventHandler OnTableMoved;
		public event EventHandler OnClose;
		public string TableName
		{
			get
			{
				return _TableName;
			}
			set
			{
				_TableName = value;
			}
		}

		public string Database
		{
			get
			{
				return __Database;
			}
			set
			{
				__Database = value;
			}
		}

		public ListBox ColumnList
		{
			get
			{
				return listColumns;
			}
		}

		public Table()
		{
			InitializeComponent();
            
			// Together with the empty OnPaintBackground, the whole surface is drawn by DrawMe.
			SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);
			SetStyle(System.Windows.Forms.ControlStyles.UserPaint, true);

			this.MouseDown +=new MouseEventHandler(MouseDownEvent);
			this.MouseUp +=new MouseEventHandler(MouseUpEvent);
			this.MouseMove +=new MouseEventHandler(MouseMoveEvent);
			this.Resize +=new EventHandler(ResizeEvent);
			this.DoubleClick +=new EventHandler(Table_DoubleClick);
			
			//Drag Drop
			listColumns.MouseMove +=new MouseEventHandler(listColumns_MouseMove);
			listColumns.DragOver +=new DragEventHandler(listColumns_DragOver);
			listColumns.DragDrop +=new DragEventHandler(listColumns_DragDrop);
			listColumns.DragLeave +=new EventHandler(listColumns_DragLeave);

			// Changing the height and then calling ResizeEvent directly lays out the close and
			// header rectangles and the list for the current size.
			this.Height = 193;
			ResizeEvent(this, EventArgs.Empty);
		}

		public Table(string database, string tableName)
			: this()
		{
			this.Database = database;
			this.TableName = tableName;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			listColumns.Invalidate();
			DrawMe(e.Graphics);
			base.OnPaint (e);
		}

		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		/// <summary>
		/// A left click in the close button raises OnClose and starts no move. Any other left press
		/// starts a move from the recorded point.
		/// </summary>
		private void MouseDownEvent(object sender, MouseEventArgs e)
		{
			this.BringToFront();
			listColumns.Focus();
			if (e.Button == MouseButtons.Left && _CloseRectangle.Contains(new Point(e.X, e.Y)) == true)
			{
				Close();
				return;
			}

			moving = (e.Button == MouseButtons.Left);
			currentPosition = new Point(e.X, e.Y);
		}

		private void MouseUpEvent(object sender, MouseEventArgs e)
		{
			moving = false;
			this.Invalidate();
		}

		private void MouseMoveEvent(object sender, MouseEventArgs e)
		{
			if (IsResizing == true)
				return;

			_LastTrackedPosistion = new Point(e.X, e.Y);

			// currentPosition is in control coordinates and the control follows the mouse, so each
			// step shifts by the offset from it. Example: pressed at (30,10), mouse now at (35,8)
			// gives Left += 5 and Top -= 2.
			if (moving == true)
			{
				if (currentPosition.X <= e.X)
					this.Left += (e.X - currentPosition.X);
				else
					this.Left -= (currentPosition.X - e.X);

				if (currentPosition.Y <= e.Y)
					this.Top += (e.Y - currentPosition.Y);
				else
					this.Top -= (currentPosition.Y - e.Y);

				this.Invalidate();

				if (OnTableMoved != null)
					OnTableMoved(this, EventArgs.Empty);
			}
		}

		protected void DrawMe(Graphics g)
		{
            // Draws an etched border, then an 18-pixel navy bar at y=5, then the name in white,
            // then the close caption button.
            ControlPaint.DrawBorder3D(g, 0 , 0, this.Width, this.Height, Border3DStyle.Etched, Border3DSide.All);
			g.FillRectangle(Brushes.Navy, 5, 5, this.Width -10, 18);
			g.DrawString(TableName, this.Font, new SolidBrush(System.Drawing.Color.White), 7, 7);
			ControlPaint.DrawCaptionButton(g, _CloseRectangle, CaptionButton.Close,ButtonState.Normal);
		}

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.listColumns = new System.Windows.Forms.CheckedListBox();
			this.SuspendLayout();
			// 
			// listColumns
			// 
			this.listColumns.AllowDrop = true;
			this.listColumns.CheckOnClick = true;
			this.listColumns.Location = new System.Drawing.Point(8, 40);
			this.listColumns.Name = "listColumns";
			this.listColumns.ScrollAlwaysVisible = true;
			this.listColumns.Size = new System.Drawing.Size(128, 84);
			this.listColumns.TabIndex = 0;
			this.listColumns.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listColumns_ItemCheck);
			// 
			// Table
			// 
			this.Controls.Add(this.listColumns);
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "Table";
			this.Size = new System.Drawing.Size(200, 240);
			this.ResumeLayout(false);

		}
		#endregion

		private void ResizeEvent(object sender, EventArgs e)
		{
			// The header rectangle stops 28 pixels from the right, so a double-click on the close
			// area does not count as a header double-click. The list fills the area below the
			// header.
			this._CloseRectangle = new Rectangle(this.Width - 20, 8, 12, 12);
			this._HeaderRectangle = new Rectangle(5, 4, this.Width - 28, 18);
			this.listColumns.Location = new Point(3, 25);
			this.listColumns.Size = new Size(this.Width - 7, this.Height - 23);
			// Also raised on resize, so handlers of OnTableMoved run after size changes as well as
			// moves.
			if (OnTableMoved != null)
				OnTableMoved(this, EventArgs.Empty);
		}

		public void Close()
		{
			if (OnClose != null)
				OnClose(this, EventArgs.Empty);
		}

		private void listColumns_MouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && _DragControl == null)
			{
				// IndexFromPoint returns -1 when no item is under the pointer, and then no drag
				// starts.
				int itemSelected = listColumns.IndexFromPoint(new Point(e.X, e.Y));
				if (itemSelected != -1)
				{
					_DragControl = this;
					TableObject t = new TableObject(this.Database, this.TableName, this.listColumns.Items[itemSelected].ToString());
					listColumns.DoDragDrop(t, DragDropEffects.Link);
				}
			}
		}

		/// <summary>
		/// Returns the item's rectangle in the parent's coordinates. Example: with the table at
		/// (100,50), the list at y=25 and the item at (0,16,120,14), the result is (100,91,120,14).
		/// If the item is not inside the list's client area, for example when scrolled out of view,
		/// the whole table's bounds are returned instead. If no item text matches, an Exception is
		/// thrown.
		/// </summary>
		public Rectangle GetItemRect (string columnName)
		{
			for (int i = 0; i < listColumns.Items.Count; i++)
				if (listColumns.Items[i].ToString() == columnName)
				{
					Rectangle r = listColumns.GetItemRectangle(i);
					Rectangle r2 = new Rectangle(this.Location.X + r.X, this.Location.Y + listColumns.Location.Y + r.Y, r.Width, r.Height);
					//Do relative Calculation;
					if (listColumns.ClientRectangle.Contains(r))
						return r2;
					else
						return new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height);
				}
			throw new Exception("Item not Found");
		}

		private void listColumns_DragOver(object sender, DragEventArgs e)
		{
			// DragEventArgs coordinates are in screen space, so they are converted to list client
			// coordinates. The item under the pointer is then selected, and DragDrop reads that
			// selection as the target column.
			if (_DragControl != this)
			{
				if (e.Data.GetDataPresent(typeof(TableObject)))
				{
					e.Effect = DragDropEffects.Link;
				}
				//Will pass this back
				listColumns.SelectedIndex = listColumns.IndexFromPoint(listColumns.PointToClient(new Point(e.X, e.Y)));
			}
		}

		/// <summary>
		/// The target column is the selected row, so a drop where no row was selected makes no
		/// join; a drop on the same table makes no join.
		/// </summary>
		private void listColumns_DragDrop(object sender, DragEventArgs e)
		{
			if (OnJoinAdded != null)
			{
				// Arguments go in this order: the dragged table, this table, the dragged column,
				// then the selected column here.
				TableObject t = (TableObject)e.Data.GetData(typeof(TableObject));
				if (t.Table != this.TableName && listColumns.SelectedIndex != -1)
					OnJoinAdded (t.Table, TableName, t.Column, listColumns.Items[listColumns.SelectedIndex].ToString());
			}
			_DragControl = null;
		}


		private void listColumns_DragLeave(object sender, EventArgs e)
		{
			_DragControl = null;
		}

		private void listColumns_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// ItemCheck fires before the state changes, so NewValue is the state that is coming.
			if (e.NewValue == CheckState.Checked)
			{
				if (OnColumnAdded != null)
					OnColumnAdded(TableName, listColumns.Items[e.Index].ToString());
			}
			else
			{
				if (OnColumnRemoved != null)
					OnColumnRemoved(TableName, listColumns.Items[e.Index].ToString());
			}
		}

		private void Table_DoubleClick(object sender, EventArgs e)
		{
			// _LastTrackedPosistion comes from MouseMoveEvent. Checking each item goes through
			// ItemCheck and its column events.
			if (_HeaderRectangle.Contains(_LastTrackedPosistion) == true)
				for (int i = 0; i < listColumns.Items.Count; i++)
					listColumns.SetItemChecked(i, true);
		}
	}
}
