using System;
using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Shows an unhandled error: its message and, below, the full details.
    /// </summary>
    public class ErrorDisplay : Form
    {
        public ErrorDisplay(Exception exception)
        {
            Text = Global.ApplicationName + " - Error";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 320);

            Label message = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8), Text = exception != null ? exception.Message : string.Empty };
            TextBox details = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Text = exception != null ? exception.ToString() : string.Empty };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(details);
            Controls.Add(message);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
