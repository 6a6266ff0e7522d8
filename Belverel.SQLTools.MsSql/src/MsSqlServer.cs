using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using SqlParameter = System.Data.SqlClient.SqlParameter;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// SQL Server back end for the server abstraction. The static readers below load the schema
    /// from the catalog views; objects call them lazily and cache the results.
    /// </summary>
    public class MsSqlServer : SqlServer
    {
        public override SqlDatabaseCollection Databases
        {
            get
            {
                if (IsLicensed && _databases == null)
                {
                    _databases = GetSqlDatabases(Connection);
                }
                return _databases;
            }
            set { _databases = value; }
        }

        public override SqlObjectCollection Logins
        {
            get
            {
                if (IsLicensed && _logins == null)
                {
                    _logins = GetSqlServerLogins(Connection);
                }
                return _logins;
            }
            set { _logins = value; }
        }

        public override SqlObjectCollection Logs
        {
            get
            {
                if (_logs == null)
                {
                    _logs = GetSqlServerLogs(Connection);
                }
                return _logs;
            }
            set { _logs = value; }
        }

        public MsSqlServer(SqlServerConnection connection) : base(connection)
        {
        }

        public override bool Supports(ClientSupports supports)
        {
            // Azure has no files, backups, attach/detach, logins list, error logs or processes.
            if (Connection.ServerType == SqlServerType.SqlAzure)
            {
                switch (supports)
                {
                    case ClientSupports.DatabaseBackup:
                    case ClientSupports.DatabaseRestore:
                    case ClientSupports.DatabaseAttach:
                    case ClientSupports.DatabaseDetach:
                    case ClientSupports.BackupDatabase:
                    case ClientSupports.RestoreDatabase:
                    case ClientSupports.AttachDatabase:
                    case ClientSupports.DetachDatabase:
                    case ClientSupports.ServerLogs:
                    case ClientSupports.ServerLog:
                    case ClientSupports.ServerProcesses:
                    case ClientSupports.CreateSchedule:
                    case ClientSupports.None:
                        return false;
                }
                return true;
            }
            return supports != ClientSupports.None;
        }

        public override void Refresh()
        {
            _databases = null;
            _logins = null;
            _logs = null;
            base.Refresh();
        }

        #region Helpers

        /// <summary>
        /// The column value as text; NULL gives an empty string.
        /// </summary>
        public static string GetVal(IDataRecord reader, int index)
        {
            return reader.IsDBNull(index) ? string.Empty : Convert.ToString(reader.GetValue(index));
        }

        private static int GetInt(IDataRecord reader, int index)
        {
            return reader.IsDBNull(index) ? 0 : Convert.ToInt32(reader.GetValue(index));
        }

        private static bool GetBool(IDataRecord reader, int index)
        {
            return !reader.IsDBNull(index) && Convert.ToInt32(reader.GetValue(index)) != 0;
        }

        private delegate void RowReader(SqlDataReader reader);

        private static void Read(SqlServerConnection connection, string databaseName, string commandText, RowReader rowReader, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = (SqlConnection)(databaseName == null ? connection.GetConnection() : connection.GetConnection(databaseName)))
            {
                using (SqlCommand cmd = new SqlCommand(commandText, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    foreach (SqlParameter p in parameters)
                        cmd.Parameters.Add(p);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                            rowReader(reader);
                        reader.Close();
                    }
                }
                conn.Close();
            }
        }

        #endregion

        #region Server

        public static SqlDatabase.DatabaseVersion GetDatabaseVersion(SqlServerConnection connection)
        {
            int major = 0;
            Read(connection, "master", "SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128))", delegate(SqlDataReader r)
            {
                string version = GetVal(r, 0);
                int.TryParse(version.Split('.')[0], out major);
            });
            if (major == 0)
                return SqlDatabase.DatabaseVersion.UNKNOWN;
            return major < 9 ? SqlDatabase.DatabaseVersion.SQL2000 : SqlDatabase.DatabaseVersion.SQL2005;
        }

        public static SqlDatabaseCollection GetSqlDatabases(SqlServerConnection connection)
        {
            SqlDatabaseCollection databases = new SqlDatabaseCollection();
            Read(connection, "master", "SELECT database_id, name, create_date, state_desc, compatibility_level FROM sys.databases", delegate(SqlDataReader r)
            {
                MsSqlDatabase database = new MsSqlDatabase(connection, GetInt(r, 0), GetVal(r, 1));
                database.Created = r.IsDBNull(2) ? DateTime.MinValue : r.GetDateTime(2);
                database.Status = GetVal(r, 3);
                database.CompatibilityLevel = GetInt(r, 4);
                // The four system databases have ids 1 to 4.
                database.SystemObject = database.Id <= 4;
                if (!(connection.HideSystemObjects && database.SystemObject))
                    databases.Add(database);
            });
            databases.Sort(new SqlDatabaseSorter());
            return databases;
        }

        public static SqlObjectCollection GetSqlServerLogins(SqlServerConnection connection)
        {
            SqlObjectCollection logins = new SqlObjectCollection();
            Read(connection, "master", "SELECT name FROM sys.server_principals WHERE type IN ('S', 'U', 'G') ORDER BY name", delegate(SqlDataReader r)
            {
                logins.Add(new MsSqlLogin(null, GetVal(r, 0)));
            });
            return logins;
        }

        public static SqlObjectCollection GetSqlServerLogs(SqlServerConnection connection)
        {
            SqlObjectCollection logs = new SqlObjectCollection();
            try
            {
                MsSqlDatabase master = new MsSqlDatabase(connection, 1, "master");
                Read(connection, "master", "EXEC master.dbo.xp_enumerrorlogs", delegate(SqlDataReader r)
                {
                    int archive = GetInt(r, 0);
                    logs.Add(new MsSqlLog(master, archive, archive == 0 ? "Current" : string.Format("Archive #{0} - {1}", archive, GetVal(r, 1))));
                });
            }
            catch
            {
                // Logins without rights to read the error logs see no logs.
            }
            return logs;
        }

        public static string GetSqlServerLogFile(SqlLog log)
        {
            StringBuilder sb = new StringBuilder();
            Read(log.Database.Connection, "master", "EXEC master.dbo.xp_readerrorlog @p1", delegate(SqlDataReader r)
            {
                for (int i = 0; i < r.FieldCount; i++)
                {
                    if (i > 0) sb.Append('\t');
                    sb.Append(GetVal(r, i));
                }
                sb.Append("\r\n");
            }, new SqlParameter("@p1", log.Id));
            return sb.ToString();
        }

        #endregion

        #region Database

        public static SqlObjectCollection GetSqlObjects(SqlDatabase database, SqlDatabase.DatabaseVersion version)
        {
            SqlObjectCollection objects = new SqlObjectCollection();
            string commandText = "SELECT o.object_id, s.name, o.name, o.type, o.is_ms_shipped FROM sys.objects o INNER JOIN sys.schemas s ON s.schema_id = o.schema_id " +
                                 "WHERE o.type IN ('U', 'S', 'V', 'P', 'X', 'FN', 'IF', 'TF', 'FS', 'FT', 'TR', 'SN') AND o.parent_object_id = 0";
            Read(database.Connection, database.Name, commandText, delegate(SqlDataReader r)
            {
                int id = GetInt(r, 0);
                string owner = GetVal(r, 1);
                string name = GetVal(r, 2);
                bool system = GetBool(r, 4);
                if (system && database.Connection.HideSystemObjects)
                    return;
                switch (GetVal(r, 3).Trim())
                {
                    case "U":
                        objects.Add(new MsSqlTable(database, id, owner, name, system ? SqlObject.SqlObjectType.SystemTable : SqlObject.SqlObjectType.UserTable));
                        break;
                    case "S":
                        objects.Add(new MsSqlTable(database, id, owner, name, SqlObject.SqlObjectType.SystemTable));
                        break;
                    case "V":
                        objects.Add(new MsSqlView(database, id, owner, name, system ? SqlObject.SqlObjectType.SystemView : SqlObject.SqlObjectType.UserView));
                        break;
                    case "P":
                        objects.Add(new MsSqlStoredProcedure(database, id, owner, name, system ? SqlObject.SqlObjectType.SystemStoredProcedure : SqlObject.SqlObjectType.UserStoredProcedure));
                        break;
                    case "X":
                        objects.Add(new MsSqlStoredProcedure(database, id, owner, name, SqlObject.SqlObjectType.ExtendedProcedure));
                        break;
                    case "FN":
                    case "FS":
                        objects.Add(new MsSqlFunction(database, id, owner, name, SqlObject.SqlObjectType.ScalarFunction, SqlFunction.SqlFunctionType.ScalarFunction));
                        break;
                    case "IF":
                        objects.Add(new MsSqlFunction(database, id, owner, name, SqlObject.SqlObjectType.InlineTableFunction, SqlFunction.SqlFunctionType.InlineFunction));
                        break;
                    case "TF":
                    case "FT":
                        objects.Add(new MsSqlFunction(database, id, owner, name, SqlObject.SqlObjectType.TableFunction, SqlFunction.SqlFunctionType.TableFunction));
                        break;
                    case "SN":
                        objects.Add(new MsSqlSynonym(database, id, owner, name));
                        break;
                }
            });
            objects.Sort(new SqlObjectSorter());
            return objects;
        }

        public static SqlObjectCollection GetSqlDatabaseInfo(SqlDatabase database)
        {
            Read(database.Connection, "master", "SELECT SUSER_SNAME(d.owner_sid), (SELECT CAST(SUM(CAST(size AS bigint)) * 8 / 1024 AS nvarchar(32)) + ' MB' FROM sys.master_files f WHERE f.database_id = d.database_id) FROM sys.databases d WHERE d.name = @name", delegate(SqlDataReader r)
            {
                database.Owner = GetVal(r, 0);
                database.Size = GetVal(r, 1);
            }, new SqlParameter("@name", database.Name));
            return new SqlObjectCollection();
        }

        public static SqlObjectCollection GetSqlDatabaseUsers(SqlDatabase database)
        {
            SqlObjectCollection users = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT principal_id, name FROM sys.database_principals WHERE type IN ('S', 'U', 'G', 'E', 'X') ORDER BY name", delegate(SqlDataReader r)
            {
                users.Add(new MsSqlUser(database, GetInt(r, 0), GetVal(r, 1)));
            });
            return users;
        }

        public static SqlObjectCollection GetSqlDatabaseRoles(SqlDatabase database)
        {
            SqlObjectCollection roles = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT principal_id, name FROM sys.database_principals WHERE type = 'R' ORDER BY name", delegate(SqlDataReader r)
            {
                roles.Add(new MsSqlRole(database, GetInt(r, 0), GetVal(r, 1)));
            });
            return roles;
        }

        public static SqlObjectCollection GetSqlDatabaseFiles(SqlDatabase database)
        {
            SqlObjectCollection files = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT f.file_id, f.name, f.physical_name, ISNULL(g.name, ''), f.size, f.max_size, f.growth, f.is_percent_growth, f.type_desc FROM sys.database_files f LEFT JOIN sys.filegroups g ON g.data_space_id = f.data_space_id", delegate(SqlDataReader r)
            {
                SqlDatabaseFile file = new SqlDatabaseFile(database, GetInt(r, 0), GetVal(r, 1));
                file.FileName = GetVal(r, 2);
                file.FileGroup = GetVal(r, 3);
                file.Size = string.Format("{0} KB", (long)GetInt(r, 4) * 8);
                file.MaxSize = GetInt(r, 5) == -1 ? "Unlimited" : string.Format("{0} KB", (long)GetInt(r, 5) * 8);
                file.Growth = GetBool(r, 7) ? string.Format("{0}%", GetInt(r, 6)) : string.Format("{0} KB", (long)GetInt(r, 6) * 8);
                file.Usage = GetVal(r, 8);
                files.Add(file);
            });
            return files;
        }

        /// <summary>
        /// The files held in a backup file, read with RESTORE FILELISTONLY.
        /// </summary>
        public static SqlObjectCollection GetSqlDatabaseFiles(SqlServer server, string fileName)
        {
            SqlObjectCollection files = new SqlObjectCollection();
            Read(server.Connection, "master", "RESTORE FILELISTONLY FROM DISK = @file", delegate(SqlDataReader r)
            {
                MsSqlBackupSetFile file = new MsSqlBackupSetFile(null, -1, Convert.ToString(r["LogicalName"]));
                file.FileName = Convert.ToString(r["PhysicalName"]);
                file.FileGroup = r["FileGroupName"] == DBNull.Value ? string.Empty : Convert.ToString(r["FileGroupName"]);
                file.Usage = Convert.ToString(r["Type"]);
                file.Size = Convert.ToString(r["Size"]);
                files.Add(file);
            }, new SqlParameter("@file", fileName));
            return files;
        }

        public static SqlObjectCollection GetSqlDatabaseTypes(SqlDatabase database)
        {
            SqlObjectCollection types = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT t.user_type_id, t.name, t.max_length, t.is_nullable, t.precision, t.scale, bt.name FROM sys.types t LEFT JOIN sys.types bt ON bt.user_type_id = t.system_type_id WHERE t.is_user_defined = 0", delegate(SqlDataReader r)
            {
                types.Add(ReadType(database, r));
            });
            types.Sort(new SqlObjectSorter());
            return types;
        }

        public static SqlObjectCollection GetSqlDatabaseUserTypes(SqlDatabase database)
        {
            SqlObjectCollection types = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT t.user_type_id, t.name, t.max_length, t.is_nullable, t.precision, t.scale, bt.name FROM sys.types t LEFT JOIN sys.types bt ON bt.user_type_id = t.system_type_id WHERE t.is_user_defined = 1", delegate(SqlDataReader r)
            {
                types.Add(ReadType(database, r));
            });
            types.Sort(new SqlObjectSorter());
            return types;
        }

        private static MsSqlType ReadType(SqlDatabase database, SqlDataReader r)
        {
            string name = GetVal(r, 1);
            string baseType = GetVal(r, 6);
            string lower = baseType.ToLowerInvariant();
            // Types written with a length: binary, char, nchar, nvarchar, varbinary, varchar.
            bool variable = lower == "binary" || lower == "char" || lower == "nchar" || lower == "nvarchar" || lower == "varbinary" || lower == "varchar";
            MsSqlType type = new MsSqlType(database, GetInt(r, 0), name, GetInt(r, 2), variable, GetBool(r, 3));
            type.Precision = GetInt(r, 4);
            type.Scale = GetInt(r, 5);
            type.BaseType = baseType;
            return type;
        }

        public static string GetSqlDatabaseSynonymObjectText(SqlDatabase database, int id)
        {
            string text = string.Empty;
            Read(database.Connection, database.Name, "SELECT base_object_name FROM sys.synonyms WHERE object_id = @id", delegate(SqlDataReader r)
            {
                text = GetVal(r, 0);
            }, new SqlParameter("@id", id));
            return text;
        }

        #endregion

        #region Objects

        public static string GetSqlObjectText(SqlDatabase database, string owner, string objectName)
        {
            return GetSqlObjectText(database, string.Format("[{0}].[{1}]", owner.Replace("]", "]]"), objectName.Replace("]", "]]")));
        }

        public static string GetSqlObjectText(SqlDatabase database, string objectName)
        {
            string text = string.Empty;
            Read(database.Connection, database.Name, "SELECT OBJECT_DEFINITION(OBJECT_ID(@name))", delegate(SqlDataReader r)
            {
                text = GetVal(r, 0);
            }, new SqlParameter("@name", objectName));
            return text;
        }

        public static string GetSqlObjectText(SqlDatabase database, SqlOwnerObject obj)
        {
            return GetSqlObjectText(database, obj.Owner, obj.Name);
        }

        private static SqlObjectCollection GetParameters(SqlDatabase database, int objectId)
        {
            SqlObjectCollection parameters = new SqlObjectCollection();
            Read(database.Connection, database.Name, "SELECT p.parameter_id, p.name, t.name, p.max_length, p.is_output, p.precision, p.scale FROM sys.parameters p INNER JOIN sys.types t ON t.user_type_id = p.user_type_id WHERE p.object_id = @id ORDER BY p.parameter_id", delegate(SqlDataReader r)
            {
                // Parameter 0 of a function is its return value and has no name.
                MsSqlParameter parameter = new MsSqlParameter(database, GetInt(r, 0), GetVal(r, 1), GetVal(r, 2), 1, GetInt(r, 3));
                parameter.Precision = GetInt(r, 5);
                parameter.Scale = GetInt(r, 6);
                parameters.Add(parameter);
            }, new SqlParameter("@id", objectId));
            return parameters;
        }

        public static SqlObjectCollection GetSqlStoredProcedureParameters(SqlDatabase database, int tableId)
        {
            return GetParameters(database, tableId);
        }

        public static SqlObjectCollection GetSqlFunctionParameters(SqlDatabase database, int tableId)
        {
            return GetParameters(database, tableId);
        }

        public static SqlObjectCollection GetSqlTableColumns(SqlOwnerObject table, SqlDatabase.DatabaseVersion version)
        {
            SqlDatabase database = table.Database;
            SqlObjectCollection columns = new SqlObjectCollection();
            string commandText = "SELECT c.column_id, c.name, t.name, c.is_nullable, c.max_length, c.is_identity, c.precision, c.scale, " +
                                 "CAST(ic.seed_value AS bigint), CAST(ic.increment_value AS bigint), dc.name, dc.definition, c.is_rowguidcol " +
                                 "FROM sys.columns c INNER JOIN sys.types t ON t.user_type_id = c.user_type_id " +
                                 "LEFT JOIN sys.identity_columns ic ON ic.object_id = c.object_id AND ic.column_id = c.column_id " +
                                 "LEFT JOIN sys.default_constraints dc ON dc.object_id = c.default_object_id " +
                                 "WHERE c.object_id = OBJECT_ID(@name) ORDER BY c.column_id";
            Read(database.Connection, database.Name, commandText, delegate(SqlDataReader r)
            {
                string typeName = GetVal(r, 2);
                int length = GetInt(r, 4);
                // max_length is in bytes; nchar and nvarchar take two bytes a character, and -1 is (max).
                if (length > 0 && (typeName == "nchar" || typeName == "nvarchar"))
                    length = length / 2;
                MsSqlColumn column = new MsSqlColumn(database, GetInt(r, 0), GetVal(r, 1), typeName, GetBool(r, 3) ? 1 : 0, length, GetBool(r, 5));
                column.Precision = GetInt(r, 6);
                column.Scale = GetInt(r, 7);
                if (column.Identity)
                {
                    column.Seed = r.IsDBNull(8) ? 1 : r.GetInt64(8);
                    column.Increment = r.IsDBNull(9) ? 1 : r.GetInt64(9);
                }
                if (!r.IsDBNull(11))
                    column.Default = new SqlDefault(database, -1, GetVal(r, 10), GetVal(r, 11));
                column.IsGuidColumn = GetBool(r, 12);
                columns.Add(column);
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return columns;
        }

        public static SqlObjectCollection GetSqlTablePrimaryKeys(SqlDatabase database, SqlTable table, SqlObjectCollection columns)
        {
            SqlObjectCollection keys = new SqlObjectCollection();
            string commandText = "SELECT c.name, ic.is_descending_key FROM sys.indexes i " +
                                 "INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id " +
                                 "INNER JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id " +
                                 "WHERE i.object_id = OBJECT_ID(@name) AND i.is_primary_key = 1 ORDER BY ic.key_ordinal";
            Read(database.Connection, database.Name, commandText, delegate(SqlDataReader r)
            {
                SqlColumn column = columns[GetVal(r, 0)] as SqlColumn;
                if (column != null)
                {
                    column.PrimaryKey = true;
                    MsSqlKeyColumn key = new MsSqlKeyColumn();
                    column.CopyTo(key);
                    key.Sort = GetBool(r, 1) ? SqlKeyColumn.SortOrder.Descending : SqlKeyColumn.SortOrder.Ascending;
                    keys.Add(key);
                }
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return keys;
        }

        public static SqlObjectCollection GetSqlTableIndexes(SqlTable table)
        {
            SqlObjectCollection indexes = new SqlObjectCollection();
            string commandText = "SELECT i.name, i.is_unique, i.is_primary_key, i.is_unique_constraint, i.type, i.fill_factor, i.is_padded, i.ignore_dup_key, " +
                                 "c.name, ic.is_descending_key, t.name, c.is_nullable, c.max_length, c.column_id, st.no_recompute " +
                                 "FROM sys.indexes i INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id " +
                                 "INNER JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id " +
                                 "INNER JOIN sys.types t ON t.user_type_id = c.user_type_id " +
                                 "LEFT JOIN sys.stats st ON st.object_id = i.object_id AND st.stats_id = i.index_id " +
                                 "WHERE i.object_id = OBJECT_ID(@name) AND ic.is_included_column = 0 ORDER BY i.index_id, ic.key_ordinal";
            Read(table.Database.Connection, table.Database.Name, commandText, delegate(SqlDataReader r)
            {
                string name = GetVal(r, 0);
                MsSqlIndex index = indexes[name] as MsSqlIndex;
                if (index == null)
                {
                    index = new MsSqlIndex(table, null, name, string.Empty, string.Empty);
                    index.Unique = GetBool(r, 1);
                    index.PrimaryKey = GetBool(r, 2);
                    index.KeyType = (index.PrimaryKey || GetBool(r, 3)) ? SqlIndex.SqlKeyType.Key : SqlIndex.SqlKeyType.IndexKey;
                    index.Clustered = GetInt(r, 4) == 1;
                    index.FillFactor = GetInt(r, 5);
                    index.PadIndex = GetBool(r, 6);
                    index.IgnoreDuplicateKey = GetBool(r, 7);
                    index.AutoComputeStats = !GetBool(r, 14);
                    indexes.Add(index);
                }
                MsSqlKeyColumn key = new MsSqlKeyColumn(table.Database, GetInt(r, 13), GetVal(r, 8), GetVal(r, 10), GetBool(r, 11) ? 1 : 0, GetInt(r, 12));
                key.Sort = GetBool(r, 9) ? SqlKeyColumn.SortOrder.Descending : SqlKeyColumn.SortOrder.Ascending;
                index.KeyColumns.Add(key);
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return indexes;
        }

        public static SqlObjectCollection GetSqlTableTriggers(SqlOwnerObject table)
        {
            SqlObjectCollection triggers = new SqlObjectCollection();
            Read(table.Database.Connection, table.Database.Name, "SELECT t.object_id, t.name FROM sys.triggers t WHERE t.parent_id = OBJECT_ID(@name) ORDER BY t.name", delegate(SqlDataReader r)
            {
                triggers.Add(new MsSqlTrigger(table.Database, GetInt(r, 0), table.Owner, GetVal(r, 1), SqlObject.SqlObjectType.Trigger));
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return triggers;
        }

        public static SqlObjectCollection GetSqlTableCheckConstaints(SqlTable table)
        {
            SqlObjectCollection constraints = new SqlObjectCollection();
            Read(table.Database.Connection, table.Database.Name, "SELECT object_id, name, definition, is_disabled, is_not_for_replication, is_not_trusted FROM sys.check_constraints WHERE parent_object_id = OBJECT_ID(@name) ORDER BY name", delegate(SqlDataReader r)
            {
                MsSqlCheckConstraint constraint = new MsSqlCheckConstraint(table, GetInt(r, 0), GetVal(r, 1));
                constraint.Expression = GetVal(r, 2);
                constraint.EnforceForInsertUpdate = !GetBool(r, 3);
                constraint.EnforceForReplication = !GetBool(r, 4);
                constraint.CheckExisting = !GetBool(r, 5);
                constraints.Add(constraint);
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return constraints;
        }

        public static SqlObjectCollection GetSqlTableRelationships(SqlTable table)
        {
            SqlObjectCollection keys = new SqlObjectCollection();
            string commandText = "SELECT fk.object_id, fk.name, SCHEMA_NAME(pt.schema_id), pt.name, SCHEMA_NAME(ft.schema_id), ft.name, pc.name, fc.name, " +
                                 "fk.is_not_trusted, fk.is_not_for_replication, fk.is_disabled, fk.update_referential_action, fk.delete_referential_action " +
                                 "FROM sys.foreign_keys fk INNER JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id " +
                                 "INNER JOIN sys.tables pt ON pt.object_id = fk.referenced_object_id INNER JOIN sys.tables ft ON ft.object_id = fk.parent_object_id " +
                                 "INNER JOIN sys.columns pc ON pc.object_id = fkc.referenced_object_id AND pc.column_id = fkc.referenced_column_id " +
                                 "INNER JOIN sys.columns fc ON fc.object_id = fkc.parent_object_id AND fc.column_id = fkc.parent_column_id " +
                                 "WHERE fk.parent_object_id = OBJECT_ID(@name) ORDER BY fk.name, fkc.constraint_column_id";
            Read(table.Database.Connection, table.Database.Name, commandText, delegate(SqlDataReader r)
            {
                MsSqlForeignKey key = new MsSqlForeignKey(table, GetInt(r, 0), GetVal(r, 1));
                key.PrimaryKeyTableOwner = GetVal(r, 2);
                key.PrimaryKeyTable = GetVal(r, 3);
                key.ForeignKeyTableOwner = GetVal(r, 4);
                key.ForeignKeyTable = GetVal(r, 5);
                key.PrimaryKeyColumn = GetVal(r, 6);
                key.ForeignKeyColumn = GetVal(r, 7);
                key.CheckExisting = !GetBool(r, 8);
                key.EnforceForReplication = !GetBool(r, 9);
                key.EnforceForInsertUpdate = !GetBool(r, 10);
                key.CascadeUpdate = GetInt(r, 11) == 1;
                key.CascadeDelete = GetInt(r, 12) == 1;
                keys.Add(key);
            }, new SqlParameter("@name", table.GetQualifiedName(table.Name)));
            return keys;
        }

        #endregion
    }
}
