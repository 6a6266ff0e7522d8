/*
 * Compares the row data of user tables in two databases, each picked as a server and database
 * pair, and collects the differences needed to make database B match database A. Setup fills both
 * server lists. Choosing a server fills its database list, and any change of selection calls
 * ResetView, which clears the grid and results. Show Tables binds a DataTable of matched tables to
 * the grid, and Compare then reads those rows, loads both tables and keeps each DataCompare with
 * changes in TableCompareList. UpdateStatusTree, the script handler and the sync handler all read
 * that list, so Show Tables must come before Compare, and Compare stays disabled until it has.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.Controls
{
    public partial class DataCompareWindow : ScriptWindow
    {
        /// <summary>
        /// Default server; its connection name picks which entry Setup preselects in both server
        /// lists, so it must be set before Setup runs.
        /// </summary>
        private SqlServer _server;
        /// <summary>
        /// Default database name, preselected in each database list whenever a server is chosen.
        /// </summary>
        private string _databaseName;
        /// <summary>
        /// Rebuilt on every Compare run and holds only the tables whose comparison found changes.
        /// </summary>
        private List<DataCompare> _tableCompareList;

        /// <summary>
        /// Read by UpdateStatusTree, the script handler and the sync dialog, in the order the
        /// tables were compared.
        /// </summary>
        public List<DataCompare> TableCompareList
        {
            get { return _tableCompareList; }
            set { _tableCompareList = value; }
        }

        public SqlServer Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Resolved from the combo box text on every access, so it always follows the current
        /// selection.
        /// </summary>
        public SqlServer ServerA
        {
            get { return Global.SqlServers.GetByConnectionName(listServerA.Text).GetServer(); }
        }

        public SqlServer ServerB
        {
            get { return Global.SqlServers.GetByConnectionName(listServerB.Text).GetServer(); }
        }

        /// <summary>
        /// Looks up the database by the selected name on the current ServerA, again on every
        /// access.
        /// </summary>
        public SqlDatabase DatabaseA
        {
            get { return ServerA.Databases[listDatabaseA.Text]; }
        }

        public SqlDatabase DatabaseB
        {
            get { return ServerB.Databases[listDatabaseB.Text]; }
        }

        public string DatabaseName
        {
            get { return _databaseName; }
            set { _databaseName = value; }
        }

        public DataCompareWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one fills the selectors, because Setup needs
        /// Server to be set first.
        /// </summary>
        public DataCompareWindow(string name, string databaseName, SqlServer server)
        {
            InitializeComponent();
            FullName = name;
            Server = server;
            DatabaseName = databaseName;
            Setup();
        }

        /// <summary>
        /// Setting SelectedIndex on a server list raises its SelectedIndexChanged handler, which
        /// fills that side's database list. If several entries share the default server's name, the
        /// last one stays selected.
        /// </summary>
        public void Setup()
        {
            listServerA.Items.Clear();
            listServerB.Items.Clear();

            for (int i = 0; i < Global.SqlServers.Count; i++)
            {
                listServerA.Items.Add(Global.SqlServers[i].Name);
                listServerB.Items.Add(Global.SqlServers[i].Name);

                if (Server.Connection.Name == Global.SqlServers[i].Name)
                {
                    listServerA.SelectedIndex = i;
                    listServerB.SelectedIndex = i;
                }
            }
            // Hooks the table grid so that clicks in the key and ignored-column link cells open
            // the column editor.
            dataCompareTableList1.DataGrid.CellContentClick += DataGrid_CellContentClick;
            ResetView();
        }

        /// <summary>
        /// Row index -1 is the header row, so header clicks are ignored. Column indexes 3 and 4
        /// match the Unique Columns and Ignored Columns positions built in buttonShowTables_Click.
        /// </summary>
        void DataGrid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex > -1)
            {
                if (e.ColumnIndex == 3) // Unique Columns
                {
                    var row = dataCompareTableList1.DataGrid.Rows[e.RowIndex];
                    var columnsList = new List<string>();
                    var keysList = new List<string>();

                    // Column 1 holds the source table's qualified name, so the choices always come
                    // from database A's columns.
                    SqlTable table = GetSqlTable(row.Cells[1].Value.ToString(), DatabaseA);

                    foreach (SqlColumn c in table.Columns)
                        columnsList.Add(c.Name);

                    // Splits the stored comma list and trims each name; for example "Id, Code"
                    // gives Id and Code. An empty or DBNull cell turns into an empty string and
                    // gives an empty list.
                    foreach (string c in row.Cells[e.ColumnIndex].Value.ToString().Split(','))
                    {
                        if (c.Trim().Length > 0)
                            keysList.Add(c.Trim());
                    }

                    using (FDataCompareEditKeys dck = new FDataCompareEditKeys(columnsList, keysList))
                    {
                        dck.SetLabels("Choose Unique Columns", "Source Columns", "Unique Columns");
                        if (dck.ShowDialog(this)==DialogResult.OK)
                        {
                            row.Cells[e.ColumnIndex].Value = dck.GetColumnList();

                            // A row with no unique columns would be skipped by Compare anyway, so
                            // its Compare box is cleared to match.
                            if (row.Cells[e.ColumnIndex].Value == DBNull.Value)
                                row.Cells[0].Value = false;
                        }
                    }
                }

                // Unlike the key editor, an empty result here leaves the Compare box unchanged,
                // since a row needs no ignored columns to be compared.
                if (e.ColumnIndex == 4) // Ignored Columns.
                {
                    var row = dataCompareTableList1.DataGrid.Rows[e.RowIndex];
                    var columnsList = new List<string>();
                    var ignoredList = new List<string>();

                    SqlTable table = GetSqlTable(row.Cells[1].Value.ToString(), DatabaseA);

                    foreach (SqlColumn c in table.Columns)
                        columnsList.Add(c.Name);

                    foreach (string c in row.Cells[e.ColumnIndex].Value.ToString().Split(','))
                    {
                        if (c.Trim().Length > 0)
                            ignoredList.Add(c.Trim());
                    }

                    using (FDataCompareEditKeys dck = new FDataCompareEditKeys(columnsList, ignoredList))
                    {
                        dck.SetLabels("Choose Ignored Columns", "Source Columns", "Ignored Columns");
                        if (dck.ShowDialog(this) == DialogResult.OK)
                        {
                            row.Cells[e.ColumnIndex].Value = dck.GetColumnList();
                        }
                    }                    
                }
            }
        }

        private void listDatabaseA_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetView();
        }

        private void listDatabaseB_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetView();
        }

        /// <summary>
        /// The view is reset before the database list is rebuilt. Selecting the default database
        /// below then raises listDatabaseA_SelectedIndexChanged, which resets the view again.
        /// </summary>
        private void listServerA_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetView();

            listDatabaseA.Items.Clear();
            // The database list is replaced rather than merged, so the previous server's databases
            // never remain.
            SqlDatabaseCollection dbs = Global.SqlServers.GetByConnectionName(listServerA.Text).GetServer().Databases;
            for (int i = 0; i < dbs.Count; i++)
            {
                listDatabaseA.Items.Add(dbs[i].Name);

                if (dbs[i].Name == DatabaseName)
                    listDatabaseA.SelectedIndex = i;
            }
        }

        /// <summary>
        /// Mirrors the handler for side A. Both sides preselect the same DatabaseName when the
        /// chosen server has a database of that name.
        /// </summary>
        private void listServerB_SelectedIndexChanged(object sender, EventArgs e)
        {
            ResetView();

            listDatabaseB.Items.Clear();
            SqlDatabaseCollection dbs = Global.SqlServers.GetByConnectionName(listServerB.Text).GetServer().Databases;
            for (int i = 0; i < dbs.Count; i++)
            {
                listDatabaseB.Items.Add(dbs[i].Name);

                if (dbs[i].Name == DatabaseName)
                    listDatabaseB.SelectedIndex = i;
            }
        }
        
        /// <summary>
        /// Refreshes both databases so that the table and index metadata reflect their current
        /// schema. It then builds one row per table in A that has a counterpart in B, with Compare
        /// checked by default. Tables of A with no match in B are left out.
        /// </summary>
        private void buttonShowTables_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            try
            {
                DatabaseA.Refresh();
                DatabaseB.Refresh();

                DataTable compareTable = new DataTable();
                compareTable.Columns.Add("Compare", typeof(bool));
                compareTable.Columns.Add("Source Table Name", typeof(string));
                compareTable.Columns.Add("Dest Table Name", typeof(string));
                compareTable.Columns.Add("Unique Columns", typeof(string));
                compareTable.Columns.Add("Ignored Columns", typeof(string));

                DependsHelper dh = new DependsHelper();

                // Rows follow the order this collection returns. That order also decides the
                // comparison order and so the order of TableCompareList and of the generated
                // script.
                foreach (SqlTable t in dh.GetOrderedCollection(DatabaseA.UserTables))
                {
                    SqlTable dtTable = TryMatch(t, DatabaseB);

                    if(dtTable!=null)
                        compareTable.Rows.Add(new object[] { true, t.GetQualifiedName(t.Name), dtTable.GetQualifiedName(dtTable.Name),GetUniqueIndexColumns(t),GetIgnoredColumns(t) });
                }

                dataCompareTableList1.DataGrid.DataSource = compareTable;
                FormatDataGrid(dataCompareTableList1.DataGrid);

                // Compare is enabled only when the grid was built without an exception. The
                // finally block still restores the cursor and returns to the table tab on failure.
                buttonCompare.Enabled = true;
            }
            finally
            {
                this.Cursor = Cursors.Default;
                tabControl1.SelectedTab = tabControl1.TabPages[0];
            }
        }

        /// <summary>
        /// The first match wins in each pass. The bare-name pass lets a table pair with one of the
        /// same name whose qualified name differs.
        /// </summary>
        private SqlTable TryMatch(SqlTable table, SqlDatabase database)
        {
            // Try and match Schema.Table and Table
            foreach (SqlTable t in database.UserTables)
            {
                if (t.GetQualifiedName(t.Name) == table.GetQualifiedName(table.Name))
                {
                    return t;
                }
            }

            // if not that try and match table.
            foreach (SqlTable t in database.UserTables)
            {
                if (t.Name == table.Name)
                {
                    return t;
                }
            }

            return null;
        }

        private bool HasUniqueIndex(SqlTable t)
        {
            foreach (SqlIndex i in t.Indexes)
            {
                if (i.Unique)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The first unique index in t.Indexes order supplies the key, joined with ", ". For
        /// example, a unique index on (OrderId, LineNo) gives "OrderId, LineNo", and later unique
        /// indexes are never looked at.
        /// </summary>
        private string GetUniqueIndexColumns(SqlTable t)
        {
            string uniqueColumns = String.Empty;
            bool b = false;
            
            foreach (SqlIndex i in t.Indexes)
            {
                if (i.Unique==true)
                {
                    b = false;
                    foreach (SqlKeyColumn kc in i.KeyColumns)
                    {
                        if (b)
                        {
                            uniqueColumns += ", ";
                        }
                        uniqueColumns += kc.Name;
                        b = true;
                    }
                    return uniqueColumns;
                }
            }

            // With no unique index every comparable column becomes part of the key, so a row
            // counts as matched only when all those values are equal.
            b = false;

            // Columns of types IsIgnoredType rejects are left out of the fallback key. For columns
            // Id int, Name varchar and Stamp timestamp this gives "Id, Name". If every column is
            // rejected, the result is empty and Compare skips the table.
            foreach (SqlColumn c in t.Columns)
            {
                if (IsIgnoredType(c))
                    continue;

                if (b)
                {
                    uniqueColumns += ", ";
                }

                uniqueColumns += c.Name;
                b = true;
            }

            return uniqueColumns;
        }

        /// <summary>
        /// Uses the same IsIgnoredType test as the key fallback, so a column is never both a
        /// default key and a default ignored column. With no such columns it returns null, which
        /// the grid displays as "&lt;None&gt;".
        /// </summary>
        private string GetIgnoredColumns(SqlTable t)
        {
            string ignoredColumns = null;
            bool b = false;

            foreach (SqlColumn c in t.Columns)
            {
                if (IsIgnoredType(c))
                {
                    if (b)
                    {
                        ignoredColumns += ", ";
                    }

                    ignoredColumns += c.Name;
                    b = true;
                }
            }

            return ignoredColumns;
        }

        /// <summary>
        /// Skip these types, they are difficult to compare. Type names are lower-cased so the checks
        /// ignore case; "byte []" is matched as written.
        /// </summary>
        private static bool IsIgnoredType(SqlColumn c)
        {
            string dataTypeName = c.DataTypeName.ToLower();
            return dataTypeName == "timestamp" ||
                dataTypeName == "image" ||
                dataTypeName == "binary" ||
                dataTypeName == "varbinary" ||
                dataTypeName == "byte []";
        }

        /// <summary>
        /// Every column is made read-only except Compare; the two list columns are edited only
        /// through the dialog opened from their link cells.
        /// </summary>
        private void FormatDataGrid(DataGridView dg)
        {
            for (int i = 0; i < dg.ColumnCount; i++)
            {
                dg.Columns[i].ReadOnly = true;

                switch (dg.Columns[i].Name)
                {
                    case "Compare":
                        dg.Columns[i].ReadOnly = false;
                        dg.Columns[i].Width = 75;
                        break;
                    case "Source Table Name":
                    case "Dest Table Name":
                        dg.Columns[i].Width = 250;
                        break;

                    case "Unique Columns":
                        DataGridViewLinkColumn uniqueLinkColumn = new DataGridViewLinkColumn();
                        uniqueLinkColumn.DataPropertyName = dg.Columns[i].DataPropertyName;
                        uniqueLinkColumn.UseColumnTextForLinkValue = false;
                        uniqueLinkColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        uniqueLinkColumn.HeaderText = dg.Columns[i].HeaderText;
                        uniqueLinkColumn.Name = dg.Columns[i].Name;
                        uniqueLinkColumn.DefaultCellStyle.NullValue = "<None>";
                        dg.Columns.RemoveAt(i);
                        dg.Columns.Insert(i, uniqueLinkColumn);
                        // Mono sets the link style and text only on a column that is in a grid.
                        uniqueLinkColumn.LinkBehavior = LinkBehavior.AlwaysUnderline;
                        uniqueLinkColumn.VisitedLinkColor = uniqueLinkColumn.LinkColor;
                        uniqueLinkColumn.Text = "Edit";

                        // Read-only link cells still raise CellContentClick, which is how
                        // DataGrid_CellContentClick receives the click.
                        dg.Columns[i].Width = 120;
                        dg.Columns[i].ReadOnly = true;
                        break;

                    case "Ignored Columns":
                        DataGridViewLinkColumn ignoredLinkColumn = new DataGridViewLinkColumn();
                        ignoredLinkColumn.DataPropertyName = dg.Columns[i].DataPropertyName;
                        ignoredLinkColumn.UseColumnTextForLinkValue = false;
                        ignoredLinkColumn.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        ignoredLinkColumn.HeaderText = dg.Columns[i].HeaderText;
                        ignoredLinkColumn.Name = dg.Columns[i].Name;
                        ignoredLinkColumn.DefaultCellStyle.NullValue = "<None>";
                        dg.Columns.RemoveAt(i);
                        dg.Columns.Insert(i, ignoredLinkColumn);
                        // Mono sets the link style and text only on a column that is in a grid.
                        ignoredLinkColumn.LinkBehavior = LinkBehavior.AlwaysUnderline;
                        ignoredLinkColumn.VisitedLinkColor = ignoredLinkColumn.LinkColor;
                        ignoredLinkColumn.Text = "Edit";
                        dg.Columns[i].Width = 120;
                        dg.Columns[i].ReadOnly = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Called on every server or database change, so the table list and any earlier results are
        /// dropped whenever either side changes and Show Tables must run again.
        /// </summary>
        private void ResetView()
        {
            buttonCompare.Enabled = false;
            dataCompareTableList1.DataGrid.DataSource = null;
            dataCompareResults1.ResetView();
        }

        private void buttonCompare_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;
            IProgressUpdate progressUpdate = new FExportProgress();
            TableCompareList = new List<DataCompare>();

            try
            {
                DataTable dt = dataCompareTableList1.DataGrid.DataSource as DataTable;

                if (dt != null)
                {
                    // The progress total counts every grid row, including unchecked ones, so the
                    // bar advances once per row.
                    int total = dt.Rows.Count;
                    int current = 0;
                    progressUpdate.Progress(0, total, current);

                    foreach (DataRow r in dt.Rows)
                    {
                        current++;
                        progressUpdate.Progress(0, total, current);

                        // The row values come from the bound DataTable, so edits made through the
                        // column dialogs are already in r[3] and r[4].
                        if ((bool)r[0])
                        {
                            var tableName = (string)r[1];
                            progressUpdate.SetTitle("Comparing Table " + tableName);

                            var ignoreColumns = new List<string>();
                            var uniqueColumns = new List<string>();

                            foreach (string c in r[3].ToString().Split(','))
                            {
                                if (c.Trim().Length > 0)
                                    uniqueColumns.Add(c.Trim());
                            }

                            foreach (string c in r[4].ToString().Split(','))
                            {
                                if (c.Trim().Length > 0)
                                    ignoreColumns.Add(c.Trim());
                            }
                            
                            // A checked row with an empty key list is skipped and produces no
                            // result entry.
                            if (uniqueColumns.Count > 0)
                                ProcessTable(GetSqlTable(r[1].ToString(), DatabaseA), GetSqlTable(r[2].ToString(), DatabaseB), uniqueColumns, ignoreColumns);
                        }
                    }
                }
            }
            finally
            {
                // The tree is rebuilt from whatever TableCompareList holds even if a table failed,
                // so results compared before the failure still appear.
                progressUpdate.Completed();

                dataCompareResults1.ResetView();
                UpdateStatusTree(dataCompareResults1.TreeView);

                GC.Collect();
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Needs an exact qualified-name match, unlike TryMatch. The names it receives were written
        /// into the grid with GetQualifiedName, so they match the same tables again. Returns null
        /// when no table has that name.
        /// </summary>
        private SqlTable GetSqlTable(string name, SqlDatabase database)
        {
            foreach (SqlTable t in database.UserTables)
            {
                if (t.GetQualifiedName(t.Name) == name)
                    return t;
            }

            return null;
        }

        /// <summary>
        /// Reads every row of both tables. Each connection is disposed once its table has been
        /// filled, before the comparison runs in memory.
        /// </summary>
        private void ProcessTable(SqlTable tableA, SqlTable tableB, List<string> uniqueColumns, List<string> ignoreColumns)
        {
            DataTable sourceTable = null;
            DataTable destTable = null;

            var sqlA = String.Format("SELECT * FROM {0}", tableA.GetQualifiedName(tableA.Name));
            var sqlB = String.Format("SELECT * FROM {0}", tableB.GetQualifiedName(tableB.Name));
           
            using (IDbConnection connectionA = (IDbConnection)ServerA.Connection.GetConnection(DatabaseA.Name))
            {
                IDataAdapter adapterA = ServerA.Connection.CreateDataAdapter(connectionA, sqlA);
                sourceTable = GetDataTable(adapterA);
            }

            using (IDbConnection connectionB = (IDbConnection)ServerB.Connection.GetConnection(DatabaseB.Name))
            {
                IDataAdapter adapterB = ServerB.Connection.CreateDataAdapter(connectionB, sqlB);
                destTable = GetDataTable(adapterB);
            }

            // The DataCompare is built with the destination table B and then given A's rows as the
            // source and B's as the destination.
            DataCompare tableCompare = new DataCompare(tableB);
            tableCompare.Compare(sourceTable, destTable, uniqueColumns, ignoreColumns);

            if (tableCompare.HasChanges())
            {
                TableCompareList.Add(tableCompare);
            }
        }

        /// <summary>
        /// FillSchema with SchemaType.Source runs before Fill so that the DataTable takes its
        /// column types and primary key from the database, not from inferred data.
        /// </summary>
        private DataTable GetDataTable(IDataAdapter adapter)
        {
            DataSet ds = new DataSet();
            adapter.FillSchema(ds, SchemaType.Source);
            adapter.Fill(ds);
            return ds.Tables[0];
        }

        /// <summary>
        /// One checked root node per changed table, labelled with the sum of all three counts; for
        /// example, 2 added, 1 missing and 3 changed gives "(6)". Child nodes are added only for
        /// categories with a nonzero count, and each node's Tag holds the DataCompare or its
        /// collection.
        /// </summary>
        private void UpdateStatusTree(TreeView tree)
        {
            tree.Nodes.Clear();
            tree.ImageList = Global.DefaultImageList;
            tree.CheckBoxes = true;

            foreach (DataCompare tb in TableCompareList)
            {
                TreeNode tNode = new TreeNode(String.Format("{0} ({1})", tb.SourceTable.GetQualifiedName(tb.SourceTable.Name) , tb.Missing.Count + tb.Changed.Count + tb.Added .Count), 6, 6);
                tNode.Checked = true;
                tNode.Tag = tb;

                if (tb.Added.Count > 0)
                {
                    TreeNode ClassesNode = new TreeNode(String.Format("Added ({0})", tb.Added.Count), 5, 5);
                    ClassesNode.Checked = true;
                    ClassesNode.Tag = tb.Added;
                    tNode.Nodes.Add(ClassesNode);
                }

                if (tb.Missing.Count > 0)
                {
                    TreeNode MissingNode = new TreeNode(String.Format("Missing ({0})", tb.Missing.Count), 5, 5);
                    MissingNode.Checked = true;
                    MissingNode.Tag = tb.Missing;
                    tNode.Nodes.Add(MissingNode);
                }

                if (tb.Changed.Count > 0)
                {
                    TreeNode ChangedNode = new TreeNode(String.Format("Changed ({0})", tb.Changed.Count), 5, 5);
                    ChangedNode.Checked = true;
                    ChangedNode.Tag = tb.Changed;
                    tNode.Nodes.Add(ChangedNode);
                }

                tree.Nodes.Add(tNode);
                tNode.Expand();
            }
            // Switches to the Results tab so the new tree is visible.
            tabControl1.SelectedTab = tabControl1.TabPages[1];
        }

        private void dataCompareResults1_ScriptChanges(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.CheckPathExists = true;
                // The suggested file name uses database A's name, but the USE statement written
                // below targets database B, whose data the script changes.
                dialog.FileName = String.Format("{0}_Changes.sql", DatabaseA.Name);
                dialog.Filter = "Sql Documents (*.sql)|*.sql";

                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    var filename = dialog.FileName;

                    // File.CreateText overwrites an existing file. The writer is closed before the
                    // prompt, so the file is complete when the main form opens it.
                    using (System.IO.StreamWriter SW = System.IO.File.CreateText(filename))
                    {
                        SW.Write("USE [{0}]\r\nGO\r\n", DatabaseB.Name);

                        // Each compared table is scripted in TableCompareList order, filtered by
                        // the results control's ScriptObjects.
                        foreach (DataCompare ck in TableCompareList)
                        {
                            DataCompareScriptResults scripter = new DataCompareScriptResults(ck);
                            scripter.ScriptChanges(SW, dataCompareResults1.ScriptObjects);
                        }
                    }

                    if (MessageBox.Show(this, "Would you like to Open the Script File? \n\nWarning If the file is large it could take some time to open.", Global.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        ((FMain)Global.MainForm).OpenFile(filename);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same list and ScriptObjects selection directly to database B through a modal
        /// dialog instead of writing a file.
        /// </summary>
        private void dataCompareResults1_SyncChanges(object sender, EventArgs e)
        {
            using (FDataCompareSync sync = new FDataCompareSync(DatabaseB, TableCompareList, dataCompareResults1.ScriptObjects))
            {
                sync.ShowDialog(this);
            }
        }      
    }
}
