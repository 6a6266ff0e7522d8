using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists the server's logins; adds SQL or Windows logins, changes a SQL login's password and
    /// deletes logins.
    /// </summary>
    public class FLogins : Form
    {
        private readonly SqlServer _server;
        private readonly ListBox listLogins;
        private readonly TextBox textName;
        private readonly TextBox textPassword;
        private readonly CheckBox checkWindows;

        public FLogins(SqlServer server)
        {
            _server = server;
            Text = "Logins";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 300);

            listLogins = new ListBox { Location = new Point(12, 12), Size = new Size(200, 276) };
            listLogins.SelectedIndexChanged += delegate { textName.Text = Convert.ToString(listLogins.SelectedItem); };
            Controls.Add(new Label { Text = "Login:", Location = new Point(224, 15), AutoSize = true });
            textName = new TextBox { Location = new Point(300, 12), Width = 148 };
            Controls.Add(new Label { Text = "Password:", Location = new Point(224, 45), AutoSize = true });
            textPassword = new TextBox { Location = new Point(300, 42), Width = 148, UseSystemPasswordChar = true };
            checkWindows = new CheckBox { Text = "Windows login", Location = new Point(300, 70), AutoSize = true };
            Button add = new Button { Text = "Add", Location = new Point(300, 100), Width = 148 };
            add.Click += delegate { Run(delegate { if (checkWindows.Checked) MsSqlLogin.CreateNTLogin(_server.Connection, textName.Text.Trim()); else MsSqlLogin.CreateSqlLogin(_server.Connection, textName.Text.Trim(), textPassword.Text); }); };
            Button password = new Button { Text = "Change Password", Location = new Point(300, 130), Width = 148 };
            password.Click += delegate { Run(delegate { MsSqlLogin.ChangeSqlLoginPassword(_server.Connection, textName.Text.Trim(), textPassword.Text); }); };
            Button delete = new Button { Text = "Delete", Location = new Point(300, 160), Width = 148 };
            delete.Click += delegate { Run(delegate { if (checkWindows.Checked) MsSqlLogin.DeleteNTLogin(_server.Connection, textName.Text.Trim()); else MsSqlLogin.DeleteSqlLogin(_server.Connection, textName.Text.Trim()); }); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(373, 265) };
            Controls.AddRange(new Control[] { listLogins, textName, textPassword, checkWindows, add, password, delete, close });
            CancelButton = close;
            LoadLogins();
        }

        private void LoadLogins()
        {
            listLogins.Items.Clear();
            _server.Logins = null;
            if (_server.Logins != null)
            {
                foreach (SqlObject login in _server.Logins)
                    listLogins.Items.Add(login.Name);
            }
        }

        private void Run(Action action)
        {
            if (textName.Text.Trim().Length == 0)
                return;
            try
            {
                action();
                LoadLogins();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
