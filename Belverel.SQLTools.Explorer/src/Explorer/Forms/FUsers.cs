using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Grants or revokes a login's access to a database and lists the database's users with
    /// their roles.
    /// </summary>
    public class FUsers : Form
    {
        private readonly SqlServer _server;
        private readonly SqlDatabase _database;
        private readonly ListView listUsers;
        private readonly ComboBox listLogins;

        public FUsers(SqlServer server, SqlDatabase database)
        {
            _server = server;
            _database = database;
            Text = string.Format("Users of {0}", database != null ? database.Name : string.Empty);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 320);

            listUsers = new ListView { Location = new Point(12, 12), Size = new Size(456, 230), View = View.Details, FullRowSelect = true };
            listUsers.Columns.Add("User", 180);
            listUsers.Columns.Add("Roles", 260);
            listLogins = new ComboBox { Location = new Point(12, 252), Width = 200 };
            if (server.Logins != null)
            {
                foreach (SqlObject login in server.Logins)
                    listLogins.Items.Add(login.Name);
            }
            Button grant = new Button { Text = "Grant Access", Location = new Point(222, 251), Width = 100 };
            grant.Click += delegate { Run(delegate { MsSqlUser.GrantDatabaseAccess(_database, listLogins.Text.Trim()); }); };
            Button revoke = new Button { Text = "Revoke Access", Location = new Point(328, 251), Width = 100 };
            revoke.Click += delegate { Run(delegate { MsSqlUser.RevokeDatabaseAccess(_database, listLogins.Text.Trim()); }); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(393, 288) };
            Controls.AddRange(new Control[] { listUsers, listLogins, grant, revoke, close });
            CancelButton = close;
            LoadUsers();
        }

        private void LoadUsers()
        {
            listUsers.Items.Clear();
            if (_database == null)
                return;
            _database.Users = null;
            foreach (SqlUser user in _database.Users)
            {
                string roles = string.Empty;
                try
                {
                    foreach (SqlObject role in user.Roles)
                        roles += (roles.Length > 0 ? ", " : string.Empty) + role.Name;
                }
                catch
                {
                    // A user whose roles cannot be read is listed without them.
                }
                listUsers.Items.Add(new ListViewItem(new string[] { user.Name, roles }));
            }
        }

        private void Run(Action action)
        {
            if (listLogins.Text.Trim().Length == 0 || _database == null)
                return;
            try
            {
                action();
                LoadUsers();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
