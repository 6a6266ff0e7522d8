/*
 * Reads rows from an Access database file over OleDb, either from a named table or from a free SQL
 * statement held in Command, and holds the settings used by the host's setup, connection-library
 * and lookup features. Each read builds a fresh connection string from FileName,
 * WorkgroupFileName, Username and Password, opens its own OleDbConnection, and converts each
 * reader value into the included columns of SchemaMap. Whether Command has any text decides the
 * mode everywhere: it replaces the generated SELECT, is wrapped for the schema query, and makes
 * GetWriter return a NullWriterDataSourceProvider. Settings arrive through Initialize,
 * InitializeFromRegistry, or the browse dialog in GetReader and ConnectFromRegistry, which sets
 * either Command or SourceTable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.UI.Navigator;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.Access
{
    [ProviderInfo(Name = "Microsoft Access Database", Description = "Connects to a Microsoft Access Database via OleDB", Group = "SQL", SortKey = 1200)]
    public class AccessDataSourceReader : DataReaderProviderBase, IDataSourceSetup, IDataSourceRegistry, IDataSourceLookup
    {
        /// <summary>
        /// Created on the first DisplayConfigurationUI call and reused afterwards, so later calls
        /// re-add the same control and grid to the new parent.
        /// </summary>
        private ConnectionInterface _connectionIf;
        /// <summary>
        /// Any non-empty Command selects SQL mode. SourceTable is then ignored by the read queries.
        /// </summary>
        private bool IsSqlMode => !string.IsNullOrEmpty(Command);

        [ReadOnly(false)]
        [Category("SQL")]
        [Description("The SQL Statement to use against the Database.")]
        [Editor(typeof(MultiLineEditor), typeof(UITypeEditor))]
        public string Command { get; set; }

        [ReadOnly(false)]
        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Placed inside single quotes in the Data Source part of the connection string, exactly as
        /// given.
        /// </summary>
        [Category("Connection")]
        [Description("The path to the Access Database mdb file.")]
        public string FileName { get; set; }

        [Category("Connection")]
        [Description("The path to the Access Database Workgroup file.")]
        public string WorkgroupFileName { get; set; }

        /// <summary>
        /// Read-only in the grid; the browse dialog fills it with the selected object's qualified
        /// name. It is appended to queries without brackets, so it must already be a usable name.
        /// </summary>
        [ReadOnly(true)]
        [Category("Connection")]
        [Description("The Object in the Database to use.")]
        public string SourceTable { get; set; }

        [Category("Connection")]
        [ReadOnly(true)]
        public string Username { get; set; }

        /// <summary>
        /// Hidden from the grid. With a workgroup file and a Username it is sent as the user
        /// password; with no workgroup file it becomes the database password.
        /// </summary>
        [Browsable(false)]
        public string Password { get; set; }

        /// <summary>
        /// Throws PlatformNotSupportedException off Windows. Example: a 64-bit process, FileName
        /// C:\a.mdb, no workgroup file and Password x gives "Provider=Microsoft.ACE.OLEDB.12.0;Data
        /// Source='C:\a.mdb';Persist Security Info=False;Jet OLEDB:Database Password=x;".
        /// </summary>
        public string ConnectionString()
        {
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                throw new PlatformNotSupportedException();
            var sb = new StringBuilder();

            // ACE 12.0 is chosen in every 64-bit process. Jet 4.0 is only reached from a 32-bit
            // process where Ace12Installed reports no ACE.
            if (Environment.Is64BitProcess || Ace12Installed.IsInstalled)
            {
                sb.Append("Provider=Microsoft.ACE.OLEDB.12.0;");
                sb.AppendFormat("Data Source='{0}';", FileName);

                if (!string.IsNullOrEmpty(WorkgroupFileName))
                {
                    sb.AppendFormat("Jet OLEDB:System Database='{0}';", WorkgroupFileName);
                    // With a workgroup file but an empty Username, neither User ID nor Password is
                    // added.
                    if (!string.IsNullOrEmpty(Username))
                    {
                        sb.AppendFormat("User ID={0};", Username);
                        sb.AppendFormat("Password={0};", Password);
                    }
                }
                else
                {
                    // With ACE and no workgroup file, Password is used as the database password.
                    sb.Append("Persist Security Info=False;");
                    if (!string.IsNullOrEmpty(Password))
                    {
                        sb.AppendFormat("Jet OLEDB:Database Password={0};", Password);
                    }
                }
            }
            else
            {
                // Same layout as the ACE branch, except that no Persist Security Info entry is
                // written.
                sb.Append("Provider=Microsoft.Jet.OLEDB.4.0;");
                sb.AppendFormat("Data Source='{0}';", FileName);

                if (!string.IsNullOrEmpty(WorkgroupFileName))
                {
                    sb.AppendFormat("Jet OLEDB:System Database='{0}';", WorkgroupFileName);
                    if (!string.IsNullOrEmpty(Username))
                    {
                        sb.AppendFormat("User ID={0};", Username);
                        sb.AppendFormat("Password={0};", Password);
                    }
                }
                else if (!string.IsNullOrEmpty(Password))
                {
                    sb.AppendFormat("Jet OLEDB:Database Password={0};", Password);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// CommandTimeout is in seconds for OleDbCommand, so reads default to 90 seconds until
        /// Initialize parses another value.
        /// </summary>
        public AccessDataSourceReader()
        {
            CommandTimeout = 90;
            SupportsIncrementalReconciliation = true;
        }

        /// <summary>
        /// Returns column metadata only. FillSchema runs the query in schema-only mode and opens
        /// and closes the connection itself, so no rows are read.
        /// </summary>
        public override DataSchema GetDefaultDataSchema()
        {
            var selectCommandText = $"SELECT * FROM {SourceTable}";

            if (IsSqlMode)
            {
                // Wraps the statement as a derived table. For example, Command "SELECT a FROM b"
                // becomes "SELECT * FROM (SELECT a FROM b) T1".
                selectCommandText = $"SELECT * FROM ({Command}) T1";
            }

            using (var conn = new OleDbConnection(ConnectionString()))
            {
                // The table is named from SourceTable in SQL mode as well.
                var tbl = new DataTable(CleanTableName(SourceTable));

                using (var command = new OleDbCommand(selectCommandText, conn))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = CommandTimeout;

                    using (var adapter = new OleDbDataAdapter(command))
                    {
                        adapter.FillSchema(tbl, SchemaType.Source);
                        return new DataSchema(tbl);
                    }
                }
            }
        }

        /// <summary>
        /// Fills dt with every row of the source. In table mode the SELECT lists only the SchemaMap
        /// included columns, each bracketed after GetMappedSourceColumn; columns Id and Name give
        /// "SELECT [Id], [Name] FROM Customers". In SQL mode Command runs unchanged, so it must
        /// return a column for each mapped name read below.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mappingProvider = new DataSchemaMapping(SchemaMap, Side);

            // Get our List of Mapped Columns
            var columns = SchemaMap.GetIncludedColumns();

            var selectCommandText = new StringBuilder();

            if (IsSqlMode)
            {
                selectCommandText.Append(Command);
            }
            else
            {
                selectCommandText.Append("SELECT ");
                // Puts a comma before every column except the first.
                var columnAdded = false;
                foreach (var item in columns)
                {
                    if (columnAdded)
                    {
                        selectCommandText.Append(", ");
                    }
                    var sourceColumn = GetMappedSourceColumn(item.ColumnName);

                    selectCommandText.AppendFormat("[{0}]", sourceColumn);

                    columnAdded = true;
                }

                selectCommandText.AppendFormat(" FROM {0}", SourceTable);
            }

            using (var conn = new OleDbConnection(ConnectionString()))
            {
                // A new OleDbConnection starts closed, so this always opens it.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                using (var command = new OleDbCommand(selectCommandText.ToString(), conn))
                {
                    command.CommandType = CommandType.Text;
                    command.CommandTimeout = CommandTimeout;

                    using (var dr = command.ExecuteReader())
                    {
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    var dataRow = dt.NewRow();

                                    foreach (var item in columns)
                                    {
                                        // The value is read from the reader under the mapped name,
                                        // converted to the column's DataType, and stored under the
                                        // destination ColumnName.
                                        var c = mappingProvider.MapColumnToDestination(item);

                                        dataRow[item.ColumnName] = DataSchemaTypeConverter.ConvertTo(dr[c], item.DataType);
                                    }

                                    // ABORT means the store wants no more rows. The command is
                                    // cancelled so the provider stops sending, and the using
                                    // blocks then close the reader and the connection.
                                    if (dt.Rows.Add(dataRow) == DataTableStore.ABORT)
                                    {
                                        command.Cancel();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Fetches only rows whose key is in keyset. Composite key sets go to the base
        /// implementation. An empty key list returns dt unchanged without connecting. The rest
        /// shares the query building of the unkeyed overload and adds a key filter per batch.
        /// </summary>
        public override DataTableStore GetDataTable(DataTableStore dt, DataTableKeySet keyset)
        {
            if (keyset.IsCompositeKeySet)
            {
                return base.GetDataTable(dt, keyset);
            }

            // If we don't have any Key Values, don't make a call to the server to get data!
            if (keyset.KeyValues.Any())
            {
                var mappingProvider = new DataSchemaMapping(SchemaMap, Side);

                // Get our List of Mapped Columns
                var columns = SchemaMap.GetIncludedColumns();

                var selectCommandText = new StringBuilder();
                if (IsSqlMode)
                {
                    selectCommandText.Append(Command);
                }
                else
                {
                    selectCommandText.Append("SELECT ");
                    var columnAdded = false;
                    foreach (var item in columns)
                    {
                        if (columnAdded)
                        {
                            selectCommandText.Append(", ");
                        }
                        var sourceColumn = GetMappedSourceColumn(item.ColumnName);
                        selectCommandText.AppendFormat("[{0}]", sourceColumn);

                        columnAdded = true;
                    }

                    selectCommandText.AppendFormat(" FROM {0}", SourceTable);
                }

                var queryString = selectCommandText.ToString();

                using (var conn = new OleDbConnection(ConnectionString()))
                {
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }

                    // Splits the keys into batches of at most 100, all run on one open connection.
                    // For example, 250 keys give three queries with 100, 100 and 50 parameters.
                    foreach (var keySetItem in keyset.KeyValues.ToList().ChunkList(100))
                    {
                        var queryText = new StringBuilder(queryString);

                        // Mapped the same way as the data columns, so the filter names the column
                        // as the reader sees it.
                        var column = mappingProvider.MapColumnToDestination(keyset.KeyColumn);

                        var keys = keySetItem.ToList();

                        var ids = string.Empty;

                        for (int i = 0; i < keys.Count; i++)
                        {
                            if (i > 0)
                            {
                                ids += ",";
                            }

                            // OleDb binds text-command parameters by position, so the @p names
                            // added below do not matter; only their order has to follow keys.
                            ids += $"?";
                        }

                        // In SQL mode the clause is appended directly after Command's text. For
                        // three keys this adds " WHERE [Id] IN (?,?,?)".
                        queryText.AppendFormat(" WHERE [{0}] IN ({1})", column, ids);

                        using (var command = new OleDbCommand(queryText.ToString(), conn))
                        {
                            command.CommandType = CommandType.Text;

                            for (int i = 0; i < keys.Count; ++i)
                            {
                                command.Parameters.AddWithValue($"@p{i}", keys[i]);
                            }

                            using (var dr = command.ExecuteReader())
                            {
                                if (dr != null)
                                {
                                    if (dr.HasRows)
                                    {
                                        while (dr.Read())
                                        {
                                            var dataRow = dt.NewRow();

                                            foreach (var item in columns)
                                            {
                                                var c = mappingProvider.MapColumnToDestination(item);

                                                dataRow[item.ColumnName] = DataSchemaTypeConverter.ConvertTo(dr[c], item.DataType);
                                            }

                                            if (dt.Rows.Add(dataRow) == DataTableStore.ABORT)
                                            {
                                                command.Cancel();
                                                // ABORT stops the read entirely; no later
                                                // batches run.
                                                return dt;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// In SQL mode there is no single table to write to, so a NullWriterDataSourceProvider is
        /// returned. Otherwise writes go to SourceTable through AccessDataSourceWriter, which
        /// shares this SchemaMap.
        /// </summary>
        public override IDataSourceWriter GetWriter()
        {
            if (IsSqlMode)
            {
                return new NullWriterDataSourceProvider { SchemaMap = SchemaMap };
            }

            return new AccessDataSourceWriter(SourceTable) { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Get a List of Initialization Parameters to Run this provider
        /// </summary>
        /// <returns></returns>
        public override List<ProviderParameter> GetInitializationParameters()
        {
            // Each entry except RegistryKey carries the config key that Initialize recorded with
            // AddConfigKey. CommandTimeout is written with the invariant culture for the
            // int.TryParse in Initialize.
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey) ,
                new ProviderParameter("FileName", FileName, GetConfigKey("FileName")),
                new ProviderParameter("WorkgroupFileName", WorkgroupFileName, GetConfigKey("WorkgroupFileName")),
                new ProviderParameter("Username", Username, GetConfigKey("Username")),
                new ProviderParameter("Password", Password, GetConfigKey("Password")),
                new ProviderParameter("SourceTable", SourceTable, GetConfigKey("SourceTable")),
                new ProviderParameter("Command", Command, GetConfigKey("Command")),
                new ProviderParameter("CommandTimeout", CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey("CommandTimeout"))
            };
        }
        
        /// <summary>
        /// Initialize this Provider from Parameters
        /// </summary>
        /// <returns></returns>
        public override void Initialize(List<ProviderParameter> parameters)
        {
            // A config key is recorded even for names the switch ignores. A CommandTimeout that
            // does not parse leaves the current value, 90 by default.
            foreach (var item in parameters)
            {
                AddConfigKey(item.Name, item.ConfigKey);

                switch (item.Name)
                {
                    case "RegistryKey":
                        RegistryKey = item.Value;
                        break;

                    case "FileName":
                        FileName = item.Value;
                        break;

                    case "WorkgroupFileName":
                        WorkgroupFileName = item.Value;
                        break;

                    case "Username":
                        Username = item.Value;
                        break;

                    case "Password":
                        Password = item.Value;
                        break;

                    case "SourceTable":
                        SourceTable = item.Value;
                        break;

                    case "Command":
                        Command = item.Value;
                        break;

                    case "CommandTimeout":
                        if (int.TryParse(item.Value, out var val))
                        {
                            CommandTimeout = val;
                        }
                        break;
                }
            }
        }

        #region IDataSourceRegistry

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            // Copies only the file, workgroup and credential values from the library entry;
            // Command, SourceTable and CommandTimeout keep their values. If there is no entry,
            // nothing changes.
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                foreach (var initparam in item.Parameters)
                {
                    switch (initparam.Name)
                    {
                        case "FileName":
                            FileName = initparam.Value;
                            break;
                        case "WorkgroupFileName":
                            WorkgroupFileName = initparam.Value;
                            break;
                        case "Username":
                            Username = initparam.Value;
                            break;
                        case "Password":
                            Password = initparam.Value;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the library connection, then browses that database. OK stores either the typed
        /// statement in Command or the chosen object in SourceTable and returns this; any other
        /// result returns null. Setting one of the two does not clear the other.
        /// </summary>
        public IDataSourceReader ConnectFromRegistry(IDataSourceRegistryProvider provider)
        {
            InitializeFromRegistry(provider);

            var schemaNavigator = new SqlSchemaNavigatorControl(new SqlSchemaAccessDbProvider(ConnectionString()));

            using (var form = new FConnectBrowse(schemaNavigator))
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    // If no SQL Object is Selected use the SQL
                    if (form.SelectedSqlObject == null)
                    {
                        Command = form.SelectedSqlStatement;
                    }
                    else
                    {
                        SourceTable = form.SelectedSqlObject.ToQualifiedName();
                    }

                    return this;
                }
            }
            return null;
        }

        /// <summary>
        /// With no RegistryKey the reader itself is used. Otherwise it is wrapped in
        /// AccessDataSourceReaderWithRegistry, which shows the library-supplied connection fields
        /// as read-only.
        /// </summary>
        public object GetRegistryInterface()
        {
            return string.IsNullOrEmpty(RegistryKey) ? (object)this : new AccessDataSourceReaderWithRegistry(this);
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            // These are the same four connection values that InitializeFromRegistry reads back.
            return new List<ProviderParameter>
            {
                new ProviderParameter("FileName", FileName) ,
                new ProviderParameter("Username", Username),
                new ProviderParameter("Password", Password),
                new ProviderParameter("WorkgroupFileName", WorkgroupFileName)
            };
        }

        #endregion IDataSourceRegistry

        #region IDataSourceLookup

        public DataTableStore GetLookupTable(DataLookupSource source, List<string> columns)
        {
            // A separate reader serves the lookup. Each setting comes from source.Config when
            // present and otherwise from this reader, except that Command falls back to null and
            // SourceTable to source.Name.
            var reader = new AccessDataSourceReader
            {
                FileName = source.Config.ContainsKey("FileName") ? source.Config["FileName"] : FileName,
                WorkgroupFileName = source.Config.ContainsKey("WorkgroupFileName") ? source.Config["WorkgroupFileName"] : WorkgroupFileName,
                Username = source.Config.ContainsKey("Username") ? source.Config["Username"] : Username,
                Password = source.Config.ContainsKey("Password") ? source.Config["Password"] : Password,
                Command = source.Config.ContainsKey("Command") ? source.Config["Command"] : null,
                CommandTimeout = source.Config.ContainsKey("CommandTimeout") ? DataSchemaTypeConverter.ConvertTo<int>(source.Config["CommandTimeout"]) : CommandTimeout,
                SourceTable = source.Config.ContainsKey("SourceTable") ? source.Config["SourceTable"] : source.Name
            };

            reader.Initialize(SecurityService);

            var schema = reader.GetDefaultDataSchema();
            // The schema is narrowed to the requested columns, matched ignoring case, so only
            // those are selected. A name listed twice adds its column twice.
            reader.SchemaMap = new DataSchema();

            foreach (var item in schema.Map)
            {
                foreach (var colName in columns)
                {
                    if (item.ColumnName.Equals(colName, StringComparison.OrdinalIgnoreCase))
                    {
                        reader.SchemaMap.Map.Add(item.Copy());
                    }
                }
            }

            return reader.GetDataTable();
        }

        #endregion IDataSourceLookup

        /// <summary>
        /// Display the Connection Setup UI.
        /// </summary>
        /// <param name="parent"></param>
        public void DisplayConfigurationUI(IntPtr parentHandle)
        {
            // The grid is filled, sized and docked into the parent, taking the parent's font.
            var parent = Control.FromHandle(parentHandle);

            if (_connectionIf == null)
            {
                _connectionIf = new ConnectionInterface();
                // The grid edits a ConnectionProperties object built over this reader, not the
                // reader itself.
                _connectionIf.PropertyGrid.SelectedObject = new ConnectionProperties(this);
            }

            _connectionIf.Font = parent.Font;
            _connectionIf.Size = new Size(parent.Width, parent.Height);
            _connectionIf.Location = new Point(0, 0);
            _connectionIf.Dock = DockStyle.Fill;
            parent.Controls.Add(_connectionIf);
        }

        /// <summary>
        /// Validate this Provide can access the Data Source defined
        /// </summary>
        /// <returns></returns>
        public bool Validate()
        {
            // Returns true only when FileName is set, the file exists, and the schema provider can
            // load databases over the built connection string. A missing file returns false with
            // no message; any exception is shown in a message box and also returns false.
            try
            {
                if (!string.IsNullOrEmpty(FileName))
                {
                    if (File.Exists(FileName))
                    {
                        var provider = new SqlSchemaAccessDbProvider(ConnectionString());
                        provider.LoadDatabases();

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Access Database", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return false;
        }

        /// <summary>
        /// Setup and Connect a DataSource Reader, return a ProviderBase if successful or null if connection ended.
        /// </summary>
        /// <returns></returns>
        public IDataSourceReader GetReader()
        {
            // Same dialog flow as ConnectFromRegistry, but it uses the current settings instead of
            // loading a library entry first.
            var schemaNavigator = new SqlSchemaNavigatorControl(new SqlSchemaAccessDbProvider(ConnectionString()));

            using (var browseTables = new FConnectBrowse(schemaNavigator))
            {
                if (browseTables.ShowDialog() == DialogResult.OK)
                {
                    // If no SQL Object is Selected use the SQL
                    if (browseTables.SelectedSqlObject == null)
                    {
                        Command = browseTables.SelectedSqlStatement;
                    }
                    else
                    {
                        SourceTable = browseTables.SelectedSqlObject.ToQualifiedName();
                    }
                    return this;
                }
            }
            return null;
        }
    }
}
