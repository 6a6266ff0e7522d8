// Stand-in for SQL Server Compact's ADO.NET provider (System.Data.SqlServerCe), which no registry serves and is Windows-native.
// The database is a local SQLite file (Mono.Data.Sqlite over the system libsqlite3): the file named by the connection
// string's Data Source key. Only the members the schema browser calls: Open/Close, GetSchema, commands and an adapter.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection _inner = new SqliteConnection();
        private string _connectionString;

        public SqlCeConnection()
        {
        }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value;
                var builder = new DbConnectionStringBuilder { ConnectionString = value ?? string.Empty };
                string file = null;
                foreach (var key in "Data Source".Split('|'))
                {
                    if (builder.TryGetValue(key, out object v) && !string.IsNullOrEmpty(Convert.ToString(v)))
                    {
                        file = Convert.ToString(v);
                        break;
                    }
                }
                _inner.ConnectionString = file == null ? string.Empty : "Data Source=" + file + ";Version=3";
            }
        }

        public override string Database => "Database";

        public override string DataSource => _inner.DataSource;

        public override string ServerVersion => _inner.ServerVersion;

        public override ConnectionState State => _inner.State;

        public override void ChangeDatabase(string databaseName) => _inner.ChangeDatabase(databaseName);

        public override void Open() => _inner.Open();

        public override void Close() => _inner.Close();

        public override DataTable GetSchema() => _inner.GetSchema();

        public override DataTable GetSchema(string collectionName) => _inner.GetSchema(collectionName);

        public override DataTable GetSchema(string collectionName, string[] restrictionValues) => _inner.GetSchema(collectionName, restrictionValues);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => _inner.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter()
        {
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            var command = selectConnection.CreateCommand();
            command.CommandText = selectCommandText;
            SelectCommand = command;
        }
    }
}
