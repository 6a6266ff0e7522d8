/*
 * A DataGridView that starts editing on a keystroke or F2, maps Shift+Space to Space, raises
 * AltPlusV for Alt+V and focuses itself when the mouse wheel turns over it.
 */
using System;
using System.Windows.Forms;

namespace Belverel.SQLTools.Controls
{
    public class StdDataGrid2 : DataGridView
    {
        /// <summary>
        /// Raised on Alt+V; while no handler is attached, Alt+V falls through to the base key
        /// handling.
        /// </summary>
        public event EventHandler AltPlusV;

        public StdDataGrid2()
            : base()
        {
            MouseWheel += new MouseEventHandler(StdDataGrid_MouseWheel);
            EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2; 
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == (Keys.Space | Keys.Shift))
            {
                return base.ProcessDialogKey(Keys.Space);
            }

            if (keyData == (Keys.V | Keys.Alt) && AltPlusV != null)
            {
                AltPlusV(this, EventArgs.Empty);
                // Returning true marks the key as handled, so the base grid does not also process
                // Alt+V.
                return true;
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
            Select();
        }
    }
}
