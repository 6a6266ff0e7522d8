using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Makes a new GUID and copies it to the clipboard.
    /// </summary>
    public class FGuidGen : Form
    {
        private readonly TextBox textGuid;

        public FGuidGen()
        {
            Text = "New GUID";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(360, 90);

            textGuid = new TextBox { Location = new Point(12, 12), Width = 336, ReadOnly = true };
            Button newGuid = new Button { Text = "New", Location = new Point(12, 50) };
            newGuid.Click += delegate { NewGuid(); };
            Button copy = new Button { Text = "Copy", Location = new Point(192, 50) };
            copy.Click += delegate { Clipboard.SetText(textGuid.Text); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Location = new Point(273, 50) };
            Controls.AddRange(new Control[] { textGuid, newGuid, copy, close });
            CancelButton = close;
            NewGuid();
        }

        private void NewGuid()
        {
            textGuid.Text = Guid.NewGuid().ToString("D").ToUpperInvariant();
        }
    }
}
