/*
 * Copies rows from a table or query on one SQL Server to a table on another, driven by NAnt
 * attributes. ExecuteTask reads the whole source result into a DataTable over OleDb. CopyData then
 * opens the destination and, inside one transaction, disables self-referencing foreign keys,
 * optionally empties the table, turns identity insert on and runs one parameterized INSERT per
 * row. It then undoes the identity and key changes and commits. GetInsertStatement and the per-row
 * parameter loop must skip the same timestamp columns in the same order, because values are
 * matched by column position.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.MsSql;
using NAnt.Core;
using NAnt.Core.Attributes;

namespace Belverel.SQLTools.Tasks
{
    /// <summary>
    /// Copies Data from One Server to Another.
    /// </summary>
    /// <example>
    ///   <para>Copies Data from One Server to Another.</para>
    ///   <code>
    ///     <![CDATA[
    /// <sqlcopydata 
    ///   srcServer="SQLBox1\SQLEXPRESS"
    ///   srcDatabaseName="AdventureWorks"
    ///   srcTable="Product"
    ///   dstServer="SQLBox2\SQLEXPRESS"
    ///   dstDatabaseName="Destination"
    ///   dstTable="Product"
    ///   dstDeleteTable="true"
    /// />        
    /// ]]>
    ///   </code>
    /// </example>
    [TaskName("sqlcopydata")]
    public class SqlCopyDataTask : Task {

        private string _dstServer;
        private string _dstServerUsername;
        private string _dstServerPassword;
        /// <summary>
        /// Passed to the destination connection as its network library; used unless the build file
        /// sets dstServerNetworkLibrary.
        /// </summary>
        private string _dstServerNetworkLibrary = "DBNMPNTW";
        private string _dstDatabaseName;
        private string _dstTable;
        private bool _dstDeleteTable;

        private string _srcServer;
        private string _srcServerUsername;
        private string _srcServerPassword;
        /// <summary>
        /// Same default, used for the source connection.
        /// </summary>
        private string _srcServerNetworkLibrary = "DBNMPNTW";
        private string _srcDatabaseName;
        private string _srcTable;
        private string _srcSelectQuery;        

        /// <summary>
        /// Destination Server Network Library - Defaults to Named Pipes.
        /// </summary>
        [TaskAttribute("dstServerNetworkLibrary", Required = false)]
        public string DstServerNetworkLibrary
        {
            get { return _dstServerNetworkLibrary; }
            set { _dstServerNetworkLibrary = value; }
        }

        /// <summary>
        /// Delete the existing table data before copying the new data.
        /// </summary>
        [TaskAttribute("dstDeleteTable", Required = true)]
        public bool DstDeleteTable
        {
            get { return _dstDeleteTable; }
            set { _dstDeleteTable = value; }
        }

        /// <summary>
        /// Destination Table Name [Database].[Owner].[Table].
        /// </summary>
        [TaskAttribute("dstTable", Required = false)]
        public string DstTable
        {
            get { return _dstTable; }
            set { _dstTable = value; }
        }

        /// <summary>
        /// Destination Database Name.
        /// </summary>
        [TaskAttribute("dstDatabaseName", Required = true)]
        public string DstDatabaseName
        {
            get { return _dstDatabaseName; }
            set { _dstDatabaseName = value; }
        }
        
        /// <summary>
        /// Destination Server Password.
        /// </summary>
        [TaskAttribute("dstServerPassword", Required = false)]
        public string DstServerPassword
        {
            get { return _dstServerPassword; }
            set { _dstServerPassword = value; }
        }

        /// <summary>
        /// Destination Server Username.
        /// </summary>
        [TaskAttribute("dstServerUsername", Required = false)]
        public string DstServerUsername
        {
            get { return _dstServerUsername; }
            set { _dstServerUsername = value; }
        }

        /// <summary>
        /// Destination Server Name.
        /// </summary>
        [TaskAttribute("dstServer", Required = true)]
        public string DstServer
        {
            get { return _dstServer; }
            set { _dstServer = value; }
        }

        /// <summary>
        /// Source Server Network Library - Defaults to Named Pipes.
        /// </summary>
        [TaskAttribute("srcServerNetworkLibrary", Required = false)]
        public string SrcServerNetworkLibrary
        {
            get { return _srcServerNetworkLibrary; }
            set { _srcServerNetworkLibrary = value; }
        }

        /// <summary>
        /// SQL Query to select data from the data source.
        /// </summary>
        [TaskAttribute("srcSelectQuery", Required = false)]
        public string SrcSelectQuery
        {
            get { return _srcSelectQuery; }
            set { _srcSelectQuery = value; }
        }

        /// <summary>
        /// Source Table Name to select from.
        /// </summary>
        [TaskAttribute("srcTable", Required = false)]
        public string SrcTable
        {
            get { return _srcTable; }
            set { _srcTable = value; }
        }

        /// <summary>
        /// Source Database Name
        /// </summary>
        [TaskAttribute("srcDatabaseName", Required = true)]
        public string SrcDatabaseName
        {
            get { return _srcDatabaseName; }
            set { _srcDatabaseName = value; }
        }

        /// <summary>
        /// Source Server Password
        /// </summary>
        [TaskAttribute("srcServerPassword", Required = false)]
        public string SrcServerPassword
        {
            get { return _srcServerPassword; }
            set { _srcServerPassword = value; }
        }

        /// <summary>
        /// Source Server Username
        /// </summary>
        [TaskAttribute("srcServerUsername", Required = false)]
        public string SrcServerUsername
        {
            get { return _srcServerUsername; }
            set { _srcServerUsername = value; }
        }

        /// <summary>
        /// Source Server Name
        /// </summary>
        [TaskAttribute("srcServer", Required = true)]
        public string SrcServer
        {
            get { return _srcServer; }
            set { _srcServer = value; }
        }

        /// <summary>
        /// The flow is a licence check, then reading all source rows into memory, copying them and
        /// logging. The source connection stays open while CopyData works against the destination.
        /// </summary>
        protected override void ExecuteTask()
        {
            try
            {

                Global.Instance.ValidateLicense();

                var srcConnection = GetSrcConnection();
             
                using (var sconn = (OleDbConnection)srcConnection.GetConnection(SrcDatabaseName))
                {
                    using (var cmd = new OleDbCommand(this.GetSrcSelectQuery(), sconn))
                    {
                        using (var da = new OleDbDataAdapter(cmd))
                        {
                            var dt = new DataTable();

                            try
                            {
                                // Loads column metadata such as types and keys before the rows.
                                // When the provider cannot supply it, Fill still creates the
                                // columns from the data.
                                da.FillSchema(dt, SchemaType.Source);
                            }
                            catch
                            {
                                // Fail Silently - not all sources support this.
                            }

                            da.Fill(dt);

                            // Rows are copied by column index, so the source result must list its
                            // columns in the same order as the destination table's columns.
                            CopyData(dt);

                            string schema, tableName;

                            // DstTable is parsed again only to build the log message.
                            Helper.GetTableName(out schema, out tableName, this.DstTable);

                            // The count is the number of source rows. Reaching this line means
                            // every insert ran and the transaction committed.
                            Log(Level.Info, "{0} rows copied to Server={1}, Database={2}, Table=[{3}].[{4}] successfully.", dt.Rows.Count, DstServer, DstDatabaseName, schema, tableName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; NAnt reports it at this task's location in the build
                // file.
                throw new BuildException(ex.Message, Location);
            }
        }

        /// <summary>
        /// All changes run on one destination connection inside one transaction. If any step
        /// throws, the transaction is disposed without Commit and ADO.NET rolls it back, so the
        /// delete and any partial inserts are undone too. The order matters: keys are disabled
        /// before rows go in, identity insert is on only while inserting, and checks are restored
        /// before commit.
        /// </summary>
        private void CopyData(DataTable srcDataTable)
        {            
            string schema, tableName;

            Helper.GetTableName(out schema, out tableName, this.DstTable);

            var dstConnection = GetDstConnection();

            var sdb = dstConnection.GetServer().Databases[DstDatabaseName];
            // The destination table's metadata supplies the column list, identity flags and
            // relationships used below.
            var table = (SqlTable)sdb.UserTables[schema, tableName];

            using (var conn = (OleDbConnection)dstConnection.GetConnection(DstDatabaseName))
            {
                using (var tx = conn.BeginTransaction())
                {
                    var enableFkScript = new List<string>();

                    // Disable Self Referencing Foreign Keys.
                    foreach (SqlForeignKey key in table.Relationships)
                    {
                        // Only self-referencing keys are disabled, since a row may point at
                        // another row of the same table that is inserted later. Keys to other
                        // tables stay enforced, so the rows they reference must already exist at
                        // the destination.
                        if (key.PrimaryKeyTable == key.ForeignKeyTable)
                        {
                            // The enable script is collected now and replayed after the inserts.
                            enableFkScript.Add(ScriptFKEnable(key));

                            // Must carry tx, because a command on a connection with a pending
                            // local transaction fails if it is not enlisted in it.
                            using (var fkc = new OleDbCommand(ScriptFKDisable(key), conn, tx))
                            {
                                fkc.ExecuteNonQuery();
                            }
                        }
                    }

                    if (DstDeleteTable)
                    {
                        // Runs inside the same transaction, so a later failure restores the
                        // deleted rows.
                        this.DeleteTableData(conn, tx, table);
                    }

                    foreach (SqlColumn column in table.Columns)
                    {
                        // SQL Server allows only one identity column per table, so the first one
                        // found is enough to switch identity insert on. This lets the source's
                        // identity values be inserted as they are instead of being generated
                        // again.
                        if (column.Identity)
                        {
                            using (var identInsert = new OleDbCommand(string.Format("SET IDENTITY_INSERT {0} ON", table.GetQualifiedName(table.Name)), conn, tx))
                            {
                                identInsert.ExecuteNonQuery();
                            }

                            break;
                        }
                    }

                    // The parameter collection is built once, from the first row; for later rows
                    // only the values change.
                    var first = true;

                    var parameterCount = 1;

                    // The same command is reused for every row. With an empty source nothing is
                    // inserted, but the optional delete and the key changes still run and are
                    // committed.
                    using (var cmd = new OleDbCommand(this.GetInsertStatement(table), conn, tx))
                    {
                        foreach (DataRow dr in srcDataTable.Rows)
                        {
                            if (first)
                            {
                                // Destination column i takes source value dr[i], and timestamp
                                // columns are skipped without using up a parameter number.
                                // Example: destination columns Id int, Ver timestamp and Name
                                // nvarchar give @p1 = dr[0] and @p2 = dr[2].
                                for (var i = 0; i < table.Columns.Count; i++)
                                {
                                    if (table.Columns[i].DataTypeName != "timestamp")
                                    {
                                        if (IsBinaryColumn(table.Columns[i].DataTypeName))
                                        {
                                            // Binary columns get an explicitly typed Binary
                                            // parameter instead of a type inferred from the first
                                            // row's value.
                                            cmd.Parameters.Add(string.Format("@p{0}", parameterCount), OleDbType.Binary);
                                            cmd.Parameters[string.Format("@p{0}", parameterCount)].Value = dr[i];
                                            parameterCount += 1;
                                        }
                                        else
                                        {
                                            // OleDb binds parameters to the ? markers by position,
                                            // not by name, so these names only serve as lookup
                                            // keys. The order of addition must match the column
                                            // order in GetInsertStatement.
                                            cmd.Parameters.AddWithValue(string.Format("@p{0}", parameterCount), dr[i]);
                                            parameterCount += 1;
                                        }
                                    }
                                }

                                first = false;
                            }
                            else
                            {
                                // Reset so the lookups below walk @p1, @p2 and so on in the same
                                // order the parameters were created.
                                parameterCount = 1;

                                for (var i = 0; i < table.Columns.Count; i++)
                                {
                                    if (table.Columns[i].DataTypeName != "timestamp")
                                    {
                                        // Reuses the parameter created for this position on the
                                        // first row.
                                        cmd.Parameters[string.Format("@p{0}", parameterCount)].Value = dr[i];
                                        parameterCount += 1;
                                    }
                                }
                            }

                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Turn Off Identity if Needed
                    foreach (SqlColumn column in table.Columns)
                    {
                        if (column.Identity)
                        {
                            // Turned off again before commit, because SQL Server lets identity
                            // insert be on for only one table per session at a time.
                            using (var identInsert = new OleDbCommand(string.Format("SET IDENTITY_INSERT {0} OFF", table.GetQualifiedName(table.Name)), conn, tx))
                            {
                                identInsert.ExecuteNonQuery();
                            }

                            break;
                        }
                    }

                    // Re-Enable Any ForeignKeyType Constraints
                    foreach(string fkScript in enableFkScript)
                    {
                        // WITH CHECK re-validates every existing row, so inserted data that breaks
                        // a self-reference makes this statement fail and the whole copy rolls
                        // back.
                        using (var fkc = new OleDbCommand(fkScript, conn, tx))
                        {
                            fkc.ExecuteNonQuery();
                        }
                    }

                    // Commit is the last step; nothing done above is permanent before it.
                    tx.Commit();
                }
            }
        }

        /// <summary>
        /// An explicit SrcSelectQuery wins; otherwise SrcTable is split into schema and table.
        /// Example: schema dbo and table Product give SELECT * FROM [dbo].[Product].
        /// </summary>
        private string GetSrcSelectQuery()
        {            
            if (!string.IsNullOrEmpty(SrcSelectQuery))
            {
                return SrcSelectQuery;
            }

            string schema, tableName;

            Helper.GetTableName(out schema, out tableName, this.SrcTable);

            return string.Format("SELECT * FROM [{0}].[{1}]", schema, tableName);
        }

        /// <summary>
        /// Only builds the connection settings, which are used later through GetConnection. It uses
        /// the default connection type unless a username is given; a username switches to login
        /// authentication with the given password.
        /// </summary>
        private SqlServerConnection GetSrcConnection()
        {
            var sqlConnectionServer = new MsSqlServerConnection
            {
                ConnectionPooling = true,
                ConnectionType = SqlServerConnection.SqlServerConnectionType.Default,
                ServerName = SrcServer,
                NetworkLibrary = SrcServerNetworkLibrary
            };

            if (!String.IsNullOrEmpty(SrcServerUsername))
            {
                sqlConnectionServer.ConnectionType = SqlServerConnection.SqlServerConnectionType.Login;
                sqlConnectionServer.UserName = SrcServerUsername;
                sqlConnectionServer.Password = SrcServerPassword;
            }

            return sqlConnectionServer;
        }

        /// <summary>
        /// Same rules as GetSrcConnection, applied to the destination attributes; used both for the
        /// server metadata and for the OleDb connection.
        /// </summary>
        private SqlServerConnection GetDstConnection()
        {
            var sqlConnectionServer = new MsSqlServerConnection
            {
                ConnectionPooling = true,
                ConnectionType = SqlServerConnection.SqlServerConnectionType.Default,
                ServerName = DstServer,
                NetworkLibrary = DstServerNetworkLibrary
            };

            if (!String.IsNullOrEmpty(DstServerUsername))
            {
                sqlConnectionServer.ConnectionType = SqlServerConnection.SqlServerConnectionType.Login;
                sqlConnectionServer.UserName = DstServerUsername;
                sqlConnectionServer.Password = DstServerPassword;
            }

            return sqlConnectionServer;
        }

        /// <summary>
        /// Builds a positional INSERT that lists every non-timestamp column, since SQL Server does
        /// not accept explicit values for timestamp columns. The flag first is true once a column
        /// has been written, so ", " goes only between items. Example: Id, Ver timestamp and Name
        /// give INSERT INTO &lt;qualified name&gt; ([Id], [Name]) VALUES (?, ?).
        /// </summary>
        protected string GetInsertStatement(SqlTable table)
        {            
            var first = false;

            var sb = new StringBuilder();

            sb.AppendFormat("INSERT INTO {0} (", table.GetQualifiedName(table.Name));

            first = false;

            for(var i=0; i<table.Columns.Count; i++)
            {
                if (table.Columns[i].DataTypeName != "timestamp")
                {
                    if (first)
                        sb.Append(", ");

                    sb.AppendFormat("[{0}]", table.Columns[i].Name);
                    
                    first = true;
                }
            }

            sb.Append(") VALUES (");

            first = false;

            var parameterCount = 1;

            for (int i = 0; i < table.Columns.Count; i++)
            {
                if (table.Columns[i].DataTypeName != "timestamp")
                {
                    if (first)
                        sb.Append(", ");

                    sb.Append("?");

                    first = true;

                    parameterCount += 1;
                }
            }

            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Matches the whole lowercased type name, so the comparison ignores case.
        /// </summary>
        private bool IsBinaryColumn(string dataTypeName)
        {

            switch (dataTypeName.ToLower())
            {
                case "varbinary(max)":
                case "varbinary":
                case "binary":
                case "image":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the open connection and transaction from CopyData so that the delete becomes part
        /// of the copy's transaction.
        /// </summary>
        private void DeleteTableData(IDbConnection connection, IDbTransaction transaction, SqlTable t)
        {
            using (var deleteCommand = connection.CreateCommand())
            {
                deleteCommand.Transaction = transaction;
                deleteCommand.CommandType = CommandType.Text;
                deleteCommand.CommandText = string.Format("DELETE FROM {0}", t.GetQualifiedName(t.Name));

                deleteCommand.ExecuteNonQuery();
            }

            Log(Level.Info, "Data Deleted from Server={0}, Database={1}, Table={2} successfully.", DstServer, DstDatabaseName, t.GetQualifiedName(t.Name));
        }

        /// <summary>
        /// For a self-referencing key, the primary key table is also the table that owns the
        /// constraint, so ALTER TABLE targets the destination table. CopyData calls this only for
        /// such keys.
        /// </summary>
        private string ScriptFKEnable(SqlForeignKey key)
        {
            var query = new StringBuilder();

            query.AppendFormat("ALTER TABLE [{0}].[{1}] ", key.PrimaryKeyTableOwner, key.PrimaryKeyTable);
            // WITH CHECK makes SQL Server validate the existing rows and mark the constraint as
            // trusted again.
            query.AppendFormat("WITH CHECK CHECK CONSTRAINT [{0}]\n", key.Name);

            return query.ToString();
        }

        private string ScriptFKDisable(SqlForeignKey key)
        {
            var query = new StringBuilder();

            query.AppendFormat("ALTER TABLE [{0}].[{1}] ", key.PrimaryKeyTableOwner, key.PrimaryKeyTable);
            // NOCHECK stops the key from being checked on the inserts that follow, until the
            // matching enable script runs.
            query.AppendFormat("NOCHECK CONSTRAINT [{0}]\n", key.Name);

            return query.ToString();
        }
    }
}
