using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using Belverel.DataSync.Engine;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.SQLite
{
    /// <summary>
    /// Reads one table of an SQLite database file and hands out the SqLiteDataSourceWriter for it.
    /// Runs on Mono.Data.Sqlite over the system libsqlite3.
    /// </summary>
    [ProviderInfo(Name = "SQLite Database", Description = "Connects to a table in an SQLite Database file", Group = "SQL")]
    public class SqliteDataSourceReader : DataReaderProviderBase, IDataSourceRegistry, IDataSourceSetup
    {
        [Category("Connection")]
        [Description("The SQLite Connection String, e.g. Data Source=\"c:\\data\\db.sqlite\"")]
        public string ConnectionString { get; set; }

        [Category("Connection")]
        [Description("The Table to read from and write to.")]
        public string SourceTable { get; set; }

        [Category("Connection")]
        [Description("The Command Timeout.")]
        public int CommandTimeout { get; set; } = 90;

        [Category("Writer")]
        [Description("Number of rows per committed transaction (0 = no transaction).")]
        public int Transaction { get; set; }

        [Category("Writer")]
        [Description("The column that receives the source Blob data.")]
        public string BlobColumn { get; set; }

        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey { get; set; }

        public override DataSchema GetDefaultDataSchema()
        {
            // With no table configured there is nothing to query and an empty schema is returned.
            if (string.IsNullOrEmpty(SourceTable))
            {
                return new DataSchema();
            }

            using (var cn = new SqliteConnection(ConnectionString))
            {
                cn.Open();

                var dt = new DataTable { TableName = CleanTableName(SourceTable) };

                using (var cmd = new SqliteCommand($"SELECT * FROM {SourceTable}", cn))
                {
                    cmd.CommandTimeout = CommandTimeout;

                    using (var adapter = new SqliteDataAdapter(cmd))
                    {
                        // FillSchema reads only the column metadata, so no data rows are fetched.
                        adapter.FillSchema(dt, SchemaType.Source);
                        // Mono.Data.Sqlite types REAL as Single, but SQLite keeps an 8-byte float.
                        foreach (DataColumn c in dt.Columns) if (c.DataType == typeof(float)) c.DataType = typeof(double);
                        return new DataSchema(dt);
                    }
                }
            }
        }

        public override DataTableStore GetDataTable(DataTableStore dt)
        {
            var mapping = new DataSchemaMapping(SchemaMap, Side);
            var includedColumns = SchemaMap.GetIncludedColumns();

            var selectQuery = new StringBuilder();

            selectQuery.Append("SELECT ");
            var notFirst = false;

            foreach (var column in includedColumns)
            {
                if (notFirst) selectQuery.Append(", ");

                selectQuery.AppendFormat("[{0}]", GetMappedSourceColumn(column.ColumnName));

                notFirst = true;
            }

            selectQuery.AppendFormat(" FROM {0}", SourceTable);

            using (var cn = new SqliteConnection(ConnectionString))
            {
                cn.Open();

                using (var cmd = new SqliteCommand(selectQuery.ToString(), cn))
                {
                    cmd.CommandTimeout = CommandTimeout;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = dt.NewRow();

                            foreach (var column in includedColumns)
                            {
                                // Values are read by the mapped source column name, while rows are
                                // stored under the schema column name.
                                var m = mapping.MapColumnToDestination(column);

                                var value = reader[m];
                                row[column.ColumnName] = DataSchemaTypeConverter.ConvertTo(value is float ? reader.GetDouble(reader.GetOrdinal(m)) : value, column.DataType);
                            }

                            if (dt.Rows.Add(row) == DataTableStore.ABORT)
                            {
                                return dt;
                            }
                        }
                    }
                }
            }

            return dt;
        }

        public override IDataSourceWriter GetWriter()
        {
            return new SqLiteDataSourceWriter(SourceTable) { SchemaMap = SchemaMap };
        }

        /// <summary>
        /// Builds a CREATE TABLE script for the included columns of the schema, using the A side
        /// column names and SQLite type names.
        /// </summary>
        public string GetTableScript(DataSchema schema, string tableName)
        {
            var script = new StringBuilder();

            script.AppendFormat("CREATE TABLE [{0}] (\r\n", EscapeName(tableName));

            var hasValue = false;
            var keys = new List<string>();

            foreach (var field in schema.GetIncludedColumns())
            {
                if (string.IsNullOrEmpty(field.ColumnNameA))
                    continue;

                if (hasValue)
                    script.Append(",\r\n");

                script.AppendFormat("[{0}] ", EscapeName(field.ColumnNameA));

                switch (field.DataType.Name.ToLower())
                {
                    case "boolean":
                    case "byte":
                    case "int16":
                    case "int32":
                    case "int64":
                        script.Append("INTEGER"); break;
                    case "double":
                    case "single":
                        script.Append("REAL"); break;
                    case "decimal":
                        script.Append("NUMERIC"); break;
                    case "datetime":
                    case "datetimeoffset":
                        script.Append("DATETIME"); break;
                    case "byte[]":
                        script.Append("BLOB"); break;
                    default:
                        script.Append("TEXT"); break;
                }

                if (field.AllowNull && !field.Unique)
                    script.Append(" NULL");
                else
                    script.Append(" NOT NULL");

                if (field.Unique)
                    keys.Add($"[{EscapeName(field.ColumnNameA)}]");

                hasValue = true;
            }

            if (keys.Any())
                script.AppendFormat(",\r\nPRIMARY KEY ({0})", string.Join(", ", keys));

            script.Append(")\r\n");

            return script.ToString();
        }

        public int ExecuteNonQuery(string sql)
        {
            using (var cn = new SqliteConnection(ConnectionString))
            {
                cn.Open();

                using (var cmd = new SqliteCommand(sql, cn))
                {
                    cmd.CommandTimeout = CommandTimeout;
                    return cmd.ExecuteNonQuery();
                }
            }
        }

        private static string EscapeName(string name)
        {
            return name == null ? name : name.Replace("]", "]]");
        }

        public override List<ProviderParameter> GetInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("RegistryKey", RegistryKey),
                new ProviderParameter("ConnectionString", ConnectionString, GetConfigKey(nameof(ConnectionString))),
                new ProviderParameter("SourceTable", SourceTable, GetConfigKey(nameof(SourceTable))),
                new ProviderParameter("CommandTimeout", CommandTimeout.ToString(CultureInfo.InvariantCulture), GetConfigKey(nameof(CommandTimeout))),
                new ProviderParameter("Transaction", Transaction.ToString(CultureInfo.InvariantCulture), GetConfigKey(nameof(Transaction))),
                new ProviderParameter("BlobColumn", BlobColumn, GetConfigKey(nameof(BlobColumn)))
            };
        }

        public override void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var parameter in parameters)
            {
                AddConfigKey(parameter.Name, parameter.ConfigKey);
                switch (parameter.Name)
                {
                    case "RegistryKey":
                        RegistryKey = parameter.Value;
                        break;
                    case "ConnectionString":
                        ConnectionString = parameter.Value;
                        break;
                    case "SourceTable":
                        SourceTable = parameter.Value;
                        break;
                    case "CommandTimeout":
                        if (int.TryParse(parameter.Value, out var ct))
                            CommandTimeout = ct;
                        break;
                    case "Transaction":
                        if (int.TryParse(parameter.Value, out var t))
                            Transaction = t;
                        break;
                    case "BlobColumn":
                        BlobColumn = parameter.Value;
                        break;
                }
            }
        }

        public void InitializeFromRegistry(IDataSourceRegistryProvider provider)
        {
            var item = provider.Get(RegistryKey);

            if (item != null)
            {
                // Only the connection comes from the registry entry; the table stays as it is.
                foreach (var p in item.Parameters)
                {
                    switch (p.Name)
                    {
                        case "ConnectionString":
                            ConnectionString = p.Value;
                            break;
                    }
                }
            }
        }

        public List<ProviderParameter> GetRegistryInitializationParameters()
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("ConnectionString", ConnectionString)
            };
        }

        public object GetRegistryInterface()
        {
            if (string.IsNullOrEmpty(RegistryKey))
            {
                return GetConfigurationInterface();
            }

            return new SqliteDataSourceReaderWithRegistry(this);
        }

        // The Studio's Connect dialog hosts the setup in its panel: the reader's own properties in a grid.
        public void DisplayConfigurationUI(IntPtr parent)
        {
            var parentControl = System.Windows.Forms.Control.FromHandle(parent);
            parentControl.Controls.Add(new System.Windows.Forms.PropertyGrid { SelectedObject = this, Dock = System.Windows.Forms.DockStyle.Fill, Font = parentControl.Font });
        }

        public bool Validate()
        {
            return !string.IsNullOrEmpty(ConnectionString) && !string.IsNullOrEmpty(SourceTable);
        }

        public IDataSourceReader GetReader()
        {
            return this;
        }
    }

    /// <summary>
    /// Property-grid view of a reader bound to a connection library entry: the connection comes
    /// from the library, so only the key and the table are shown.
    /// </summary>
    public class SqliteDataSourceReaderWithRegistry : DataReaderRegistryView<SqliteDataSourceReader>
    {
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }

        [Category("Connection")]
        [Description("The Table to read from and write to.")]
        public string SourceTable
        {
            get => _reader.SourceTable;
            set => _reader.SourceTable = value;
        }

        public SqliteDataSourceReaderWithRegistry(SqliteDataSourceReader reader) : base(reader)
        {
        }
    }
}
