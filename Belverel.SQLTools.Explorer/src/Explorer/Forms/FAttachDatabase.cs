using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Attaches SQL Server database files (the .mdf file and its log) under a database name.
    /// </summary>
    public class FAttachDatabase : Form
    {
        private readonly SqlServer _server;
        private readonly TextBox textName;
        private readonly ListBox listFiles;

        public FAttachDatabase(SqlServer server)
        {
            _server = server;
            Text = "Attach Database";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 260);

            Controls.Add(new Label { Text = "Database name:", Location = new Point(12, 15), AutoSize = true });
            textName = new TextBox { Location = new Point(110, 12), Width = 298 };
            listFiles = new ListBox { Location = new Point(12, 44), Size = new Size(396, 160) };
            Button add = new Button { Text = "Add File...", Location = new Point(12, 220) };
            add.Click += new EventHandler(add_Click);
            Button ok = new Button { Text = "Attach", Location = new Point(252, 220) };
            ok.Click += new EventHandler(ok_Click);
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(333, 220) };
            Controls.AddRange(new Control[] { textName, listFiles, add, ok, cancel });
            CancelButton = cancel;
        }

        private void add_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Database files (*.mdf;*.ldf;*.ndf)|*.mdf;*.ldf;*.ndf|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    listFiles.Items.Add(dialog.FileName);
                    if (textName.Text.Length == 0)
                        textName.Text = Path.GetFileNameWithoutExtension(dialog.FileName);
                }
            }
        }

        private void ok_Click(object sender, EventArgs e)
        {
            if (textName.Text.Trim().Length == 0 || listFiles.Items.Count == 0)
                return;
            string[] files = new string[listFiles.Items.Count];
            listFiles.Items.CopyTo(files, 0);
            try
            {
                MsSqlDatabase.AttachDatabase(_server.Connection, textName.Text.Trim(), files);
                _server.Refresh();
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
