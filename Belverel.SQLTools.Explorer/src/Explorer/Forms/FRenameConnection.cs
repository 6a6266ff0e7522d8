using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Renames a saved connection; the server name is shown read-only.
    /// </summary>
    public class FRenameConnection : Form
    {
        private readonly TextBox textServer;
        private readonly TextBox textConnection;

        public FRenameConnection()
        {
            Text = "Rename Connection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 120);

            Controls.Add(new Label { Text = "Server:", Location = new Point(12, 15), AutoSize = true });
            textServer = new TextBox { Location = new Point(120, 12), Width = 208, ReadOnly = true };
            Controls.Add(new Label { Text = "Connection name:", Location = new Point(12, 45), AutoSize = true });
            textConnection = new TextBox { Location = new Point(120, 42), Width = 208 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(172, 82) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 82) };
            Controls.AddRange(new Control[] { textServer, textConnection, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string ServerName
        {
            get { return textServer.Text; }
            set { textServer.Text = value; }
        }

        public string ConnectionName
        {
            get { return textConnection.Text.Trim(); }
            set { textConnection.Text = value; }
        }
    }
}
