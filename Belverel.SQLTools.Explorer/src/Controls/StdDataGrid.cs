/*
 * A WinForms DataGrid that treats Shift+Space as a plain Space key and takes focus whenever the
 * mouse wheel turns over it.
 */
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    public class StdDataGrid : DataGrid
    {
        public StdDataGrid() : base ()
        {
            MouseWheel += new MouseEventHandler(StdDataGrid_MouseWheel);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
           
            // Shift+Space is passed to the base handler as Space alone, so the grid reacts to it
            // exactly as it would to Space.
            if (keyData == (Keys.Space | Keys.Shift))
            {
                return base.ProcessDialogKey(Keys.Space);
            }

            return base.ProcessDialogKey(keyData);
        }

        /// <summary>
        /// Releases the unmanaged resources used by the System.Windows.Forms.DataGrid and optionally releases the managed resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposing)
                MouseWheel -= new MouseEventHandler(StdDataGrid_MouseWheel);
            
            base.Dispose(disposing);
        }

        void StdDataGrid_MouseWheel(object sender, MouseEventArgs e)
        {
            // Focusing the grid on wheel movement means later key presses go to it.
            base.Select();
        }
    }
}
