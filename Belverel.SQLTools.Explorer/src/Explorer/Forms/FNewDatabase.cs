using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Creates a database on the server: SQL Server through MsSqlDatabase.CreateDatabase, other
    /// servers with CREATE DATABASE and the server's own identifier quoting.
    /// </summary>
    public class FNewDatabase : Form
    {
        private readonly SqlServer _server;
        private readonly TextBox textName;

        public FNewDatabase(SqlServer server)
        {
            _server = server;
            Text = "New Database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(320, 90);

            Controls.Add(new Label { Text = "Database name:", Location = new Point(12, 15), AutoSize = true });
            textName = new TextBox { Location = new Point(110, 12), Width = 198 };
            Button ok = new Button { Text = "OK", Location = new Point(152, 55) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 55) };
            Controls.AddRange(new Control[] { textName, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string DatabaseName
        {
            get { return textName.Text.Trim(); }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (DatabaseName.Length == 0)
                return;
            Cursor = Cursors.WaitCursor;
            try
            {
                if (_server is MsSqlServer)
                {
                    MsSqlDatabase.CreateDatabase(_server, DatabaseName);
                }
                else
                {
                    using (IDbConnection connection = (IDbConnection)_server.Connection.GetConnection())
                    {
                        using (IDbCommand command = connection.CreateCommand())
                        {
                            command.CommandText = string.Format("CREATE DATABASE {0}{1}{2}", _server.EscapeOpen, DatabaseName.Replace(_server.EscapeClosed, _server.EscapeClosed + _server.EscapeClosed), _server.EscapeClosed);
                            command.ExecuteNonQuery();
                        }
                    }
                }
                _server.Refresh();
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
