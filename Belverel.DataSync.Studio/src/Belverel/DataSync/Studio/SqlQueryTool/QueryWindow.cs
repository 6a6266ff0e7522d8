/*
 * Hosts a SQL editor and runs its text against an ADO.NET connection. The whole text, or only the
 * current selection, is split into batches and run on a background worker, and the returned tables
 * appear in result tabs. Connection details arrive through the full constructor, either Connect
 * overload or the Connection dialog, and each of these paths ends in Setup. Setup relabels the
 * Connection button, enables Execute only when a provider factory exists, and starts a separate
 * worker that reloads table and column names. The completion list built on each typed letter reads
 * those names, and the loader and the UI thread share the two name lists under locks. Code running
 * on worker threads reaches controls only through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.SyntaxEditor.Addons.Dynamic;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.TabStrip;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Studio.ServerExplorer;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    internal partial class QueryWindow : UserControl
    {
        /// <summary>
        /// Gets or sets the name of the provider.
        /// </summary>
        /// <value>
        /// The name of the provider.
        /// </value>
        public String ProviderName { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>
        /// The connection string.
        /// </value>
        public String ConnectionString { get; set; }

        /// <summary>
        /// Passed to each GenericClientDataSet along with EndQuoteChar and ParameterMarker. The
        /// Connect overloads and the Connection dialog refill all three from the provider factory.
        /// </summary>
        public String StartQuoteChar { get; set; }

        public String EndQuoteChar { get; set; }

        public String ParameterMarker { get; set; }

        /// <summary>
        /// Looks the command up by its full name, which is the category and the name joined by a
        /// dot. The bar manager only exists after InitializeComponent, so this getter must not be
        /// used before that call.
        /// </summary>
        public BarButtonCommand ConnectionCommand => barManager1.Commands["Query.Connection"] as BarButtonCommand;

        public BarButtonCommand ExecuteQueryCommand => barManager1.Commands["Query.ExecuteQuery"] as BarButtonCommand;

        /// <summary>
        /// When this is null, Setup leaves Execute disabled and the name loader does nothing.
        /// </summary>
        private AdoDbProviderFactory ProviderFactory { get; set; }

        public SyntaxEditor CodeEditor => Editor;

        /// <summary>
        /// Filled on a background thread and read on the UI thread, so every access takes a lock on
        /// the list itself.
        /// </summary>
        private List<string> TableNames { get; } = new List<string>();

        /// <summary>
        /// Each key is a column name and its value is a comma-separated list of the tables that
        /// contain it. The value becomes null once that list grows past 255 characters.
        /// </summary>
        private List<KeyValuePair<string, string>> ColumnNames { get; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Makes overlapping name refreshes run one after another, because each Setup call starts
        /// its own worker.
        /// </summary>
        private readonly object namesLoadLock = new object();

        public QueryWindow()
        {
            InitializeComponent();
            Setup();
        }

        /// <summary>
        /// The properties are assigned before InitializeComponent, so the Setup call that follows
        /// already sees this connection when it builds the button label and loads names.
        /// </summary>
        public QueryWindow(AdoDbProviderFactory providerFactory, String connectionString, string startQuoteChar, string endQuoteChar, string parameterMarker)
        {
            ProviderName = providerFactory?.ProviderInvariantName;
            ConnectionString = connectionString;
            StartQuoteChar = startQuoteChar;
            EndQuoteChar = endQuoteChar;
            ParameterMarker = parameterMarker;
            ProviderFactory = providerFactory;

            InitializeComponent();
            Setup();

            barManager1.Renderer = Global.Instance.ApplicationSettings.GetBarRenderer();

            // Loads the SQL lexer from an embedded resource. DisplayIntellisenseMethods only
            // offers completions when the token under the caret belongs to a dynamic language like
            // this one.
            Editor.Document.LoadLanguageFromXml(GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.SqlQueryTool.Languages.Dynamic.Lexers.ActiproSoftware.SQL.xml"), 0);
        }

        /// <summary>
        /// Must run after InitializeComponent, because it touches the bar commands and the
        /// background worker.
        /// </summary>
        public void Setup()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            string dataSource = string.Empty;
            string catalog = string.Empty;

            // Yes this is stringly typed, but DbConnectionStringBuilder will
            // return DBNull.Value for any property which doesn't exist so we can't rely solely upon the indexer
            foreach (string key in builder.Keys)
            {
                // Key names are matched case-insensitively, so both the "Data Source"/"Server"
                // spelling and the "Initial Catalog"/"Database" spelling are picked up. For
                // example, "Server=db1;Database=Sales" gives dataSource "db1" and catalog "Sales".
                if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase) || key.Equals("Server", StringComparison.OrdinalIgnoreCase))
                {
                    dataSource = (string)builder[key];
                }

                if (key.Equals("Initial Catalog", StringComparison.OrdinalIgnoreCase) || key.Equals("Database", StringComparison.OrdinalIgnoreCase))
                {
                    catalog = (string)builder[key];
                }
            }
            
            // The catalog is wrapped in brackets, for example "[Sales]". When no catalog is found,
            // null is passed in its place.
            ConnectionCommand.Text = Utility.CombineString(null, dataSource, string.IsNullOrEmpty(catalog) ? null : "[" + catalog + "]");

            // Also stays disabled while a query is still running, so a reconnect in mid-run does
            // not re-enable Execute.
            ExecuteQueryCommand.Enabled = ProviderFactory != null && !backgroundWorker.IsBusy;

            // Uses a new worker on each call instead of the query worker, so loading names never
            // conflicts with a running query.
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler((sender, e) =>
            {
                lock (namesLoadLock)
                {
                    QueryDBTableNames();
                }
            });
            bw.RunWorkerAsync();
        }

        public void Connect(String providerName, String connectionString)
        {
            ProviderName = providerName;
            // An empty provider name leaves the factory null. The quote characters and parameter
            // marker then become null as well, and Execute stays disabled.
            ProviderFactory = string.IsNullOrEmpty(ProviderName) ? null : new AdoDbProviderFactory(ProviderName);
            ConnectionString = connectionString;

            StartQuoteChar = ProviderFactory?.QuotePrefix();
            EndQuoteChar = ProviderFactory?.QuoteSuffix();
            ParameterMarker = ProviderFactory?.ParameterMarkerFormat();

            Setup();
        }

        /// <summary>
        /// Unlike the string overload, this one rejects a null factory by throwing
        /// ArgumentNullException.
        /// </summary>
        public void Connect(AdoDbProviderFactory providerFactory, String connectionString)
        {
            ProviderFactory = providerFactory ?? throw new ArgumentNullException(nameof(providerFactory));
            ProviderName = providerFactory.ProviderName;
            ConnectionString = connectionString;

            StartQuoteChar = ProviderFactory.QuotePrefix();
            EndQuoteChar = ProviderFactory.QuoteSuffix();
            ParameterMarker = ProviderFactory.ParameterMarkerFormat();

            Setup();
        }
        
        /// <summary>
        /// Returns true as soon as any table has at least one row. Returns false for a null data
        /// set or for one with no tables.
        /// </summary>
        bool HasRows(DynamicDataSet rdt)
        {
            if (rdt != null)
            {
                foreach (DataTable dt in rdt.Tables)
                {
                    if (dt.Rows.Count > 0)
                        return true;
                }
            }
            
            return false;
        }

        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            switch (e.Command.FullName)
            {
                case "Query.Connection":
                {
                    using (var fConn = new FQueryConnectionWindow(ProviderFactory, ProviderName, ConnectionString))
                    {
                        // Only an OK result replaces the connection. Setup then runs again, which
                        // refreshes the label and reloads the completion names.
                        if (fConn.ShowDialog(this) == DialogResult.OK)
                        {
                            ProviderName = fConn.ProviderName;
                            ConnectionString = fConn.ConnectionString;
                            ProviderFactory = fConn.Factory;
                            StartQuoteChar = ProviderFactory.QuotePrefix();
                            EndQuoteChar = ProviderFactory.QuoteSuffix();
                            ParameterMarker = ProviderFactory.ParameterMarkerFormat();

                            Setup();
                        }
                    }
                    break;
                }
                // Clears the old result tabs and disables Execute before starting the worker.
                // Execute is only re-enabled in RunWorkerCompleted, which prevents a second
                // RunWorkerAsync on the busy worker.
                case "Query.ExecuteQuery":
                    Cursor = Cursors.WaitCursor;
                    tabStrip1.Pages.Clear();
                    ExecuteQueryCommand.Enabled = false;

                    // Splits only where GO sits at the start of a line and is followed by a line
                    // break or the end of the text, in any letter case. For example, "SELECT
                    // 1\nGO\nSELECT 2" gives two batches. A GO on the very first line is not a
                    // separator, and a trailing GO leaves an empty last piece.
                    string[] commands = Regex.Split(string.IsNullOrEmpty(Editor.SelectedView.SelectedText) ? Editor.Document.Text : Editor.SelectedView.SelectedText, @"\nGO\s*?\r|\nGO\s*?\n|\nGO\s*?\z", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                    backgroundWorker.RunWorkerAsync(commands);
                    break;
            }
        }

        /// <summary>
        /// Reports every open or close of the execution connection at information level.
        /// </summary>
        private void Connection_StateChange(object sender, StateChangeEventArgs e)
        {
            SendMessage("Connection " + e.CurrentState.ToString(), 1);
        }

        /// <summary>
        /// Invoke blocks the calling worker until the UI thread has written the message. Severity 2
        /// goes to the error trace, and every other value goes to the information trace.
        /// </summary>
        protected virtual void SendMessage(String message, int severity)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<String, int>(SendMessage), new object[] { message, severity });
                return;
            }

            switch (severity)
            {
                case 2: // Error
                    Trace.TraceError(message);
                    break;
                default:
                    Trace.TraceInformation(message);
                    break;
            }
        }

        /// <summary>
        /// Runs on the query worker thread. All batches share one open connection, so a database
        /// switched by a lone USE stays in effect for the batches after it.
        /// </summary>
        private void OnExecute(string[] commands )
        {
            try
            {
                // An open or connect failure here skips every batch and is reported by the outer
                // catch.
                using (DbConnection connection = ProviderFactory.GetConnection(ConnectionString))
                {
                    connection.StateChange += Connection_StateChange;
                    
                    if (connection.State != ConnectionState.Open)
                        connection.Open();

                    // Execute each command in it's own GenericClientDataset instance
                    foreach(string cmd in commands)
                    {
                        // Is this exec optionally output dataset
                        bool optionalDataSet = Regex.IsMatch(cmd.Trim(), @"exec [\w]+|execute [\w]+", RegexOptions.IgnoreCase | RegexOptions.Multiline);

                        // Only a batch that is a lone USE switches the database here; a USE
                        // followed by other statements is sent whole, so none of it is lost.
                        // Brackets are stripped, so "USE [Sales]" switches to "Sales".
                        // Whitespace-only batches, such as the empty piece after a trailing GO,
                        // are skipped.
                        Match match = Regex.Match(cmd.Trim(), @"^USE ([][\w]+);?$", RegexOptions.IgnoreCase);
                        
                        if (match.Success)
                        {
                            String catalog = match.Result("$1").Replace("[", "").Replace("]", "");
                            connection.ChangeDatabase(catalog);
                        }
                        else if (!(cmd.Trim().Length == 0))
                        {
                            // A failure in one batch is logged together with its text, and the
                            // loop moves on to the next batch.
                            try
                            {
                                SendMessage(cmd.Trim(), 0);

                                DateTime start = DateTime.Now;
                                
                                // Each batch gets a new data set, so its tables never mix with
                                // those of earlier batches.
                                GenericClientDataSet rdt = new GenericClientDataSet(ProviderFactory, ConnectionString, StartQuoteChar, EndQuoteChar, ParameterMarker) {
                                    CommandTimeout = 90
                                };
                                
                                rdt.Execute(connection, cmd.Trim());
                                
                                SendMessage(string.Format("Command Completed Successfully in {0}", DateTime.Now - start), 1);
                            
                                // A batch containing "exec name" or "execute name" only shows its
                                // tables when at least one of them has rows. Any other batch shows
                                // every table it returns, even empty ones.
                                if ((!optionalDataSet || (optionalDataSet && HasRows(rdt))))
                                {
                                    // Return all the returned DataTables
                                    for (int idx = 0; idx < rdt.Tables.Count; idx++)
                                    {
                                        var dt = rdt.Tables[idx];
                                        OnDataTable(cmd, dt, rdt.ReadOnly);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                SendMessage(cmd.Trim(), 0);
                                SendMessage(string.Format("*** ERROR: {0} ***", e.Message), 2);
                            }
                        }
                    }

                    connection.StateChange -= Connection_StateChange;
                    connection.Close();
                }
            }
            catch (Exception e)
            {
                // Reports failures outside the per-batch handling, such as opening the connection.
                SendMessage(e.Message, 2);
            }

        }

        /// <summary>
        /// Marshals to the UI thread. Each result table gets its own tab titled with the table's
        /// name, and the grid inside it is read-only when the data set is read-only.
        /// </summary>
        private void OnDataTable(string commandText, DataTable result, bool readOnly)
        {
            // This is executed in a backgroundWorker_DoWork thread
            // we use Invoke to pass the values to the GUI thread.
            if (InvokeRequired)
            {
                Invoke(new Action<string, DataTable, bool>(OnDataTable), new object[] { commandText, result, readOnly });
                return;
            }

            TabStripPage page = new TabStripPage("", result.TableName, -1);
            var preview = new QueryDataPreview
            {
                ReadOnly = readOnly,
                DataSource = result,
                Dock = DockStyle.Fill
            };

            page.Controls.Add(preview);
            tabStrip1.Pages.Add(page);

            // Selects the first page after each addition, so the first result stays in front while
            // later tabs arrive.
            if (tabStrip1.Pages.Count > 0)
                tabStrip1.SelectedPage = tabStrip1.Pages[0];
        }

        /// <summary>
        /// Only ASCII letters open the completion list. Digits, underscores and other characters
        /// leave it as it is.
        /// </summary>
        private void sourceEditor_KeyTyping(object sender, KeyTypingEventArgs e)
        {
            if ( (e.KeyChar >= 'A' && e.KeyChar <= 'Z') || (e.KeyChar >= 'a' && e.KeyChar <= 'z'))
            {
                DisplayIntellisenseMethods();
            }
        }

        /// <summary>
        /// Builds a fresh list each time from three sources, each filtered by a case-insensitive
        /// prefix match on the word before the caret. Keywords use image 0, tables use image 2, and
        /// columns use image 4, with the list of their tables as the description.
        /// </summary>
        private void DisplayIntellisenseMethods()
        {
            int offset = Editor.Caret.Offset;
            TextStream stream = Editor.Document.GetTextStream(offset);
            // Reads the word at the character before the caret, using offset 0 when the caret is
            // at the very start.
            var typedWord = Editor.Document.GetWordText(offset > 0 ? offset - 1 : 0);

            // Verify that we are currently in a Dynamic language in the default lexical state
            if ((stream.Token.Language is DynamicSyntaxLanguage language) && (stream.Token.DeclaringLexicalState.DefaultTokenKey == "DefaultToken"))
            {
                var intelli = Editor.IntelliPrompt.MemberList;

                intelli.ResetAllowedCharacters();
                intelli.ImageList = images;
                intelli.RequiresExactMatch = true;

                intelli.Clear();

                foreach (var sql in SqlKeywords.KeyWords)
                {
                    if (sql.StartsWith(typedWord, StringComparison.OrdinalIgnoreCase))
                        intelli.Add(new IntelliPromptMemberListItem(sql, 0 /* Method */));
                }

                string[] tableNames;
                // Copies the list under its lock so the loader thread can keep changing it while
                // the copy is enumerated.
                lock (TableNames) tableNames = TableNames.ToArray(); /*Clone the container */
                foreach (var tableName in tableNames)
                {
                    if (tableName.StartsWith(typedWord, StringComparison.OrdinalIgnoreCase))
                        intelli.Add(new IntelliPromptMemberListItem(tableName, 2 /* Table */));
                }

                KeyValuePair<string, string>[] columnNames;
                lock (ColumnNames) columnNames = ColumnNames.ToArray(); /*Clone the container */
                foreach (var fieldKvp in columnNames)
                {
                    if (fieldKvp.Key.StartsWith(typedWord, StringComparison.OrdinalIgnoreCase))
                        intelli.Add(new IntelliPromptMemberListItem(fieldKvp.Key, 4 /* Column */, fieldKvp.Value));
                }

                if (intelli.Count > 0 && offset > 0)
                {
                    // Replaces the typed prefix. For example, with the caret at 10 and the word
                    // "SEL", the range starts at 7 and is 3 characters long.
                    intelli.Show(offset - typedWord.Length, typedWord.Length);
                }
                else
                {
                    intelli.Abort();
                }
            }
        }

        /// <summary>
        /// Runs on a Setup worker while holding namesLoadLock. The list is cleared first, so a
        /// failed load leaves it empty or partly filled.
        /// </summary>
        private void QueryDBTableNames()
        {
            lock (TableNames) TableNames.Clear();

            if (ProviderFactory != null)
            {
                try
                {
                    using (DbConnection conn = ProviderFactory.GetConnection(ConnectionString))
                    {
                        if (conn.State != ConnectionState.Open)
                            conn.Open();

                        DataTable schema = conn.GetSchema("Tables");

                        // When a TABLE_TYPE column exists, only rows typed exactly TABLE, BASE
                        // TABLE or VIEW are kept. Otherwise every row counts as a table.
                        bool hasTableType = schema.Columns.Contains("TABLE_TYPE");

                        // Uses TABLE_NAME when that column exists, falls back to Name, and
                        // otherwise keeps TABLE_NAME.
                        string colName = "TABLE_NAME";
                        if (schema.Columns.Contains("TABLE_NAME"))
                        {
                            colName = "TABLE_NAME";
                        }
                        else if (schema.Columns.Contains("Name"))
                        {
                            colName = "Name";
                        }

                        foreach (DataRow row in schema.Rows)
                        {
                            if (hasTableType)
                            {
                                if (("TABLE".Equals((string)row["TABLE_TYPE"])) || ("BASE TABLE".Equals((string)row["TABLE_TYPE"])) || ("VIEW".Equals((string)row["TABLE_TYPE"])))
                                {
                                    lock (TableNames) TableNames.Add((string)row[colName]);
                                }
                            }
                            else
                            {
                                lock (TableNames) TableNames.Add((string)row[colName]);
                            }
                        }
                        
                        // Reuses the same open connection. The column loader only keeps columns
                        // whose table is already in TableNames, so it has to run after the table
                        // list is built.
                        QueryDBColumnNames(conn);
                    }
                }
                catch (Exception)
                {
                    // Ignore exceptions as this is just a helper function
                }
            }
        }

        // INFO: We may as well cache this as it's useful  for Intellisense when typing SQL Queries

        private void QueryDBColumnNames(DbConnection connection)
        {
            // Column names are collected in a dictionary and published in one AddRange after the
            // whole scan, so an exception partway through publishes none of them.
            lock (ColumnNames) ColumnNames.Clear();

            if (ProviderFactory != null)
            {
                Dictionary<string, string> fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    DataTable schema = connection.GetSchema("Columns");
                    
                    if (schema.Columns.Contains("COLUMN_NAME") && schema.Columns.Contains("TABLE_NAME"))
                    {
                        foreach (DataRow row in schema.Rows)
                        {
                            var colName = (string)row["COLUMN_NAME"];
                            var tableName = (string)row["TABLE_NAME"];

                            // The table match is case-sensitive, because List.Contains uses the
                            // default string comparison.
                            if (TableNames.Contains(tableName))
                            {
                                // A null value means the table list has already passed 255
                                // characters. Later tables are then no longer appended, so the
                                // value stays null.
                                if (fields.TryGetValue(colName, out string allTableNames))
                                {
                                    if (allTableNames != null)
                                    {
                                        var newTableNamesValue = $"{allTableNames}, {tableName}";
                                        // For example, "Id" found in Orders and then in Customers
                                        // becomes "Orders, Customers".
                                        fields[colName] = newTableNamesValue.Length > 255 ? null : newTableNamesValue;
                                    }
                                }
                                else
                                {
                                    fields.Add(colName, tableName);
                                }
                            }
                        }
                        
                        lock (ColumnNames) ColumnNames.AddRange(fields);
                    }
                }
                catch (Exception)
                {
                    // Ignore exceptions as this is just a helper function
                }
            }
        }

        /// <summary>
        /// When a ConnectionWrapper is dropped or pasted, its Name is inserted as the text.
        /// </summary>
        private void Editor_PasteDragDrop(object sender, PasteDragDropEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(ConnectionWrapper)))
            {
                ConnectionWrapper connection = e.DataObject.GetData(typeof(ConnectionWrapper)) as ConnectionWrapper;
                e.Text = connection.Name;
            }
        }

        /// <summary>
        /// Any argument that is not a string array is ignored, and nothing is executed.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            string[] arguments = e.Argument as string[];

            if (arguments != null)
            {
                OnExecute(arguments);
            }
        }

        /// <summary>
        /// Callable from any thread. It restores the cursor and re-enables Execute, which was
        /// disabled when the run started.
        /// </summary>
        private void OnExecuteCompleted()
        {
            if (InvokeRequired)
            {
                Invoke(new Action(OnExecuteCompleted));
                return;
            }

            Cursor = Cursors.Default;
            ExecuteQueryCommand.Enabled = true;
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnExecuteCompleted();
        }
    }
}
