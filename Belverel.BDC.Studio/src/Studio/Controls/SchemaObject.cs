/*
 * Draws a movable, resizable box for one Entity, with an etched border, a caption bar holding the
 * entity name and a close button, and a list of the entity's columns with key columns marked. It
 * extends SizeableControl, whose grip-based resizing runs alongside the dragging here;
 * MouseMoveEvent checks IsResizing so a resize drag does not also move the box. Clicking the close
 * glyph raises Close. The Edit Properties link opens an editing dialog and refreshes the list when
 * the dialog returns OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio.Controls
{
	/// <summary>
	/// Summary description for SchemaObject.
	/// </summary>
	public class SchemaObject : SizeableControl
	{

		private Entity _entity;

		private Rectangle _CloseRectangle;
		private Rectangle _HeaderRectangle;

		private Point _LastTrackedPosistion;

		private bool moving;
		private Point currentPosition;

		public event EventHandler Close;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.LinkLabel linkEdit;
		private System.Windows.Forms.ListBox list;

		public Entity TheEntity
		{
			get { return _entity; }
		}

		#region Constructor
		public SchemaObject(Entity entity):base()
		{
			_entity = entity;

			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			this.Resize += new EventHandler(ResizeEvent);
			this.MouseDown += new MouseEventHandler(MouseDownEvent);
			this.MouseUp += new MouseEventHandler(MouseUpEvent);
			this.MouseMove += new MouseEventHandler(MouseMoveEvent);
			// Called once directly so the close and header rectangles and the list layout are set
			// before the first paint, instead of waiting for a Resize.
			ResizeEvent(this, EventArgs.Empty);

			UpdateView();
		}
		#endregion
		#region Update View
		private void UpdateView()
		{
			UpdateView(false);
		}
		private void UpdateView(bool supress)
		{
			list.Items.Clear();
			for (int i=0; i<TheEntity.Columns.Count; i++)
			{
				string item = TheEntity.Columns[i].DisplayName;
				// Key columns get a {Key} suffix, so a key column displayed as Id appears as Id
				// {Key}.
				if (TheEntity.Columns[i].IsKey)
					item += " {Key}";

				list.Items.Add(item);
			}

			if (!supress)
			{
				for (int i=0; i<TheEntity.Columns.Count; i++)
				{
					string item = TheEntity.Columns[i].DisplayName;
				}
			}

			Invalidate();
		}
		#endregion

		#region UIHelpers

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawMe(e.Graphics);
			base.OnPaint(e);
		}


		protected void DrawMe(Graphics g)
		{
			

			ControlPaint.DrawBorder3D(
						g, 
						0,0,
						this.Width, this.Height,
				Border3DStyle.Etched,
						Border3DSide.All);


			g.FillRectangle(SystemBrushes.ActiveCaption, 5, 5, Width - 10, 18);
			g.DrawString(TheEntity.Name, Font, SystemBrushes.ActiveCaptionText, 7,7);

			
			ControlPaint.DrawCaptionButton(g, _CloseRectangle, CaptionButton.Close, ButtonState.Normal);
		}

		/// <summary>
		/// Left empty so the background is not erased here; painting is left to OnPaint and DrawMe.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		#endregion

		#region UI Events

		private void ResizeEvent(object sender, EventArgs e)
		{
			// The close glyph sits 20 pixels in from the right edge, and the list starts at y 24.
			// With Width 171, Height 206 and Font.Height 13, the list is 161 wide and 206 - 43 =
			// 163 tall.
			_CloseRectangle = new Rectangle(Width - 20, 8, 12, 12);
			_HeaderRectangle = new Rectangle(5, 4, Width - 28, 18);

			list.Location = new Point(_HeaderRectangle.X, _HeaderRectangle.Y + 20);
			list.Size = new Size(Width - 10, Height - (Font.Height + 30));
		}

		private void MouseDownEvent(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			BringToFront();

			// A left click on the close glyph raises Close and returns before a move can start.
			if (e.Button==MouseButtons.Left && _CloseRectangle.Contains(new Point(e.X,e.Y)))
			{
				OnClose(this, EventArgs.Empty);
				return;
			}

			moving = ((e.Button==MouseButtons.Left));
	        
			// The grab point is stored in control coordinates. Because the control moves with the
			// pointer, later positions are measured against this same point.
			currentPosition = new Point(e.X,e.Y);
		}

		private void MouseUpEvent(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			moving = false;
			Invalidate();
		}

		private void MouseMoveEvent(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (IsResizing)
				return;
		
			_LastTrackedPosistion = new Point(e.X, e.Y);
			
			if (moving)
			{
				// Both branches shift Left by e.X - currentPosition.X; a grab at x 10 with the
				// pointer now at x 14 moves the box 4 pixels right.
				if ( currentPosition.X <= e.X)
					Left = Left + (e.X-currentPosition.X);
				else
					Left = Left - (currentPosition.X-e.X);
					
				if (currentPosition.Y <= e.Y)
					Top = Top + (e.Y-currentPosition.Y);
				else
					Top = Top - (currentPosition.Y-e.Y);


				Invalidate();
			}
		}
		protected void OnClose(object sender, EventArgs e)
		{
			if (Close!=null)
				Close(sender, e);
		}
		#endregion

		#region Component Designer generated code
		private void linkEdit_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			using(FEditEntity f = new FEditEntity(TheEntity))
			{
				// The list is rebuilt only when the dialog returns OK.
				if (f.ShowDialog(this.Parent) == DialogResult.OK)
				{
					UpdateView();
				}
			}
		}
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
			this.linkEdit = new System.Windows.Forms.LinkLabel();
			this.list = new System.Windows.Forms.ListBox();
			this.SuspendLayout();
			// 
			// linkEdit
			// 
			this.linkEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.linkEdit.AutoSize = true;
			this.linkEdit.BackColor = System.Drawing.SystemColors.Control;
			this.linkEdit.Location = new System.Drawing.Point(3, 187);
			this.linkEdit.Name = "linkEdit";
			this.linkEdit.Size = new System.Drawing.Size(77, 13);
			this.linkEdit.TabIndex = 2;
			this.linkEdit.TabStop = true;
			this.linkEdit.Text = "Edit Properties";
			this.linkEdit.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkEdit_LinkClicked);
			// 
			// list
			// 
			this.list.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.list.FormattingEnabled = true;
			this.list.Location = new System.Drawing.Point(6, 24);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(154, 160);
			this.list.TabIndex = 3;
			// 
			// SchemaObject
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.list);
			this.Controls.Add(this.linkEdit);
			this.Name = "SchemaObject";
			this.Size = new System.Drawing.Size(171, 206);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#endregion
	}
}
