using System.Drawing;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Asks where to import one table of an XML DataSet file: the database, the table name, and
    /// whether to append to or empty an existing table, and to show the imported rows.
    /// </summary>
    public class FImportDataset : Form
    {
        private readonly ComboBox listDatabases;
        private readonly TextBox textTable;
        private readonly CheckBox checkAppend;
        private readonly CheckBox checkTruncate;
        private readonly CheckBox checkShowResults;

        public FImportDataset()
        {
            Text = "Import XML DataSet";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(340, 200);

            Controls.Add(new Label { Text = "Database:", Location = new Point(12, 15), AutoSize = true });
            listDatabases = new ComboBox { Location = new Point(100, 12), Width = 228, DropDownStyle = ComboBoxStyle.DropDownList };
            Controls.Add(new Label { Text = "Table:", Location = new Point(12, 45), AutoSize = true });
            textTable = new TextBox { Location = new Point(100, 42), Width = 228 };
            checkAppend = new CheckBox { Text = "Append to an existing table", Location = new Point(100, 72), AutoSize = true, Checked = true };
            checkTruncate = new CheckBox { Text = "Empty the existing table first", Location = new Point(100, 96), AutoSize = true };
            checkShowResults = new CheckBox { Text = "Show the imported rows", Location = new Point(100, 120), AutoSize = true, Checked = true };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(172, 162) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(253, 162) };
            Controls.AddRange(new Control[] { listDatabases, textTable, checkAppend, checkTruncate, checkShowResults, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public ComboBox Databases
        {
            get { return listDatabases; }
        }

        public string DatabaseName
        {
            get { return listDatabases.Text; }
        }

        public string TableName
        {
            get { return textTable.Text.Trim(); }
            set { textTable.Text = value; }
        }

        public bool Append
        {
            get { return checkAppend.Checked; }
            set { checkAppend.Checked = value; }
        }

        public bool Truncate
        {
            get { return checkTruncate.Checked; }
            set { checkTruncate.Checked = value; }
        }

        public bool ShowResults
        {
            get { return checkShowResults.Checked; }
            set { checkShowResults.Checked = value; }
        }
    }
}
