using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Shared parts of the Tools dialogs that create a target in a library connection.
    /// </summary>
    internal class ConnectionDialogBase : DialogBase
    {
        private readonly ComboBox comboConnection;

        protected ConnectionDialogBase(string title, IEnumerable<ConnectionRegistryItem> connections, string dataTypeFilter) : base(title, 480)
        {
            comboConnection = AddRow("Connection:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            foreach (var c in connections.Where(c => dataTypeFilter == null || (c.DataType ?? string.Empty).IndexOf(dataTypeFilter, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(c => c.Key))
            {
                comboConnection.Items.Add(c.Key);
            }
            if (comboConnection.Items.Count > 0)
                comboConnection.SelectedIndex = 0;
        }

        public string Connection => comboConnection.SelectedItem as string;

        protected static ComboBox ColumnCombo(IEnumerable<string> columns)
        {
            var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(columns.Cast<object>().ToArray());
            if (combo.Items.Count > 0)
                combo.SelectedIndex = 0;
            return combo;
        }

        protected override string GetValidationError() => Connection == null ? "Choose a library connection (create one in the Connection Library first)." : null;
    }

    internal class FCreateSimpleDBDomain : ConnectionDialogBase
    {
        private readonly TextBox textDomain;
        private readonly ComboBox comboRowKey;

        public FCreateSimpleDBDomain(IEnumerable<ConnectionRegistryItem> connections, DataSchema schema) : base("Create Amazon SimpleDB Domain", connections, "SimpleDB")
        {
            textDomain = AddRow("Domain:", new TextBox());
            comboRowKey = AddRow("Item Name Column:", ColumnCombo(schema.Map.Select(m => m.ColumnDisplayNameA)));
        }

        public string TableName => textDomain.Text.Trim();
        public string RowKey => comboRowKey.SelectedItem as string;
        protected override string GetValidationError() => base.GetValidationError() ?? (TableName.Length == 0 ? "Enter a domain name." : null);
    }

    internal class FCreateAzureTable : ConnectionDialogBase
    {
        private readonly TextBox textTable;
        private readonly ComboBox comboPartitionKey;
        private readonly ComboBox comboRowKey;

        public FCreateAzureTable(IEnumerable<ConnectionRegistryItem> connections, DataSchema schema) : base("Create Azure Table", connections, "Azure")
        {
            textTable = AddRow("Table Name:", new TextBox());
            comboPartitionKey = AddRow("Partition Key:", ColumnCombo(schema.Map.Select(m => m.ColumnDisplayNameA)));
            comboRowKey = AddRow("Row Key:", ColumnCombo(schema.Map.Select(m => m.ColumnDisplayNameA)));
        }

        public string TableName => textTable.Text.Trim();
        public string PartitionKey => comboPartitionKey.SelectedItem as string;
        public string RowKey => comboRowKey.SelectedItem as string;
        protected override string GetValidationError() => base.GetValidationError() ?? (TableName.Length == 0 ? "Enter a table name." : null);
    }

    internal class FCreateWebStoreList : ConnectionDialogBase
    {
        private readonly TextBox textList;

        public FCreateWebStoreList(IEnumerable<ConnectionRegistryItem> connections) : base("Create Ouvvi App", connections, "WebStore")
        {
            textList = AddRow("List Name:", new TextBox());
        }

        public string ListName => textList.Text.Trim();
        protected override string GetValidationError() => base.GetValidationError() ?? (ListName.Length == 0 ? "Enter a list name." : null);
    }

    internal class FCreateEmailDataset : ConnectionDialogBase
    {
        private readonly TextBox to, subject, header, body, footer, attachment, attachmentName;

        public FCreateEmailDataset(IEnumerable<ConnectionRegistryItem> connections) : base("Create Email Dataset", connections, "Email")
        {
            to = AddRow("To Address:", new TextBox());
            subject = AddRow("Subject:", new TextBox());
            header = AddRow("Header Text:", new TextBox { Multiline = true }, 40);
            body = AddRow("Body:", new TextBox { Multiline = true }, 60);
            footer = AddRow("Footer Text:", new TextBox { Multiline = true }, 40);
            attachment = AddRow("Attachment:", new TextBox());
            attachmentName = AddRow("Attachment Name:", new TextBox());
        }

        public string ToAddress => to.Text;
        public string Subject => subject.Text;
        public string HeaderText => header.Text;
        public string Body => body.Text;
        public string FooterText => footer.Text;
        public string Attachment => attachment.Text;
        public string AttachmentName => attachmentName.Text;
        protected override string GetValidationError() => base.GetValidationError() ?? (ToAddress.Length == 0 ? "Enter the address to send to." : null);
    }

    /// <summary>
    /// Tools > SQL Table: the library connection, engine, schema and table the script is for.
    /// </summary>
    internal class FCreateSQLScript : ConnectionDialogBase
    {
        private readonly ComboBox comboType;
        private readonly TextBox textSchema;
        private readonly TextBox textTable;

        public FCreateSQLScript(IEnumerable<ConnectionRegistryItem> connections) : base("Create SQL Table", connections, null)
        {
            comboType = AddRow("Database Type:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            comboType.Items.AddRange(new object[] { "SQL Server", "PostgreSQL", "MySQL" }); // the values SqlTableWindow's Database Type combo holds and reads
            comboType.SelectedIndex = 0;
            textSchema = AddRow("Schema:", new TextBox { Text = "dbo" });
            textTable = AddRow("Table Name:", new TextBox());
        }

        public string ConnectionName => Connection;
        public string DatabaseType => comboType.SelectedItem as string;
        public string SchemaName => textSchema.Text.Trim();
        public string TableName => textTable.Text.Trim();
        protected override string GetValidationError() => base.GetValidationError() ?? (TableName.Length == 0 ? "Enter a table name." : null);
    }

    internal class FCreateDataProviderVSProject : DialogBase
    {
        private readonly TextBox textName;
        private readonly TextBox textPath;

        public FCreateDataProviderVSProject() : base("Create Data Provider Project", 480)
        {
            textName = AddRow("Assembly Name:", new TextBox { Text = "MyDataProvider" });
            textPath = AddRow("Output Folder:", new TextBox { Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) });
        }

        public string AssemblyName => textName.Text.Trim();
        public string OutputPath => textPath.Text.Trim();
        protected override string GetValidationError() =>
            AssemblyName.Length == 0 || AssemblyName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ? "Enter a valid assembly name." :
            !Directory.Exists(OutputPath) ? "The output folder does not exist." : null;
    }

    /// <summary>
    /// -install: tells the user the Console web installer is started next.
    /// </summary>
    internal class FInstall : DialogBase
    {
        public FInstall() : base("Install", 420)
        {
            AddRow(string.Empty, new Label { Text = "Install the Data Sync Console web application on this machine?", Height = 40 });
        }
    }

    internal class FInstallDataConnector : DialogBase
    {
        private readonly ComboBox comboConnector;

        public FInstallDataConnector(List<Tuple<string, string>> connectors) : base("Install Data Connector", 520)
        {
            comboConnector = AddRow("Connector (name or zip file):", new ComboBox { DropDownStyle = ComboBoxStyle.DropDown });
            foreach (var c in connectors)
                comboConnector.Items.Add(new ConnectorItem { Name = c.Item1, Url = c.Item2 });
            var browse = new Button { Text = "Zip File..." };
            browse.Click += (s, e) =>
            {
                using (var ofd = new OpenFileDialog { Filter = "Connector (*.zip)|*.zip" })
                {
                    if (ofd.ShowDialog(this) == DialogResult.OK)
                        comboConnector.Text = ofd.FileName;
                }
            };
            AddRow(string.Empty, browse);
        }

        private class ConnectorItem
        {
            public string Name;
            public string Url;
            public override string ToString() => Name;
        }

        /// <summary>
        /// The chosen connector's address: a list entry's URL or a local file as a file URI.
        /// </summary>
        public string ConnectorURL => comboConnector.SelectedItem is ConnectorItem item && item.Name == comboConnector.Text ? item.Url :
            File.Exists(comboConnector.Text) ? new Uri(Path.GetFullPath(comboConnector.Text)).AbsoluteUri : comboConnector.Text;
    }

    internal class FAnalysisOptions : DialogBase
    {
        private readonly CheckedListBox groupBy;
        private readonly ComboBox[] functions = new ComboBox[3];
        private readonly CheckedListBox[] values = new CheckedListBox[3];

        public FAnalysisOptions(List<DataSchemaItem> schema) : base("Group and Aggregate", 520)
        {
            var names = schema.Select(s => s.ColumnName).ToArray();
            groupBy = AddRow("Group By:", new CheckedListBox { CheckOnClick = true, IntegralHeight = false }, 90);
            groupBy.Items.AddRange(names);
            for (int i = 0; i < 3; i++)
            {
                functions[i] = AddRow($"Function {i + 1}:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
                functions[i].Items.AddRange(new object[] { string.Empty, "Sum", "Count", "Min", "Max", "First", "Last", "Mean" });
                functions[i].SelectedIndex = 0;
                values[i] = AddRow($"Columns {i + 1}:", new CheckedListBox { CheckOnClick = true, IntegralHeight = false }, 70);
                values[i].Items.AddRange(names);
            }
        }

        private static List<string> Checked(CheckedListBox l) => l.CheckedItems.Cast<string>().ToList();

        public List<string> GroupByList => Checked(groupBy);
        public string AggregateFunctionName1 => functions[0].SelectedItem as string;
        public string AggregateFunctionName2 => functions[1].SelectedItem as string;
        public string AggregateFunctionName3 => functions[2].SelectedItem as string;
        public List<string> AggregateFunction1List => Checked(values[0]);
        public List<string> AggregateFunction2List => Checked(values[1]);
        public List<string> AggregateFunction3List => Checked(values[2]);
        protected override string GetValidationError() => GroupByList.Count == 0 ? "Choose at least one column to group by." : null;
    }

    /// <summary>
    /// Tools > Encryption Keys: the credential-encryption keys and the certificates they are sealed with.
    /// </summary>
    internal class FEncryptionKeys : Form
    {
        private readonly ActionToolsEncryptionKeyHelper helper;
        private readonly ListView keys;

        public FEncryptionKeys(ActionToolsEncryptionKeyHelper helper)
        {
            this.helper = helper;
            Text = "Encryption Keys";
            ClientSize = new Size(720, 360);
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;

            keys = new ListView { View = View.Details, FullRowSelect = true, Location = new Point(12, 12), Size = new Size(696, 296), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            keys.Columns.Add("Name", 160);
            keys.Columns.Add("Url", 200);
            keys.Columns.Add("Type", 80);
            keys.Columns.Add("Created", 120);
            keys.Columns.Add("Hint", 120);
            var delete = new Button { Text = "Delete", Location = new Point(12, 320), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(628, 320), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            delete.Click += (s, e) =>
            {
                if (keys.SelectedItems.Count == 1 && MessageBox.Show(this, "Delete the selected key?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    helper.DeleteKey(((ActionToolsEncryptionKeyInfo)keys.SelectedItems[0].Tag).FileName);
                    LoadKeys();
                }
            };
            CancelButton = close;
            Controls.AddRange(new Control[] { keys, delete, close });
            Load += (s, e) => LoadKeys();
        }

        private void LoadKeys()
        {
            keys.Items.Clear();
            foreach (var k in helper.GetKeys())
            {
                keys.Items.Add(new ListViewItem(new[] { k.Name, k.Url, k.Type, k.DateCreated.ToString("g"), k.KeyHint }) { Tag = k });
            }
        }
    }
}
