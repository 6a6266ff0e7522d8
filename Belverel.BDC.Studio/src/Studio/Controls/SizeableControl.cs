/*
 * Adds grip-based resizing to a user control through a 7-by-7 square at the bottom-right corner.
 * Hovering over the square switches the cursor to SizeAll, a left press there starts a resize, and
 * dragging changes Width freely and Height in steps. IsResizing exposes the drag state so
 * subclasses such as SchemaObject can skip their own mouse handling while it is true.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace Belverel.BDC.Studio.Controls
{
	/// <summary>
	/// Summary description for SizeableControl.
	/// </summary>
	public class SizeableControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		
		private Rectangle _SizeRect;

		private bool moving;
		private Point _StartPoint;
		private Size _StartSize;

		public bool IsResizing
		{
			get{ return moving; }
		}

		public SizeableControl()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			this.MouseMove += new MouseEventHandler(SizeableControl_MouseMove);
			this.MouseDown += new MouseEventHandler(SizeableControl_MouseDown);
			this.MouseUp += new MouseEventHandler(SizeableControl_MouseUp);
			this.Resize += new EventHandler(SizeableControl_Resize);

			// Each instance takes its font from the shared Global instance.
			this.Font = Global.Instance.DefaultFont;

			SizeableControl_Resize(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region UIHelpers
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		#region Moving Mouse events
		private void SizeableControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Over the grip the cursor is set and the method returns, so no resizing happens while
			// the pointer is inside the grip square.
			if(_SizeRect.Contains(new Point(e.X,e.Y)))
			{
				Cursor = Cursors.SizeAll;
				return;
			}
			else if (e.Button == MouseButtons.Left && moving)
			{
				// Size follows the pointer's offset from where the drag began, applied to the size
				// captured at that moment.
				Width = _StartSize.Width - (_StartPoint.X - e.X);
				int nHeight = _StartSize.Height - (_StartPoint.Y - e.Y);
				// Height is rounded up to a multiple of 16 and then one is added. A start height
				// of 100 dragged 10 pixels down gives 110, which is raised to 112, so Height
				// becomes 113.
				while (Math.IEEERemainder(nHeight, 16) != 0)
					nHeight++;
				Height = nHeight + 1;
				Invalidate();
			}
			Cursor = Cursors.Default;
		}
		private void SizeableControl_Resize(object sender, EventArgs e)
		{
			_SizeRect = new Rectangle(Width-7, Height-7, 7,7);
		}
		private void SizeableControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// A resize starts only after MouseMove has set the SizeAll cursor over the grip.
			if (e.Button==MouseButtons.Left && Cursor == Cursors.SizeAll && !moving)
			{
				_StartPoint = new Point(e.X,e.Y);
				_StartSize = Size;
				moving=true;
			}
		}
		private void SizeableControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			moving = false;
		}
		#endregion
	
	}
}
