/*
 * Reads rows from a SQL Server table, view or free-form SQL command through
 * Microsoft.Data.SqlClient into a DataTableStore, and also provides schema discovery, blob
 * fetches, lookups, a registry browsing tree and a setup UI for the provider. Settings arrive
 * through properties or Initialize, and GetInitializationParameters writes them back under the
 * same names so the two round-trip. A non-empty Command switches the reader into SQL mode. That
 * changes how queries are built, rejects incremental reads and makes GetWriter return a null
 * writer. Most database calls open a SqlConnection from ConnectionString and dispose it when done.
 * The parallel incremental reads instead open one connection per worker. Each read row is
 * converted column by column with SqlDataTypeConverter and TextTrimMode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Belverel.DataSync.Core;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI.Navigator;
using DatabaseSchema.SqlSchemaNavigator;
using Microsoft.CSharp.RuntimeBinder;
using Belverel.DataSync.Providers.UI.TypeEditors;
using Belverel.DataSync.Providers.SQL;

namespace Belverel.DataSync.Providers.SQLClient
{
    /// <summary>
    /// SQL Server reader provider. SourceTable names the object to read, or a non-empty Command
    /// replaces it with custom SQL. CommandWhere and CommandOrderBy are spliced into the generated
    /// SELECT, and the writer-side settings only choose and configure the writer that GetWriter
    /// returns.
    /// </summary>
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Data.SqlClient.dll")]
    [ProviderInfo(Name="Microsoft SQL Server (SQLClient)",Description="Connects to a Microsoft SQL Server via SQLClient", SortKey=2000, Group="SQL")]
    public class SqlDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup, IDataSourceLookupIncremental, IDataSourceRegistryView
    {
        #region IDataSourceReader specifics

        /// <summary>
        /// Holds the filter without any leading "WHERE " prefix, because the query builders add
        /// their own WHERE keyword in front of it.
        /// </summary>
        private string _commandWhere;

        /// <summary>
        /// Any non-empty Command, even whitespace, turns on SQL mode; reads then use Command and
        /// SourceTable no longer shapes the SELECT.
        /// </summary>
        protected bool IsSqlMode { get { return !string.IsNullOrEmpty(this.Command); } }

        /// <summary>
        /// Only meaningful in SQL mode: the command text is scanned line by line by
        /// InternalIsStoredProcedure for DECLARE/EXEC/EXECUTE starts.
        /// </summary>
        protected bool IsStoredProcedure { get { return IsSqlMode && InternalIsStoredProcedure(this.Command); } }

        [ReadOnly(false), Category("SQL"), Description("The SQL Statement to use against the Database."), Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Command { get; set; }
        /// <summary>
        /// Appended after " ORDER BY " by GetDefaultDataSchema, GetDataTable and both incremental
        /// reads, so it must be a bare column list such as "Name DESC, Id".
        /// </summary>
        [ReadOnly(false), Category("SQL"), Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy { get; set; }
        [Category("SQL"), Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)"), Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]

        public string CommandWhere
        {
            get
            {
                return _commandWhere;
            }
            // Normalizes the stored filter so later code can always prepend its own WHERE.
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Only the exact prefix "WHERE " with a trailing space is stripped,
                    // case-insensitively, and the rest is trimmed; for example "where Active = 1 "
                    // becomes "Active = 1". Text without that prefix is stored verbatim,
                    // untrimmed.
                    if (value.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase))
                    {
                        _commandWhere = value.Substring(6).Trim();
                        return;
                    }
                    _commandWhere = value;
                    return;
                }
                // Null and empty are stored as given; every reader of CommandWhere tests it with
                // IsNullOrEmpty, so both mean "no filter".
                _commandWhere = value;
            }
        }

        /// <summary>
        /// Seconds applied to every SqlCommand this class creates; the backing field starts at 90.
        /// </summary>
        [ReadOnly(false), Category("Connection"), Description("The Command Timeout.")]
        public int CommandTimeout
        {
            get
            {
                return this._commandTimeout;
            }
            set
            {
                this._commandTimeout = value;
            }
        }

        /// <summary>
        /// Inserted verbatim after FROM in every generated query, so it must already be a usable,
        /// qualified name such as [dbo].[Orders], which is the form GetReader and the registry tree
        /// produce.
        /// </summary>
        [Category("Connection"), Description("The Object in the Database to use.")]
        public string SourceTable { get; set; }

        [Category("Connection"), Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString { get; set; }

        /// <summary>
        /// Hidden setting kept in the provider cache; Validate fills it from the connection view
        /// and DisplayConfigurationUI feeds it back into the view.
        /// </summary>
        [ProviderCacheSetting(Name="SqlDataSourceReader.ServerName")]
        [Browsable(false)]
        public string ServerName { get; set; }

        [ProviderCacheSetting(Name="SqlDataSourceReader.NetworkLibrary")]
        [Browsable(false)]
        public string NetworkLibrary { get; set; }

        /// <summary>
        /// Not used by this class's own queries; it is only round-tripped through Initialize and
        /// GetInitializationParameters.
        /// </summary>
        [Category("Connection.Writer"), Description("The number of SQL commands to send in each update.")]
        public int CommandBatchSize { get; set; }

        /// <summary>
        /// Like CommandBatchSize, only stored and round-tripped here; the constructor sets it to
        /// 1000.
        /// </summary>
        [Category("Connection.Writer"), Description("The number of SQL commands to send in each transaction, 0=No Transaction.")]
        public int Transaction { get; set; }

        /// <summary>
        /// The column selected by GetBlobData; defaults to the "[NotSet]" marker.
        /// </summary>
        [Category("Connection.Writer"), Description("The column in the Table that stores Blob data.")]
        [TypeConverter(typeof(BlobTypeConverter))]
        public string BlobColumn { get; set; }

        /// <summary>
        /// Names the source column whose value becomes the file name in GetFileName; blank or
        /// "[NotSet]" makes GetFileName throw.
        /// </summary>
        [Category("Connection.Writer"), Description("The column in the schema that returns the Name of the Blob (i.e. FileName).")]
        [TypeConverter(typeof(BlobNameTypeConverter))]
        public string BlobName { get; set; }

        /// <summary>
        /// When true and not in SQL mode, GetWriter returns the bulk-copy writer instead of the
        /// row-by-row writer.
        /// </summary>
        [Category("Bulk Copy"), Description("Use SqlBulkCopy Mode to Add rows to table.")]
        public bool UseSqlBulkCopy { get; set; }

        /// <summary>
        /// MaxThreads from these options caps the number of parallel workers in both incremental
        /// reads.
        /// </summary>
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();

        private int _commandTimeout = 90;

        /// <summary>
        /// Default Right, but Initialize forces None whenever it receives more than three
        /// parameters, unless a TextTrimMode entry in that list overrides it.
        /// </summary>
        [Category("Connection"), Description("Automatically Trim Text/String values from the Database.")]
        public TextTrimMode TextTrimMode { get; set; } = TextTrimMode.Right;

        /// <summary>
        /// Only written out by GetInitializationParameters while UseSqlBulkCopy is true, so
        /// otherwise a reloaded reader falls back to 5000.
        /// </summary>
        [Category("Bulk Copy"), Description("BatchSize to use with SqlBulkCopy Mode.")]
        public int SqlBulkCopyBatchSize { get; set; } = 5000;

        /// <summary>
        /// Sets the writer defaults and an empty connection string bound to SecurityService;
        /// Initialize or the setup UI replace them later.
        /// </summary>
        public SqlDataSourceReader()
        {
            this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService);
            this.SupportsIncrementalReconciliation = true;
            CommandBatchSize = 1;
            // "[NotSet]" is the marker value GetFileName checks for, distinct from a real column
            // name.
            BlobColumn = "[NotSet]";
            BlobName = "[NotSet]";
            Transaction = 1000;
        }

        /// <summary>
        /// Returns the column layout of the configured source without reading rows. It returns an
        /// empty DataSchema when neither SourceTable nor Command is set. Stored procedure commands
        /// go straight to the reader-based overload, because they cannot sit inside the derived
        /// table built below.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            if (string.IsNullOrEmpty(this.SourceTable) && string.IsNullOrEmpty(this.Command))
            {
                return new DataSchema();
            }
            
            if (this.IsStoredProcedure)
                return GetDefaultDataSchema(this.Command);

            // Table mode: CommandWhere is not applied here, since only the column layout is
            // needed.
            string query = "SELECT * FROM " + this.SourceTable;

            // SQL mode wraps the command as a derived table; for example "SELECT a FROM x" becomes
            // "SELECT * FROM (SELECT a FROM x) T1".
            if (IsSqlMode)
                query = "SELECT * FROM (" + Command + ") T1";

            // The ORDER BY goes on the outer query, after the derived-table alias in SQL mode.
            if (!string.IsNullOrEmpty(this.CommandOrderBy))
                query = query + " ORDER BY " + CommandOrderBy;

            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                // The table name comes from SourceTable in both modes, passed through the base
                // class's CleanTableName.
                DataTable dataTable = new DataTable()
                {
                    TableName = base.CleanTableName(this.SourceTable)
                };

                try
                {
                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = this.CommandTimeout;
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        {
                            // SchemaType.Source keeps the server's own column names, and
                            // FillSchema adds column metadata such as types, nullability and keys
                            // without loading data rows.
                            adapter.FillSchema(dataTable, SchemaType.Source);

                            return new DataSchema(dataTable);
                        }
                    }
                }
                catch (SqlException e)
                {
                    // Retry with a reader based schema build.
                    if (e.Number == 15868 || e.Number == 15869)
                    {
                        // For these two server error numbers, the same query, including any ORDER
                        // BY, is retried through the reader-based overload. Any other SqlException
                        // is rethrown unchanged.
                        return GetDefaultDataSchema(query);
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Builds the schema by actually executing the query and reading the reader's schema table.
        /// It runs inside a transaction that is never committed, so disposing it rolls back
        /// whatever the statement changed, such as work done by a stored procedure.
        /// </summary>
        private DataSchema GetDefaultDataSchema(string query)
        {
            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    using (SqlCommand command = new SqlCommand(query, connection, transaction))
                    {
                        command.CommandType = CommandType.Text;
                        command.CommandTimeout = this.CommandTimeout;
                        // Not in a using block; the finally below closes the reader before the
                        // transaction and connection are disposed.
                        SqlDataReader reader = command.ExecuteReader();
                        try
                        {
                            DataTable dataTable = new DataTable()
                            {
                                TableName = base.CleanTableName(this.SourceTable)
                            };

                            if (reader != null)
                            {
                                // Each schema-table row describes one result column, in result
                                // order.
                                foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
                                {
                                    DataColumn column = new DataColumn((string)schemaRow["ColumnName"], (Type)schemaRow["DataType"]);
                                    column.AllowDBNull =  (bool)schemaRow["AllowDBNull"];
                                    // A column is marked unique when the server reports it unique
                                    // or a key; IsKey can be DBNull, so it is tested before the
                                    // cast.
                                    column.Unique = (bool)schemaRow["IsUnique"] || (schemaRow["IsKey"] != DBNull.Value && (bool)schemaRow["IsKey"]);
                                    
                                    if (column.DataType == typeof(string))
                                    {
                                        // Only string columns get a MaxLength, taken from the
                                        // reported ColumnSize.
                                        column.MaxLength = (int)schemaRow["ColumnSize"];
                                    }
                                    dataTable.Columns.Add(column);
                                }
                            }
                            return new DataSchema(dataTable);
                        }
                        finally
                        {
                            reader.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full read. In table mode it selects only the included schema columns, each mapped to
        /// this side's name and bracketed; for example, columns Id and Name mapped to CustId and
        /// Name give "SELECT [CustId], [Name] FROM dbo.Cust WHERE Active = 1 ORDER BY Name". In SQL
        /// mode the command runs as written and CommandWhere is ignored, but CommandOrderBy is
        /// still appended to the end of the command text. The filled store is returned.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            DataSchemaMapping schemaMap = new DataSchemaMapping(this.SchemaMap, this.Side);
            List<DataSchemaItem> includedColumns = this.SchemaMap.GetIncludedColumns();
            StringBuilder query = new StringBuilder();

            if (IsSqlMode)
                query.Append(Command);
            else
            {
                query.Append("SELECT ");
                // Tracks whether a column has been written yet so commas go only between names.
                var cols = false;
                foreach (DataSchemaItem column in includedColumns)
                {
                    if (cols)
                        query.Append(", ");

                    // The same mapping is applied again when reading each row, so the select list
                    // and the reader lookups use identical names.
                    string destinationColumnName = schemaMap.MapColumnToDestination(column);

                    query.AppendFormat("[{0}]", destinationColumnName);

                    cols = true;
                }
                query.AppendFormat(" FROM {0}", this.SourceTable);

                if (!string.IsNullOrEmpty(CommandWhere))
                {
                    query.AppendFormat(" WHERE {0}", CommandWhere);
                }
            }

            if (!string.IsNullOrEmpty(CommandOrderBy))
                query.AppendFormat(" ORDER BY {0}", CommandOrderBy);

            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand command = new SqlCommand(query.ToString(), connection))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = this.CommandTimeout;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Skips reading entirely when the result is empty, leaving dt unchanged.
                        if (reader != null && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                DataTableStoreRow item = dt.NewRow();

                                foreach (DataSchemaItem column in includedColumns)
                                {
                                    string destinationColumnName = schemaMap.MapColumnToDestination(column);

                                    // Each value is read by its mapped name but stored under the
                                    // schema's own ColumnName, converted to the schema type with
                                    // the configured trim mode.
                                    item[column.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[destinationColumnName], column.DataType, this.TextTrimMode);
                                }

                                // When the store answers ABORT, the command is cancelled before
                                // the reader is disposed and the partly filled store is returned.
                                if (dt.Rows.Add(item) == DataTableStore.ABORT)
                                {
                                    command.Cancel();

                                    return dt;
                                }
                            }
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// SQL mode has no single target table, so writes go to a null writer; otherwise the bulk
        /// or row-by-row writer targets SourceTable. Each writer receives the same SchemaMap.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            if (IsSqlMode)
                return new NullWriterDataSourceProvider() { SchemaMap = this.SchemaMap };

            if (UseSqlBulkCopy)
                return new SqlDataSourceBulkWriter(this.SourceTable) { SchemaMap = this.SchemaMap };

            return new SqlDataSourceWriter(this.SourceTable) { SchemaMap = this.SchemaMap };
        }

        /// <summary>
        /// Produces the name/value list that Initialize reads back. Each entry carries the config
        /// key recorded by AddConfigKey, the connection string goes out in its SafeConnectionString
        /// form, and numbers use the invariant culture.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            List<ProviderParameter> parameters = new List<ProviderParameter>()
            {
                new ProviderParameter("RegistryKey", this.RegistryKey),
                new ProviderParameter("ConnectionString", this.ConnectionString.SafeConnectionString, GetConfigKey("ConnectionString")),
                new ProviderParameter("SourceTable", this.SourceTable, GetConfigKey("SourceTable")),
                new ProviderParameter("TextTrimMode", this.TextTrimMode.ToString(), GetConfigKey("TextTrimMode")),
                new ProviderParameter("BlobColumn", this.BlobColumn, GetConfigKey("BlobColumn")),
                new ProviderParameter("BlobName", this.BlobName, GetConfigKey("BlobName")),
                new ProviderParameter("Command", this.Command, GetConfigKey("Command")),
                new ProviderParameter("CommandWhere", this.CommandWhere, GetConfigKey("CommandWhere")),
                new ProviderParameter("CommandOrderBy", this.CommandOrderBy, GetConfigKey("CommandOrderBy")),
                new ProviderParameter("CommandTimeout", this.CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey("CommandTimeout")),
                new ProviderParameter("CommandBatchSize", this.CommandBatchSize.ToString(CultureInfo.InvariantCulture), GetConfigKey("CommandBatchSize")),
                new ProviderParameter("Transaction", this.Transaction.ToString(CultureInfo.InvariantCulture), GetConfigKey("Transaction"))
            };

            // Bulk-copy settings are emitted only when enabled, so a reloaded reader without them
            // keeps UseSqlBulkCopy false and the 5000 batch size.
            if (this.UseSqlBulkCopy)
            {
                // Writes "True", which bool.TryParse in Initialize reads back.
                parameters.Add(new ProviderParameter("UseSqlBulkCopy", this.UseSqlBulkCopy.ToString(CultureInfo.InvariantCulture)));
                parameters.Add(new ProviderParameter("SqlBulkCopyBatchSize", this.SqlBulkCopyBatchSize.ToString(CultureInfo.InvariantCulture)));
            }

            return parameters;
        }

        /// <summary>
        /// Applies a saved parameter list by name. Names not listed in the switch are ignored apart
        /// from their config key, and values that fail to parse leave the current setting
        /// unchanged.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            // Any list longer than three entries resets trimming to None first. A list from
            // GetInitializationParameters always has at least twelve entries, so its mode comes
            // from its own TextTrimMode entry; a short list of three or fewer keeps the current
            // mode.
            if (parameters.Count > 3)
                TextTrimMode = TextTrimMode.None;

            foreach (ProviderParameter item in parameters)
            {
                // Recorded for every entry, including names the switch ignores.
                AddConfigKey(item.Name, item.ConfigKey);

                switch (item.Name)
                {
                    case "RegistryKey":
                        RegistryKey = item.Value;
                        break;
                    case "ConnectionString":
                        // Wraps the stored text in a new connection-string object bound to
                        // SecurityService.
                        this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, item.Value);
                        break;
                    case "SourceTable":
                        this.SourceTable = item.Value;
                        break;
                    case "BlobColumn":
                        this.BlobColumn = item.Value;
                        break;
                    case "BlobName":
                        this.BlobName = item.Value;
                        break;

                    case "Command":
                        this.Command = item.Value;
                        break;
                    case "CommandWhere":
                        // Goes through the property setter, so a leading "WHERE " is stripped here
                        // as well.
                        this.CommandWhere = item.Value;
                        break;
                    case "CommandOrderBy":
                        this.CommandOrderBy = item.Value;
                        break;
                    case "CommandTimeout":
                        int ct;
                        // A non-numeric value stops this case and keeps the previous timeout.
                        if (!int.TryParse(item.Value, out ct))
                            break;
                        this.CommandTimeout = ct;
                        break;
                    case "CommandBatchSize":
                        int cbs;
                        if (!int.TryParse(item.Value, out cbs))
                            break;
                        this.CommandBatchSize = cbs;
                        break;

                    case "Transaction":
                        int tr;
                        if (!int.TryParse(item.Value, out tr))
                            break;
                        this.Transaction = tr;
                        break;

                    case "TextTrimMode":
                        TextTrimMode ttm;
                        // Accepts the enum member names that GetInitializationParameters writes
                        // with ToString.
                        if (!Enum.TryParse(item.Value, out ttm))
                            break;
                        TextTrimMode = ttm;
                        break;
                    case "UseSqlBulkCopy":
                        bool availabe;
                        if (!bool.TryParse(item.Value, out availabe))
                            break;
                        UseSqlBulkCopy = availabe;
                        break;
                    case "SqlBulkCopyBatchSize":
                        int batchsize;
                        if (int.TryParse(item.Value, out batchsize))
                        {
                            SqlBulkCopyBatchSize = batchsize;
                        }
                        break;
                }
            }

        }
       
        /// <summary>
        /// Looks up the source-row column whose name equals BlobName exactly and returns its
        /// before-value as a string.
        /// </summary>
        public override string GetFileName(DataCompareItem item, int index)
        {
            if (string.IsNullOrWhiteSpace(this.BlobName) || this.BlobName.Equals("[NotSet]"))
                throw new NotSupportedException("Blob Transfer requires a BlobName column.");

            return item.SourceRow.Find(p => p.ColumnName == this.BlobName).BeforeColumnValue.ConvertTo<string>();
        }

        /// <summary>
        /// Blobs read from SQL have no folder part, so only the name from GetFileName is used.
        /// </summary>
        public override string GetFilePath(DataCompareItem item, int index)
        {
            return string.Empty;
        }

        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            DataSchemaMapping schemaMap = new DataSchemaMapping(this.SchemaMap, this.Side);

            StringBuilder query = new StringBuilder();

            query.AppendFormat("SELECT TOP 1 [{0}]", this.BlobColumn);

            if (IsSqlMode)
                query.AppendFormat(" FROM ({0}) T1", Command);
            else
                query.AppendFormat(" FROM {0} T1", this.SourceTable);

            query.AppendFormat(" WHERE ");
            bool clause = false;
            int parameterIndex = 0;

            // Only key columns add a condition, numbered @p0, @p1 and so on in source-row order.
            foreach (DataCompareColumnItem node in item.SourceRow)
            {
                if (node.IsKey)
                {
                    if (clause)
                        query.Append(" AND ");

                    query.AppendFormat("[{0}] = {1}", schemaMap.MapColumnToDestination(node), string.Format("@p{0}", parameterIndex++));

                    clause = true;
                }
            }

            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand command = new SqlCommand(query.ToString(), connection))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = this.CommandTimeout;

                    // Restarting at zero makes this loop walk the same key columns in the same
                    // order, so every value lands on its matching placeholder.
                    parameterIndex = 0;
                    foreach (DataCompareColumnItem node in item.SourceRow)
                    {
                        if (node.IsKey)
                        {
                            command.Parameters.AddWithValue(string.Format("@p{0}", parameterIndex++), node.BeforeColumnValue);
                        }
                    }

                    // Returns the first column of the first row; TOP 1 keeps duplicate keys from
                    // mattering.
                    object scalarValue = command.ExecuteScalar();

                    if (scalarValue != DBNull.Value)
                        return scalarValue.ConvertTo<byte[]>(); 
                }
            }

            return null;
        }

        #endregion

        #region IDataSourceSetup

        /// <summary>
        /// Created once by DisplayConfigurationUI and reused; Validate and GetReader read it, so
        /// DisplayConfigurationUI has to run before them.
        /// </summary>
        private SqlServerConnectionView _connectionIf;

        public void DisplayConfigurationUI(IntPtr parent)
        {
            // The parent window handle is resolved to its WinForms control, which then hosts the
            // connection view filling its whole area.
            var view = System.Windows.Forms.Control.FromHandle(parent);

            if (_connectionIf == null)
                _connectionIf = new SqlServerConnectionView();

            _connectionIf.Font = view.Font;
            _connectionIf.Size = new Size(view.Width, view.Height);
            _connectionIf.Location = new Point(0,0);
            _connectionIf.ServerName = this.ServerName;
            // Seeds the view with the current connection so it opens with existing settings.
            _connectionIf.SetConnectionString(this.ConnectionString.GetConnectionString());
            _connectionIf.Dock = System.Windows.Forms.DockStyle.Fill;
            view.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Returns false without a message when no server name was entered. Otherwise it tries to
        /// list the server's databases with the view's connection string; success stores ServerName
        /// and returns true, and failure shows the error text and returns false.
        /// </summary>
        public bool Validate()
        {
            if (!string.IsNullOrEmpty(this._connectionIf.ServerName))
            {
                try
                {
                    SqlSchemaSqlClientProvider provider = new SqlSchemaSqlClientProvider(this._connectionIf.GetConnectionString(), null);
                    provider.LoadDatabases();
                    this.ServerName = _connectionIf.ServerName;
                    return true;
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.Message, "SQL Server Provider", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the schema browser on the configured server. A free SQL statement becomes Command
        /// and a chosen table or view becomes SourceTable as a qualified name, each with a
        /// connection string pointing at the chosen database. The method returns this reader on OK
        /// and null on cancel.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            using (FConnectBrowse dlg = new FConnectBrowse(new SqlSchemaNavigatorControl(new SqlSchemaSqlClientProvider(this._connectionIf.GetConnectionString(), null))))
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (dlg.SelectedSqlObject == null)
                    {
                        // No object selected means the user typed a statement, so only the
                        // selected database name is known here.
                        this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, this._connectionIf.GetConnectionString(dlg.SelectedSqlDatabase));
                        this.Command = dlg.SelectedSqlStatement;
                    }
                    else
                    {
                        this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, this._connectionIf.GetConnectionString(dlg.SelectedSqlObject.DatabaseName));
                        this.SourceTable = dlg.SelectedSqlObject.ToQualifiedName();
                    }
                    return this;
                }
            }

            return null;
        }

        #endregion

        #region IDataSourceRegistry

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Only the ConnectionString entry of the stored registry item is applied; an unknown key
        /// leaves the reader unchanged.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(this.RegistryKey);

            if (item != null)
            {
                foreach (var parameter in item.Parameters)
                {
                    if (parameter.Name == "ConnectionString")
                        this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, parameter.Value);
                }
            }
        }

        /// <summary>
        /// Without a registry key the reader is returned as is; with one it is wrapped in the
        /// registry-aware variant.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
                return this;

            return new SqlDataSourceReaderWithRegistry(this);
        }

        /// <summary>
        /// Only the connection string, in its safe form, is stored in the connection library.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>()
            {
                new ProviderParameter("ConnectionString", this.ConnectionString.SafeConnectionString)
            };
        }

        /// <summary>
        /// Builds a throwaway reader for a lookup source. Its connection string, command, filter,
        /// ordering and table come from source.Config, falling back to this reader's connection and
        /// source.Name, and only CommandTimeout is copied from this reader. The new reader's schema
        /// is then trimmed to the requested columns.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, System.Collections.Generic.List<string> columns)
        {
            SqlDataSourceReader reader = new SqlDataSourceReader();

            reader.ConnectionString = source.Config.ContainsKey("ConnectionString") 
                ? new DataSyncSqlConnectionString(this.SecurityService, source.Config["ConnectionString"]) 
                : this.ConnectionString;

            reader.Command = source.Config.ContainsKey("Command") ? source.Config["Command"] : null;

            reader.CommandWhere = source.Config.ContainsKey("CommandWhere") ? source.Config["CommandWhere"] : null;

            reader.CommandOrderBy = source.Config.ContainsKey("CommandOrderBy") ? source.Config["CommandOrderBy"] : null;

            reader.CommandTimeout = this.CommandTimeout;

            // Without a SourceTable entry the lookup name itself is used as the table name.
            reader.SourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;

            reader.Initialize(this.SecurityService);

            // The full column layout is read first so requested names can be matched against real
            // columns.
            var tempSchema = reader.GetDefaultDataSchema();

            reader.SchemaMap = new DataSchema();

            // Matching ignores case and follows the schema's column order, not the order of the
            // requested names; a name requested twice adds that column twice.
            foreach (DataSchemaItem item in tempSchema.Map)
            {
                foreach (string col in columns)
                {
                    if (item.ColumnName.Equals(col, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(item.Copy());
                    }
                }
            }

            return reader.GetDataTable();
        }

        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            DataSyncSqlConnectionString connectionString = source.Config.ContainsKey("ConnectionString")
                ? new DataSyncSqlConnectionString(this.SecurityService, source.Config["ConnectionString"])
                : this.ConnectionString;

            string theTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;

            int commandTimeout = this.CommandTimeout;

            // Closing brackets are doubled so that names stay inside the [ ] quoting. For example,
            // a]b becomes [a]]b]. As with SourceTable elsewhere, the table is inserted verbatim as
            // a qualified, already-bracketed name.
            string sql = string.Format("SELECT [{0}] FROM {1} WHERE ", column?.Replace("]", "]]"), theTable);

            // Counts conditions so " AND " goes only between them and each gets the next @pN
            // placeholder.
            int i = 0;
            foreach (string key in conditions.Keys)
            {
                if (i > 0)
                    sql += " AND ";

                sql += string.Format("[{0}] = @p{1}", key?.Replace("]", "]]"), i++);
            }

            using (SqlConnection connection = new SqlConnection(connectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = commandTimeout;
                    command.CommandType = CommandType.Text;

                    // Both loops enumerate the same unchanged Keys collection, so each value is
                    // bound to the placeholder written for its key.
                    i = 0;
                    foreach (string key in conditions.Keys)
                    {
                        command.Parameters.AddWithValue(string.Format("@p{0}", i++), conditions[key]);
                    }

                    object result = command.ExecuteScalar();

                    return result == DBNull.Value ? null : result;
                }
            }

        }

        #endregion

        #region IDataSourceReaderIncremental

        /// <summary>
        /// Incremental read of only the rows whose key is in the keyset. Composite keysets are
        /// delegated, stored procedures and custom queries are rejected, and an empty keyset leaves
        /// dt unchanged. Otherwise each chunk of keys runs as its own IN query on parallel workers,
        /// all adding rows to the same store.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (keyset.IsCompositeKeySet)
                return GetDataTableComposite(dt, keyset);

            if (IsStoredProcedure)
                throw new NotSupportedException("Incremental Sync Mode not supported with Stored Procedures.");

            if (IsSqlMode)
                throw new NotSupportedException("Incremental Sync Mode not supported with custom Queries.");

            if (keyset.KeyValues.Any())
            {
                DataSchemaMapping schemaMap = new DataSchemaMapping(this.SchemaMap, this.Side);
                List<DataSchemaItem> includedColumns = this.SchemaMap.GetIncludedColumns();
                StringBuilder query = new StringBuilder();

                if (IsSqlMode)
                    query.Append(Command);
                else
                {
                    query.Append("SELECT ");

                    var cols = false;
                    foreach (DataSchemaItem column in includedColumns)
                    {
                        if (cols)
                            query.Append(", ");

                        // Select-list names come from the base class's source-column mapping,
                        // while row values below are read by the destination mapping.
                        string sourceColumnName = base.GetMappedSourceColumn(column.ColumnName);

                        query.AppendFormat("[{0}]", sourceColumnName);

                        cols = true;
                    }
                    query.AppendFormat(" FROM {0}", this.SourceTable);
                }

                string selectQuery = query.ToString();
                // The key column is mapped to this side's name once and shared by all workers.
                var keycolumn = schemaMap.MapColumnToDestination(keyset.KeyColumn);

                // Each chunk from ChunkList(500) becomes one query. Each worker opens its
                // connection in the init delegate, reuses it for every chunk it takes, and
                // disposes it in the final delegate. MaxThreads bounds the worker count.
                Parallel.ForEach(keyset.KeyValues.ChunkList(500),
                    new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                    // Thread Init...
                    () => {
                        var connection = new SqlConnection(this.ConnectionString.GetConnectionString());

                        // OpenSQLConnection...
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        return connection;
                    },
                    // Thread Task...
                    (valueset, state, connection) => {

                        // Each chunk copies the shared select text, so workers never modify a
                        // common builder.
                        StringBuilder threadQuery = new StringBuilder(selectQuery);

                        StringBuilder keys = new StringBuilder();
                        for (int i = 0; i < valueset.Count; i++)
                        {
                            // One placeholder per key value; three values give "@p0,@p1,@p2".
                            keys.Append(i > 0 ? string.Format(",@p{0}", i) : string.Format("@p{0}", i));
                        }

                        // The user filter is parenthesized so an OR inside it cannot bind with the
                        // key test; "A = 1 OR B = 1" gives "WHERE (A = 1 OR B = 1) AND [Id] IN
                        // (@p0,@p1)".
                        if (!string.IsNullOrEmpty(CommandWhere))
                        {
                            threadQuery.AppendFormat(" WHERE ({0})", CommandWhere);
                            threadQuery.AppendFormat(" AND [{0}] IN ({1})", keycolumn, keys);
                        }
                        else
                        {
                            threadQuery.AppendFormat(" WHERE [{0}] IN ({1})", keycolumn, keys);
                        }

                       

                        if (!string.IsNullOrEmpty(CommandOrderBy))
                            threadQuery.AppendFormat(" ORDER BY {0}", CommandOrderBy);

                        using (SqlCommand command = new SqlCommand(threadQuery.ToString(), connection))
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = this.CommandTimeout;

                            for (var i = 0; i < valueset.Count; i++)
                            {
                                // Binds values in the same index order as the placeholders built
                                // above.
                                command.Parameters.AddWithValue(string.Format("@p{0}", i), valueset[i]);
                            }

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader != null && reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        DataTableStoreRow item = dt.NewRow();

                                        foreach (DataSchemaItem column in includedColumns)
                                        {
                                            string destinationColumnName = schemaMap.MapColumnToDestination(column);

                                            item[column.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[destinationColumnName], column.DataType, this.TextTrimMode);
                                        }

                                        // On ABORT this command is cancelled, Break keeps later
                                        // chunks from starting, and the inner break leaves the
                                        // read loop; the connection is still returned and
                                        // disposed.
                                        if (dt.Rows.Add(item) == DataTableStore.ABORT)
                                        {
                                            command.Cancel();
                                            state.Break();
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The returned connection becomes this worker's state for its next chunk.
                        return connection;
                    },
                    // Thread Complete...
                    (connection) => {
                        // Runs once per worker after its last chunk, closing the connection opened
                        // in the init delegate.
                        connection.Dispose();
                    }
                );
            }

            return dt;
        }

        /// <summary>
        /// Incremental read for multi-column keys: each chunk of up to the ChunkList(50) size
        /// becomes one query that ORs one AND group per key tuple, run on parallel workers like the
        /// single-key version.
        /// </summary>
        private DataTableStore GetDataTableComposite(DataTableStore dt, DataTableKeySet keyset)
        {
            // Guards direct calls; the public incremental GetDataTable only delegates composite
            // keysets here.
            if (!keyset.IsCompositeKeySet)
                throw new InvalidOperationException("The keyset is not a Composite KeySet.");

            if (IsStoredProcedure)
                throw new NotSupportedException("Incremental Sync Mode not supported with Stored Procedures.");

            if (IsSqlMode)
                throw new NotSupportedException("Incremental Sync Mode not supported with custom Queries.");

            if (keyset.CompositeKeyValues.Any())
            {
                DataSchemaMapping schemaMap = new DataSchemaMapping(this.SchemaMap, this.Side);
                List<DataSchemaItem> includedColumns = this.SchemaMap.GetIncludedColumns();
                StringBuilder query = new StringBuilder();

                if (IsSqlMode)
                {
                    query.Append(Command);
                }
                else
                {
                    query.Append("SELECT ");

                    var cols = false;

                    foreach (DataSchemaItem column in includedColumns)
                    {
                        if (cols)
                            query.Append(", ");

                        query.Append("[" + base.GetMappedSourceColumn(column.ColumnName) + "]");

                        cols = true;
                    }
                    query.Append(" FROM " + this.SourceTable);
                }

                string selectQuery = query.ToString();
                // Every tuple needs one parameter per key column, so 50 tuples of three columns
                // already bind 150 parameters per query.
                int chunkSize = 50;

                Parallel.ForEach(keyset.CompositeKeyValues.ChunkList(chunkSize),
                    new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                    // Thread Init...
                    () => {
                        var connection = new SqlConnection(this.ConnectionString.GetConnectionString());

                        // OpenSQLConnection...
                        if (connection.State != ConnectionState.Open)
                            connection.Open();

                        return connection;
                    },
                    // Thread Task...
                    (valueset, state, connection) => {

                        StringBuilder threadquery = new StringBuilder(selectQuery);

                        // The Select lambda increments pIndex, and string.Join enumerates it
                        // immediately, so numbering runs in tuple order and then key-column order.
                        int pIndex = 0;
                        bool or = false;
                        string or_clause = string.Empty;

                        foreach (var keyvalues in valueset)
                        {
                            if (or)
                                or_clause += " OR ";

                            // With key columns A and B and two tuples, the clause becomes
                            // "([A]=@p0 AND [B]=@p1) OR ([A]=@p2 AND [B]=@p3)".
                            string and = string.Join(" AND ", keyset.CompositeKeyColumns.Select(c => string.Format("[{0}]=@p{1}", schemaMap.MapColumnToDestination(c), pIndex++)));

                            or_clause += "(" + and + ")";

                            or = true;
                        }

                        // Both the user filter and the OR list are parenthesized so the AND
                        // between them keeps its meaning.
                        if (!string.IsNullOrEmpty(CommandWhere))
                        {
                            threadquery.Append(" WHERE (" + CommandWhere + ") AND (" + or_clause + ")");
                        }
                        else
                        {
                            threadquery.Append(" WHERE " + or_clause);
                        }

                        if (!string.IsNullOrEmpty(CommandOrderBy))
                        {
                            threadquery.Append(" ORDER BY " + CommandOrderBy);
                        }

                        using (SqlCommand command = new SqlCommand(threadquery.ToString(), connection))
                        {
                            command.CommandType = CommandType.Text;
                            command.CommandTimeout = this.CommandTimeout;

                            // Values are bound tuple by tuple and then value by value, so each
                            // tuple's values must follow the order of CompositeKeyColumns to line
                            // up with the placeholders.
                            pIndex = 0;
                            foreach (var o in valueset)
                            {
                                foreach (var cval in o)
                                    command.Parameters.AddWithValue(string.Format("@p{0}", pIndex++), cval ?? DBNull.Value);
                            }

                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader != null && reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        DataTableStoreRow item = dt.NewRow();

                                        foreach (DataSchemaItem column in includedColumns)
                                        {
                                            string destinationColumnName = schemaMap.MapColumnToDestination(column);
                                            
                                            item[column.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[destinationColumnName], column.DataType, this.TextTrimMode);
                                        }

                                        // Same abort handling as the single-key read: cancel,
                                        // Break, and leave the loop while still returning the
                                        // connection.
                                        if (dt.Rows.Add(item) == DataTableStore.ABORT)
                                        {
                                            command.Cancel();
                                            state.Break();
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        return connection;
                    },
                    // Thread Complete...
                    (connection) => {
                        connection.Dispose();
                    }
                );
            }

            return dt;
        }

        #endregion

        #region Stored Procedure

        /// <summary>
        /// Treats the text as a stored-procedure style command when any line, once trimmed, starts
        /// case-insensitively with "DECLARE ", "EXEC " or "EXECUTE ". "SELECT 1\n  exec dbo.P"
        /// returns true, while "EXEC\tdbo.P" returns false because a space must follow the keyword.
        /// </summary>
        private bool InternalIsStoredProcedure(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                using (StringReader reader = new StringReader(value))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Empty lines are skipped; whitespace-only lines trim to empty and match
                        // no prefix.
                        if (!string.IsNullOrEmpty(line))
                        {
                            line = line.Trim();

                            if (line.StartsWith("DECLARE ", StringComparison.OrdinalIgnoreCase))
                                return true;

                            if (line.StartsWith("EXEC ", StringComparison.OrdinalIgnoreCase))
                                return true;

                            if (line.StartsWith("EXECUTE ", StringComparison.OrdinalIgnoreCase))
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion

        #region SQLHelper

        /// <summary>
        /// Executes an SQL Query against the database 
        /// and returns the first column of the first row
        /// </summary>
        /// <param name="sql">SQL Query to Execute</param>
        public object ExecuteScalar(string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = this.CommandTimeout;
                    command.CommandType = CommandType.Text;

                    // Arguments bind positionally as @p0, @p1 and so on, so ExecuteScalar("SELECT
                    // COUNT(*) FROM T WHERE Id=@p0", 5) counts rows with Id 5.
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, parameters[i]);
                    }

                    return command.ExecuteScalar();
                }
            }
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(this.ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = this.CommandTimeout;
                    command.CommandType = CommandType.Text;

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        command.Parameters.AddWithValue("@p" + i, parameters[i]);
                    }

                    return command.ExecuteNonQuery();
                }
            }
        }
        
        public bool UpdateSourceRow(string column, object value, DataCompareItemInvariant item)
        {
            var uniqeColumns = this.SchemaMap.GetUniqueColumns();

            if (uniqeColumns.Count != 1)
                throw new ArgumentException("Only 1 key column supported for this method.");
                    
            // The key column name comes from the A side of the mapping when this reader is on the
            // Left, otherwise from the B side.
            var sql = string.Format("UPDATE {0} SET [{1}]=@p0 WHERE [{2}]=@p1", 
                this.SourceTable,
                column?.Replace("]", "]]"),
                (this.Side == DataSchemaSide.Left) ? uniqeColumns[0].ColumnNameA : uniqeColumns[0].ColumnNameB);

            return (ExecuteNonQuery(sql, value, item.Key) > 0);
        }

        #endregion

        #region IDataSourceRegistryView

        /// <summary>
        /// Fixed display metadata for database connections in the connection library, with the
        /// query tool enabled.
        /// </summary>
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo()
            {
                GroupName = "Database Connections",
                ConnectionGroupImage = RegistryImageEnum.Database32x32,
                ConnectionImage = RegistryImageEnum.Database16x16,
                QueryTool = true
            };
        }

        /// <summary>
        /// Builds the connection's browse tree. A query folder has one "SQL Query" entry that fills
        /// Command, and the Tables and Views folders list every object from
        /// INFORMATION_SCHEMA.TABLES with entries that fill SourceTable. Schema dbo and name Orders
        /// give the value "[dbo].[Orders]" and the label "dbo.Orders".
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            string typename = InstanceHelper.GetTypeNameString(this.GetType());

            RegistryFolderType queryFolderType = new RegistryFolderType()
            {
                DataType = typename,
                Image = RegistryImageEnum.ListView16x16,
                Preview = false,
                ParameterName = "Command"
            };

            // An empty value gives the query entry a blank Command for the user to fill in.
            queryFolderType.AddFolderItem("", "SQL Query");

            RegistryFolder tables = new RegistryFolder()
            {
                FolderName = "Tables",
                Image = RegistryImageEnum.Folder16x16,
                Completed = true,
                FolderObjectType = new RegistryFolderType()
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = typename,
                    Image = RegistryImageEnum.ListViewSelected16x16
                }
            };

            RegistryFolder views = new RegistryFolder()
            {
                FolderName = "Views",
                Image = RegistryImageEnum.Folder16x16,
                Completed = true,
                FolderObjectType = new RegistryFolderType()
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = typename,
                    Image = RegistryImageEnum.ListView16x16
                }
            };
                       
            using (SqlConnection connection = new SqlConnection(ConnectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                string viewquery = "SELECT * FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_SCHEMA, TABLE_NAME";

                using (SqlCommand command = new SqlCommand(viewquery, connection))
                {

                    command.CommandTimeout = CommandTimeout;
                    command.CommandType = CommandType.Text;

                    // CloseConnection closes the connection together with the reader; the outer
                    // using still disposes it afterwards.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.CloseConnection))
                    {

                        while (reader.Read())
                        {
                            string schema = (string)reader["TABLE_SCHEMA"];
                            string name = (string)reader["TABLE_NAME"];

                            // Only the type "VIEW" goes to the Views folder; every other type
                            // lands under Tables.
                            if ((string)reader["TABLE_TYPE"] == "VIEW")
                            {
                                views.AddFolderItem("[" + schema + "].[" + name + "]", schema + "." + name);
                            }
                            else
                            {
                                tables.AddFolderItem("[" + schema + "].[" + name + "]", schema + "." + name);
                            }
                        }

                    }
                }

            }

            return new RegistryViewContainer(queryFolderType, new [] { tables, views });
        }

        /// <summary>
        /// Registry views of this provider have no extra configuration interface.
        /// </summary>
        public object GetRegistryViewConfigurationInterface()
        {
            return null; 
        }

        #endregion
    }
}
