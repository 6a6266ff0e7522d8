/*
 * Copies table data from a chosen source database into the SqlDatabase passed to the constructor,
 * which is the target. Choosing a server fills the database list. Choosing a database fills a
 * DataTable with one row per source user table, in the order DependsHelper returns, and each row
 * carries Import, Create and Delete flags the user can edit in the grid. The Import button runs
 * ImportTables on a background delegate while a modal progress form is shown. That method deletes
 * flagged target data walking the rows backwards, creates flagged tables walking forwards, then
 * copies rows with reused parameterised inserts.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;

using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;
using Belverel.SQLTools.MsAccess;

namespace Belverel.SQLTools.Explorer
{
	/// <summary>
	/// Holds the target as IMPORT_DATABASE and the per-table choices in TheDataTable; the grid only
	/// displays a sorted view over that table, and the import reads the table itself.
	/// </summary>
	public class FImportTables : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.ComboBox listDatabase;
		private System.Windows.Forms.ComboBox listServer;
		private System.Windows.Forms.Button buttonImport;
		private System.Windows.Forms.Label labelTitle;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button buttonOptions;
		/// <summary>
		/// Backing store for TheDataTable; it stays null until the property is first read, then
		/// holds the one instance that ClearDataTable empties rather than replaces on each database
		/// change.
		/// </summary>
		private System.Data.DataTable _theDataTable = null;
		private System.Windows.Forms.DataGridView gridTables;
        /// <summary>
        /// Target database that rows are imported into; read by the server list handler, the import
        /// and CreateTable, so it must be set before any server is selected.
        /// </summary>
        private SqlDatabase IMPORT_DATABASE = null;

		/// <summary>
		/// Creates the table on first access, so the grid binding, the menu handlers and the
		/// background import all work on the same instance.
		/// </summary>
		public System.Data.DataTable TheDataTable
		{
			get 
			{
				if (_theDataTable == null)
				{
					_theDataTable = GetDefaultDataTable();
				}
				return _theDataTable;
			}
		}

		/// <summary>
		/// Read by ImportTables on the worker thread; when false no transaction is begun and every
		/// command in the import is given a null transaction.
		/// </summary>
		private bool Run_In_Transaction = true;
        private List<string> SameTableFKs = new List<string>();

        public FImportTables()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Order matters: IMPORT_DATABASE is assigned before listServer.SelectedIndex is set,
        /// because setting it raises listServer_SelectedIndexChanged, which compares each database
        /// against the target.
        /// </summary>
        public FImportTables(SqlDatabase database)
        {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            IMPORT_DATABASE = database;
            IMPORT_DATABASE.Refresh();

			//
			// Add connections
			//
			foreach(SqlServerConnection c in Global.SqlServers)
			{
				// Only SQL Server and Access connections are offered as sources; any other
				// connection kind in Global.SqlServers is skipped.
				if (c is MsSqlServerConnection)
				{
					listServer.Items.Add(c.Name);
				}
				if (c is MsAccessServerConnection)
				{
					listServer.Items.Add(c.Name);
				}
			}

			// Defaults to the first server, then switches to the target's own connection if it is
			// listed; either assignment can raise the handler that repopulates listDatabase.
			if (listServer.Items.Count > 0)
			{
				listServer.SelectedIndex = 0;
			}

			for(int i = 0; i < listServer.Items.Count; i ++)
			{
                if (listServer.Items[i].ToString() == database.Connection.Name)
				{
					listServer.SelectedIndex = i;
					break;
				}
			}

            labelTitle.Text = string.Format(" Import Tables into Database [{0}].[{1}]", database.Connection.Name, database.Name);

			gridTables.AllowUserToAddRows = false;
			gridTables.AllowUserToDeleteRows = false;
			gridTables.AllowUserToOrderColumns = false;
			// The Name sort changes only what the user sees; TheDataTable.Rows keeps the
			// dependency order in which rows were appended, and that is the order ImportTables
			// walks.
			gridTables.DataSource = TheDataTable.DefaultView;
			((DataView)gridTables.DataSource).Sort = "Name";
			// Formatting runs after binding so the grid's generated columns exist to be styled.
			FormatGrid(TheDataTable, gridTables, false);
        }

		/// <summary>
		/// Defines the seven columns of the choice table; ActualName and ActualOwner keep the
		/// unqualified name and owner used to look tables up again, since Name holds the qualified
		/// display text.
		/// </summary>
		private System.Data.DataTable GetDefaultDataTable()
		{
			System.Data.DataTable dt = new DataTable();
			dt.Columns.Add(new DataColumn("Import", typeof(System.Boolean)));
			dt.Columns.Add(new DataColumn("Name", typeof(System.String)));
			dt.Columns.Add(new DataColumn("Rows", typeof(System.Int32)));
			dt.Columns.Add(new DataColumn("Create", typeof(System.Boolean)));
			dt.Columns.Add(new DataColumn("Delete", typeof(System.Boolean)));
			dt.Columns.Add(new DataColumn("ActualName", typeof(System.String)));
			dt.Columns.Add(new DataColumn("ActualOwner", typeof(System.String)));
			return dt;
		}

		/// <summary>
		/// Adds one row for a source table. Import defaults on only when there are rows, Create
		/// only when the target lacks the table, and Delete only when it exists and there is data
		/// to copy. Example: a 10-row table already in the target gives Import true, Create false,
		/// Delete true; an empty table missing from the target gives Import false, Create true,
		/// Delete false.
		/// </summary>
		private void AppendToDataTable(SqlOwnerObject o, int count, bool exists)
		{
            DataRow r = TheDataTable.NewRow();

			r["Import"] = (count > 0);
			r["Name"] = o.GetQualifiedName(o.Name);
			r["Rows"] = count;
			r["Create"] = !exists;
			r["Delete"] = (exists && count > 0);
			r["ActualName"] = o.Name;
			r["ActualOwner"] = o.Owner;

			TheDataTable.Rows.Add(r);
		}

		private void ClearDataTable()
        {
            TheDataTable.Rows.Clear();
		}

        /// <summary>
        /// Matches grid columns to data columns by position, which holds because the grid generates
        /// its columns from the bound table in column order. Only the three checkbox columns stay
        /// editable; the Actual columns are hidden but stay in the data for ImportTables.
        /// </summary>
        private void FormatGrid(DataTable dt, DataGridView dg, bool readOnly)
        {
            for (int c = 0; c < dg.ColumnCount; c++)
            {
                switch(dt.Columns[c].ColumnName)
                {
                    case "Name":
                        dg.Columns[c].Width = 250;
                        dg.Columns[c].ReadOnly = true;
                        break;
                    case "Rows":
                        dg.Columns[c].Width = 50;
                        dg.Columns[c].ReadOnly = true;
                        dg.Columns[c].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        break;
                    case "Create":
                        dg.Columns[c].Width = 50;
                        dg.Columns[c].ReadOnly = false;
                        dg.Columns[c].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.ToolTipText = "Create Table Schema";
                        break;
                    case "Delete":
                        dg.Columns[c].Width = 50;
                        dg.Columns[c].ReadOnly = false;
                        dg.Columns[c].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.ToolTipText = "Delete Table Data";
                        break;
                    case "Import":
                        dg.Columns[c].Width = 50;
                        dg.Columns[c].ReadOnly = false;
                        dg.Columns[c].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        dg.Columns[c].HeaderCell.ToolTipText = "Import Table Data";
                        break;
                    case "ActualName":
                    case "ActualOwner":
                        dg.Columns[c].Visible = false;
                        break;
                }
            }
        }

        /// <summary>
        /// Disposes the designer components only when disposing is true, then lets the base form
        /// release its own resources.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Designer layout; it also wires both combo boxes' selection events and the Close, Import
		/// and Options clicks to the handlers below.
		/// </summary>
		private void InitializeComponent()
		{
            this.listDatabase = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.listServer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelTitle = new System.Windows.Forms.Label();
            this.buttonImport = new System.Windows.Forms.Button();
            this.buttonOptions = new System.Windows.Forms.Button();
            this.gridTables = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.gridTables)).BeginInit();
            this.SuspendLayout();
            // 
            // listDatabase
            // 
            this.listDatabase.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listDatabase.Location = new System.Drawing.Point(320, 66);
            this.listDatabase.Name = "listDatabase";
            this.listDatabase.Size = new System.Drawing.Size(208, 21);
            this.listDatabase.TabIndex = 1;
            this.listDatabase.SelectedIndexChanged += new System.EventHandler(this.listDatabase_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(320, 42);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 23);
            this.label2.TabIndex = 7;
            this.label2.Text = "From Database:";
            // 
            // listServer
            // 
            this.listServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.listServer.Location = new System.Drawing.Point(8, 66);
            this.listServer.Name = "listServer";
            this.listServer.Size = new System.Drawing.Size(208, 21);
            this.listServer.TabIndex = 0;
            this.listServer.SelectedIndexChanged += new System.EventHandler(this.listServer_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(8, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 23);
            this.label1.TabIndex = 5;
            this.label1.Text = "From Server:";
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonClose.Location = new System.Drawing.Point(450, 472);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // labelTitle
            // 
            this.labelTitle.BackColor = System.Drawing.Color.LemonChiffon;
            this.labelTitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.labelTitle.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTitle.Location = new System.Drawing.Point(8, 8);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(520, 23);
            this.labelTitle.TabIndex = 11;
            this.labelTitle.Text = " Import Tables into this Database";
            this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonImport
            // 
            this.buttonImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonImport.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonImport.Location = new System.Drawing.Point(362, 472);
            this.buttonImport.Name = "buttonImport";
            this.buttonImport.Size = new System.Drawing.Size(75, 23);
            this.buttonImport.TabIndex = 4;
            this.buttonImport.Text = "Import";
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            // 
            // buttonOptions
            // 
            this.buttonOptions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonOptions.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonOptions.Location = new System.Drawing.Point(8, 472);
            this.buttonOptions.Name = "buttonOptions";
            this.buttonOptions.Size = new System.Drawing.Size(75, 23);
            this.buttonOptions.TabIndex = 3;
            this.buttonOptions.Text = "Options";
            this.buttonOptions.Click += new System.EventHandler(this.buttonOptions_Click);
            // 
            // gridTables
            // 
            this.gridTables.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gridTables.Location = new System.Drawing.Point(8, 103);
            this.gridTables.Name = "gridTables";
            this.gridTables.Size = new System.Drawing.Size(520, 363);
            this.gridTables.TabIndex = 12;
            // 
            // FImportTables
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
            this.ClientSize = new System.Drawing.Size(538, 504);
            this.ControlBox = false;
            this.Controls.Add(this.gridTables);
            this.Controls.Add(this.buttonOptions);
            this.Controls.Add(this.buttonImport);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.listDatabase);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listServer);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FImportTables";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import Database Tables";
            ((System.ComponentModel.ISupportInitialize)(this.gridTables)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Drops the target reference and closes; the designer also gives this button a Cancel
		/// dialog result.
		/// </summary>
		private void buttonClose_Click(object sender, System.EventArgs e)
		{
            IMPORT_DATABASE = null;
			this.Close();
		}

		/// <summary>
		/// Rebuilds the source database list for the chosen server. Index 0 is always the "[Select
		/// Database]" placeholder, which listDatabase_SelectedIndexChanged treats as no choice.
		/// System databases and the target itself are left out.
		/// </summary>
		private void listServer_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			listDatabase.Items.Clear();
            try
            {
                this.Cursor = Cursors.WaitCursor;
                listDatabase.Items.Add("[Select Database]");
                SqlServerConnection conn = Global.SqlServers.GetByConnectionName(listServer.Text);
                if (conn != null)
                {
                    foreach (SqlDatabase d in conn.GetServer().Databases)
                    {
                        switch (d.Name)
                        {
                            case "tempdb":
                            case "msdb":
                            case "model":
                            case "master":
                                continue;
                            default:
                                // The target is matched by both server name and database name, so
                                // a same-named database on another server is still offered.
                                if ((d.Connection.ServerName == IMPORT_DATABASE.Connection.ServerName) && (d.Name == IMPORT_DATABASE.Name))
                                {
                                    continue;
                                }
                                else
                                {
                                    listDatabase.Items.Add(d.Name);
                                }

                                break;

                        }
                    }
                    // The placeholder makes this count at least one, so index 0 is selected, which
                    // raises listDatabase_SelectedIndexChanged and leaves the grid empty.
                    if (listDatabase.Items.Count > 0)
                    {
                        listDatabase.SelectedIndex = 0;
                    }
                }
            }
            catch
            {
                return;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
		}

		/// <summary>
		/// Refills TheDataTable for the chosen source database; the table is cleared first so
		/// picking the placeholder leaves an empty grid. Each row's count comes from a live query,
		/// and existence in the target is checked by owner and name.
		/// </summary>
		private void listDatabase_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ClearDataTable();
            try
            {
                this.Cursor = Cursors.WaitCursor;
                if (listDatabase.SelectedIndex > 0)
                {
                    SqlServerConnection conn = Global.SqlServers.GetByConnectionName(listServer.Text);
                    if (conn != null)
                    {
                        SqlDatabase database = conn.GetServer().Databases[listDatabase.Text];

            // Rows are added in the order GetOrderedCollection yields; ImportTables relies on that
            // row order, deleting in reverse and creating and copying forwards.
            DependsHelper depends = new DependsHelper();
            foreach (SqlTable table in depends.GetOrderedCollection(database.UserTables))
            {
                AppendToDataTable(table, GetRowCount(database, table), (IMPORT_DATABASE.UserTables[table.Owner, table.Name] != null));
            }
                        }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens a fresh connection to the source database for every table and runs SELECT
        /// COUNT(*); the scalar is unboxed straight to int, so the provider must return a 32-bit
        /// integer.
        /// </summary>
        private int GetRowCount(SqlDatabase database, SqlTable table)
		{
			int count = 0;

            using (OleDbConnection conn = (OleDbConnection)database.Connection.GetConnection(database.Name))
            {
                using (OleDbCommand cmd = new OleDbCommand(string.Format("SELECT COUNT(*) FROM {0}", table.GetQualifiedName(table.Name)), conn))
                {
                    count = (int)cmd.ExecuteScalar();
                }
            }

			return count;
		}

		/// <summary>
		/// After confirmation, runs ImportTables through BeginInvoke so the work happens off the UI
		/// thread while progress.ShowDialog blocks this form modally; the grid and options cannot
		/// change while the worker reads them.
		/// </summary>
		private void buttonImport_Click(object sender, System.EventArgs e)
		{
            if (MessageBox.Show(this, "When Importing Database Tables it is recommended that you synchronise the database schema first.\n\nDo you wish to continue?\n\nNote: You should run a Database Schema Difference when the Import is complete to capture any schema differences.", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				// Lets pending paint messages run once the message box has closed, before the long
				// operation starts.
				Application.DoEvents();
				
                string qualifiedTableName = string.Empty;
                FExportProgress progress = null;

				try
				{
                    this.Cursor = Cursors.WaitCursor;

                    progress = new FExportProgress("Importing");

                    ImportTablesDelegate del = new ImportTablesDelegate(ImportTables);
                    IAsyncResult result = del.BeginInvoke(listServer.Text, listDatabase.Text, progress, null, null);
                    
                    // Blocks here until the progress form closes.
                    progress.ShowDialog(this);
                    
                    // EndInvoke waits for the worker and rethrows any exception raised inside
                    // ImportTables on this UI thread, so a failed import reaches the catch below
                    // instead of the success message.
                    qualifiedTableName = (string)del.EndInvoke(result);

                    FMain m = Global.MainForm as FMain;
                    if (m != null)
                    {
                        // Refreshes the main form's view of the target, since the import may have
                        // created tables.
                        m.UpdateSchema(IMPORT_DATABASE);
                    }

                    MessageBox.Show(this, "Import Completed Successfully.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				catch (Exception ex)
				{
                    // This catch runs on the UI thread, so ThreadDisplayImportError shows its
                    // message box directly.
                    ThreadDisplayImportError(ex, qualifiedTableName);
				}
                finally
                {
                    // Completed is called here as well as in the finally block of ImportTables.
                    if (progress != null)
                        progress.Completed();

                    this.Cursor = Cursors.Default;
				}
			}
		}

        /// <summary>
        /// Worker side of the import, run off the UI thread. It opens the target connection as
        /// OleDb and the source connection, optionally begins one transaction on the target, and
        /// makes three passes over the rows of TheDataTable. It returns the qualified name of the
        /// last table touched.
        /// </summary>
        private string ImportTables(string serverName, string databaseName, IProgressUpdate fProgress)
		{
            string qualifiedTableName = null;

			try
			{
                SqlServerConnection conn = Global.SqlServers.GetByConnectionName(serverName);
                if (conn != null)
                {
                    SqlDatabase database = conn.GetServer().Databases[databaseName];
                    if (database != null)
                    {
                        using (OleDbConnection oConnection = (OleDbConnection)IMPORT_DATABASE.Connection.GetConnection(IMPORT_DATABASE.Name))
                        {
                            using (IDbConnection connection = (IDbConnection)database.Connection.GetConnection(database.Name))
                            {
                                OleDbTransaction t = null;

                                // With the flag off t stays null, and every command below runs
                                // without a transaction.
                                if (Run_In_Transaction)
                                {
                                    t = oConnection.BeginTransaction();
                                }

                                //
                                // Delete from any table in descending order
                                // otherwise FK constraints will fail.
                                for (int r = TheDataTable.Rows.Count - 1; r > -1; r--)
                                {
                                    // Deletion looks the table up in the target, so rows for
                                    // tables that do not exist there yet are skipped; walking the
                                    // dependency-ordered rows backwards empties referencing tables
                                    // before the tables they point to.
                                    SqlTable table = IMPORT_DATABASE.UserTables[TheDataTable.Rows[r]["ActualOwner"].ToString(), TheDataTable.Rows[r]["ActualName"].ToString()] as SqlTable;

                                    if (table != null)
                                    {
                                        qualifiedTableName = table.GetQualifiedName(table.Name);

                                        if (((bool)TheDataTable.Rows[r]["Import"])
                                            && ((bool)TheDataTable.Rows[r]["Delete"])
                                            )
                                        {
                                            fProgress.SetTitle(string.Format("Deleting Table {0} Data", table.GetQualifiedName(table.Name)));
                                            DeleteTableData(oConnection, t, table);
                                        }
                                    }
                                }
                                for (int r = 0; r < TheDataTable.Rows.Count; r++)
                                {
                                    // Creation uses the source table's definition; CreateTable
                                    // scripts it against the target, dropping any existing table
                                    // of that name first.
                                    SqlTable table = database.UserTables[TheDataTable.Rows[r]["ActualOwner"].ToString(), TheDataTable.Rows[r]["ActualName"].ToString()] as SqlTable;

                                    if (table != null)
                                    {
                                        qualifiedTableName = table.GetQualifiedName(table.Name);

                                        if (((bool)TheDataTable.Rows[r]["Import"])
                                            && ((bool)TheDataTable.Rows[r]["Create"])
                                            )
                                        {
                                            fProgress.SetTitle(string.Format("Creating Table {0}", table.GetQualifiedName(table.Name)));
                                            CreateTable(oConnection, t, table);
                                        }
                                    }
                                }

                                foreach (DataRow row in TheDataTable.Rows)
                                {
                                    // The grid's count serves only as the progress total; the copy
                                    // below inserts however many rows the reader returns.
                                    int rows = Convert.ToInt32(row["Rows"]);

                                    // Progress is reset before each table. The table is then
                                    // looked up for every row, checked or not, so the
                                    // self-reference loop runs even for tables that are not
                                    // imported.
                                    fProgress.Progress(0, 0, 0);

                                    //
                                    // Read Source Table Definition
                                    SqlTable table = (SqlTable)database.UserTables[row["ActualOwner"].ToString(), row["ActualName"].ToString()];

                                    //
                                    // Check to see if we need to disable the FKs for self-referencing tables
                                    var cascadeFKs = new List<string>();
                                    // A table's foreign key to itself can't be satisfied by
                                    // inserting in dependency order, since a row may reference a
                                    // later row of the same table. Its check is switched off for
                                    // the copy and switched back on afterwards. The enable script
                                    // is queued before the disable runs, so every disabled key is
                                    // re-enabled. Rows whose Import box is unchecked are
                                    // skipped.
                                    foreach (SqlForeignKey fk in table.Relationships)
                                    {
                                        if ((bool)row["Import"] && fk.PrimaryKeyTable == fk.ForeignKeyTable)
                                        {
                                            cascadeFKs.Add(ScriptFKEnable(fk));
                                            using (OleDbCommand command = new OleDbCommand(ScriptFKDisable(fk), oConnection, t))
                                            {
                                                command.ExecuteNonQuery();
                                            }
                                        }
                                    }


                                    qualifiedTableName = table.GetQualifiedName(table.Name);

                                    if ((bool)row["Import"])
                                    {
                                        fProgress.SetTitle(string.Format("Reading Table {0}", table.GetQualifiedName(table.Name)));

                                        foreach (SqlColumn c in table.Columns)
                                        {
                                            // A single SET IDENTITY_INSERT ON per table is enough,
                                            // so the loop stops at the first identity column; it
                                            // runs on the target connection and transaction so
                                            // explicit identity values from the source can be
                                            // inserted.
                                            if (c.Identity)
                                            {
                                                using (OleDbCommand oCommand = new OleDbCommand(string.Format("SET IDENTITY_INSERT {0} ON", table.GetQualifiedName(table.Name)), oConnection, t))
                                                {
                                                    oCommand.ExecuteNonQuery();
                                                    break;
                                                }
                                            }
                                        }

                                        // The select runs on the source connection, outside the
                                        // target transaction.
                                        OleDbCommand selectCmd = new OleDbCommand(string.Format("SELECT * FROM {0}", table.GetQualifiedName(table.Name)), (OleDbConnection)connection);
                                        selectCmd.CommandType = CommandType.Text;

                                        using (IDataReader reader = selectCmd.ExecuteReader(CommandBehavior.SingleResult))
                                        {


                                            bool first = true;
                                            int rowcount = 0;
                                            int ix = 1;

                                            // One insert command per table is reused for every
                                            // row; only parameter values change between rows.
                                            using (OleDbCommand insertCmd = new OleDbCommand(GetInsertStatement(table), oConnection, t))
                                            {
                                                while (reader.Read())
                                                {
                                                    
                                                    fProgress.SetTitle(string.Format("Importing {0}", table.GetQualifiedName(table.Name)));

                                                    // On the first row the parameters are created in
                                                    // column order, skipping timestamp columns exactly
                                                    // as GetInsertStatement does, because OleDb binds
                                                    // the ? placeholders by position and the @p names
                                                    // serve only for lookup. Example: columns Id int,
                                                    // Ver timestamp, Name nvarchar give @p1 for Id and
                                                    // @p2 for Name.
                                                    if (first)
                                                    {
                                                        ix = 1;

                                                        for (int i = 0; i < table.Columns.Count; i++)
                                                        {
                                                            if (table.Columns[i].DataTypeName != "timestamp")
                                                            {
                                                                // Binary-like columns are declared as
                                                                // OleDbType.Binary explicitly; every other parameter
                                                                // takes the type AddWithValue infers from the first
                                                                // row's value, and later rows keep that type.
                                                                if (IsBinaryColumn(table.Columns[i].DataTypeName))
                                                                {
                                                                    insertCmd.Parameters.Add(string.Format("@p{0}", ix), OleDbType.Binary);
                                                                    insertCmd.Parameters[string.Format("@p{0}", ix)].Value = GetColumnValue(reader, i);
                                                                    ix++;
                                                                }
                                                                else
                                                                {
                                                                    insertCmd.Parameters.AddWithValue(string.Format("@p{0}", ix), GetColumnValue(reader, i));
                                                                    ix++;
                                                                }
                                                            }
                                                        }

                                                        first = false;
                                                    }
                                                    else
                                                    {
                                                        // Later rows reuse the same numbering, setting @p1,
                                                        // @p2 and so on in the same column order.
                                                        ix = 1;

                                                        for (int i = 0; i < table.Columns.Count; i++)
                                                        {
                                                            if (table.Columns[i].DataTypeName != "timestamp")
                                                            {
                                                                insertCmd.Parameters[string.Format("@p{0}", ix)].Value = GetColumnValue(reader, i);
                                                                ix++;
                                                            }
                                                        }
                                                    }

                                                    insertCmd.ExecuteNonQuery();

                                                    // rowcount is reported before it is incremented, so
                                                    // right after the first insert the progress shows 0
                                                    // done out of rows.
                                                    fProgress.Progress(0, rows, rowcount);

                                                    rowcount++;
                                                }
                                            }
                                        }

                                        foreach (SqlColumn c in table.Columns)
                                        {
                                            if (c.Identity)
                                            {
                                                // Switched off again because SQL Server allows
                                                // IDENTITY_INSERT on for only one table per session
                                                // at a time, and the next table may need it.
                                                using (OleDbCommand oCommand = new OleDbCommand(string.Format("SET IDENTITY_INSERT {0} OFF", table.GetQualifiedName(table.Name)), oConnection, t))
                                                {
                                                    oCommand.ExecuteNonQuery();
                                                    break;
                                                }
                                            }
                                        }

                                        // Marks the table complete using the grid's count,
                                        // whatever number of rows was actually read.
                                        fProgress.Progress(0, rows, rows);
                                    }

                                    //
                                    // Re-enable any FK keys
                                    foreach (var command in cascadeFKs)
                                    {
                                        // The queued scripts use WITH CHECK, so SQL Server
                                        // validates the copied rows against each constraint; a row
                                        // that references a missing parent makes this throw and
                                        // the import fails.
                                        using (OleDbCommand cmd = new OleDbCommand(command, oConnection, t))
                                        {
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                }

                                // Reached only if every pass succeeded; on an exception the using
                                // blocks dispose both connections without a commit.
                                if (Run_In_Transaction)
                                {
                                    t.Commit();
                                }
                            }
                        }
                    }
                }

                return qualifiedTableName;
            }
            catch
            {
                throw;
            }
            finally
            {
                // Signals the progress form on success and on failure alike.
                fProgress.Completed();
            }
		}

        /// <summary>
        /// Returns the raw reader value, so database nulls arrive as DBNull.Value and go into the
        /// parameter unchanged.
        /// </summary>
        private object GetColumnValue(IDataReader reader, int i)
        {
            return reader.GetValue(i);
        }

        /// <summary>
        /// Compares the lowered type name against exact names, so "VarBinary" matches while
        /// "varbinary(50)" does not.
        /// </summary>
        private bool IsBinaryColumn(string dataTypeName)
        {
            var dataType = dataTypeName.ToLower();
            if (
                    (dataType == "varbinary(max)") 
                    || (dataType == "varbinary") 
                    || (dataType == "binary")
                    || (dataType == "image")
                )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a script that drops the table if it exists, recreates it column by column, then
        /// adds a clustered primary key constraint. Column types are read from the table's own
        /// database and passed through ConvertToSQLType against the given database.
        /// </summary>
        public string ScriptTable(SqlDatabase database, SqlTable table)
		{
            StringBuilder sb = new StringBuilder();

            bool hasprimarykey = false;
            
            string pkname = string.Empty;

            // Only the first index flagged as primary key supplies the constraint name.
            foreach (SqlIndex index in table.Indexes)
            {
                if (index.PrimaryKey)
                {
                    hasprimarykey = true;
                    pkname = index.Name;
                    //
                    // If we have just called the primary key PrimaryKey
                    // we could have a problem as the index has already been
                    // created and we don't want to call this PrimaryKey again
                    if (string.Compare(pkname, "primarykey", true) == 0)
                    {
                        // The replacement is PK_ followed by eight hex digits from a new Guid's
                        // hash, so it differs on every run.
                        pkname = string.Format("PK_{0:X8}", Guid.NewGuid().GetHashCode());
                    }

                    break;
                }
            }

            //
            // Always delete the existing table
			sb.AppendFormat("IF EXISTS (SELECT * FROM sysobjects WHERE id = object_id(N'{0}') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)\r\n", table.GetQualifiedName(table.Name));
			sb.AppendFormat("DROP TABLE {0}\r\n", table.GetQualifiedName(table.Name));

			sb.AppendFormat("CREATE TABLE {0} (\r\n", table.GetQualifiedName(table.Name));

			for (int c = 0; c < table.Columns.Count; c++)
			{
                SqlColumn sc = (SqlColumn)table.Columns[c];
                SqlType sqltype = ConvertToSQLType(database, (SqlType)table.Database.Types[sc.DataTypeName]);
                // Variable-length types get (Length), precision types get (Precision, Scale), and
                // others get no size; a decimal column with precision 18 and scale 2 gives
                // "[Amount] decimal(18, 2)".
                if (sqltype.Variable)
                {
                    sb.AppendFormat("\t[{0}] {1}({2})", sc.Name, sqltype.Name, sc.Length);
                }
                else
                {
                    if (sqltype.IsPrecisionScale)
                    {
                        sb.AppendFormat("\t[{0}] {1}({2}, {3})", sc.Name, sqltype.Name, sc.Precision, sc.Scale);
                    }
                    else
                    {
                        sb.AppendFormat("\t[{0}] {1}", sc.Name, sqltype.Name);
                    }
                }
				if (table.Columns[c].Identity)
				{
					sb.AppendFormat(" IDENTITY({0}, {1})", table.Columns[c].Seed, table.Columns[c].Increment);
				}
				// The default's text is placed as-is inside DEFAULT(...).
				if (table.Columns[c].Default != null)
				{
					if (table.Columns[c].Default.Default != null)
					{
						sb.AppendFormat(" DEFAULT({0})", table.Columns[c].Default.Default);
					}
				}
				if (table.Columns[c].IsGuidColumn)
				{
					sb.Append(" ROWGUIDCOL");
				}
				if (table.Columns[c].Nullable)
				{
					sb.Append(" NULL");
				}
				else
				{
					sb.Append(" NOT NULL");
				}
				// A comma follows every column except the last so the CREATE list is well-formed.
				if (c < table.Columns.Count - 1)
				{
					sb.Append(",");
				}
				sb.Append("\r\n");
			}
			sb.Append(")\r\n");

            if (hasprimarykey)
            {
                sb.AppendFormat("ALTER TABLE {0} ADD CONSTRAINT [{1}] PRIMARY KEY CLUSTERED (", table.GetQualifiedName(table.Name), pkname);

                // first turns true once a key column has been written, so ", " precedes every
                // later one; key columns A and B give ([A], [B]).
                bool first = false;
                foreach (SqlColumn col in table.Columns)
                {
                    // Key membership comes from each column's PrimaryKey flag, not from the index
                    // found above.
                    if (col.PrimaryKey)
                    {
                        if (first)
                            sb.Append(", ");

                        sb.AppendFormat("[{0}]", col.Name);
                        first = true;
                    }
                }
                sb.Append(")\r\n");
            }

            return sb.ToString();
		}

        /// <summary>
        /// Builds INSERT INTO the qualified name, with a bracketed list of every non-timestamp
        /// column and one ? per column, in table column order, matching the parameters ImportTables
        /// adds. Example: Id, Ver timestamp, Name give ([Id], [Name]) VALUES (?, ?).
        /// </summary>
        protected string GetInsertStatement(SqlTable table)
        {
            bool firstField = false;

            StringBuilder result = new StringBuilder();
            result.AppendFormat("INSERT INTO {0} (", table.GetQualifiedName(table.Name));
            firstField = false;
          
            int ix;

            for (int i = 0; i < table.Columns.Count; i++)
            {
                //
                // Check for timestamp column and ignore it
                // its read only - can't insert into it.
                if (table.Columns[i].DataTypeName != "timestamp")
                {
                    // firstField is true once an entry has been written, so separators go only
                    // between entries.
                    if (firstField)
                        result.Append(", ");

                    result.AppendFormat("[{0}]", table.Columns[i].Name);
                    firstField = true;
                }
            }
            result.Append(") VALUES (");
            firstField = false;
            ix = 1;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].DataTypeName != "timestamp")
                {
                    if (firstField)
                        result.Append(", ");

                    result.Append("?");
                    firstField = true;
                    ix++;
                }
            }
            result.Append(")");

            return result.ToString();
        }

		/// <summary>
		/// The menu is built fresh on every click, so the Run in Transaction tick always reflects
		/// the current flag; it opens just below the Options button.
		/// </summary>
		private void buttonOptions_Click(object sender, System.EventArgs e)
		{
            ContextMenu menu = new ContextMenu();
            menu.MenuItems.Add(new MenuItem("Check All", new EventHandler(MenuCheckAll)));
            menu.MenuItems.Add(new MenuItem("Uncheck All", new EventHandler(MenuUnCheckAll)));
            menu.MenuItems.Add(new MenuItem("-"));
            MenuItem item = new MenuItem("Run in Transaction", new EventHandler(MenuRunInTransaction));
            item.Checked = Run_In_Transaction;
            menu.MenuItems.Add(item);
            menu.Show(this, new Point(buttonOptions.Left, buttonOptions.Top + buttonOptions.Height+2));
		}

		private void MenuRunInTransaction(object sender, System.EventArgs e)
		{
			Run_In_Transaction = !Run_In_Transaction;
		}

		/// <summary>
		/// Only the Import flag changes; Create and Delete keep their per-table values.
		/// </summary>
		private void MenuCheckAll(object sender, System.EventArgs e)
		{
			foreach(DataRow r in TheDataTable.Rows)
			{
				r["Import"] = true;
			}
		}

		private void MenuUnCheckAll(object sender, System.EventArgs e)
		{
			foreach(DataRow r in TheDataTable.Rows)
			{
				r["Import"] = false;
			}
		}

        /// <summary>
        /// Maps a type named single, in any case, to the database's float type when that database
        /// has no type named single; every other type is returned unchanged.
        /// </summary>
        private SqlType ConvertToSQLType(SqlDatabase database, SqlType type)
        {
            if ((database.Types[type.Name] == null) && (type.Name.ToLower() == "single"))
            {
                return database.Types["float"] as SqlType;
            }
            return type;
        }

        /// <summary>
        /// Issues an unfiltered DELETE on the target table within the given transaction, which may
        /// be null.
        /// </summary>
        private void DeleteTableData(IDbConnection connection, IDbTransaction transaction, SqlTable t)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = string.Format("DELETE FROM {0}", t.GetQualifiedName(t.Name));
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Executes the whole ScriptTable output as one command, resolving types against
        /// IMPORT_DATABASE, the target.
        /// </summary>
        private void CreateTable(IDbConnection connection, IDbTransaction transaction, SqlTable t)
        {
            using (IDbCommand cmd = connection.CreateCommand())
            {
                cmd.Transaction = transaction;
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = ScriptTable(IMPORT_DATABASE, t);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns object so the string-returning ImportTables fits it; buttonImport_Click casts
        /// the EndInvoke result back to string.
        /// </summary>
        private delegate object ImportTablesDelegate(string serverName, string databaseName, IProgressUpdate fProgress);
        private delegate void ThreadDisplayImportErrorDelegate(Exception e, string o);
        /// <summary>
        /// When called from another thread it re-invokes itself on the UI thread; otherwise it
        /// shows the table name and exception message.
        /// </summary>
        private void ThreadDisplayImportError(Exception e, string o)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new ThreadDisplayImportErrorDelegate(ThreadDisplayImportError), new object[] { e, o });
            }
            else
            {
                MessageBox.Show(this, string.Format("Error Importing Table {0}\n\n{1}", o, e.Message), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Targets the table named by PrimaryKeyTableOwner and PrimaryKeyTable; ImportTables calls
        /// this only for self-referencing keys, where that is also the table owning the constraint.
        /// </summary>
        public string ScriptFKEnable(SqlForeignKey key)
        {
            var result = new StringBuilder();
            result.AppendFormat("ALTER TABLE [{0}].[{1}] ", key.PrimaryKeyTableOwner, key.PrimaryKeyTable);
            result.AppendFormat("WITH CHECK CHECK CONSTRAINT [{0}]\n", key.Name);
            return result.ToString();
        }

        /// <summary>
        /// NOCHECK stops the constraint being checked on the inserts that follow; ImportTables
        /// pairs it with ScriptFKEnable for the same key.
        /// </summary>
        public string ScriptFKDisable(SqlForeignKey key)
        {
            StringBuilder result = new StringBuilder();

            result.AppendFormat("ALTER TABLE [{0}].[{1}] ", key.PrimaryKeyTableOwner, key.PrimaryKeyTable);
            result.AppendFormat("NOCHECK CONSTRAINT [{0}]\n", key.Name);
            return result.ToString();
        }

    }
}
