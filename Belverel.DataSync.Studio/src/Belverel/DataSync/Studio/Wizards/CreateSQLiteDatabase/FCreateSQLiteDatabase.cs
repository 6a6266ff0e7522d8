/*
 * Dialog that collects an SQLite connection, a database file name and a table name, exposed
 * through read-only properties once the caller sees DialogResult.OK. The constructor keeps only
 * connections whose data type names the SQLite reader and fills the combo with a "[NotSet]"
 * placeholder followed by their keys. Choosing a connection copies the Data Source of its
 * connection string into the file name box. Each text change re-runs ValidateForm, which enables
 * OK only when both the table name and the file name are non-empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Wizards.CreateSQLiteDatabase
{
    internal partial class FCreateSQLiteDatabase : Form
    {
        /// <summary>
        /// Null while the "[NotSet]" placeholder or nothing is selected.
        /// </summary>
        public string Connection
        {
            get
            {
                return GetConnectionValue();
            }
        }

        public string DatabaseFileName
        {
            get
            {
                return textDatabaseFileName.Text;
            }
        }

        public string TableName
        {
            get
            {
                return textTableName.Text;
            }
        }

        /// <summary>
        /// Keyed by connection key, ignoring case. It stays null when the parameterless constructor
        /// is used.
        /// </summary>
        private IDictionary<string, ConnectionRegistryItem> Connections
        {
            get;
            set;
        }

        public FCreateSQLiteDatabase()
        {
            InitializeComponent();
            Setup();
        }

        public FCreateSQLiteDatabase(IEnumerable<ConnectionRegistryItem> connections, DataSchema schema)
        {
            InitializeComponent();
            Setup();

            // The data type must match the assembly-qualified SQLite reader name exactly,
            // including case. ToDictionary throws ArgumentException when two kept connections
            // share a key that differs only by case.
            Connections = System.Linq.Enumerable.ToDictionary(System.Linq.Enumerable.Where(connections, p =>
                p.DataType.Equals("Belverel.DataSync.Providers.SQLite.SqliteDataSourceReader, Belverel.DataSync.Providers.SQLite")),
                k => k.Key, StringComparer.OrdinalIgnoreCase);

            listConnections.Items.Clear();

            // The placeholder occupies index 0, which is why GetConnectionValue treats only
            // indexes above 0 as a real connection.
            listConnections.Items.Add("[NotSet]");

            foreach (var connection in Connections.Values)
                listConnections.Items.Add(connection.Key);

            if (listConnections.Items.Count > 0)
            {
                // Selecting the placeholder raises SelectedIndexChanged, which finds no connection
                // and leaves the file name box as it is.
                listConnections.SelectedIndex = 0;
            }

            textTableName.TextChanged += (sender, e) => ValidateForm();
            textDatabaseFileName.TextChanged += (sender, e) => ValidateForm();

            ValidateForm();
        }

        [System.Diagnostics.DebuggerStepThrough]
        private void Setup()
        {
            UIHelper.SetDialogDefaults(this);
            UIHelper.SetFont(this);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// A connection is not required. A whitespace-only name still counts as filled.
        /// </summary>
        private void ValidateForm()
        {
            if (!string.IsNullOrEmpty(textTableName.Text) && !string.IsNullOrEmpty(textDatabaseFileName.Text))
            {
                buttonOK.Enabled = true;
            }
            else
            {
                buttonOK.Enabled = false;
            }
        }

        private string GetConnectionValue()
        {
            if (listConnections.SelectedIndex > 0)
            {
                return listConnections.Text;
            }

            return null;
        }

        private void listConnections_SelectedIndexChanged(object sender, EventArgs e)
        {
            // If a connection has several ConnectionString parameters, the last one processed sets
            // the box.
            if(GetConnectionValue() != null)
            foreach (var c in Connections[GetConnectionValue()].Parameters)
            {
                if (c.Name.Equals("ConnectionString"))
                {
                    // DbConnectionStringBuilder looks up keys ignoring case. For example, "Data
                    // Source=db.sqlite;Version=3" puts "db.sqlite" into the box.
                    DbConnectionStringBuilder conn = new DbConnectionStringBuilder { ConnectionString = c.Value };
                    // Setting Text raises TextChanged, which validates the form again. A
                    // connection string without Data Source clears the box.
                    conn.TryGetValue("Data Source", out var dataSource);
                    textDatabaseFileName.Text = dataSource as string;
                }
            }

            ValidateForm();
        }

        private void buttonBrowseDatabase_Click(object sender, EventArgs e)
        {
            using (var filedialog = new OpenFileDialog())
            {
                // Turning off the existence check lets the user type the name of a file that does
                // not exist yet. The folder still has to exist.
                filedialog.CheckFileExists = false;
                filedialog.CheckPathExists = true;
                filedialog.Multiselect = false;
                filedialog.Filter = "SQLite Database (*.sqlite)|*.sqlite|All Files (*.*)|*.*";

                if (filedialog.ShowDialog(this) == DialogResult.OK)
                {
                    textDatabaseFileName.Text = filedialog.FileName;
                }
            }
        }
    }
}
