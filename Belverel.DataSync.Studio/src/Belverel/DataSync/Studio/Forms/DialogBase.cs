using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Layout helper for the Studio's small dialogs: rows of a label and an editor, then OK and
    /// Cancel at the bottom right.
    /// </summary>
    internal class DialogBase : Form
    {
        private int nextTop = 12;
        protected readonly Button buttonOK;
        protected readonly Button buttonCancel;

        public DialogBase(string title, int width)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(width, 100);

            buttonOK = new Button { Text = "OK", Size = new Size(80, 26) };
            buttonCancel = new Button { Text = "Cancel", Size = new Size(80, 26), DialogResult = DialogResult.Cancel };
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
            buttonOK.Click += (s, e) =>
            {
                var error = GetValidationError();
                if (error != null)
                {
                    MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        /// <summary>
        /// Returns an error text that keeps the dialog open, or null.
        /// </summary>
        protected virtual string GetValidationError() => null;

        protected T AddRow<T>(string label, T control, int height = 0) where T : Control
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, nextTop + 3), Size = new Size(120, 18) });
            control.Location = new Point(136, nextTop);
            control.Width = ClientSize.Width - 148;
            if (height > 0)
                control.Height = height;
            Controls.Add(control);
            nextTop += control.Height + 8;
            LayoutButtons();
            return control;
        }

        private void LayoutButtons()
        {
            ClientSize = new Size(ClientSize.Width, nextTop + 42);
            buttonCancel.Location = new Point(ClientSize.Width - 92, nextTop + 6);
            buttonOK.Location = new Point(ClientSize.Width - 180, nextTop + 6);
        }
    }
}
