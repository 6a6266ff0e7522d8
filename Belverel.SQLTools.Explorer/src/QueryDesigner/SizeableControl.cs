/*
 * A UserControl that the user resizes by dragging a 7×7 grip in its bottom-right corner. MouseMove
 * over the grip sets the SizeAll cursor, and MouseDown uses that cursor as its hit test to record
 * the start point and size. Further left-button moves then set Width and Height from the mouse
 * delta, and MouseUp ends the drag. Resize keeps the grip rectangle at the current corner.
 * IsResizing exposes the drag flag so subclasses can ignore their own mouse handling during a
 * resize.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.QueryDesigner
{
    public class SizeableControl : System.Windows.Forms.UserControl
    {
        Rectangle _SizeRect;
        private System.ComponentModel.Container components = null;
        Point _StartPoint;
        Size _StartSize;
        /// <summary>
        /// True from a MouseDown on the grip until the next MouseUp.
        /// </summary>
        bool moving = false;

        public bool IsResizing
        {
            get
            {
                return moving;
            }
        }

        public SizeableControl()
        {
            this.InitializeComponent();
            this.MouseMove += new MouseEventHandler(SizeableControl_MouseMove);
            this.MouseDown += new MouseEventHandler(SizeableControl_MouseDown);
            this.MouseUp += new MouseEventHandler(SizeableControl_MouseUp);
            this.Resize += new EventHandler(SizeableControl_Resize);
            // Called directly so the grip rectangle exists before any Resize event fires.
            this.SizeableControl_Resize(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
        } 
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion

        private void SizeableControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // A move that lands inside the grip only sets the cursor and returns, so no resize
            // step runs for it.
            if (_SizeRect.Contains(new Point(e.X, e.Y)) == true)
            {
                this.Cursor = Cursors.SizeAll;
                return;
            }

            if (e.Button == MouseButtons.Left && moving == true)
            {
                 this.Width = _StartSize.Width - (_StartPoint.X - e.X);

                // Height is raised to the next multiple of 16 and then 1 is added. Example: start
                // height 100 and the mouse moved up 10 gives 90, which rounds to 96 and becomes
                // 97.
                int height = _StartSize.Height - (_StartPoint.Y - e.Y);
                while (System.Math.IEEERemainder(height, 16) != 0d)
                    height++;

                this.Height = height = height + 1;
                this.Invalidate();
            }

            this.Cursor = Cursors.Default;
        }

        private void SizeableControl_Resize(object sender, EventArgs e)
        {
            _SizeRect = new Rectangle(this.Width - 7, this.Height - 7, 7, 7);
        }

        private void SizeableControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The SizeAll cursor is the only sign that the press was on the grip, so this depends
            // on MouseMove having run over the grip first.
            if (e.Button == MouseButtons.Left && this.Cursor == Cursors.SizeAll && !moving)
            {
                _StartPoint = new Point(e.X, e.Y);
                _StartSize = this.Size;
                moving = true;
            }
        }

        private void SizeableControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            moving = false;
        }
        
    }
}
