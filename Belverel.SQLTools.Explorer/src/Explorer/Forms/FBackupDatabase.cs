using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Backs up a SQL Server database (full, differential or log) to a file on the server.
    /// </summary>
    public class FBackupDatabase : Form
    {
        private readonly SqlServer _server;
        private readonly ComboBox listDatabases;
        private readonly ComboBox listKind;
        private readonly TextBox textFile;
        private readonly TextBox textName;
        private readonly TextBox textDescription;
        private readonly CheckBox checkOverwrite;

        public FBackupDatabase(SqlServer server, SqlDatabase database)
        {
            _server = server;
            Text = "Backup Database";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 230);

            int y = 12;
            listDatabases = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (SqlDatabase d in server.Databases)
                listDatabases.Items.Add(d.Name);
            if (database != null)
                listDatabases.SelectedItem = database.Name;
            AddRow("Database:", listDatabases, ref y);
            listKind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            listKind.Items.AddRange(Enum.GetNames(typeof(MsSqlDatabase.BackupOption)));
            listKind.Items.Add("Log");
            listKind.SelectedIndex = 0;
            AddRow("Backup:", listKind, ref y);
            textFile = new TextBox();
            AddRow("File on server:", textFile, ref y);
            textName = new TextBox();
            AddRow("Name:", textName, ref y);
            textDescription = new TextBox();
            AddRow("Description:", textDescription, ref y);
            checkOverwrite = new CheckBox { Text = "Overwrite the backup sets in the file", AutoSize = true, Location = new Point(120, y) };
            Controls.Add(checkOverwrite);

            Button ok = new Button { Text = "Backup", Location = new Point(252, 195) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 195) };
            Controls.Add(ok);
            Controls.Add(cancel);
            CancelButton = cancel;
        }

        private void AddRow(string label, Control control, ref int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            control.Location = new Point(120, y);
            control.Width = 288;
            Controls.Add(control);
            y += 30;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (listDatabases.Text.Length == 0 || textFile.Text.Trim().Length == 0)
                return;
            Cursor = Cursors.WaitCursor;
            try
            {
                MsSqlDatabase.BackupSetOption setOption = checkOverwrite.Checked ? MsSqlDatabase.BackupSetOption.OVERWRITE : MsSqlDatabase.BackupSetOption.APPEND;
                if (listKind.Text == "Log")
                    MsSqlDatabase.BackupDatabaseLog(_server.Connection, listDatabases.Text, textFile.Text.Trim(), textName.Text, textDescription.Text, setOption);
                else
                    MsSqlDatabase.BackupDatabase(_server.Connection, listDatabases.Text, textFile.Text.Trim(), textName.Text, textDescription.Text, (MsSqlDatabase.BackupOption)Enum.Parse(typeof(MsSqlDatabase.BackupOption), listKind.Text), setOption);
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
