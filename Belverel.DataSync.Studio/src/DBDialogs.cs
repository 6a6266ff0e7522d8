/*
 * Provides a SQL query panel: the user writes SQL in a syntax editor, runs it against an ADO
 * connection on a background worker, and sees each result table in its own tab. The provider name,
 * connection string, factory, quoting and parameter format are stored on the panel. The
 * constructor and the reconfigure paths update them and then call LoadSchema, which loads table
 * names and column-to-table lookups on a separate worker. Worker threads never touch controls
 * directly: LogMessage, AddResultTable and ThreadSaveFlowExecutionFinish post themselves back to
 * the UI thread with BeginInvoke. Defining TRACE keeps the Trace calls in LogMessage compiled in.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.UI.WinForms.Controls.Docking;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Studio.Actions;

/// <summary>
/// A <see cref="DataGridViewTextBoxCell"/> variant that shows a <see cref="String"/> array value as a joined string.
/// </summary>
internal sealed class StringArrayCell
    : DataGridViewTextBoxCell
{
    /// <inheritdoc />
    protected override object GetFormattedValue(object value, int rowIndex,
        ref DataGridViewCellStyle cellStyle,
        TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter,
        DataGridViewDataErrorContexts context)
    {
        // Only an exact string[] is joined, so {"a", "b"} shows as "a; b". Every other value,
        // including null, goes to the base formatting.
        if (value != null && value.GetType() == typeof(string[]))
        {
            return string.Join("; ", (string[])value);
        }
        return base.GetFormattedValue(value, rowIndex, ref cellStyle,
            valueTypeConverter, formattedValueTypeConverter, context);
    }
}

/// <summary>
/// Opens the dynamic columns window through the UI context and reports OK every time.
/// </summary>
internal sealed class ShowColumnsAction : ActionBase
{
    public ShowColumnsAction()
    {
    }

    public override ActionResult2 Execute(IUIContext uiContext)
    {
        uiContext.ShowDynamicColumnsWindow();
        return ActionResult2.OK;
    }
}

/// <summary>
/// Database Command User Control
/// </summary>
internal sealed class QueryEditorPanel : UserControl, IDatabaseCommandControl
{
    /// <summary>
    /// Identifier quoting and parameter marker settings. RunSql passes them to each AdoDataSetStore
    /// it creates.
    /// </summary>
    private string _quotePrefix;
    private string _quoteSuffix;
    private string _parameterMarkerFormat;
    private ToolbarButtons _toolbar;
    private System.ComponentModel.IContainer components;
    private ToolStrip toolStrip1;
    private BackgroundWorker _worker;
    private SplitContainer splitContainer1;
    private ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor _input;
    private TabStrip tabStrip1;
    /// <summary>
    /// Table and view names from the last schema load. Code locks the list itself when clearing,
    /// adding or copying, because a schema worker rewrites it while the UI thread reads it.
    /// </summary>
    readonly List<string> _requestedFields = new List<string>();
    /// <summary>
    /// Column name to table list pairs built by LoadLookupColumns. It is cleared and copied under
    /// its own lock, like _requestedFields.
    /// </summary>
    readonly List<KeyValuePair<string, string>> _requestedLookupFields = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Held for a whole schema load, so overlapping loads started by LoadSchema run one at a time.
    /// </summary>
    readonly object _schemaLoadLock = new object();

    public QueryEditorPanel()
    {
        InitializeComponent();
        InitialiseUI();
    }

    /// <summary>
    /// Stores the connection settings before InitializeComponent, because InitialiseUI ends in
    /// LoadSchema, which reads ConnectionString and Factory. A null factory leaves ProviderName
    /// null and the Run button disabled.
    /// </summary>
    public QueryEditorPanel(AdoDbProviderFactory providerFactory, string sqlCommand, string quotePrefix, string quoteSuffix, string parameterMarkerFormat) {
        this.ProviderName = providerFactory?.ProviderInvariantName;
        this.ConnectionString = sqlCommand;
        this.QuotePrefix2(quotePrefix);
        this.QuoteSuffix2(quoteSuffix);
        this.ParameterMarkerFormat2(parameterMarkerFormat);
        this.Factory = providerFactory;
        InitializeComponent();
        InitialiseUI();
    }

    public string ProviderName { get; set; }
    public string ConnectionString { get; set; }

    /// <summary>
    /// The methods ending in 3 read the quote and parameter settings, and those ending in 2 write
    /// them.
    /// </summary>
    public string QuotePrefix3()
    {
        return _quotePrefix;
    }

    public void QuotePrefix2(string value)
    {
        _quotePrefix = value;
    }

    public string QuoteSuffix3()
    {
        return _quoteSuffix;
    }

    public void QuoteSuffix2(string value)
    {
        _quoteSuffix = value;
    }

    public string ParameterMarkerFormat3()
    {
        return _parameterMarkerFormat;
    }

    public void ParameterMarkerFormat2(string value)
    {
        _parameterMarkerFormat = value;
    }

    /// <summary>
    /// Both buttons come from ToolbarButtons, which assigns them only in OnLayoutApplied. Until
    /// then they are null.
    /// </summary>
    public ToolStripButton ConnectionButton
    {
        get { return this._toolbar.GetSettings(); }
    }

    public ToolStripButton RunButton
    {
        get { return this._toolbar.RunButton; }
    }

    AdoDbProviderFactory Factory { get; set; }

    public ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor GetEditor()
    {
        return this._input;
    }

    void InitialiseUI()
    {
        FormStyler.Apply(this);
        this.toolStrip1.Renderer = AppContext.GetInstance().GetTheme().GetToolStripRenderer();
        this.tabStrip1.Renderer = AppContext.GetInstance().GetTheme().GetTabStripRenderer(this.DeviceDpi);
        this._toolbar = new ToolbarButtons(this.toolStrip1);
        // The scale factor is DeviceDpi / 96, so 144 dpi gives 1.5.
        this._toolbar.Rebuild(this.DeviceDpi / 96f);
        this._toolbar.AddItemClickedHandler(Toolbar_ItemClicked);
        SyntaxLanguageDefinitionSerializer serializer = new SyntaxLanguageDefinitionSerializer();
        // The SQL language definition is loaded from an embedded resource first, because the
        // completion provider is then registered on that language object.
        this._input.Document.Language = serializer.LoadFromStream(this.GetType().Assembly.GetManifestResourceStream("Belverel.DataSync.Studio.Languages.Sql.langdef"));
        this._input.Document.Language.RegisterService<SyntaxCompletionProvider>(new SyntaxCompletionProvider(this, this.DeviceDpi / 96f));
        // Runs last because LoadSchema writes the text and enabled state of the toolbar buttons
        // built above.
        LoadSchema();
    }

    /// <summary>
    /// Shows the current connection on the toolbar and loads the schema in the background
    /// </summary>
    void LoadSchema()
    {
        // Only the server and database keys are read, compared ignoring case, to label the
        // Connection button. If both aliases of a key are present, the one enumerated last wins.
        // For example, "Server=db1;Database=Sales" gives server db1 and database Sales.
        DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = this.ConnectionString };
        string server = string.Empty;
        string database = string.Empty;
        foreach (string key in builder.Keys)
        {
            if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase) || key.Equals("Server", StringComparison.OrdinalIgnoreCase))
            {
                server = (string)builder[key];
            }
            if (key.Equals("Initial Catalog", StringComparison.OrdinalIgnoreCase) || key.Equals("Database", StringComparison.OrdinalIgnoreCase))
            {
                database = (string)builder[key];
            }
        }
        // An empty database is passed as null rather than as "[]", and a database name is shown in
        // brackets.
        ConnectionButton.Text = Belverel.DataSync.Utility.CombineString(null, new string[] { server, string.IsNullOrEmpty(database) ? null : "[" + database + "]" });
        // Run is enabled only with a factory, since RunSql opens its connection through it.
        RunButton.Enabled = Factory != null;
        // Each call starts a new worker; the loads take turns, so a quick reconfigure refills the
        // lists one load after the other.
        BackgroundWorker worker = new BackgroundWorker();
        worker.DoWork += SchemaWorker_DoWork;
        worker.RunWorkerAsync();
    }

    public void Reconfigure(string providerName, string connectionString)
    {
        this.ProviderName = providerName;
        // An empty provider name clears the factory. The quote and parameter settings are
        // refreshed only from a factory, so in that case they keep their previous values.
        this.Factory = string.IsNullOrEmpty(this.ProviderName) ? null : new AdoDbProviderFactory(this.ProviderName);
        this.ConnectionString = connectionString;
        if (Factory != null)
        {
            this.QuotePrefix2(Factory.QuotePrefix());
            this.QuoteSuffix2(Factory.QuoteSuffix());
            this.ParameterMarkerFormat2(Factory.ParameterMarkerFormat());
        }
        LoadSchema();
    }

    /// <summary>
    /// Unlike Reconfigure, this requires a factory, and it always refreshes the quote and parameter
    /// settings from it.
    /// </summary>
    public void ReconfigureFromFactory(AdoDbProviderFactory factory, string connectionString)
    {
        if (factory == null)
        {
            throw new ArgumentNullException(nameof(factory));
        }
        this.Factory = factory;
        this.ProviderName = factory.ProviderName;
        this.ConnectionString = connectionString;
        this.QuotePrefix2(Factory.QuotePrefix());
        this.QuoteSuffix2(Factory.QuoteSuffix());
        this.ParameterMarkerFormat2(Factory.ParameterMarkerFormat());
        LoadSchema();
    }

    /// <summary>
    /// True when any table in the store has at least one row. A null store, or one with only empty
    /// tables, gives false.
    /// </summary>
    bool HasRows(DataSetStoreBase store)
    {
        if (store != null)
        {
            foreach (DataTable table in store.Tables)
            {
                if (table.Rows.Count > 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Method Toolbar Button on Click
    /// </summary>
    /// <param name="objSender">Event Sender</param>
    /// <param name="eventArgs">Event Args</param>
    void Toolbar_ItemClicked(object objSender, ToolStripBuilder2.ItemClickedArgs eventArgs)
    {
        string tag = eventArgs.GetTag();
        if (tag == "Connection")
        {
            // The dialog starts from the current settings. On OK its provider, connection string
            // and factory replace the panel's, the quote settings are read again from the new
            // factory, and the schema reloads.
            using (AdoConnectionDialog connectionForm = new AdoConnectionDialog(Factory, this.ProviderName, this.ConnectionString))
            {
                if (connectionForm.ShowDialog(this) == DialogResult.OK)
                {
                    this.ProviderName = connectionForm.ProviderName;
                    this.ConnectionString = connectionForm.ConnectionString;
                    this.Factory = connectionForm.ProviderFactory;
                    this.QuotePrefix2(Factory.QuotePrefix());
                    this.QuoteSuffix2(Factory.QuoteSuffix());
                    this.ParameterMarkerFormat2(Factory.ParameterMarkerFormat());

                    LoadSchema();
                }
            }
        }
        else if (tag == "Run")
        {
            // Run is disabled before the worker starts because _worker is a single
            // BackgroundWorker, and RunWorkerAsync throws while it is busy. WorkerFinishQuerys
            // enables Run again.
            Cursor = Cursors.WaitCursor;
            tabStrip1.Pages.Clear();
            RunButton.Enabled = false;
            // Only the selection runs when text is selected. GO must stand alone on its line,
            // including the last line.
            var queries = Regex.Split(
                string.IsNullOrEmpty(_input.ActiveView.SelectedText) ? _input.Text : _input.ActiveView.SelectedText, @"^\s*GO\s*$",
                RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // worker_DoWork runs the batches on a pool thread, and WorkerFinishQuerys runs when it
            // returns.
            _worker.RunWorkerAsync(queries);
        }
    }

    /// <summary>
    /// Logs each connection state change at information level while RunSql has the handler
    /// attached.
    /// </summary>
    void Connection_StateChange(object objSender, StateChangeEventArgs eventArgs)
    {
        LogMessage("Connection State: " + eventArgs.CurrentState.ToString(), 1);
    }

    /// <summary>
    /// Can be called from any thread: off the UI thread it re-posts itself with BeginInvoke and
    /// returns. Level 2 is written as a trace error, and every other level as information.
    /// </summary>
    protected void LogMessage(string message, int level)
    {
        if (this.InvokeRequired)
        {
            BeginInvoke(new Action<string, int>(LogMessage), message, level);
            return;
        }
        if (level == 2)
        {
            Trace.TraceError(message);
            return;
        }
        Trace.TraceInformation(message);
    }

    /// <summary>
    /// Runs the SQL queries and adds the results to the result window
    /// </summary>
    /// <param name="queries">Queries to run</param>
    void RunSql(string[] queries)
    {
        // The outer catch covers failures in getting or opening the connection. Errors in one
        // batch are caught inside the loop, so later batches still run on the same connection.
        try
        {
            using (DbConnection connection = Factory.GetConnection(this.ConnectionString))
            {
                connection.StateChange += Connection_StateChange;
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }
                foreach (string query in queries)
                {
                    // A batch whose trimmed text starts with INSERT, UPDATE, DELETE, EXEC or
                    // EXECUTE counts as a command.
                    bool isCommand = Regex.IsMatch(query.Trim(), @"^(INSERT|UPDATE|DELETE|EXEC|EXECUTE)\b", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    // Without Multiline, .+ cannot cross a line and $ needs the end of the text.
                    // So only a batch that is a single USE line switches the database, and "USE
                    // Sales\nSELECT 1" runs as ordinary SQL.
                    Match useMatch = Regex.Match(query.Trim(), @"^USE\s+(.+)$", RegexOptions.IgnoreCase);
                    if (useMatch.Success)
                    {
                        // Brackets are stripped, so "USE [Sales]" switches to Sales.
                        string databaseName = useMatch.Result("$1").Replace("[", string.Empty).Replace("]", string.Empty);
                        connection.ChangeDatabase(databaseName);
                    }
                    else if (query.Trim().Length > 0)
                    {
                        try
                        {
                            LogMessage(query.Trim(), 0);
                            DateTime start = DateTime.Now;
                            // Each batch gets a new store, so its tables stay separate. Fill
                            // receives the already open connection, so a database chosen by an
                            // earlier USE stays in effect.
                            AdoDataSetStore store = new AdoDataSetStore(Factory, this.ConnectionString, this.QuotePrefix3(), this.QuoteSuffix3(), this.ParameterMarkerFormat3());
                            store.SetCommandTimeout(90);
                            store.Fill(connection, query.Trim());
                            LogMessage(string.Format("Execution time {0}.", DateTime.Now - start), 1);
                            // A command gets tabs only if it returned a row, while any other batch
                            // gets a tab for every table. For example, an UPDATE with no rows adds
                            // nothing, but a SELECT returning zero rows still adds an empty tab.
                            if (!isCommand || isCommand && HasRows(store))
                            {
                                for (int i = 0; i < store.Tables.Count; i++)
                                {
                                    DataTable table = store.Tables[i];
                                    // The store's read-only flag is applied to every table it
                                    // filled, and AddResultTable moves the work to the UI thread.
                                    AddResultTable(query, table, store.HasReadOnlyColumns());
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogMessage(query.Trim(), 0);
                            LogMessage(string.Format("Error: {0}", ex.Message), 2);
                        }
                    }
                }
                // Detached before Close, so the close transition is not logged.
                connection.StateChange -= Connection_StateChange;
                connection.Close();
            }
        }
        catch (Exception ex)
        {
            LogMessage(ex.Message, 2);
        }
    }

    /// <summary>
    /// Each result table gets its own tab, titled with the table name. Selecting page 0 after every
    /// add keeps the first result in front as later tabs arrive.
    /// </summary>
    void AddResultTable(string query, DataTable table, bool readOnly)
    {
        if (this.InvokeRequired)
        {
            BeginInvoke(new Action<string, DataTable, bool>(AddResultTable), query, table, readOnly);
            return;
        }
        TabStripPage page = new TabStripPage(string.Empty, table.TableName, -1);
        DataTableView view = new DataTableView();
        view.SetReadOnlyColumns(readOnly);
        view.SetTable(table);
        view.Dock = DockStyle.Fill;
        page.Controls.Add(view);
        tabStrip1.Pages.Add(page);
        if (tabStrip1.Pages.Count > 0)
        {
            tabStrip1.SelectedPage = tabStrip1.Pages[0];
        }
    }

    /// <summary>
    /// Runs on a schema worker. The list is cleared first, so while a load runs, or when there is
    /// no factory, readers see an empty or partial list. An exception ends the load without a
    /// message.
    /// </summary>
    void LoadColumns()
    {
        lock (_requestedFields) _requestedFields.Clear();
        if (Factory != null)
        {
            try
            {
                using (DbConnection connection = Factory.GetConnection(this.ConnectionString))
                {
                    if (connection.State != ConnectionState.Open)
                    {
                        connection.Open();
                    }
                    DataTable tables = connection.GetSchema("Tables");
                    // When the provider reports TABLE_TYPE, only rows typed exactly BASE TABLE,
                    // TABLE or VIEW are kept. Otherwise every row's name is taken. The name comes
                    // from TABLE_NAME, or from TableName when only that column exists.
                    bool hasTableType = tables.Columns.Contains("TABLE_TYPE");
                    string nameColumn = "TABLE_NAME";
                    if (tables.Columns.Contains("TABLE_NAME"))
                    {
                        nameColumn = "TABLE_NAME";
                    }
                    else if (tables.Columns.Contains("TableName"))
                    {
                        nameColumn = "TableName";
                    }
                    foreach (DataRow row in tables.Rows)
                    {
                        if (hasTableType)
                        {
                            if ("BASE TABLE".Equals((string)row["TABLE_TYPE"]) || "TABLE".Equals((string)row["TABLE_TYPE"]) || "VIEW".Equals((string)row["TABLE_TYPE"]))
                            {
                                lock (_requestedFields) _requestedFields.Add((string)row[nameColumn]);
                            }
                        }
                        else
                        {
                            lock (_requestedFields) _requestedFields.Add((string)row[nameColumn]);
                        }
                    }
                    // Reuses the open connection. It runs after the table list is complete because
                    // the lookups keep only columns of listed tables.
                    LoadLookupColumns(connection);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Maps each column name, ignoring case, to a comma-separated list of the listed tables that
    /// contain it. For example, CustomerId in Orders and Customers gives "Orders, Customers". Once
    /// the list would pass 255 characters the value becomes null and stays null for later tables.
    /// Without COLUMN_NAME and TABLE_NAME schema columns, the mappings stay empty.
    /// </summary>
    void LoadLookupColumns(DbConnection connection)
    {
        lock (_requestedLookupFields) _requestedLookupFields.Clear();
        if (Factory != null)
        {
            Dictionary<string, string> lookup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                DataTable columns = connection.GetSchema("Columns");
                if (columns.Columns.Contains("COLUMN_NAME") && columns.Columns.Contains("TABLE_NAME"))
                {
                    foreach (DataRow row in columns.Rows)
                    {
                        string columnName = (string)row["COLUMN_NAME"];
                        string tableName = (string)row["TABLE_NAME"];
                        if (_requestedFields.Contains(tableName))
                        {
                            string existing;
                            if (lookup.TryGetValue(columnName, out existing))
                            {
                                if (existing != null)
                                {
                                    string combined = existing + ", " + tableName;
                                    lookup[columnName] = combined.Length > 255 ? null : combined;
                                }
                            }
                            else
                            {
                                lookup.Add(columnName, tableName);
                            }
                        }
                    }
                    // Added in one step after the map is complete, so a copy taken under the lock
                    // holds either no mappings or all of them.
                    lock (_requestedLookupFields) _requestedLookupFields.AddRange(lookup);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Runs the SQL queries passed to the worker
    /// </summary>
    /// <param name="objSender">Event Sender</param>
    /// <param name="eventArgs">Event Args</param>
    void worker_DoWork(object objSender, System.ComponentModel.DoWorkEventArgs eventArgs)
    {
        // Any other argument is ignored, and the worker then completes without running SQL.
        string[] queries = eventArgs.Argument as string[];
        if (queries != null)
        {
            RunSql(queries);
        }
    }

    /// <summary>
    /// Thread save flow execution finish
    /// </summary>
    void ThreadSaveFlowExecutionFinish()
    {
        // Restores the cursor and enables Run again on the UI thread. RunWorkerCompleted reaches
        // it through WorkerFinishQuerys.
        if (this.InvokeRequired)
        {
            BeginInvoke(new Action(ThreadSaveFlowExecutionFinish));
            return;
        }
        Cursor = Cursors.Default;
        RunButton.Enabled = true;
    }

    /// <summary>
    /// Method worker finish queries
    /// </summary>
    /// <param name="objSender">Event Sender</param>
    /// <param name="eventArgs">Event Args</param>
    void WorkerFinishQuerys(object objSender, System.ComponentModel.RunWorkerCompletedEventArgs eventArgs)
    {
        ThreadSaveFlowExecutionFinish();
    }

    /// <summary>
    /// Returns a copy of the list that the schema worker rewrites.
    /// </summary>
    public IList<string> GetColumns()
    {
        lock (_requestedFields) return _requestedFields.ToArray();
    }
    
    /// <summary>
    /// Copied under the list's lock like GetColumns, so callers can enumerate the result while a
    /// load rewrites the list.
    /// </summary>
    public IList<KeyValuePair<string, string>> GetColumnMappings()
    {
        lock (_requestedLookupFields) return _requestedLookupFields.ToArray();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out the toolbar on top and a horizontal split with the SQL editor above the result tab
    /// strip. It also wires _worker to worker_DoWork and WorkerFinishQuerys, which the Run button
    /// relies on.
    /// </summary>
    private void InitializeComponent()
    {
        this.toolStrip1 = new ToolStrip();
        this._worker = new BackgroundWorker();
        this.splitContainer1 = new SplitContainer();
        this._input = new ActiproSoftware.UI.WinForms.Controls.SyntaxEditor.SyntaxEditor();
        this.tabStrip1 = new TabStrip();
        ((ISupportInitialize)this.splitContainer1).BeginInit();
        this.splitContainer1.Panel1.SuspendLayout();
        this.splitContainer1.Panel2.SuspendLayout();
        this.splitContainer1.SuspendLayout();
        ((ISupportInitialize)this.tabStrip1).BeginInit();
        this.SuspendLayout();
        // 
        // toolStrip1
        // 
        this.toolStrip1.Location = new Point(0, 0);
        this.toolStrip1.Name = "toolStrip1";
        this.toolStrip1.Size = new Size(962, 25);
        this.toolStrip1.TabIndex = 0;
        this.toolStrip1.Text = "toolStrip1";
        // 
        // _worker
        // 
        this._worker.DoWork += new DoWorkEventHandler(this.worker_DoWork);
        this._worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.WorkerFinishQuerys);
        // 
        // splitContainer1
        // 
        this.splitContainer1.Dock = DockStyle.Fill;
        this.splitContainer1.Location = new Point(0, 25);
        this.splitContainer1.Name = "splitContainer1";
        this.splitContainer1.Orientation = Orientation.Horizontal;
        this.splitContainer1.Panel1.Controls.Add(this._input);
        this.splitContainer1.Panel2.Controls.Add(this.tabStrip1);
        this.splitContainer1.Size = new Size(962, 398);
        this.splitContainer1.SplitterDistance = 202;
        this.splitContainer1.TabIndex = 15;
        // 
        // _input
        // 
        this._input.AllowDrop = true;
        this._input.Dock = DockStyle.Fill;
        this._input.Font = new Font("Courier New", 9.75f);
        this._input.IsLineNumberMarginVisible = true;
        this._input.Location = new Point(0, 0);
        this._input.Name = "_input";
        this._input.Size = new Size(962, 202);
        this._input.TabIndex = 0;
        // 
        // tabStrip1
        // 
        this.tabStrip1.Dock = DockStyle.Fill;
        this.tabStrip1.Location = new Point(0, 0);
        this.tabStrip1.Name = "tabStrip1";
        this.tabStrip1.Size = new Size(962, 192);
        this.tabStrip1.TabAlignment = TabStripTabAlignment.Bottom;
        this.tabStrip1.TabIndex = 0;
        this.tabStrip1.Text = "tabStrip1";
        // 
        // DatabaseCommandControl
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Controls.Add(this.splitContainer1);
        this.Controls.Add(this.toolStrip1);
        this.Name = "DatabaseCommandControl";
        this.Size = new Size(962, 423);
        this.splitContainer1.Panel1.ResumeLayout(false);
        this.splitContainer1.Panel2.ResumeLayout(false);
        ((ISupportInitialize)this.splitContainer1).EndInit();
        this.splitContainer1.ResumeLayout(false);
        ((ISupportInitialize)this.tabStrip1).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();
    }

    /// <summary>
    /// Entry point of each schema worker that LoadSchema starts. The lock makes overlapping loads
    /// run one after another.
    /// </summary>
    void SchemaWorker_DoWork(object objSender, System.ComponentModel.DoWorkEventArgs eventArgs)
    {
        lock (_schemaLoadLock) LoadColumns();
    }

    /// <summary>
    /// Creates the panel's Connection and Run buttons and keeps references to them for the panel's
    /// button properties.
    /// </summary>
    private sealed class ToolbarButtons : ToolStripBuilder2
    {
        private ToolStripButton _connectionButton;

        public ToolbarButtons(ToolStrip toolStrip)
            : base(toolStrip)
        {
        }

        public new ToolStripButton GetSettings()
        {
            return _connectionButton;
        }

        public void ConnectionButton(ToolStripButton value)
        {
            _connectionButton = value;
        }

        public ToolStripButton RunButton { get; set; }

        public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
        {
            // The button images are read from resource streams. QueryEditorPanel's button
            // properties return null until this method has run.
            ConnectionButton(layout.AddImageTextButton(toolStrip, "Connection", "Connection", Image.FromStream(OpenImageStream("connection.png"))));
            RunButton = layout.AddImageTextButton(toolStrip, "Run", "Run", Image.FromStream(OpenImageStream("run.png")));
        }
    }
}
