using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI;
using Belverel.DataSync.Providers.UI.Navigator;
using Belverel.DataSync.Providers.UI.TypeEditors;
using DatabaseSchema.SqlSchemaNavigator;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Odbc
{
    /// <summary>
    /// Reads a table or SQL command through an ODBC driver; built from the OLE DB reader, its
    /// sibling, with the System.Data.Odbc classes.
    /// </summary>
    [ProviderInfo(Name = "ODBC Data Source", Description = "Open Database Connectivity", Group = "SQL", SortKey = 1160)]
    public class OdbcDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceRegistryView, IDataSourceLookup, IDataSourceLookupIncremental
    {
        public OdbcDataSourceReader()
        {
            SupportsIncrementalReconciliation = true;
        }

        private OdbcServerConnectionView _connectionIf;
        private string _parameterMarkerFormat = "?";
        private string _startQuoteChar = "\"";
        private string _endQuoteChar = "\"";
        private string _commandWhere;
        private int _commandTimeout = 90;
        private readonly ParallelExecutionOptions pOptions = new ParallelExecutionOptions();

        /// <summary>
        /// A non-blank Command switches every read to that statement, and SourceTable is then not
        /// used for reads.
        /// </summary>
        private bool IsSqlMode => !string.IsNullOrWhiteSpace(Command);

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Command { get; set; }

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL ORDER BY Statement to append to the Query (Excluding ORDER BY).")]
        public string CommandOrderBy { get; set; }

        [Category("SQL")]
        [Description("The WHERE clause to append to the Query to filter records. (Cannot be used with SQL Command)")]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string CommandWhere
        {
            get { return _commandWhere; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Stores only the bare condition, because a WHERE keyword is added when the
                    // query is built. For example, "where Id > 5" becomes "Id > 5". A value
                    // without the prefix is kept untrimmed.
                    _commandWhere = value.StartsWith("WHERE ", StringComparison.OrdinalIgnoreCase) ? value.Substring(6).Trim() : value;
                }
                else
                {
                    _commandWhere = value;
                }

            }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set { _commandTimeout = value; }
        }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { get; set; }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public DataSyncSqlConnectionString ConnectionString { get; set; }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("SQL Parameter Marker Character")]
        public string ParameterMarker
        {
            get { return _parameterMarkerFormat; }
            set { _parameterMarkerFormat = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier Start Character")]
        public string StartQuoteChar
        {
            get { return _startQuoteChar; }
            set { _startQuoteChar = value; }
        }

        [ReadOnly(false)]
        [Category("Database Properties")]
        [Description("Quoted Identifier End Character")]
        public string EndQuoteChar
        {
            get { return _endQuoteChar; }
            set { _endQuoteChar = value; }
        }

        public override DataSchema GetDefaultDataSchema()
        {
            // With neither a table nor a command there is nothing to query, so an empty schema is
            // returned without connecting.
            if (string.IsNullOrEmpty(SourceTable) && string.IsNullOrEmpty(Command))
            {
                return new DataSchema();
            }

            var selectQuery = $"SELECT * FROM {SourceTable}";
            if(IsSqlMode)
            {
                selectQuery = Command;
            }

            using (var cn = new OdbcConnection(ConnectionString.GetConnectionString()))
            {
                var dt = new DataTable { TableName = CleanTableName(SourceTable) };
                using (var cmd = new OdbcCommand(selectQuery, cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;
                    using (var da = new OdbcDataAdapter(cmd))
                    {
                        // FillSchema reads column metadata, including keys, without fetching rows,
                        // and opens and closes the connection itself.
                        da.FillSchema(dt, SchemaType.Source);
                        return new DataSchema(dt);
                    }
                }
            }
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var map = new DataSchemaMapping(SchemaMap, Side);
            var includedColumns = SchemaMap.GetIncludedColumns();

            var select = new StringBuilder();

            if (IsSqlMode)
            {
                select.Append(Command);
            }
            else
            {
                select.Append("SELECT ");
                // notFirst turns true after the first column is written. A comma then goes before
                // every later column and never before the first.
                var notFirst = false;

                foreach (var item in includedColumns)
                {
                    if (notFirst)
                    {
                        select.Append(", ");
                    }

                    var mappedColumn = GetMappedSourceColumn(item.ColumnName);
                    // Column names are wrapped in the quote characters. SourceTable is appended
                    // bare, so a qualified name such as schema.table passes through as it is.
                    select.AppendFormat("{0}{1}{2}", StartQuoteChar, mappedColumn, EndQuoteChar); 
                    notFirst = true;
                }

                select.AppendFormat(" FROM {0}", SourceTable);

                if (!string.IsNullOrWhiteSpace(CommandWhere))
                {
                    select.AppendFormat(" WHERE {0}", CommandWhere);
                }
            }

            // ORDER BY is appended even to a free SQL Command, so such a Command must accept a
            // trailing ORDER BY. CommandWhere is applied only in table mode.
            if (!string.IsNullOrWhiteSpace(CommandOrderBy))
            {
                select.AppendFormat(" ORDER BY {0}", CommandOrderBy);
            }


            using (var cn = new OdbcConnection(ConnectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open) cn.Open();
                using (var cmd = new OdbcCommand(select.ToString(), cn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandTimeout = CommandTimeout;
                    using (var data = cmd.ExecuteReader())
                    {
                        if (data != null && data.HasRows)
                        {
                            while (data.Read())
                            {
                                var item = dt.NewRow();
                                foreach (var column in includedColumns)
                                {
                                    var mappedDestination = map.MapColumnToDestination(column);
                                    // Values are read by the mapped source name and stored under
                                    // the schema column name, converted to the schema type.
                                    item[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(data[mappedDestination], column.DataType);
                                }

                                // ABORT means the store will take no more rows. Cancelling the
                                // command stops the provider from streaming the rest before the
                                // reader is disposed.
                                if (dt.Rows.Add(item) == DataTableStore.ABORT)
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

        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            // Composite keys cannot be expressed as a single IN list, so they go to the base
            // implementation.
            if (keyset.IsCompositeKeySet)
                return base.GetDataTable(dt, keyset);

            // KeyValues must be a List<object>, or the cast throws. An empty key set returns dt
            // unchanged without opening a connection.
            if (!((List<object>)keyset.KeyValues).Any())
                return dt; // No Items...

            var map = new DataSchemaMapping(SchemaMap, Side);
            var includedColumns = SchemaMap.GetIncludedColumns();

            var select = new StringBuilder();

            if (IsSqlMode)
            {
                select.Append(Command);
            }
            else
            {
                select.Append("SELECT ");
                var notFirst = false;

                foreach (var item in includedColumns)
                {
                    if (notFirst)
                    {
                        select.Append(", ");
                    }

                    var mappedColumn = GetMappedSourceColumn(item.ColumnName);
                    select.AppendFormat("{0}{1}{2}", StartQuoteChar, mappedColumn, EndQuoteChar);
                    notFirst = true;
                }

                select.AppendFormat(" FROM {0}", SourceTable);
            }

            var selectQuery = select.ToString();

            // Each chunk of keys becomes one IN list with one marker per value, so the chunk size
            // caps the parameter count of a single command. Chunks run in parallel, and their rows
            // reach dt in no fixed order. ORDER BY sorts only within one chunk.
            Parallel.ForEach(
                ((List<object>)keyset.KeyValues).ChunkList(500),
                new ParallelOptions { MaxDegreeOfParallelism = pOptions.MaxThreads }, // Throttle us.
                () =>
                {
                    var cn = new OdbcConnection(ConnectionString.GetConnectionString());
                    if (cn.State != ConnectionState.Open) cn.Open();
                    return cn;
                },
                (valueset, state, connection) =>
                {
                    var qry = new StringBuilder(selectQuery);

                    var mappedColumn = map.MapColumnToDestination(keyset.KeyColumn);

                    var valueList = valueset.ToList();

                    var inString = string.Empty;
                    for (var i = 0; i < valueList.Count; i++)
                    {
                        if (i > 0)
                            inString += ",";

                        // With the default marker "?" the format has no placeholder, so every
                        // value gets a bare "?"; a marker such as "@p{0}" gives "@p0,@p1,...". OLE
                        // DB binds text parameters by position, so markers and parameters must
                        // stay in the same order.
                        inString += String.Format(ParameterMarker, i);
                    }

                    // This WHERE is appended in SQL mode too. A Command used with keyed reads must
                    // be a statement that can take a trailing WHERE clause.
                    if (!string.IsNullOrEmpty(CommandWhere))
                    {
                        qry.AppendFormat(" WHERE ({0})", CommandWhere);
                        qry.AppendFormat(" AND {0}{1}{2} IN ({3})", StartQuoteChar, mappedColumn, EndQuoteChar, inString);
                    }
                    else
                    {
                        qry.AppendFormat(" WHERE {0}{1}{2} IN ({3})", StartQuoteChar, mappedColumn, EndQuoteChar, inString);
                    }

                    if (!string.IsNullOrEmpty(CommandOrderBy))
                    {
                        qry.AppendFormat(" ORDER BY {0}", CommandOrderBy);
                    }

                    using (var cmd = new OdbcCommand(qry.ToString(), connection))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = CommandTimeout;

                        for (var i = 0; i < valueList.Count; i++)
                        {
                            // The names are only labels. Binding follows the order of Add, which
                            // matches the marker order built above.
                            cmd.Parameters.AddWithValue($"@p{i}", valueList[i]);
                        }

                        using (var data = cmd.ExecuteReader())
                        {
                            if (data != null && data.HasRows)
                            {
                                while (data.Read())
                                {
                                    var item = dt.NewRow();
                                    foreach (var column in includedColumns)
                                    {
                                        var mappedDestination = map.MapColumnToDestination(column);
                                        item[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(data[mappedDestination], column.DataType);
                                    }

                                    if (dt.Rows.Add(item) == DataTableStore.ABORT)
                                    {
                                        cmd.Cancel();
                                        // Break keeps further chunks from starting, but chunks
                                        // already running on other workers still add their rows.
                                        state.Break();
                                        return connection;
                                    }
                                }
                            }
                        }
                    }

                    return connection;
                },
                (connection) => connection.Dispose()
            );

            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            // In SQL mode there is no single table to write to, so writes go to
            // NullWriterDataSourceProvider.
            return IsSqlMode ? new NullWriterDataSourceProvider { SchemaMap = SchemaMap } : (IDataSourceWriter)new OdbcDataSourceWriter(SourceTable) { SchemaMap = SchemaMap };
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            // These names must match the cases in Initialize. The connection string is stored as
            // SafeConnectionString. The timeout uses the invariant culture so it reads back as a
            // plain integer.
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ConnectionString", ConnectionString.SafeConnectionString, GetConfigKey("ConnectionString")),
                new ProviderParameter("SourceTable", SourceTable, GetConfigKey("SourceTable")),
                new ProviderParameter("StartQuoteChar", StartQuoteChar, GetConfigKey("StartQuoteChar")),
                new ProviderParameter("EndQuoteChar", EndQuoteChar, GetConfigKey("EndQuoteChar")),
                new ProviderParameter("ParameterMarker", ParameterMarker, GetConfigKey("ParameterMarker")),
                new ProviderParameter("Command", Command, GetConfigKey("Command")),
                new ProviderParameter("CommandWhere", CommandWhere, GetConfigKey("CommandWhere")),
                new ProviderParameter("CommandOrderBy", CommandOrderBy, GetConfigKey("CommandOrderBy")),
                new ProviderParameter("CommandTimeout", CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey("CommandTimeout")),
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var item in parameters)
            {
                // The config key is recorded for every parameter, even for names the switch
                // ignores.
                AddConfigKey(item.Name, item.ConfigKey);
                switch (item.Name)
                {
                    case "RegistryKey":
                        RegistryKey = item.Value;
                        break;

                    case "ConnectionString":
                        // SecurityService must be set before Initialize runs.
                        ConnectionString = new DataSyncSqlConnectionString(SecurityService, item.Value);
                        break;

                    case "SourceTable":
                        SourceTable = item.Value;
                        break;

                    case "StartQuoteChar":
                        StartQuoteChar = item.Value;
                        break;

                    case "EndQuoteChar":
                        EndQuoteChar = item.Value;
                        break;

                    case "ParameterMarker":
                        ParameterMarker = item.Value;
                        break;

                    case "Command":
                        Command = item.Value;
                        break;

                    case "CommandWhere":
                        CommandWhere = item.Value;
                        break;

                    case "CommandOrderBy":
                        CommandOrderBy = item.Value;
                        break;

                    case "CommandTimeout":
                        // An unparseable timeout leaves the current value, which is 90 unless set
                        // before.
                        if (int.TryParse(item.Value, out var _commandTimeout))
                        {
                            CommandTimeout = _commandTimeout;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The view is created once and reused on later calls. Validate and GetReader read
        /// _connectionIf, so this method must run before them.
        /// </summary>
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentPanel = Control.FromHandle(parent);
            if (_connectionIf == null)
                _connectionIf = new OdbcServerConnectionView();

            _connectionIf.Font = parentPanel.Font;
            _connectionIf.Size = new System.Drawing.Size(parentPanel.Width, parentPanel.Height);
            _connectionIf.Location = new System.Drawing.Point(0, 0);
            _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties { ConnectionString = ConnectionString?.SafeConnectionString };
            _connectionIf.Dock = DockStyle.Fill;
            parentPanel.Controls.Add(_connectionIf);
        }

        public bool Validate()
        {
            try
            {
                ISqlSchemaProvider sqlProvider = new SqlSchemaOdbcProvider(new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString()).GetConnectionString(), null);
                sqlProvider.LoadDatabases();
                return true;
            }
            catch (Exception ex)
            {
                // Connection errors are shown to the user and reported as false rather than
                // thrown.
                MessageBox.Show(ex.Message, "ODBC Data Source Provider", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            return false;
        }

        public IDataSourceReader GetReader()
        {
            ISqlSchemaProvider dataProvider = new SqlSchemaOdbcProvider(new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString()).GetConnectionString(), null);
            using (var form = new FConnectBrowse(new SqlSchemaNavigatorControl(dataProvider)))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // No selected object means the user chose a statement, so the reader switches
                    // to SQL mode. Otherwise a table or view is read by its qualified name.
                    if (form.SelectedSqlObject == null)
                    {
                        ConnectionString = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString(form.SelectedSqlDatabase));
                        Command = form.SelectedSqlStatement;
                    }
                    else
                    {
                        ConnectionString = new DataSyncSqlConnectionString(SecurityService, _connectionIf.GetConnectionString(form.SelectedSqlObject.DatabaseName));
                        SourceTable = form.SelectedSqlObject.ToQualifiedName();
                    }

                    // Quote characters and the marker come from the schema provider, so the
                    // generated SQL matches that database.
                    StartQuoteChar = dataProvider.StartQuoteChar;
                    EndQuoteChar = dataProvider.EndQuoteChar;
                    ParameterMarker = dataProvider.ParameterMarker;
                    return this;
                }
            }
            // A cancelled dialog yields null.
            return null;
        }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // Only the connection string is taken from the library item. An unknown key leaves the
            // reader unchanged.
            var item = provider.Get(RegistryKey);
            if (item != null)
            {
                foreach (var p in item.Parameters)
                {
                    if (p.Name == "ConnectionString")
                    {
                        ConnectionString = new DataSyncSqlConnectionString(SecurityService, p.Value);
                    }
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("ConnectionString", ConnectionString.SafeConnectionString)
            };
        }

        public object GetRegistryInterface()
        {
            // Without a library key the reader itself serves as the registry interface.
            return string.IsNullOrEmpty(RegistryKey) ? this : (object)new OdbcDataSourceReaderWithRegistry(this);
        }

        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {

            // Entries in the lookup config override this reader's values. The table falls back to
            // the lookup source name.
            var sourceToRead = new OdbcDataSourceReader
            {
                ConnectionString = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(SecurityService, source.Config["ConnectionString"]) : ConnectionString,
                Command = source.Config.ContainsKey("Command") ? source.Config["Command"] : null,
                CommandWhere = source.Config.ContainsKey("CommandWhere") ? source.Config["CommandWhere"] : null,
                CommandOrderBy = source.Config.ContainsKey("CommandOrderBy") ? source.Config["CommandOrderBy"] : null,
                CommandTimeout = CommandTimeout,
                StartQuoteChar = StartQuoteChar,
                EndQuoteChar = EndQuoteChar,
                ParameterMarker = this.ParameterMarker,
                SourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name
            };

            sourceToRead.Initialize(SecurityService);

            var schema = sourceToRead.GetDefaultDataSchema();

            // The schema is narrowed to the requested columns by case-insensitive name. Requested
            // names that are not found are dropped, and a name listed twice adds its field twice.
            sourceToRead.SchemaMap = new DataSchema();

            foreach (var field in schema.Map)
            {
                foreach (var column in columns)
                {
                    if (field.ColumnName.Equals(column, StringComparison.OrdinalIgnoreCase))
                    {
                        sourceToRead.SchemaMap.Map.Add(field.Copy());
                    }
                }
            }

            return sourceToRead.GetDataTable();
        }

        public object GetLookupValue(DataLookupSource source, string column, IDictionary<string, object> conditions)
        {
            var connectionString = source.Config.ContainsKey("ConnectionString") ? new DataSyncSqlConnectionString(SecurityService, source.Config["ConnectionString"]) : ConnectionString;
            var sourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name;
            var commandTimeout = CommandTimeout;

            // As in GetDataTable, the table name is used as stored, already quoted. conditions
            // must hold at least one entry to complete the WHERE clause.
            var query = $"SELECT {StartQuoteChar}{column}{EndQuoteChar} FROM {sourceTable} WHERE ";
            var count = 0;

            foreach (var item in conditions.Keys)
            {
                if (count > 0) query += " AND ";
                // count++ numbers the markers 0, 1, 2 and so on. The count is reset below so that
                // the parameters are added in the same key order.
                query += $"{StartQuoteChar}{item}{EndQuoteChar} = {string.Format(ParameterMarker, count++)}";
            }

            using (var cn = new OdbcConnection(connectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open) cn.Open();
                using (var cmd = new OdbcCommand(query, cn))
                {
                    cmd.CommandTimeout = commandTimeout;
                    cmd.CommandType = CommandType.Text;

                    count = 0;
                    foreach (var item in conditions.Keys)
                    {
                        cmd.Parameters.AddWithValue($"@p{count++}", conditions[item]);
                    }

                    var result = cmd.ExecuteScalar();
                    // A NULL column value becomes null, so a NULL value and a missing row look the
                    // same to the caller.
                    return result == DBNull.Value ? null : result;
                }
            }
        }

        public object ExecuteScalar(string sql, params object[] parameters)
        {
            using (var cn = new OdbcConnection(ConnectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open) cn.Open();
                using (var cmd = new OdbcCommand(sql, cn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;
                    for (var count = 0; count < parameters.Length; count++)
                    {
                        cmd.Parameters.AddWithValue("@p" + count, parameters[count]);
                    }
                    // Unlike GetLookupValue, DBNull is returned as it is.
                    return cmd.ExecuteScalar();
                }
            }
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            using (var cn = new OdbcConnection(ConnectionString.GetConnectionString()))
            {
                if (cn.State != ConnectionState.Open) cn.Open();
                using (var cmd = new OdbcCommand(sql, cn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    cmd.CommandType = CommandType.Text;
                    for (var count = 0; count < parameters.Length; count++)
                    {
                        cmd.Parameters.AddWithValue("@p" + count, parameters[count]);
                    }
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        public bool UpdateSourceRow(string column, object value, DataCompareItemInvariant item)
        {
            var uniqueColumns = SchemaMap.GetUniqueColumns();

            // Updates locate a row by exactly one unique column, so zero or composite keys throw.
            if (uniqueColumns.Count != 1)
                throw new ArgumentException("Only 1 key column supported for this method.");

            // Marker 0 takes the new value and marker 1 takes the key, matching the order value,
            // item.Key passed below. The key column name depends on Side.
            var query = $"UPDATE {SourceTable} SET {StartQuoteChar}{column}{EndQuoteChar}={string.Format(ParameterMarker, 0)} WHERE {StartQuoteChar}{(Side == DataSchemaSide.A ? uniqueColumns[0].ColumnNameA : uniqueColumns[0].ColumnNameB)}{EndQuoteChar}={string.Format(ParameterMarker, 1)}";
            // True when at least one row was changed.
            return ExecuteNonQuery(query, value, item.Key) > 0;
        }

        public RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo
            {
                GroupName = "Database Connections",
                ConnectionGroupImage = RegistryImageEnum.Connection,
                ConnectionImage = RegistryImageEnum.Database,
                QueryTool = true
            };
        }

        public RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var dataType = Core.InstanceHelper.GetTypeNameString(GetType());

            var queryRoot = new RegistryFolderType
            {
                DataType = dataType,
                Image = RegistryImageEnum.Query,
                Preview = false,
                ParameterName = "Command"
            };

            // The query folder holds a single entry with an empty key.
            queryRoot.AddFolderItem("", "SQL Query");

            queryRoot.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            queryRoot.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            queryRoot.AddConnectionParameter("ParameterMarker", ParameterMarker);

            var tableFolder = new RegistryFolder
            {
                FolderName = "Tables",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = new RegistryFolderType
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = dataType,
                    Image = RegistryImageEnum.TableObject
                }
            };

            tableFolder.FolderObjectType.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            tableFolder.FolderObjectType.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            tableFolder.FolderObjectType.AddConnectionParameter("ParameterMarker", ParameterMarker);

            var viewFolder = new RegistryFolder
            {
                FolderName = "Views",
                Image = RegistryImageEnum.Folder,
                Completed = true,
                FolderObjectType = new RegistryFolderType
                {
                    Preview = true,
                    ParameterName = "SourceTable",
                    DataType = dataType,
                    Image = RegistryImageEnum.Query
                }
            };

            viewFolder.FolderObjectType.AddConnectionParameter("StartQuoteChar", StartQuoteChar);
            viewFolder.FolderObjectType.AddConnectionParameter("EndQuoteChar", EndQuoteChar);
            viewFolder.FolderObjectType.AddConnectionParameter("ParameterMarker", ParameterMarker);

            ISqlSchemaProvider dataProvider = new SqlSchemaOdbcProvider(ConnectionString.GetConnectionString(), null);
            var database_name = dataProvider.GetDatabaseName();
            // SingleOrDefault throws if two databases share the name, and gives null if none
            // matches.
            var database = dataProvider.LoadDatabases().Where(p => p.Name == database_name).SingleOrDefault();

            foreach (var table in dataProvider.LoadTables(database))
            {
                // The item key is the qualified name. The label drops the schema prefix when the
                // schema is empty.
                tableFolder.AddFolderItem(table.ToQualifiedName(), string.IsNullOrEmpty(table.Schema) ? table.Name : table.Schema + "." + table.Name);
            }

            foreach (var view in dataProvider.LoadViews(database))
            {
                viewFolder.AddFolderItem(view.ToQualifiedName(), string.IsNullOrEmpty(view.Schema) ? view.Name : view.Schema + "." + view.Name);
            }

            return new RegistryViewContainer(queryRoot, tableFolder, viewFolder);
        }

        public object GetRegistryViewConfigurationInterface()
        {
            return null;
        }
    }
}
