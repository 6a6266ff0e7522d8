using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// A SQL script window: a toolbar to pick the connection and database, and a syntax editor.
    /// Executing runs the selected text, or the whole script when nothing is selected, against
    /// the picked database.
    /// </summary>
    public class UserScriptWindow : ScriptWindow
    {
        private readonly ToolStrip toolStrip;
        private readonly ToolStripComboBox servers;
        private readonly ToolStripComboBox databases;
        private readonly SyntaxEditor editor;

        public event EventHandler ShowIntellisense;

        public UserScriptWindow(string fullName)
            : base(fullName)
        {
            _title = ShortName;

            editor = new SyntaxEditor();
            editor.Dock = DockStyle.Fill;
            editor.LineNumberMarginVisible = true;
            editor.DocumentTextChanged += new DocumentModificationEventHandler(Editor_TextChanged);
            editor.KeyDown += new KeyEventHandler(editor_KeyDown);

            toolStrip = new ToolStrip();
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            servers = new ToolStripComboBox();
            servers.DropDownStyle = ComboBoxStyle.DropDownList;
            servers.Width = 160;
            servers.SelectedIndexChanged += new EventHandler(servers_SelectedIndexChanged);
            databases = new ToolStripComboBox();
            databases.DropDownStyle = ComboBoxStyle.DropDownList;
            databases.Width = 160;
            toolStrip.Items.Add(new ToolStripLabel("Server:"));
            toolStrip.Items.Add(servers);
            toolStrip.Items.Add(new ToolStripLabel("Database:"));
            toolStrip.Items.Add(databases);

            Controls.Add(editor);
            Controls.Add(toolStrip);

            foreach (SqlServerConnection connection in Global.SqlServers)
                servers.Items.Add(connection.Name);
        }

        public override string ServerName
        {
            get { return servers.SelectedItem as string; }
        }

        public override ToolStripComboBox Servers
        {
            get { return servers; }
        }

        public override ToolStripComboBox Databases
        {
            get { return databases; }
        }

        public override SyntaxEditor Editor
        {
            get { return editor; }
        }

        public override void SetServer(string serverName)
        {
            int index = servers.Items.IndexOf(serverName);
            if (index >= 0)
                servers.SelectedIndex = index;
        }

        public override void SetDatabase(string databaseName)
        {
            int index = databases.Items.IndexOf(databaseName);
            if (index >= 0)
                databases.SelectedIndex = index;
        }

        public override void SetLanguage(string lang)
        {
            // The editor shows every language as plain text with line numbers.
            editor.Tag = lang;
        }

        public override void SetFont(string FontFamily, int FontSize)
        {
            try
            {
                editor.Font = new Font(FontFamily, FontSize);
            }
            catch (ArgumentException)
            {
                editor.Font = new Font(System.Drawing.FontFamily.GenericMonospace, FontSize);
            }
        }

        /// <summary>
        /// Runs the selection, or the whole text, in the picked database of the given server.
        /// </summary>
        public override void Execute(SqlServer server, ResultsWindow results)
        {
            this.ResultsWindow = results;
            SqlDatabase database = server.Databases[databases.Text];
            if (database == null && server.Databases.Count > 0)
                database = server.Databases[0];

            string text = editor.SelectedView.SelectedText;
            if (string.IsNullOrEmpty(text))
                text = editor.Text;

            results.Execute(database, text, Title);
        }

        protected override void OnFileLoaded(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                editor.Document.LoadFile(fileName, Encoding.UTF8);
                IsDirty = false;
            }
        }

        private void servers_SelectedIndexChanged(object sender, EventArgs e)
        {
            databases.Items.Clear();
            SqlServerConnection connection = Global.SqlServers.GetByConnectionName(ServerName);
            if (connection == null)
                return;
            try
            {
                SqlDatabaseCollection list = connection.GetServer().Databases;
                if (list != null)
                {
                    foreach (SqlDatabase database in list)
                        databases.Items.Add(database.Name);
                }
                if (databases.Items.Count > 0)
                    databases.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void editor_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Space asks for the member list of keywords and object names.
            if (e.Control && e.KeyCode == Keys.Space && ShowIntellisense != null)
            {
                e.Handled = true;
                ShowIntellisense(this, EventArgs.Empty);
            }
        }
    }
}
