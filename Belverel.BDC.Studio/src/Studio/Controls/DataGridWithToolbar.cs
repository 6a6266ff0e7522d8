/*
 * Combines a ToolStrip above a fill-docked DataGridView and, once buttons are added, lets the user
 * reorder or delete items of the grid's data source. LoadStandardBehaviour or the Add methods
 * create the buttons, and the up, down and delete buttons are kept in fields.
 * DataGrid_CurrentCellChanged then enables or disables whichever of them exist. The move and
 * delete handlers edit the DataSource directly when it is an IList, and a deletion raises
 * ItemDeleted with the removed object.
 */
namespace Belverel.BDC.Studio.Controls
{
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

	/// <summary>
	/// Summary description for DataGridWithToolbar.
	/// </summary>
	public class DataGridWithToolbar : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.DataGridView dataGridView1;
		private System.Windows.Forms.ToolStripButton buttonUp;
		private System.Windows.Forms.ToolStripButton buttonDown;
		private System.Windows.Forms.ToolStripButton buttonDelete;
		/// <summary>
		/// Signature that carries the affected item along with the usual sender and arguments;
		/// ItemDeleted passes the object just removed from the list.
		/// </summary>
		public delegate void EventHandlerWithValue(object sender, EventArgs e, object item);
		public event EventHandlerWithValue ItemDeleted;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.dataGridView1 = new System.Windows.Forms.DataGridView();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.toolStrip1.Size = new System.Drawing.Size(379, 25);
			this.toolStrip1.TabIndex = 0;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// dataGridView1
			// 
			this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView1.Location = new System.Drawing.Point(0, 25);
			this.dataGridView1.Name = "dataGridView1";
			this.dataGridView1.Size = new System.Drawing.Size(379, 182);
			this.dataGridView1.TabIndex = 1;
			// 
			// DataGridWithToolbar
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.dataGridView1);
			this.Controls.Add(this.toolStrip1);
			this.Name = "DataGridWithToolbar";
			this.Size = new System.Drawing.Size(379, 207);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public DataGridView DataGrid
		{
			get{ return dataGridView1; }
		}

		public ToolStrip Toolbar
		{
			get{ return toolStrip1; }
		}

		public DataGridWithToolbar()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			DataGrid.CurrentCellChanged+=new EventHandler(DataGrid_CurrentCellChanged);
			// The same handler also runs after a rebind, so the button states match the new rows
			// and not only cell moves.
			DataGrid.DataBindingComplete+=new DataGridViewBindingCompleteEventHandler(DataGrid_CurrentCellChanged);
		}

		private void DataGrid_CurrentCellChanged(object sender, EventArgs e)
		{
			if (DataGrid.CurrentRow != null && DataGrid.CurrentRow.Index>-1)
			{
				// Counts only data rows, because the new-row placeholder's index equals the number
				// of real rows. Example: three items plus the placeholder give NewRowIndex 3, so
				// count is 3; on row 2 Down is disabled (2 < 2 is false) and Up is enabled.
				int count = DataGrid.NewRowIndex > -1 ? DataGrid.NewRowIndex : DataGrid.RowCount;
				if (count > 0)
				{
					// Each button is null-checked because it exists only after
					// LoadStandardBehaviour or the matching Add method has run.
					if (buttonUp!= null)
					{
						buttonUp.Enabled = DataGrid.CurrentRow.Index!=0;
					}

					if (buttonDown != null)
					{
						buttonDown.Enabled = DataGrid.CurrentRow.Index<(count-1);	
					}

					if (buttonDelete!= null)
					{
						buttonDelete.Enabled = true;
					}

					return;
				}
			}
		
			// With no current row or no data rows, all three buttons are disabled.
			if (buttonUp != null)
			{
				buttonUp.Enabled = false;
			}

			if (buttonDown != null)
			{
				buttonDown.Enabled = false;	
			}

			if (buttonDelete != null)
			{
				buttonDelete.Enabled = false;
			}
		}
		
		public void LoadStandardBehaviour()
		{
			// Clearing first removes any buttons already on the toolbar, including ones added
			// through AddButton, before the standard set is added.
			Toolbar.Items.Clear();
				
			// Icons come from the shared default image list, indexed by the ImageIndex value cast
			// to int.
			buttonUp = 
				new ToolStripButton("Move Up",
				ImageHelper.DefaultImageList.Images[(int) ImageIndex.ArrowUp], 
				new EventHandler(buttonMoveUp));

			Toolbar.Items.Add(buttonUp);

			buttonDown = 
				new ToolStripButton("Move Down", 
				ImageHelper.DefaultImageList.Images[(int) ImageIndex.ArrowDown], 
				new EventHandler(buttonMoveDown));

			Toolbar.Items.Add(buttonDown);

			AddDeleteButton();
		}

		/// <summary>
		/// The new button is not stored in a field, so the enable and disable logic never touches
		/// it.
		/// </summary>
		public void AddButton(string title, ImageIndex image, EventHandler onClick)
		{
			ToolStripButton button = 
				new ToolStripButton(title, ImageHelper.DefaultImageList.Images[(int)image], onClick);
			Toolbar.Items.Add(button);
		}

		public void AddDeleteButton()
		{
			this.buttonDelete =
				new ToolStripButton("Delete",
				ImageHelper.DefaultImageList.Images[(int) ImageIndex.Delete],new EventHandler(buttonMoveDelete));

			Toolbar.Items.Add(buttonDelete);
		}

		public void AddUpButton()
		{
			buttonUp = 
				new ToolStripButton("Move Up",
				ImageHelper.DefaultImageList.Images[(int) ImageIndex.ArrowUp], 
				new EventHandler(buttonMoveUp));

			Toolbar.Items.Add(buttonUp);
		}
	
		public void AddDownButton()
		{
			buttonDown = 
				new ToolStripButton("Move Down", 
				ImageHelper.DefaultImageList.Images[(int) ImageIndex.ArrowDown], 
				new EventHandler(buttonMoveDown));

			Toolbar.Items.Add(buttonDown);
		}
		
		#region Move Settings on Lists
		private void buttonMoveUp(object sender, EventArgs e)
		{
			if (DataGrid.CurrentRow != null && DataGrid.CurrentRow.Index>-1)
			{
				// Works only when the DataSource is an IList; any other source makes the button do
				// nothing.
				System.Collections.IList list = (DataGrid.DataSource as System.Collections.IList);
				if (list!=null)
				{
					int index = DataGrid.CurrentRow.Index;
					object temp = list[index];
					// Removing and then inserting one position earlier swaps the item with its
					// predecessor, so the item at 2 moves to 1. The current cell then moves to the
					// same column of the new row, so the selection follows the item.
					list.RemoveAt(index);
					list.Insert(index-1, temp);
					DataGrid.CurrentCell = DataGrid.Rows[index-1].Cells[DataGrid.CurrentCell.ColumnIndex];
				}
			}
		}

		private void buttonMoveDown(object sender, EventArgs e)
		{
			if (DataGrid.CurrentRow != null && DataGrid.CurrentRow.Index>-1)
			{
				System.Collections.IList list = (DataGrid.DataSource as System.Collections.IList);
				if (list!=null)
				{
					int index = DataGrid.CurrentRow.Index;
					object temp = list[index];
					list.RemoveAt(index);
					list.Insert(index+1, temp);
					DataGrid.CurrentCell = DataGrid.Rows[index+1].Cells[DataGrid.CurrentCell.ColumnIndex];
				}
			}
		}
		private void buttonMoveDelete(object sender, EventArgs e)
		{
			if (DataGrid.CurrentRow != null && DataGrid.CurrentRow.Index>-1)
			{
				System.Collections.IList list = (DataGrid.DataSource as System.Collections.IList);
				if (list!=null)
				{
					// The item is captured before removal so that ItemDeleted subscribers receive
					// the deleted object.
					object temp = list[DataGrid.CurrentRow.Index];
					list.RemoveAt(DataGrid.CurrentRow.Index);
					OnItemDeleted(EventArgs.Empty, temp);
				}
			}
		}

		protected virtual void OnItemDeleted(System.EventArgs e, object item)
		{
			if (ItemDeleted!= null)
				ItemDeleted(this, e, item);
		}
		#endregion
	}
}
