using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers
{
    /// <summary>
    /// Asks for a user name and password; the credentials type editors read both back after OK.
    /// </summary>
    public class FCredentials : Form
    {
        private readonly TextBox textUsername;
        private readonly TextBox textPassword;

        public string Username
        {
            get => textUsername.Text;
            set => textUsername.Text = value;
        }

        public string Password
        {
            get => textPassword.Text;
            set => textPassword.Text = value;
        }

        public FCredentials()
        {
            Text = "Credentials";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 120);

            Controls.Add(new Label { Text = "Username", Location = new Point(10, 14), AutoSize = true });
            textUsername = new TextBox { Location = new Point(100, 10), Width = 205, Name = "textUsername" };
            Controls.Add(textUsername);

            Controls.Add(new Label { Text = "Password", Location = new Point(10, 44), AutoSize = true });
            textPassword = new TextBox { Location = new Point(100, 40), Width = 205, UseSystemPasswordChar = true, Name = "textPassword" };
            Controls.Add(textPassword);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(149, 80) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 80) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
