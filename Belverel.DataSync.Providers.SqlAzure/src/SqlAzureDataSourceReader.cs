/*
 * Reads from and describes a SQL Azure table, view or free SQL statement using Entra ID access
 * tokens, and hands writes off to separate writer classes. Settings come from one of three places:
 * the connection view and schema browser, a ProviderParameter list applied by Initialize, or a
 * connection library entry read by InitializeFromRegistry. GetInitializationParameters produces
 * the same parameter list back. Every database call goes through GetSqlConnection, which first
 * runs the base OAuth authorization and then attaches the decrypted access token.
 * UpdateOAuthConfiguration stores refreshed tokens encrypted and pushes them back to the registry.
 * Whether Command is set decides between building SELECT statements over SourceTable and running
 * Command as given, and incremental reads split key sets into chunks that are queried in parallel,
 * one connection per worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.SqlClient;
using Belverel.DataSync.Core;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;
using Belverel.DataSync.Providers.SqlAzure.TypeConverters;
using Belverel.DataSync.Providers.SqlAzure.UI;
using Belverel.DataSync.Providers.UI;
using Belverel.DataSync.Providers.UI.Navigator;
using Belverel.DataSync.Providers.UI.OAuth;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.SqlAzure
{
    [ProviderInfo(Name = "Microsoft SQL Azure (Entra ID)", Description = "Connects to a Microsoft SQL Azure DB using Entra/Azure AD Authentication", SortKey = 2000, Group = "SQL")]
    [DataTransformAssemblyReference(AssemblyReference = "Microsoft.Data.SqlClient.dll")]
    public sealed class SqlAzureDataSourceReader : DataReaderOAuth2ProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup, IDataSourceLookupIncremental, IDataSourceRegistryView, IOAuthConfigurationService, IOAuthWebConnection
    {
        /// <summary>
        /// Connection editor shared by DisplayConfigurationUI, Validate and GetReader. It stays
        /// null until DisplayConfigurationUI runs, so Validate and GetReader must only be called
        /// after that.
        /// </summary>
        private SqlServerConnectionView _connectionIf;
        /// <summary>
        /// Registry provider remembered by InitializeFromRegistry, so that UpdateOAuthConfiguration
        /// can later write refreshed tokens back to the same library entry.
        /// </summary>
        private IDataSourceRegistryProvider _registryProvider;
        /// <summary>
        /// Supplies MaxThreads, the cap on parallel workers in the incremental reads, and so also
        /// on how many connections those reads hold open at once.
        /// </summary>
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();
        /// <summary>
        /// Backing field for CommandWhere, holding the filter text without a leading WHERE keyword.
        /// </summary>
        private string _commandWhere;

        /// <summary>
        /// SQL mode means Command holds any non-empty text. In that mode Command takes precedence
        /// over SourceTable in schema reads, GetDataTable, GetBlobData and GetWriter.
        /// </summary>
        private bool IsSqlMode => !String.IsNullOrEmpty(this.Command);
        /// <summary>
        /// A statement counts as a procedure call when any of its lines starts with DECLARE, EXEC
        /// or EXECUTE, as tested by InternalIsStoredProcedure.
        /// </summary>
        private bool IsStoredProcedure => IsSqlMode && InternalIsStoredProcedure(this.Command);

        #region Settings
        /// <summary>
        /// In SQL mode this text is sent unchanged, so its result columns must carry the mapped
        /// column names that GetDataTable reads back by name.
        /// </summary>
        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command { get; set; }

        /// <summary>
        /// Appended after ' ORDER BY ' in table mode, in SQL mode and in every incremental chunk
        /// query, so in incremental reads the ordering only holds within one chunk.
        /// </summary>
        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy { get; set; }

        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string CommandWhere
        {
            get => _commandWhere;
            // For example 'where Status = 1' is stored as 'Status = 1'. The prefix check ignores
            // case but needs the trailing space, so 'WHERE' alone, or WHERE followed by a tab, is
            // kept unchanged. Null and empty values are stored as given.
            set
            {
                // Allow the addition of WHERE but internally only track the 'Where'.
                if (!String.IsNullOrEmpty(value))
                    _commandWhere = value.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? value.Substring(6).Trim() : value;
                else
                    _commandWhere = value;
            }
        }

        /// <summary>
        /// Inserted verbatim after FROM, so a qualified name such as [dbo].[Orders], as produced by
        /// the schema browser and the registry view, works directly.
        /// </summary>
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { get; set; }

        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString { get; set; }

        /// <summary>
        /// Kept in the provider cache and refreshed from the connection view by Validate;
        /// DisplayConfigurationUI passes it back into the view.
        /// </summary>
        [ProviderCacheSetting(Name = "SqlAzureDataSourceReader.ServerName")]
        [Browsable(false)]
        public string ServerName { get; set; }

        /// <summary>
        /// Read-only view of the client id held in Credentials.
        /// </summary>
        [Category("Connection")]
        [Description("Connection OAuth ClientID")]
        public string ClientID => this.Credentials.ClientID;

        /// <summary>
        /// Timeout in seconds, applied to every SqlCommand created here, including the commands
        /// inside the parallel chunk reads.
        /// </summary>
        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { get; set; } = 90;

        /// <summary>
        /// Not read by any query code here; it is only saved by GetInitializationParameters and
        /// restored by Initialize.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each update.")]
        public int CommandBatchSize { get; set; } = 1;

        /// <summary>
        /// Also only round-tripped through the parameter list here; the description gives 0 as no
        /// transaction.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The number of SQL commands to send in each transaction, 0=No Transaction.")]
        public int Transaction { get; set; } = 1000;

        /// <summary>
        /// '[NotSet]' marks that no column is chosen. GetBlobData inserts this name in brackets
        /// into its SELECT as it stands.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The column in the Table that stores Blob data.")]
        [TypeConverter(typeof(TypeConverters.BlobTypeConverter))]
        public string BlobColumn { get; set; } = "[NotSet]";

        /// <summary>
        /// GetFileName throws while this is empty, whitespace or '[NotSet]'.
        /// </summary>
        [Category("Connection.Writer")]
        [Description("The column in the schema that returns the Name of the Blob (i.e. FileName).")]
        [TypeConverter(typeof(TypeConverters.BlobNameTypeConverter))]
        public string BlobName { get; set; } = "[NotSet]";

        /// <summary>
        /// One instance lives for the reader's whole lifetime and is changed in place by
        /// Initialize, InitializeFromRegistry and UpdateOAuthConfiguration. AccessToken and
        /// RefreshToken are held in encrypted form: UpdateOAuthConfiguration encrypts them, and
        /// GetSqlConnection and GetOAuthConfiguration decrypt them.
        /// </summary>
        [Browsable(false)]
        public SqlAzureOAuthConfiguration Credentials { get; } = SqlAzureOAuthConfiguration.DefaultAzureStudio;

        #endregion

        /// <summary>
        /// Passed to SqlDataTypeConverter with every value read, so the same trimming applies to
        /// full and incremental reads.
        /// </summary>
        [Category("Connection")]
        [Description("Automatically Trim Text/String values from the Database.")]
        public TextTrimMode TextTrimMode { get; set; } = TextTrimMode.Right;

        #region SqlBulk

        /// <summary>
        /// Selects the bulk writer in GetWriter, unless SQL mode forces the null writer. It is
        /// written to the parameter list only when true, so a missing entry leaves it false after
        /// Initialize.
        /// </summary>
        [Category("Bulk Copy")]
        [Description("Use SqlBulkCopy Mode to Add rows to table.")]
        public bool UseSqlBulkCopy { get; set; }

        /// <summary>
        /// Saved only when UseSqlBulkCopy is true.
        /// </summary>
        [Category("Bulk Copy")]
        [Description("BatchSize to use with SqlBulkCopy Mode.")]
        public int SqlBulkCopyBatchSize { get; set; } = 5000;

        #endregion

        /// <summary>
        /// Starts with an empty connection string bound to the security service; Initialize,
        /// InitializeFromRegistry or GetReader later replace it with a new object.
        /// </summary>
        public SqlAzureDataSourceReader()
        {
            this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService);
            this.SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Returns an empty schema when neither SourceTable nor Command is set. Procedure calls go
        /// straight to the reader-based overload with Command. Otherwise a SELECT * is run through
        /// SqlDataAdapter.FillSchema, with SQL-mode text wrapped as a derived table: Command
        /// 'SELECT Id FROM T' becomes 'SELECT * FROM (SELECT Id FROM T) T1'.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            if (string.IsNullOrEmpty(SourceTable) && string.IsNullOrEmpty(Command))
                return new DataSchema();

            if (IsStoredProcedure)
                return GetDefaultDataSchema(this.Command);

            // Table mode selects every column of SourceTable; CommandWhere is not applied to
            // schema reads.
            string query = "SELECT * FROM " + SourceTable;

            if (IsSqlMode)
                query = "SELECT * FROM (" + Command + ") T1";

            if (!String.IsNullOrEmpty(CommandOrderBy))
                query += " ORDER BY " + this.CommandOrderBy;

            using (var conn = GetSqlConnection())
            {
                // The table name is taken from SourceTable even in SQL mode.
                var schemaTable = new DataTable { TableName = base.CleanTableName(this.SourceTable) };

                try
                {
                    using (var cmd = new SqlCommand(query, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = CommandTimeout;

                        using (var da = new SqlDataAdapter(cmd))
                        {
                            // FillSchema with SchemaType.Source takes column types, nullability
                            // and key information from the server's metadata for the query, and
                            // opens the closed connection itself.
                            da.FillSchema(schemaTable, SchemaType.Source);

                            return new DataSchema(schemaTable);
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // For these two error numbers, the query already built here is retried through
                    // the overload that executes it and reads the reader's schema table. Any other
                    // SqlException propagates to the caller.
                    if (ex.Number == 15868 || ex.Number == 15869)
                        return GetDefaultDataSchema(query);

                    throw;
                }
            }
        }

        /// <summary>
        /// Executes the query for real inside a transaction and turns each row of the reader's
        /// schema table into a DataColumn. The transaction is never committed, so disposing it at
        /// the end of the using block rolls back whatever the statement changed.
        /// </summary>
        private DataSchema GetDefaultDataSchema(string query)
        {
            using (var conn = GetSqlConnection())
            {
                // The connection is opened explicitly here because BeginTransaction needs an open
                // connection.
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var transaction = conn.BeginTransaction())
                using (var cmd = new SqlCommand(query, conn, transaction))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = this.CommandTimeout;

                    var reader = cmd.ExecuteReader();
                    try
                    {
                        var schemaTable = new DataTable { TableName = base.CleanTableName(this.SourceTable) };

                        if (reader != null)
                        {
                            foreach (DataRow schemaRow in reader.GetSchemaTable().Rows)
                            {
                                // Unique is set when the column is unique, or when IsKey is
                                // present and true. IsKey can be DBNull, which is why it is
                                // checked before the cast.
                                var column = new DataColumn((string)schemaRow["ColumnName"], (Type)schemaRow["DataType"])
                                {
                                    AllowDBNull = (bool)schemaRow["AllowDBNull"],
                                    Unique = (bool)schemaRow["IsUnique"] || (schemaRow["IsKey"] != DBNull.Value && (bool)schemaRow["IsKey"])
                                };

                                // Only string columns get a MaxLength, taken from ColumnSize.
                                if (column.DataType == typeof(string))
                                    column.MaxLength = (int)schemaRow["ColumnSize"];

                                schemaTable.Columns.Add(column);
                            }
                        }
                        return new DataSchema(schemaTable);
                    }
                    finally
                    {
                        // The reader is not in a using block, so finally closes it before the
                        // transaction and connection are disposed.
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Full read: a single query over all included schema columns, with each row converted and
        /// appended to dt until the rows run out or dt signals ABORT. With included columns Id and
        /// Name mapped to the same names, SourceTable dbo.T, CommandWhere 'Active = 1' and
        /// CommandOrderBy 'Id', the text is 'SELECT [Id], [Name] FROM dbo.T WHERE Active = 1 ORDER
        /// BY Id'.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            // The mapping translates schema columns into this side's database column names, and
            // only included columns are read.
            var mapping = new DataSchemaMapping(SchemaMap, this.Side);
            var includedColumns = this.SchemaMap.GetIncludedColumns();

            var sb = new StringBuilder();

            if (IsSqlMode)
            {
                // In SQL mode the statement is used as is: CommandWhere is ignored, and only ORDER
                // BY is appended.
                sb.Append(Command);
            }
            else
            {
                sb.Append("SELECT ");
                bool notfirst = false;
                foreach (var item in includedColumns)
                {
                    if (notfirst)
                        sb.Append(", ");

                    // The name returned here is used both in the SELECT list and as the reader
                    // column key below, so the two always match.
                    var mappedSourceColumn = mapping.MapColumnToDestination(item);

                    sb.AppendFormat("[{0}]", mappedSourceColumn);
                    notfirst = true;
                }

                sb.AppendFormat(" FROM {0}", this.SourceTable);

                if (!String.IsNullOrEmpty(CommandWhere))
                    sb.AppendFormat(" WHERE {0}", CommandWhere);
            }

            if (!String.IsNullOrEmpty(CommandOrderBy))
                sb.AppendFormat(" ORDER BY {0}", CommandOrderBy);

            // Each call opens its own connection through GetSqlConnection, which renews the token
            // first.
            using (var conn = GetSqlConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var cmd = new SqlCommand(sb.ToString(), conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // When HasRows is false the loop is skipped, and dt comes back unchanged.
                        if (reader != null && reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                var row = dt.NewRow();

                                foreach (var item in includedColumns)
                                {
                                    var mappedSourceColumn = mapping.MapColumnToDestination(item);
                                    // Values are stored under the schema's own column name but
                                    // read by the mapped database name.
                                    row[item.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[mappedSourceColumn], item.DataType, this.TextTrimMode);
                                }

                                // ABORT from the store cancels the running command and returns at
                                // once with the rows gathered so far.
                                if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                {
                                    cmd.Cancel();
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
        /// SQL-mode sources get the null writer. Otherwise the bulk writer or the row writer
        /// targets SourceTable, and each shares this reader's SchemaMap.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            if (IsSqlMode)
                return new NullWriterDataSourceProvider { SchemaMap = this.SchemaMap };

            if (UseSqlBulkCopy)
                return new SqlAzureDataSourceBulkWriter(this.SourceTable) { SchemaMap = this.SchemaMap };

            return new SqlAzureDataSourceWriter(this.SourceTable) { SchemaMap = this.SchemaMap };
        }

        /// <summary>
        /// Serializes the settings for Initialize to read back. ConnectionString uses
        /// SafeConnectionString, and secrets and tokens pass through EncryptValue. Numbers use
        /// invariant culture, and the expiry uses the round-trip 'o' format, so Initialize restores
        /// all of them. Entries with a config key reuse the keys recorded by AddConfigKey.
        /// </summary>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            var retVal = new List<ProviderParameter>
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

            if (UseSqlBulkCopy)
            {
                retVal.Add(new ProviderParameter("UseSqlBulkCopy", this.UseSqlBulkCopy.ToString(CultureInfo.InvariantCulture)));
                retVal.Add(new ProviderParameter("SqlBulkCopyBatchSize", this.SqlBulkCopyBatchSize.ToString(CultureInfo.InvariantCulture)));
            }

            // Authorization-code flows save the full browser-login set, including the authorise
            // URL, prompt, redirect path, PKCE flag and refresh token.
            if (Credentials.IsAuthorizationCode)
            {
                retVal.AddRange(new[]
                {
                    new ProviderParameter("OAuth_AuthoriseUrl", Credentials.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Credentials.TokenUrl),
                    new ProviderParameter("OAuth_ClientID", Credentials.ClientID),
                    new ProviderParameter("OAuth_ClientSecret", this.SecurityService.EncryptValue(Credentials.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Credentials.CertificateThumbprint),
                    new ProviderParameter("OAuth_Prompt", Credentials.Prompt),
                    new ProviderParameter("OAuth_GrantType", Credentials.GrantType),
                    new ProviderParameter("OAuth_Scope", Credentials.Scope),
                    new ProviderParameter("OAuth_RedirectPath", Credentials.RedirectPath),
                    new ProviderParameter("OAuth_UsePKCE", Credentials.UsePKCE.ToString()),
                    new ProviderParameter("OAuth_AccessToken", this.SecurityService.EncryptValue(Credentials.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken",  this.SecurityService.EncryptValue(Credentials.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Credentials.TokenExpires.ToString("o")),
                });
            }

            // Client-credential flows save a smaller set, without the authorise URL, prompt,
            // redirect path, PKCE flag or refresh token.
            if (Credentials.IsClientCredentials)
            {
                retVal.AddRange(new[]
                {
                    new ProviderParameter("OAuth_TokenUrl", Credentials.TokenUrl),
                    new ProviderParameter("OAuth_ClientID", Credentials.ClientID),
                    new ProviderParameter("OAuth_ClientSecret",  this.SecurityService.EncryptValue(Credentials.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Credentials.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Credentials.GrantType),
                    new ProviderParameter("OAuth_Scope", Credentials.Scope),
                    new ProviderParameter("OAuth_AccessToken",  this.SecurityService.EncryptValue(Credentials.AccessToken)),
                    new ProviderParameter("OAuth_TokenExpires", this.Credentials.TokenExpires.ToString("o"))
                });
            }

            return retVal;
        }

        /// <summary>
        /// Applies each parameter by name in list order, so a repeated name ends up with its last
        /// value, and unknown names are ignored. Numeric, boolean, enum and date values that fail
        /// to parse keep the current value. Credential values are stored exactly as received, which
        /// for secrets and tokens is the encrypted form written by GetInitializationParameters.
        /// </summary>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var parm in parameters)
            {
                // Records the configuration key for every parameter, including names the switch
                // does not handle.
                AddConfigKey(parm.Name, parm.ConfigKey);

                switch (parm.Name)
                {
                    case "RegistryKey":
                        this.RegistryKey = parm.Value;
                        break;
                    case "ConnectionString":
                        // A new connection string object replaces the old one rather than updating
                        // it.
                        this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, parm.Value);
                        break;
                    case "SourceTable":
                        this.SourceTable = parm.Value;
                        break;
                    case "BlobColumn":
                        this.BlobColumn = parm.Value;
                        break;
                    case "BlobName":
                        this.BlobName = parm.Value;
                        break;
                    case "Command":
                        this.Command = parm.Value;
                        break;
                    case "CommandWhere":
                        // Goes through the CommandWhere setter, so a leading 'WHERE ' is stripped
                        // here as well.
                        this.CommandWhere = parm.Value;
                        break;
                    case "CommandOrderBy":
                        this.CommandOrderBy = parm.Value;
                        break;
                    case "CommandTimeout":
                        if (int.TryParse(parm.Value, out var commandTimeout))
                            this.CommandTimeout = commandTimeout;
                        break;
                    case "CommandBatchSize":
                        if (int.TryParse(parm.Value, out var commandBatchSize))
                            this.CommandBatchSize = commandBatchSize;
                        break;
                    case "Transaction":
                        if (int.TryParse(parm.Value, out var transaction))
                            this.Transaction = transaction;
                        break;
                    case "TextTrimMode":
                        if (Enum.TryParse(parm.Value, out TextTrimMode result))
                            this.TextTrimMode = result;
                        break;
                    case "UseSqlBulkCopy":
                        if (bool.TryParse(parm.Value, out bool bulkResult))
                            this.UseSqlBulkCopy = bulkResult;
                        break;
                    case "SqlBulkCopyBatchSize":
                        if (int.TryParse(parm.Value, out var sqlBulkBatchSize))
                            this.SqlBulkCopyBatchSize = sqlBulkBatchSize;
                        break;
                    case "OAuth_AuthoriseUrl":
                        this.Credentials.AuthoriseUrl = parm.Value;
                        break;
                    case "OAuth_TokenUrl":
                        this.Credentials.TokenUrl = parm.Value;
                        break;
                    case "OAuth_ClientID":
                        this.Credentials.ClientID = parm.Value;
                        break;
                    case "OAuth_ClientSecret":
                        this.Credentials.ClientSecret = parm.Value;
                        break;
                    case "OAuth_CertificateThumbprint":
                        this.Credentials.CertificateThumbprint = parm.Value;
                        break;
                    case "OAuth_Prompt":
                        this.Credentials.Prompt = parm.Value;
                        break;
                    case "OAuth_GrantType":
                        this.Credentials.GrantType = parm.Value;
                        break;
                    case "OAuth_Scope":
                        this.Credentials.Scope = parm.Value;
                        break;
                    case "OAuth_RedirectPath":
                        this.Credentials.RedirectPath = parm.Value;
                        break;
                    case "OAuth_UsePKCE":
                        if (bool.TryParse(parm.Value, out var usePKCEResult))
                            this.Credentials.UsePKCE = usePKCEResult;
                        break;
                    case "OAuth_AccessToken":
                        this.Credentials.AccessToken = parm.Value;
                        break;
                    case "OAuth_RefreshToken":
                        this.Credentials.RefreshToken = parm.Value;
                        break;
                    case "OAuth_TokenExpires":
                        // The 'o' round-trip text written by GetInitializationParameters parses
                        // here; text that does not parse leaves the old expiry in place.
                        if (DateTime.TryParse(parm.Value, out var tokenResult))
                            this.Credentials.TokenExpires = tokenResult;
                        break;
                }
            }
        }

        /// <summary>
        /// The blob file name is the before-value of the BlobName column in the source row,
        /// converted to a string.
        /// </summary>
        public override string GetFileName(DataCompareItem item, int index)
        {
            if (string.IsNullOrWhiteSpace(this.BlobName) || this.BlobName.Equals("[NotSet]"))
                throw new NotSupportedException("Blob Transfer requires a BlobName column.");

            return DataSchemaTypeConverter.ConvertTo<String>(item.SourceRow.Find(p => p.ColumnName == this.BlobName).BeforeColumnValue);
        }

        /// <summary>
        /// Blobs get no folder part, only a file name.
        /// </summary>
        public override string GetFilePath(DataCompareItem item, int index)
        {
            return string.Empty;
        }

        public override byte[] GetBlobData(DataCompareItem item, int index)
        {
            var mapping = new DataSchemaMapping(SchemaMap, this.Side);
            var sb = new StringBuilder();

            sb.AppendFormat("SELECT TOP 1 [{0}]", BlobColumn);

            if (IsSqlMode)
                sb.AppendFormat(" FROM ({0}) T1", Command);
            else
                sb.AppendFormat(" FROM {0} T1", SourceTable);

            sb.AppendFormat(" WHERE ");

            // The two passes over SourceRow must see the key columns in the same order, because
            // the @p numbering is counted separately in each pass.
            bool notfirst = false;
            int param = 0;

            foreach (var col in item.SourceRow)
            {
                if (col.IsKey)
                {
                    if (notfirst)
                        sb.Append(" AND ");

                    sb.AppendFormat("[{0}] = {1}", mapping.MapColumnToDestination(col), String.Format("@p{0}", param++));
                    notfirst = true;
                }
            }

            using (var conn = GetSqlConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var cmd = new SqlCommand(sb.ToString(), conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;

                    // Reset so the bound parameters are numbered from @p0 again, matching the text
                    // built above.
                    param = 0;

                    foreach (var col in item.SourceRow)
                    {
                        if (col.IsKey)
                        {
                            cmd.Parameters.AddWithValue(string.Format("@p{0}", param++), col.BeforeColumnValue);
                        }
                    }

                    var result = cmd.ExecuteScalar();

                    if (result != DBNull.Value)
                        return DataSchemaTypeConverter.ConvertTo<byte[]>(result);
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the connection view on first use and reuses it after that. It sizes the view to
        /// fill the host control found from the window handle and loads the current server name,
        /// connection string and credentials. The view is added to the host's controls only once.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var p = Control.FromHandle(parent);
            this._connectionIf = this._connectionIf ?? new SqlServerConnectionView();
            this._connectionIf.Font = p.Font;
            this._connectionIf.Size = new Size(p.Width, p.Height);
            this._connectionIf.Location = new Point(0, 0);
            this._connectionIf.Dock = DockStyle.Fill;
            this._connectionIf.ServerName = this.ServerName;
            this._connectionIf.SetConnectionString(this.ConnectionString.GetConnectionString(), this.Credentials);

            if (!p.Controls.Contains(this._connectionIf))
                p.Controls.Add(this._connectionIf);
        }

        /// <summary>
        /// Returns false without touching the database when the view reports invalid input.
        /// Otherwise it opens a test connection built from the view's connection string, which also
        /// refreshes the OAuth token through GetSqlConnection. On success it copies the server name
        /// back; connection errors propagate to the caller.
        /// </summary>
        public bool Validate()
        {
            if (_connectionIf.IsValid())
            {
                try
                {
                    using (var conn = GetSqlConnection(new DataSyncSqlConnectionString(this.SecurityService, this._connectionIf.GetConnectionString(""))))
                        conn.Open();

                    this.ServerName = _connectionIf.ServerName;
                }
                catch (SqlException)
                {
                    throw;
                }
                this.ServerName = _connectionIf.ServerName;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The token is refreshed first. The schema browser (027 SqlSchemaSqlClientProvider) takes only a
        /// connection string, so it connects without the access token. Choosing a free SQL statement sets Command;
        /// choosing an object sets SourceTable. Either way, the connection string is rebuilt for the chosen database.
        /// </summary>
        public IDataSourceReader GetReader()
        {
            base.BeginOAuthAuthorize(this);

            using (var dlg = new FConnectBrowse(new SqlSchemaNavigatorControl(new DatabaseSchema.SqlSchemaNavigator.SqlSchemaSqlClientProvider(this._connectionIf.GetConnectionString(""), null))))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    if (dlg.SelectedSqlObject == null)
                    {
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
            // Cancelling the browser dialog returns null and leaves the connection string, Command
            // and SourceTable unchanged.
            return null;
        }

        /// <summary>
        /// A non-empty key makes GetRegistryInterface return the registry wrapper, and it names the
        /// entry that InitializeFromRegistry reads.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        /// <summary>
        /// Loads only the connection string and the OAuth settings from the library entry named by
        /// RegistryKey; table, command and writer settings stay as they are. If the entry is
        /// missing nothing changes, but the provider is still kept for later token updates.
        /// </summary>
        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            _registryProvider = provider;

            var result = provider.Get(RegistryKey);

            if (result != null)
            {
                foreach (var parm in result.Parameters)
                {
                    switch (parm.Name)
                    {
                        case "ConnectionString":
                            this.ConnectionString = new DataSyncSqlConnectionString(this.SecurityService, parm.Value);
                            break;
                        case "OAuth_AuthoriseUrl":
                            this.Credentials.AuthoriseUrl = parm.Value;
                            break;
                        case "OAuth_TokenUrl":
                            this.Credentials.TokenUrl = parm.Value;
                            break;
                        case "OAuth_ClientID":
                            this.Credentials.ClientID = parm.Value;
                            break;
                        case "OAuth_ClientSecret":
                            this.Credentials.ClientSecret = parm.Value;
                            break;
                        case "OAuth_CertificateThumbprint":
                            this.Credentials.CertificateThumbprint = parm.Value;
                            break;
                        case "OAuth_Prompt":
                            this.Credentials.Prompt = parm.Value;
                            break;
                        case "OAuth_GrantType":
                            this.Credentials.GrantType = parm.Value;
                            break;
                        case "OAuth_Scope":
                            this.Credentials.Scope = parm.Value;
                            break;
                        case "OAuth_RedirectPath":
                            this.Credentials.RedirectPath = parm.Value;
                            break;
                        case "OAuth_UsePKCE":
                            if (bool.TryParse(parm.Value, out var usePKCEResult))
                                this.Credentials.UsePKCE = usePKCEResult;
                            break;
                        case "OAuth_AccessToken":
                            this.Credentials.AccessToken = parm.Value;
                            break;
                        case "OAuth_RefreshToken":
                            this.Credentials.RefreshToken = parm.Value;
                            break;
                        case "OAuth_TokenExpires":
                            if (DateTime.TryParse(parm.Value, out var tokenResult))
                                this.Credentials.TokenExpires = tokenResult;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns this reader itself when no RegistryKey is set, and otherwise a
        /// SqlDataSourceReaderWithRegistry built around it.
        /// </summary>
        public object GetRegistryInterface()
        {
            if (!string.IsNullOrEmpty(RegistryKey))
            {
                return new SqlDataSourceReaderWithRegistry(this);
            }

            return this;
        }

        /// <summary>
        /// Produces the parameter subset that belongs to a connection library entry: the safe
        /// connection string plus the OAuth set for the active flow, with secrets encrypted,
        /// exactly as in GetInitializationParameters. InitializeFromRegistry reads these same names
        /// back.
        /// </summary>
        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            var retVal = new List<ProviderParameter>
            {
                new ProviderParameter("ConnectionString", ConnectionString.SafeConnectionString)
            };

            if (Credentials.IsAuthorizationCode)
            {
                retVal.AddRange(new[]
                {
                    new ProviderParameter("OAuth_AuthoriseUrl", Credentials.AuthoriseUrl),
                    new ProviderParameter("OAuth_TokenUrl", Credentials.TokenUrl),
                    new ProviderParameter("OAuth_ClientID", Credentials.ClientID),
                    new ProviderParameter("OAuth_ClientSecret",  this.SecurityService.EncryptValue(Credentials.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Credentials.CertificateThumbprint),
                    new ProviderParameter("OAuth_Prompt", Credentials.Prompt),
                    new ProviderParameter("OAuth_GrantType", Credentials.GrantType),
                    new ProviderParameter("OAuth_Scope", Credentials.Scope),
                    new ProviderParameter("OAuth_RedirectPath", Credentials.RedirectPath),
                    new ProviderParameter("OAuth_UsePKCE", Credentials.UsePKCE.ToString()),
                    new ProviderParameter("OAuth_AccessToken",  this.SecurityService.EncryptValue(Credentials.AccessToken)),
                    new ProviderParameter("OAuth_RefreshToken",  this.SecurityService.EncryptValue(Credentials.RefreshToken)),
                    new ProviderParameter("OAuth_TokenExpires", Credentials.TokenExpires.ToString("o")),

                });
            }

            if (Credentials.IsClientCredentials)
            {
                retVal.AddRange(new[]
                {
                    new ProviderParameter("OAuth_TokenUrl", Credentials.TokenUrl),
                    new ProviderParameter("OAuth_ClientID", Credentials.ClientID),
                    new ProviderParameter("OAuth_ClientSecret",  this.SecurityService.EncryptValue(Credentials.ClientSecret)),
                    new ProviderParameter("OAuth_CertificateThumbprint", Credentials.CertificateThumbprint),
                    new ProviderParameter("OAuth_GrantType", Credentials.GrantType),
                    new ProviderParameter("OAuth_Scope", Credentials.Scope),
                    new ProviderParameter("OAuth_AccessToken",  this.SecurityService.EncryptValue(Credentials.AccessToken)),
                    new ProviderParameter("OAuth_TokenExpires", this.Credentials.TokenExpires.ToString("o"))
                });
            }

            return retVal;
        }

        /// <summary>
        /// Loads a lookup table through a temporary reader of this type. Lookup config entries
        /// override the connection string, command, filter, ordering and table, and source.Name
        /// serves as the table when none is given. The timeout and credentials come from this
        /// instance. The schema is read in full and then cut down to the requested columns before
        /// the data read.
        /// </summary>
        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // Without its own connection string, a lookup reads from this reader's database using
            // the same token.
            var sqlProvider = new SqlAzureDataSourceReader
            {
                ConnectionString = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(this.SecurityService, source.Config["ConnectionString"]) : this.ConnectionString,
                Command = source.Config.ContainsKey("Command") ? source.Config["Command"] : null,
                CommandWhere = source.Config.ContainsKey("CommandWhere") ? source.Config["CommandWhere"] : null,
                CommandOrderBy = source.Config.ContainsKey("CommandOrderBy") ? source.Config["CommandOrderBy"] : null,
                CommandTimeout = CommandTimeout,
                SourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name
            };

            sqlProvider.Initialize(this.SecurityService);
            // Credentials has no setter, so this instance's values are copied into the temporary
            // reader's object after construction, before any connection is opened.
            sqlProvider.Credentials.CopyFrom(this.Credentials);

            // Create a Schema Map
            var allSchema = sqlProvider.GetDefaultDataSchema();
            // Starts from an empty map and fills it with copies of the matching schema items, so
            // the final read selects only the requested columns.
            sqlProvider.SchemaMap = new DataSchema();

            foreach (var schemaItem in allSchema.Map)
            {
                foreach (string column in columns)
                {
                    // Names match ignoring case. A name listed twice in columns adds the schema
                    // item twice, and a requested name missing from the schema is dropped without
                    // error.
                    if (schemaItem.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                        sqlProvider.SchemaMap.Map.Add(schemaItem.Copy());
                }
            }

            return sqlProvider.GetDataTable();
        }

        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            var connectionString = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(this.SecurityService, source.Config["ConnectionString"]) : this.ConnectionString;
            var sourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;
            var commandTimeOut = this.CommandTimeout;

            var sql = string.Format("SELECT [{0}] FROM {1} WHERE ", column, sourceTable);

            int p = 0;

            foreach (var key in conditions.Keys)
            {
                if (p > 0)
                    sql += " AND ";

                sql += string.Format("[{0}] = @p{1}", key, p++);
            }

            using (var conn = GetSqlConnection(connectionString))
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = commandTimeOut;
                    cmd.CommandType = CommandType.Text;

                    // Both loops walk the unchanged conditions.Keys, so names and values pair up
                    // by position.
                    p = 0;

                    foreach (var key in conditions.Keys)
                    {
                        cmd.Parameters.AddWithValue(string.Format("@p{0}", p++), conditions[key]);
                    }

                    var result = cmd.ExecuteScalar();

                    return result == DBNull.Value ? null : result;
                }
            }
        }

        /// <summary>
        /// Query for CRUD Changes against a single column key
        /// </summary>
        /// <returns></returns>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Composite key sets go to GetDataTableComposite, while single keys are fetched
            // through IN lists. Procedure calls and any SQL-mode Command are rejected, so this
            // path only ever reads SourceTable.
            if (keyset.IsCompositeKeySet)
                return GetDataTableComposite(dt, keyset);

            if (IsStoredProcedure)
                throw new NotSupportedException("Incremental Sync Mode not supported with Stored Procedures.");

            if (IsSqlMode)
                throw new NotSupportedException("Incremental Sync Mode not supported with custom Queries.");

            // An empty key set returns dt untouched without opening a connection.
            if (keyset.KeyValues.Any())
            {
                var mapping = new DataSchemaMapping(SchemaMap, this.Side);
                var includedColumns = this.SchemaMap.GetIncludedColumns();

                var sb = new StringBuilder();

                if (IsSqlMode)
                {
                    sb.Append(Command);
                }
                else
                {
                    sb.Append("SELECT ");
                    bool notfirst = false;
                    foreach (var item in includedColumns)
                    {
                        if (notfirst)
                            sb.Append(", ");

                        // The SELECT list uses GetMappedSourceColumn while values are read back
                        // through MapColumnToDestination, so both must give the same name for each
                        // column.
                        var mappedSourceColumn = base.GetMappedSourceColumn(item.ColumnName);
                        sb.AppendFormat("[{0}]", mappedSourceColumn);
                        notfirst = true;
                    }
                    sb.AppendFormat(" FROM {0}", SourceTable);
                }

                string selectQuery = sb.ToString();

                // The key column's name on this side, placed in brackets in every chunk's IN
                // clause.
                string keycolumn = mapping.MapColumnToDestination(keyset.KeyColumn);

                // Keys are queried in chunks from ChunkList(500), with up to MaxThreads chunks in
                // flight at once. Each worker opens its own connection in localInit, reuses it for
                // every chunk it takes, and disposes it in localFinally. All workers add rows to
                // the same dt, so the order of rows across chunks is not fixed.
                Parallel.ForEach(
                    source: keyset.KeyValues.ChunkList(500),
                    parallelOptions: new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                    localInit: () =>
                    {
                        var connection = GetSqlConnection();
                        if (connection.State != ConnectionState.Open)
                            connection.Open();
                        return connection;
                    },
                    body: (valueset, state, connection) =>
                    {
                        // Each chunk starts from the shared SELECT text; the WHERE and ORDER BY
                        // parts are rebuilt for every chunk.
                        var query = new StringBuilder(selectQuery);
                        var sbKeys = new StringBuilder();

                        // A chunk of three keys gives '@p0,@p1,@p2', so a query reads, for
                        // example, 'SELECT [Id], [Name] FROM dbo.T WHERE (Active = 1) AND [Id] IN
                        // (@p0,@p1,@p2)'.
                        for (int i = 0; i < valueset.Count; i++)
                            sbKeys.Append(i > 0 ? string.Format(",@p{0}", i) : string.Format("@p{0}", i));

                        if (!string.IsNullOrEmpty(CommandWhere))
                        {
                            // The user filter is wrapped in parentheses so that an OR inside it
                            // cannot widen the match past the key restriction.
                            query.AppendFormat(" WHERE ({0})", CommandWhere);
                            query.AppendFormat(" AND [{0}] IN ({1})", keycolumn, sbKeys);
                        }
                        else
                        {
                            query.AppendFormat(" WHERE [{0}] IN ({1})", keycolumn, sbKeys);
                        }

                        if (!String.IsNullOrEmpty(CommandOrderBy))
                            query.AppendFormat(" ORDER BY {0}", CommandOrderBy);

                        using (var cmd = new SqlCommand(query.ToString(), connection))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;

                            for (int i = 0; i < valueset.Count; i++)
                                cmd.Parameters.AddWithValue(string.Format("@p{0}", i), valueset[i]);

                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader != null && reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        var row = dt.NewRow();

                                        foreach (var item in includedColumns)
                                        {
                                            var mappedSourceColumn = mapping.MapColumnToDestination(item);
                                            row[item.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[mappedSourceColumn], item.DataType, this.TextTrimMode);
                                        }

                                        // On ABORT the command is cancelled, Break stops chunks
                                        // after this one from starting, and break ends this
                                        // chunk's read. Chunks already running on other workers
                                        // still finish.
                                        if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                        {
                                            cmd.Cancel();
                                            state.Break();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        return connection;
                    },
                    localFinally: (connection) => connection.Dispose()
                    );
            }
            return dt;
        }

        /// <summary>
        /// Follows the same flow as the single-key read, but each chunk holds composite keys and
        /// the WHERE clause is an OR of AND groups, one group per key.
        /// </summary>
        private DataTableStore GetDataTableComposite(DataTableStore dt, DataTableKeySet keyset)
        {
            if (!keyset.IsCompositeKeySet)
                throw new InvalidOperationException("The keyset is not a Composite KeySet.");

            if (IsStoredProcedure)
                throw new NotSupportedException("Incremental Sync Mode not supported with Stored Procedures.");

            if (IsSqlMode)
                throw new NotSupportedException("Incremental Sync Mode not supported with custom Queries.");

            if (keyset.CompositeKeyValues.Any())
            {
                var mapping = new DataSchemaMapping(SchemaMap, this.Side);
                var includedColumns = this.SchemaMap.GetIncludedColumns();

                var sb = new StringBuilder();

                if (IsSqlMode)
                {
                    sb.Append(Command);
                }
                else
                {
                    sb.Append("SELECT ");
                    bool notfirst = false;
                    foreach (var item in includedColumns)
                    {
                        if (notfirst)
                            sb.Append(", ");

                        sb.Append("[" + base.GetMappedSourceColumn(item.ColumnName) + "]");
                        notfirst = true;
                    }
                    sb.Append(" FROM " + SourceTable);
                }

                string selectQuery = sb.ToString();

                // Chunks come from ChunkList(50), and every key adds one parameter per key column.
                Parallel.ForEach(
                    source: keyset.CompositeKeyValues.ChunkList(50),
                    parallelOptions: new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads },
                    localInit: () =>
                    {
                        var connection = GetSqlConnection();
                        if (connection.State != ConnectionState.Open)
                            connection.Open();
                        return connection;
                    },
                    body: (valueset, state, connection) =>
                    {
                        var query = new StringBuilder(selectQuery);
                        int pIndex = 0;

                        bool notfirst = false;

                        string inClause = string.Empty;

                        foreach (var col in valueset)
                        {
                            if (notfirst)
                                inClause += " OR ";

                            // pIndex runs across the whole chunk: for key columns A and B and two
                            // keys this builds '([A]=@p0 AND [B]=@p1) OR ([A]=@p2 AND [B]=@p3)'.
                            // string.Join enumerates the Select at once, so the numbering is fixed
                            // before the next key is handled.
                            string inerClause = string.Join(" AND ", keyset.CompositeKeyColumns.Select(c => string.Format("[{0}]=@p{1}", mapping.MapColumnToDestination(c), pIndex++)));

                            inClause += "(" + inerClause + ")";

                            notfirst = true;
                        }

                        // The filter and the key groups are each wrapped in parentheses, as in the
                        // single-key read.
                        if (!string.IsNullOrEmpty(CommandWhere))
                            query.Append(" WHERE (" + CommandWhere + ") AND (" + inClause + ")");
                        else
                            query.Append(" WHERE " + inClause);

                        if (!String.IsNullOrEmpty(CommandOrderBy))
                            query.Append(" ORDER BY " + CommandOrderBy);

                        using (var cmd = new SqlCommand(query.ToString(), connection))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = CommandTimeout;

                            // Values are bound key by key and, within a key, in the order the key
                            // enumerates them. That order must match CompositeKeyColumns as used
                            // for the text above; null values are sent as DBNull.
                            pIndex = 0;
                            foreach (var col in valueset)
                            {
                                foreach (var line in col)
                                {
                                    cmd.Parameters.AddWithValue(string.Format("@p{0}", pIndex++), line ?? DBNull.Value);
                                }
                            }

                            using (var reader = cmd.ExecuteReader())
                            {
                                if (reader != null && reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        var row = dt.NewRow();

                                        foreach (var item in includedColumns)
                                        {
                                            var mappedSourceColumn = mapping.MapColumnToDestination(item);
                                            row[item.ColumnName] = SqlDataTypeConverter.ConvertTo(reader[mappedSourceColumn], item.DataType, this.TextTrimMode);
                                        }

                                        if (dt.Rows.Add(row) == DataTableStore.ABORT)
                                        {
                                            cmd.Cancel();
                                            state.Break();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        return connection;
                    },
                    localFinally: (connection) => connection.Dispose()
                    );
            }

            return dt;
        }

        /* Util */

        private bool InternalIsStoredProcedure(string value)
        {
            // Scans every line, not only the first. A line that, after trimming, starts with
            // DECLARE, EXEC or EXECUTE followed by a space marks the text as a procedure call,
            // ignoring case. 'SELECT 1' followed by 'exec dbo.Load' on the next line returns true,
            // while 'EXEC' alone on a line does not. Null or empty text returns false.
            if (!string.IsNullOrEmpty(value))
            {
                using (var reader = new StringReader(value))
                {
                    string line = null;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Ignore empty lines
                        if (!String.IsNullOrEmpty(line))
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

        public object ExecuteScalar(string sql, params object[] parameters)
        {
            using (var conn = GetSqlConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i.ToString(), parameters[i]);
                    }

                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Binds arguments the same way as ExecuteScalar and returns the affected row count
        /// reported by ExecuteNonQuery.
        /// </summary>
        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            using (var conn = GetSqlConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;

                    for (int i = 0; i < parameters.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + i.ToString(), parameters[i]);
                    }

                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public bool UpdateSourceRow(string column, object value, DataCompareItemInvariant item)
        {
            var unique = this.SchemaMap.GetUniqueColumns();

            if (unique.Count != 1)
                throw new ArgumentException("Only 1 key column supported for this method.");

            var sql = String.Format("UPDATE {0} SET [{1}]=@p0 WHERE [{2}]=@p1", this.SourceTable, column, this.Side == DataSchemaSide.SchemaSideA ? unique[0].ColumnNameA : unique[0].ColumnNameB);

            var result = ExecuteNonQuery(sql, value, item.Key);

            return result > 0;
        }

        /// <summary>
        /// Fixed display settings for the connection library: the database connections group, the
        /// server icon, and no query tool.
        /// </summary>
        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "Database Connections",
                ConnectionGroupImage = RegistryImageEnum.ConnectionGroup,
                ConnectionImage = RegistryImageEnum.ServerType,
                QueryTool = false
            };
        }

        /// <summary>
        /// Builds the browse tree for a library connection: a root 'SQL Query' item bound to
        /// Command, plus Tables and Views folders whose items are bound to SourceTable. Each object
        /// is listed with the value '[dbo].[Orders]', which becomes SourceTable, and the label
        /// 'dbo.Orders'.
        /// </summary>
        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var name = InstanceHelper.GetTypeNameString(GetType());
            var result = new RegistryFolderType
            {
                DataType = name,
                Image = RegistryImageEnum.View,
                Preview = false,
                ParameterName = "Command",
            };

            result.AddFolderItem(string.Empty, "SQL Query");

            var dbTables = new RegistryFolder
            {
                FolderName = "Tables",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = new RegistryFolderType
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = name,
                    Image = RegistryImageEnum.Table
                }
            };

            var dbViews = new RegistryFolder
            {
                FolderName = "Views",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = new RegistryFolderType
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = name,
                    Image = RegistryImageEnum.View
                }
            };

            using (SqlConnection conn = GetSqlConnection())
            {
                if (conn.State != ConnectionState.Open)
                    conn.Open();

                var sql = "SELECT * FROM INFORMATION_SCHEMA.TABLES ORDER BY TABLE_SCHEMA, TABLE_NAME";
                using (var cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;

                    // CloseConnection makes disposing the reader close the connection as well.
                    // Rows whose TABLE_TYPE is exactly 'VIEW' go to Views, and every other row
                    // goes to Tables.
                    using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        while (reader.Read())
                        {
                            var tSchema = (string)reader["TABLE_SCHEMA"];
                            var tName = (string)reader["TABLE_NAME"];

                            if (((string)reader["TABLE_TYPE"]) == "VIEW")
                                dbViews.AddFolderItem(string.Format("[{0}].[{1}]", tSchema, tName), string.Format("{0}.{1}", tSchema, tName));
                            else
                                dbTables.AddFolderItem(string.Format("[{0}].[{1}]", tSchema, tName), string.Format("{0}.{1}", tSchema, tName));
                        }
                    }
                }
            }

            return new RegistryViewContainer(result, new[] { dbTables, dbViews });
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }

        /// <summary>
        /// Connection for the current ConnectionString; the work is done by the overload below.
        /// </summary>
        internal SqlConnection GetSqlConnection()
        {
            return GetSqlConnection(ConnectionString);
        }

        /// <summary>
        /// Each call first lets the base class complete or refresh OAuth authorization, then
        /// returns an unopened SqlConnection carrying the decrypted access token. Callers open and
        /// dispose it. This runs once per query and once per parallel worker.
        /// </summary>
        internal SqlConnection GetSqlConnection(DataSyncSqlConnectionString connectionString)
        {
            // --- Make sure the AccessToken is up to Date ----------------------------
            base.BeginOAuthAuthorize(this);
            // ------------------------------------------------------------------------

            // AccessToken
            var conn = new SqlConnection(connectionString.GetConnectionString())
            {
                AccessToken = this.SecurityService.DecyptValue(Credentials.AccessToken)
            };

            return conn;
        }

        /// <summary>
        /// Builds the plain configuration the OAuth base works from: secret and tokens decrypted, a
        /// certificate only when a thumbprint is set, and a PKCE object only when UsePKCE is true.
        /// </summary>
        public override OAuthConfiguration GetOAuthConfiguration()
        {
            var retVal = new OAuthConfiguration
            {
                AuthoriseUrl = this.Credentials.AuthoriseUrl,
                TokenUrl = this.Credentials.TokenUrl,
                ClientID = this.Credentials.ClientID,
                ClientSecret = this.SecurityService.DecyptValue(this.Credentials.ClientSecret),
                GrantType = this.Credentials.GrantType,
                Scope = this.Credentials.Scope,
                Prompt = this.Credentials.Prompt,
                Certificate = string.IsNullOrEmpty(this.Credentials.CertificateThumbprint) ? null : new OAuthConfigurationCertificate
                {
                    Thumbprint = this.Credentials.CertificateThumbprint,
                },
                RedirectPath = this.Credentials.RedirectPath,
                AccessToken = this.SecurityService.DecyptValue(this.Credentials.AccessToken),
                RefreshToken = this.SecurityService.DecyptValue(this.Credentials.RefreshToken),
                TokenExpires = this.Credentials.TokenExpires,
            };

            if (this.Credentials.UsePKCE)
                retVal.PKCE = new OAuthConfigurationPKCE();

            return retVal;
        }

        /// <summary>
        /// Builds the authorization request URL, for example AuthoriseUrl +
        /// '?client_id=abc&amp;response_type=code&amp;response_mode=query&amp;prompt=login&amp;scope=...&amp;redirect_uri=...'.
        /// The client id, scope and redirect URL are escaped, while the prompt is appended as
        /// stored.
        /// </summary>
        public override string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl)
        {
            return configuration.AuthoriseUrl + "?client_id=" + Utility.EscapeUriString(configuration.ClientID) + "&response_type=code&response_mode=query&prompt=" + configuration.Prompt + "&scope=" + Utility.EscapeUriString(configuration.Scope) + "&redirect_uri=" + Utility.EscapeUriString(redirectUrl);
        }

        /// <summary>
        /// Takes the refreshed tokens from the OAuth flow and stores them encrypted along with the
        /// new expiry. It then writes the registry parameter set back under RegistryKey, using the
        /// provider kept by InitializeFromRegistry.
        /// </summary>
        public override void UpdateOAuthConfiguration(OAuthConfiguration configuration)
        {
            this.Credentials.AccessToken = this.SecurityService.EncryptValue(configuration.AccessToken);
            this.Credentials.RefreshToken = this.SecurityService.EncryptValue(configuration.RefreshToken);
            this.Credentials.TokenExpires = configuration.TokenExpires;

            UpdateRegistry(_registryProvider, RegistryKey, GetRegistryInitializationParameters());
        }

        /// <summary>
        /// Set only while ShowDialog's modal window is open, so CloseMe and CancelMe do nothing at
        /// other times.
        /// </summary>
        private OAuthWebConnection _dialog;
        /// <summary>
        /// Shows the OAuth web login for url and returns true only when it ends with OK; the dialog
        /// is disposed even if showing it throws.
        /// </summary>
        public bool ShowDialog(string url)
        {
            var retVal = false;
            _dialog = new OAuthWebConnection(url);

            try
            {
                retVal = _dialog.ShowDialog() == DialogResult.OK;
            }
            finally
            {
                _dialog?.Dispose();
            }

            _dialog = null;

            return retVal;
        }

        public void CloseMe()
        {
            // Forwards a close request to the open login dialog, if there is one.
            _dialog?.CloseMe();
        }

        public void CancelMe()
        {
            _dialog?.CancelMe();
        }
    }
}
