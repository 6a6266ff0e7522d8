using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.ExchangeWebServices
{
    /// <summary>
    /// Asks for the user name, password and domain of the Exchange connection.
    /// </summary>
    public class FCredentials : Form
    {
        private readonly TextBox textUsername = new TextBox { Location = new Point(100, 10), Width = 205 };
        private readonly TextBox textPassword = new TextBox { Location = new Point(100, 40), Width = 205, UseSystemPasswordChar = true };
        private readonly TextBox textDomain = new TextBox { Location = new Point(100, 70), Width = 205 };

        public string Username
        {
            get => textUsername.Text;
            set => textUsername.Text = value;
        }

        public string Password => textPassword.Text;

        public string Domain
        {
            get => textDomain.Text;
            set => textDomain.Text = value;
        }

        public FCredentials()
        {
            Text = "Credentials";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 140);

            Controls.Add(new Label { Text = "Username", Location = new Point(10, 14), AutoSize = true });
            Controls.Add(textUsername);
            Controls.Add(new Label { Text = "Password", Location = new Point(10, 44), AutoSize = true });
            Controls.Add(textPassword);
            Controls.Add(new Label { Text = "Domain", Location = new Point(10, 74), AutoSize = true });
            Controls.Add(textDomain);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(149, 105) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(230, 105) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
