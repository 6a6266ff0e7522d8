using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer.Connection;
using Belverel.SQLTools.MsAccess;
using Belverel.SQLTools.MySql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Connect to a server: pick the kind of server, then enter its connection details (the SQL
    /// Server view for SQL Server; host, port and login for MySQL; the file for MS Access). OK
    /// tests the connection before the dialog closes.
    /// </summary>
    public class FConnect2 : Form
    {
        private readonly ComboBox listType;
        private readonly Panel panelView;
        private SqlServerConnectionView sqlServerView;
        private readonly Panel panelFields;
        private readonly TextBox textName;
        private readonly TextBox textServer;
        private readonly NumericUpDown numericPort;
        private readonly TextBox textUser;
        private readonly TextBox textPassword;
        private readonly Label labelServer;
        private readonly Label labelPort;

        private const string SqlServerType = "Microsoft SQL Server";
        private const string MySqlType = "MySQL Server";
        private const string MsAccessType = "Microsoft Access";

        public FConnect2() : this(null)
        {
        }

        public FConnect2(SqlServerConnection connection)
        {
            Text = "Connect to Server";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(460, 400);

            Controls.Add(new Label { Text = "Server type:", Location = new Point(12, 15), AutoSize = true });
            listType = new ComboBox { Location = new Point(110, 12), Width = 338, DropDownStyle = ComboBoxStyle.DropDownList };
            listType.Items.AddRange(new object[] { SqlServerType, MySqlType, MsAccessType });
            panelView = new Panel { Location = new Point(12, 44), Size = new Size(436, 310) };

            panelFields = new Panel { Dock = DockStyle.Fill };
            int y = 4;
            textName = AddField("Connection name:", ref y);
            labelServer = new Label();
            textServer = AddField("Server:", ref y, labelServer);
            labelPort = new Label();
            numericPort = new NumericUpDown { Minimum = 1, Maximum = 65535, Value = 3306, Location = new Point(120, y), Width = 100 };
            labelPort.Text = "Port:";
            labelPort.Location = new Point(0, y + 3);
            labelPort.AutoSize = true;
            panelFields.Controls.Add(labelPort);
            panelFields.Controls.Add(numericPort);
            y += 30;
            textUser = AddField("User name:", ref y);
            textPassword = AddField("Password:", ref y);
            textPassword.UseSystemPasswordChar = true;

            Button ok = new Button { Text = "Connect", Location = new Point(292, 365) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(373, 365) };
            Controls.AddRange(new Control[] { listType, panelView, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;

            listType.SelectedIndexChanged += new EventHandler(listType_SelectedIndexChanged);

            if (connection is MySqlServerConnection)
            {
                MySqlServerConnection my = (MySqlServerConnection)connection;
                listType.SelectedItem = MySqlType;
                textName.Text = my.Name;
                textServer.Text = my.ServerName;
                numericPort.Value = my.Port;
                textUser.Text = my.UserName;
                textPassword.Text = my.Password;
            }
            else if (connection is MsAccessServerConnection)
            {
                MsAccessServerConnection access = (MsAccessServerConnection)connection;
                listType.SelectedItem = MsAccessType;
                textName.Text = access.Name;
                textServer.Text = access.FileName;
                textUser.Text = access.UserName;
                textPassword.Text = access.Password;
            }
            else if (connection != null)
            {
                sqlServerView = new SqlServerConnectionView(connection);
                listType.SelectedItem = SqlServerType;
            }
            else
            {
                listType.SelectedItem = MySqlType;
            }
        }

        private TextBox AddField(string label, ref int y)
        {
            return AddField(label, ref y, new Label());
        }

        private TextBox AddField(string label, ref int y, Label labelControl)
        {
            labelControl.Text = label;
            labelControl.Location = new Point(0, y + 3);
            labelControl.AutoSize = true;
            TextBox box = new TextBox { Location = new Point(120, y), Width = 310 };
            panelFields.Controls.Add(labelControl);
            panelFields.Controls.Add(box);
            y += 30;
            return box;
        }

        private void listType_SelectedIndexChanged(object sender, EventArgs e)
        {
            panelView.Controls.Clear();
            switch (listType.Text)
            {
                case SqlServerType:
                    if (sqlServerView == null)
                        sqlServerView = new SqlServerConnectionView();
                    sqlServerView.Dock = DockStyle.Fill;
                    panelView.Controls.Add(sqlServerView);
                    break;
                case MySqlType:
                    labelServer.Text = "Server:";
                    labelPort.Visible = numericPort.Visible = true;
                    if (textServer.Text.Length == 0)
                        textServer.Text = "localhost";
                    panelView.Controls.Add(panelFields);
                    break;
                case MsAccessType:
                    labelServer.Text = "Database file:";
                    labelPort.Visible = numericPort.Visible = false;
                    if (textUser.Text.Length == 0)
                        textUser.Text = "Admin";
                    panelView.Controls.Add(panelFields);
                    break;
            }
        }

        /// <summary>The connection as entered, or null when nothing usable was entered.</summary>
        public SqlServerConnection GetConnection()
        {
            switch (listType.Text)
            {
                case SqlServerType:
                    return sqlServerView != null ? sqlServerView.GetConnection() : null;
                case MySqlType:
                    MySqlServerConnection my = new MySqlServerConnection();
                    my.ServerName = textServer.Text.Trim();
                    my.Port = (int)numericPort.Value;
                    my.UserName = textUser.Text.Trim();
                    my.Password = textPassword.Text;
                    my.Name = textName.Text.Trim();
                    return my;
                case MsAccessType:
                    MsAccessServerConnection access = new MsAccessServerConnection();
                    access.FileName = textServer.Text.Trim();
                    access.UserName = textUser.Text.Trim();
                    access.Password = textPassword.Text;
                    access.Name = textName.Text.Trim();
                    return access;
            }
            return null;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                SqlServerConnection connection = GetConnection();
                if (connection == null)
                    return;
                connection.TestConnection();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
