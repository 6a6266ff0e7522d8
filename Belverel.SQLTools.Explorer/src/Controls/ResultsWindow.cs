/*
 * Runs a SQL script asynchronously against a copy of a SqlDatabase and shows each returned
 * DataTable in its own tab, with server messages collected in a Messages tab kept at index 0.
 * Execute clears the old tabs, stores the script, database copy and name, and starts ExecuteSql
 * through a delegate's BeginInvoke. The OnDataResult and OnMessage callbacks passed to the
 * database are marshalled back to the UI thread with Invoke before they touch any tab. asyncResult
 * serves as the busy flag: Execute sets it under syncObject, and ExecuteSqlCompleted clears it
 * before raising OnResultsComplete on the UI thread.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using Crownwood.DotNetMagic.Controls;

using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

using TabPage = Crownwood.DotNetMagic.Controls.TabPage;

namespace Belverel.SQLTools.Controls
{
    /// <summary>
    /// Summary description for ResultsWindow.
    /// </summary>
    public class ResultsWindow : StdControl
    {
        #region Private Fields
        
        /// <summary>
        /// Script from the last Execute call that got past the empty and null checks; the
        /// parameterless Execute runs it again.
        /// </summary>
        string _sqlScript             = string.Empty;
        /// <summary>
        /// Prefix for every result tab header, exposed through ResultsName.
        /// </summary>
        string _name                  = string.Empty;
        /// <summary>
        /// Starts as Global.VisualStyle; Execute reapplies it to tabControl after clearing the
        /// tabs.
        /// </summary>
        Crownwood.DotNetMagic.Common.VisualStyle _style = Global.VisualStyle;
        /// <summary>
        /// One-based counter added to tab headers. Execute resets it to 1 and OnDataResult
        /// increments it once per result, so a run named "Q" gives tabs "Q - 1", "Q - 2" and so on.
        /// </summary>
        private int _resultsIndex;
        private bool _rowLoading = false;

        #endregion

        /// <summary>
        /// Raised on the UI thread by ExecuteSqlCompleted after the script's ExecuteSql call
        /// returns.
        /// </summary>
        public event EventHandler OnResultsComplete;

        /// <summary>
        /// Holds the result of database.Copy() made in Execute; OnDataResult reads its Name and
        /// Connection to label each grid.
        /// </summary>
        private SqlDatabase _database;
        
        /// <summary>
        /// Non-null from BeginInvoke until ExecuteSqlCompleted runs, and Execute refuses to start
        /// another run while it is set.
        /// </summary>
        private IAsyncResult asyncResult = null;
        /// <summary>
        /// Set by the worker thread in ExecuteSql and cleared on completion.
        /// </summary>
        private Thread asyncThread = null;

        public string ResultsName 
        {
            get { return _name; }
        }

        public string SqlScript
        {
            get { return _sqlScript; }
        }

        public SqlDatabase Database
        {
            get { return _database; }
        }

        public Crownwood.DotNetMagic.Common.VisualStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                // Also pushed to the live tab control so a change shows at once.
                tabControl.Style = value;
            }
        }
                
        /// <summary>
        /// Matches ExecuteSql's signature, so BeginInvoke can run it on a thread-pool thread.
        /// </summary>
        private delegate void ExecuteSqlRunner(string sql);

        /// <summary>
        /// Makes the check and set of asyncResult in Execute one step, so two calls cannot both
        /// start a run.
        /// </summary>
        private object syncObject = new object();

        /// <summary>
        /// fullName goes to the StdControl base constructor.
        /// </summary>
        public ResultsWindow(string fullName) : base(fullName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Double buffering with all painting in WM_PAINT reduces flicker when result tabs
            // redraw.
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            // The designer gives the tab control a fixed 200x100 size, and this makes it fill the
            // window.
            tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        /// <summary>
        /// Reruns with the stored values. If no run has started yet, _sqlScript is empty, so
        /// Execute only clears the tabs and returns.
        /// </summary>
        public void Execute()
        {
            Execute(_database, _sqlScript, _name);
        }

        /// <summary>
        /// Tears down old results, then starts the script in the background. The old tabs are
        /// removed even when the new script is empty or the database is null, so such a call just
        /// empties the window.
        /// </summary>
        public void Execute(SqlDatabase database, string sqlScript, string name) 
        {
            lock (syncObject) 
            {
                if (asyncResult != null) 
                {
                    MessageBox.Show(this, "Sorry, \n\nYou can only run one Query at a time in each window!", Global.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Detaches each result grid from its data and closes every StdControl page before
                // the tab collection is cleared.
                foreach (TabPage tp in tabControl.TabPages) 
                {
                    // Dispose the DataTable seems to be causing GDI+ Crashes and Memory Leaks!!!
                    // Also - Column Styles treat the DataType of the DataSource - If the Source
                    // Doesn't exist then the ColumnStyles won't be formatted correctly.
                    if (tp.Control != null) 
                    {
                        if (tp.Control is ResultGrid) 
                        {
                            DisposeResultGrid((ResultGrid)tp.Control);
                        }

                        if (tp.Control is StdControl) 
                        {
                            ((StdControl)tp.Control).Close();
                        }
                    }
                }
                
                tabControl.TabPages.Clear();
                tabControl.Style     = this.Style;

                // Don't try and execute nothing!
                if (sqlScript == null || sqlScript.Length == 0) 
                {
                    return;
                }

                if (database == null) 
                {
                    return;
                }

                // The name, script and database copy are stored only after both checks pass.
                _sqlScript = sqlScript;
                _database  = database.Copy();
                _name      = name;                
                _resultsIndex = 1;

                ExecuteSqlRunner asyncCaller = new ExecuteSqlRunner(ExecuteSql);
                // Returns at once. ExecuteSqlCompleted is called on the worker thread when
                // ExecuteSql returns, whether or not it produced any results.
                asyncResult = asyncCaller.BeginInvoke(sqlScript, new AsyncCallback(ExecuteSqlCompleted), null);
            }
        }

        private void ExecuteSql(string sqlScript)
        {
            // Runs on the thread-pool thread for the whole query.
            asyncThread = Thread.CurrentThread;
            // Uses the query timeout from the application settings. The two handlers are passed in
            // so that results and messages reach this window while the script runs.
            _database.ExecuteSql(Global.ApplicationSettings.QueryTimeout, sqlScript, new SqlDatabase.OnDataResultEventHandler(OnDataResult), new SqlDatabase.OnMessageEventHandler(OnMessage));        
        }

        /// <summary>
        /// First called on the worker thread, where it clears the busy fields so a new Execute can
        /// start. It then re-posts itself to the UI thread with the non-blocking BeginInvoke, and
        /// on that second pass it clears the fields again, which does no harm, and raises the
        /// event.
        /// </summary>
        private void ExecuteSqlCompleted(IAsyncResult result)
        {
            asyncResult = null;
            asyncThread = null;

            if (this.InvokeRequired) 
            {
                this.BeginInvoke(new AsyncCallback(ExecuteSqlCompleted), new object[] { result });
                return;
            }

            if (OnResultsComplete != null) 
            {
                OnResultsComplete(this, EventArgs.Empty);
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            // Only the managed references are released when disposing is true; base.Dispose runs
            // in both cases.
            if (disposing)
            {
                // Clean up any resources being used.
                _database = null;

                if (components != null)
                {
                    components.Dispose();
                }
            }
            
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code
        
        private System.ComponentModel.Container components = null;
        private Crownwood.DotNetMagic.Controls.TabControl tabControl;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tabControl = new Crownwood.DotNetMagic.Controls.TabControl();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.HideTabsMode = Crownwood.DotNetMagic.Controls.HideTabsModes.ShowAlways;
            this.tabControl.Location = new System.Drawing.Point(24, 40);
            this.tabControl.Name = "tabControl";
            this.tabControl.OfficeDockSides = false;
            this.tabControl.ShowArrows = true;
            this.tabControl.ShowDropSelect = false;
            this.tabControl.ShrinkPagesToFit = false;
            this.tabControl.Size = new System.Drawing.Size(200, 100);
            this.tabControl.TabIndex = 0;
            this.tabControl.TextTips = true;

            // 
            // ResultsWindow
            // 
            this.Controls.Add(this.tabControl);
            this.Name = "ResultsWindow";
            this.Size = new System.Drawing.Size(272, 256);
            this.Resize += new System.EventHandler(this.ResultsWindow_Resize);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Callable from any thread. Invoke blocks the worker until the text is appended, and the
        /// message delegate type is reused because its signature matches.
        /// </summary>
        public void AppendToMessages(string message, int severity)
        {
            if (this.InvokeRequired)
            {
                // We're not in the UI thread, so we need to call Invoke
                this.Invoke(new SqlDatabase.OnMessageEventHandler(AppendToMessages), new object[] { message, severity });
                return;
            }

            // The Messages tab is created on demand and is always placed at tab 0, ahead of any
            // result tabs already added.
            if (tabControl.TabPages.Count == 0 || !(tabControl.TabPages[0].Control is MessagesWindow))
            {
                MessagesWindow messageWindow = new MessagesWindow();
                TabPage msgPage = new TabPage("Messages", messageWindow);
                tabControl.TabPages.Insert(0, msgPage);
            }

            if (tabControl.TabPages.Count > 0)
            {
                // The text goes to the Messages tab at tab 0.
                if (tabControl.TabPages[0].Control is MessagesWindow) 
                {
                    MessagesWindow messageWindow = (MessagesWindow)tabControl.TabPages[0].Control;
                    // Turns each bare newline into CRLF and ends the text with a line break, so
                    // "a\nb" becomes "a\r\nb\r\n".
                    string msg = message.Replace("\n", "\r\n") + "\r\n";
                    messageWindow.AppendText(severity, msg);
                }
            }
        }

        /// <summary>
        /// Has no InvokeRequired check, so it must be called on the UI thread. It does nothing when
        /// tab 0 is not a Messages tab.
        /// </summary>
        public void ClearMessages()
        {            
            if (tabControl.TabPages.Count > 0)
            {
                if (tabControl.TabPages[0].Control is MessagesWindow) 
                {
                    MessagesWindow messageWindow = (MessagesWindow)tabControl.TabPages[0].Control;
                    messageWindow.Clear();
                }
            }
        }

        /// <summary>
        /// Builds a single table style mapped to dt.TableName, with one text-box column style per
        /// DataColumn mapped by column name, and replaces the grid's existing styles with it.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGrid dg, bool readOnly) 
        {
            DataGridTableStyle s = new DataGridTableStyle();

            DataGridTextBoxColumn c;
            foreach (DataColumn dc in dt.Columns) 
            {
                c = new DataGridTextBoxColumn2();
                c.MappingName = dc.ColumnName;
                if (dc.DataType == typeof(DateTime))
                {
                    c.Format	   = Belverel.SQLTools.Explorer.Global.ApplicationSettings.DateTimeFormat;
                }

                if (dc.DataType == typeof(string))
                {
                    // Only string columns get the key handler on their edit box.
                    c.TextBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
                }
                
                c.HeaderText   = dc.Caption;
                // Every column gets the same width from the settings, whatever its content.
                c.Width	       = Global.ApplicationSettings.ColumnWidth;
                c.Alignment    = HorizontalAlignment.Left;
                c.ReadOnly     = readOnly;
                s.GridColumnStyles.Add( c );
            }

            s.MappingName            = dt.TableName;
            s.AllowSorting           = true;
            s.ReadOnly               = readOnly;
            s.BackColor	             = System.Drawing.Color.WhiteSmoke;
            s.AlternatingBackColor   = System.Drawing.Color.WhiteSmoke;

            // Before the old style is removed, its column styles are unmapped by blanking their
            // MappingName.
            if (dg.TableStyles.Count > 0) 
            {
                foreach (DataGridColumnStyle cs in dg.TableStyles[0].GridColumnStyles) 
                {
                    cs.MappingName = string.Empty;
                }
            }
                        
            // The cast truncates, so a font height of 13.6 gives 13 + 4 = 17 pixels.
            s.PreferredRowHeight = (int)dg.Font.GetHeight() + 4;
            dg.TableStyles.Clear();
            dg.TableStyles.Add(s);
        }

        /// <summary>
        /// Adjusts the columns the DataGridView has already generated, assuming dg.Columns[i]
        /// matches dt.Columns[i]. The DataSource must therefore be set first, as OnDataResult does.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGridView dg, bool readOnly)
        {
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                DataColumn dc = dt.Columns[i];
                DataGridTextBoxColumn c = new DataGridTextBoxColumn2();
                c.MappingName = dc.ColumnName;
                
                dg.Columns[i].HeaderText   = dc.Caption;
                dg.Columns[i].Width	       = Global.ApplicationSettings.ColumnWidth;
                dg.Columns[i].DefaultCellStyle.Alignment    = DataGridViewContentAlignment.MiddleLeft;

                // Non-boolean columns show "(null)" for null cells.
                if (dc.DataType != typeof(bool))
                {
                    dg.Columns[i].DefaultCellStyle.NullValue = "(null)";
                }

                if (dc.DataType == typeof(DateTime))
                {
                    dg.Columns[i].DefaultCellStyle.Format = Global.ApplicationSettings.DateTimeFormat;
                }
                else if (dc.DataType == typeof(Boolean))
                {
                    // Boolean columns are centred; all other columns stay left-aligned.
                    dg.Columns[i].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                }
                else if (dc.DataType == typeof(decimal)) 
                {
                    // With "G", 0 shows as "0" and 3.456 as "3.456". Every decimal the value
                    // holds is shown.
                    dg.Columns[i].DefaultCellStyle.Format = "G";
                }
                else if (dc.DataType == typeof(byte[]))
                {
                    DataGridViewColumn newColumn = new DataGridViewTextBoxColumn();
                    newColumn.DataPropertyName = dt.Columns[i].ColumnName;
                    newColumn.HeaderText = dt.Columns[i].ColumnName;
                    newColumn.DefaultCellStyle.NullValue = "(null)";

                    // Adds a text-box column at the same index and then removes the old one, which
                    // is now at i + 1, so the indexes stay in line with dt. This column's header
                    // is the column name rather than the caption.
                    dg.Columns.Insert(i, newColumn);
                    dg.Columns.RemoveAt(i + 1);
                }
                
                // A read-only flag is applied only when true; false leaves the grid's existing
                // setting.
                if (readOnly) 
                {
                    dg.Columns[i].ReadOnly = readOnly;
                }
            }

            if (readOnly)
            {
                dg.ReadOnly = readOnly;
            }

            // The key handler is attached to the grid itself, once per call.
            dg.KeyDown += new KeyEventHandler(TextBox_KeyDown);
        }

        /// <summary>
        /// Refreshes every tab page after the window is resized.
        /// </summary>
        private void ResultsWindow_Resize(object sender, System.EventArgs e)
        {
            foreach (TabPage tp in tabControl.TabPages)
            {
                tp.Refresh();
            }
        }

        private void OnMessage(string message, int severity) 
        {
            this.AppendToMessages(message, severity);
        }

        /// <summary>
        /// Called once for each result table the database returns, and marshalled to the UI thread
        /// with the blocking Invoke.
        /// </summary>
        private void OnDataResult(string commandText, DataTable result, bool readOnly) 
        {
            if (this.InvokeRequired) 
            {
                this.Invoke(new SqlDatabase.OnDataResultEventHandler(OnDataResult), new object[] { commandText, result, readOnly });
                return;
            }

            string header = ResultsName + " - " + _resultsIndex.ToString();

            // In editable results, an auto-increment seed of 0 is changed to 1 so new rows start
            // numbering at 1. Columns whose DefaultValue is not null are set to accept DBNull.
            if (!readOnly)
            {
                foreach (DataColumn c in result.Columns)
                {
                    if ((c.AutoIncrement) && (c.AutoIncrementSeed == 0))
                    {
                        c.AutoIncrementSeed = 1;
                    }

                    if (c.DefaultValue != null)
                    {
                        c.AllowDBNull = true;
                    }
                }
            }

            // Only non-empty results are logged, for example "Q - 2 (15 Rows)". This call also
            // creates the Messages tab at index 0 if it is missing, so result tabs come after it.
            if (result.Rows.Count > 0)
            {
                AppendToMessages(string.Format("{0} ({1} Rows)", header, result.Rows.Count), 0);
            }
            
            ResultGrid rGrid = new ResultGrid(string.Empty);
            rGrid.DataGrid.ReadOnly = readOnly;
            rGrid.SetRowCount(result.Rows.Count);
            rGrid.SetServerName(_database.Connection.Name);
            rGrid.SetDatabaseName(_database.Name);
            rGrid.SetUserName(_database.Connection.UserName);

            rGrid.DataGrid.AltPlusV +=new EventHandler(DataGrid_AltPlusV);

            TabPage tPage = new TabPage(header, rGrid);
            tPage.Dock     = DockStyle.Fill;
            // Incremented after the header is built, so the next result gets the next number.
            _resultsIndex++;

            rGrid.SizeGrid();
            
            // The DataSource is bound before formatting because the DataGridView overload indexes
            // the generated columns.
            rGrid.DataGrid.DataSource = result;
            FormatGrid(result, rGrid.DataGrid, readOnly);

            tabControl.TabPages.Add(tPage);

            // When the table belongs to a DynamicDataSet, that set's RefreshGrid event refreshes
            // this grid; DisposeResultGrid removes the subscription.
            DynamicDataSet dataSet = result.DataSet as DynamicDataSet;

            if (dataSet != null) 
            {
                dataSet.RefreshGrid += new EventHandler(rGrid.RefreshGrid);
            }
            
            rGrid = null;

            // Index 1 is selected whenever there are two or more tabs, which is the first result
            // when the Messages tab is at 0.
            if (tabControl.TabPages.Count > 1)
            {
                tabControl.SelectedTab = tabControl.TabPages[1];
            }

            this.Refresh();
        }

        /// <summary>
        /// For a cell whose column value type is named "string" (case-insensitive), opens
        /// FViewTextColumn with the cell text and writes the edited text back on OK. Any exception
        /// is discarded, so the key then does nothing.
        /// </summary>
        private void DataGrid_AltPlusV(object sender, EventArgs e)
        {
            try
            {                
                if (string.Compare(((DataGridView)sender).Columns[((DataGridView)sender).CurrentCell.ColumnIndex].ValueType.Name, "string", true) == 0)
                {
                    using (FViewTextColumn view = new FViewTextColumn())
                    {
                        view.TextValue = ((DataGridView)sender).CurrentCell.Value as string;

                        if (view.ShowDialog(this) == DialogResult.OK)
                        {
                            ((DataGridView)sender).CurrentCell.Value = view.TextValue;
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Alt+V and F3 both open the same text viewer as DataGrid_AltPlusV.
            if ((e.Alt && e.KeyCode == Keys.V) || (e.KeyCode == Keys.F3))
            {
                try
                {
                    if (string.Compare(((DataGridView)sender).Columns[((DataGridView)sender).CurrentCell.ColumnIndex].ValueType.Name, "string", true) == 0)
                    {
                        using (FViewTextColumn view = new FViewTextColumn())
                        {
                            view.TextValue = ((DataGridView)sender).CurrentCell.Value as string;

                            if (view.ShowDialog(this) == DialogResult.OK)
                            {
                                ((DataGridView)sender).CurrentCell.Value = view.TextValue;
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Undoes what OnDataResult set up. It removes the RefreshGrid subscription, which matches
        /// because the delegates share the same target and method, empties the DynamicDataSet's
        /// tables from index 0 until none are left, then unbinds the grid.
        /// </summary>
        private void DisposeResultGrid(ResultGrid rGrid) 
        {
            if (rGrid != null)
            {
                DataTable dt = rGrid.DataGrid.DataSource as DataTable;

                if (dt != null) 
                {
                    DynamicDataSet dataSet = dt.DataSet as DynamicDataSet;

                    if (dataSet != null) 
                    {
                        dataSet.RefreshGrid -= new EventHandler(rGrid.RefreshGrid);
                        while (dataSet.Tables.Count > 0) 
                        {
                            dataSet.Tables.RemoveAt(0);
                        }
                    }
                }

                rGrid.DataGrid.DataSource = null;
            }
        }
    }
}
