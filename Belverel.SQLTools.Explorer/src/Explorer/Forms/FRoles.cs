using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Lists a database's roles; adds and deletes roles and adds or removes a user in a role.
    /// </summary>
    public class FRoles : Form
    {
        private readonly SqlDatabase _database;
        private readonly ListBox listRoles;
        private readonly TextBox textRole;
        private readonly TextBox textUser;

        public FRoles(SqlDatabase database)
        {
            _database = database;
            Text = string.Format("Roles of {0}", database != null ? database.Name : string.Empty);
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 300);

            listRoles = new ListBox { Location = new Point(12, 12), Size = new Size(200, 276) };
            listRoles.SelectedIndexChanged += delegate { textRole.Text = Convert.ToString(listRoles.SelectedItem); };
            Controls.Add(new Label { Text = "Role:", Location = new Point(224, 15), AutoSize = true });
            textRole = new TextBox { Location = new Point(300, 12), Width = 148 };
            Controls.Add(new Label { Text = "User:", Location = new Point(224, 45), AutoSize = true });
            textUser = new TextBox { Location = new Point(300, 42), Width = 148 };
            Button addRole = new Button { Text = "Add Role", Location = new Point(300, 75), Width = 148 };
            addRole.Click += delegate { Run(delegate { MsSqlRole.AddRole(_database, textRole.Text.Trim()); }); };
            Button deleteRole = new Button { Text = "Delete Role", Location = new Point(300, 105), Width = 148 };
            deleteRole.Click += delegate { Run(delegate { MsSqlRole.DeleteRole(_database, textRole.Text.Trim()); }); };
            Button addUser = new Button { Text = "Add User to Role", Location = new Point(300, 135), Width = 148 };
            addUser.Click += delegate { Run(delegate { MsSqlRole.AddUser(_database, textUser.Text.Trim(), textRole.Text.Trim()); }); };
            Button deleteUser = new Button { Text = "Remove User", Location = new Point(300, 165), Width = 148 };
            deleteUser.Click += delegate { Run(delegate { MsSqlRole.DeleteUser(_database, textUser.Text.Trim(), textRole.Text.Trim()); }); };
            Button close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(373, 265) };
            Controls.AddRange(new Control[] { listRoles, textRole, textUser, addRole, deleteRole, addUser, deleteUser, close });
            CancelButton = close;
            LoadRoles();
        }

        private void LoadRoles()
        {
            listRoles.Items.Clear();
            if (_database == null)
                return;
            _database.Roles = null;
            foreach (SqlObject role in _database.Roles)
                listRoles.Items.Add(role.Name);
        }

        private void Run(Action action)
        {
            if (textRole.Text.Trim().Length == 0 || _database == null)
                return;
            try
            {
                action();
                LoadRoles();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
