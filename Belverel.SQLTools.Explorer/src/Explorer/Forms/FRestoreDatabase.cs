using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Restores a SQL Server database from a backup file on the server; the files of the backup
    /// are listed so their restore paths can be changed.
    /// </summary>
    public class FRestoreDatabase : Form
    {
        private readonly SqlServer _server;
        private readonly TextBox textDatabase;
        private readonly TextBox textFile;
        private readonly NumericUpDown numericFileNo;
        private readonly CheckBox checkReplace;
        private readonly DataGridView gridFiles;
        private SqlObjectCollection backupFiles = new SqlObjectCollection();

        public FRestoreDatabase(SqlServer server)
        {
            _server = server;
            Text = "Restore Database";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 340);

            Controls.Add(new Label { Text = "Database:", Location = new Point(12, 15), AutoSize = true });
            textDatabase = new TextBox { Location = new Point(120, 12), Width = 388 };
            Controls.Add(new Label { Text = "Backup file:", Location = new Point(12, 45), AutoSize = true });
            textFile = new TextBox { Location = new Point(120, 42), Width = 300 };
            Button read = new Button { Text = "Read Files", Location = new Point(430, 41) };
            read.Click += new EventHandler(read_Click);
            Controls.Add(new Label { Text = "Backup set:", Location = new Point(12, 75), AutoSize = true });
            numericFileNo = new NumericUpDown { Location = new Point(120, 72), Width = 60, Minimum = 1, Maximum = 999, Value = 1 };
            checkReplace = new CheckBox { Text = "Replace the existing database", Location = new Point(200, 74), AutoSize = true };
            gridFiles = new DataGridView { Location = new Point(12, 104), Size = new Size(496, 190), AllowUserToAddRows = false, RowHeadersVisible = false };
            gridFiles.Columns.Add("Name", "Logical Name");
            gridFiles.Columns.Add("FileName", "Restore As");
            gridFiles.Columns[0].ReadOnly = true;
            gridFiles.Columns[0].Width = 160;
            gridFiles.Columns[1].Width = 310;
            Button ok = new Button { Text = "Restore", Location = new Point(352, 305) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(433, 305) };
            Controls.AddRange(new Control[] { textDatabase, textFile, read, numericFileNo, checkReplace, gridFiles, ok, cancel });
            CancelButton = cancel;
        }

        private void read_Click(object sender, EventArgs e)
        {
            try
            {
                backupFiles = SqlDatabaseFile.GetDatabaseFiles(_server, textFile.Text.Trim());
                gridFiles.Rows.Clear();
                foreach (SqlDatabaseFile f in backupFiles)
                    gridFiles.Rows.Add(f.Name, f.FileName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (textDatabase.Text.Trim().Length == 0 || textFile.Text.Trim().Length == 0)
                return;
            for (int i = 0; i < gridFiles.Rows.Count && i < backupFiles.Count; i++)
                ((SqlDatabaseFile)backupFiles[i]).FileName = Convert.ToString(gridFiles.Rows[i].Cells[1].Value);
            Cursor = Cursors.WaitCursor;
            try
            {
                MsSqlDatabase.RestoreDatabase(_server.Connection, textDatabase.Text.Trim(), textFile.Text.Trim(), (int)numericFileNo.Value, checkReplace.Checked, backupFiles);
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
