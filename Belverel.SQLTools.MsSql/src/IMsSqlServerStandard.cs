/*
 * Declares the catalog queries an MS SQL Server back end must answer, covering server version,
 * databases, logins, logs, database files, users, roles, types, schema objects with their source
 * text, and table detail. Most calls take a connection, database, server, table or log and return
 * a SqlObjectCollection or a String. Several lookups come as a 2000 and a 2005 method beside one
 * that takes a DatabaseVersion, the type GetDatabaseVersion returns.
 */
using System;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    internal interface IMsSqlServerStandard
    {
        SqlDatabase.DatabaseVersion GetDatabaseVersion(SqlServerConnection connection);
        SqlObjectCollection GetSqlDatabaseFiles(SqlDatabase database);
        SqlObjectCollection GetSqlDatabaseFiles(SqlServer server, String fileName);
        SqlObjectCollection GetSqlDatabaseInfo(SqlDatabase database);
        SqlObjectCollection GetSqlDatabaseRoles(SqlDatabase database);
        SqlDatabaseCollection GetSqlDatabases(SqlServerConnection connection);
        String GetSqlDatabaseSynonymObjectText(SqlDatabase database, int id);
        SqlObjectCollection GetSqlDatabaseTypes(SqlDatabase database);
        SqlObjectCollection GetSqlDatabaseUsers(SqlDatabase database);
        SqlObjectCollection GetSqlDatabaseUsersAll(SqlDatabase database);
        SqlObjectCollection GetSqlDatabaseUserTypes(SqlDatabase database);
        SqlObjectCollection GetSqlFunctionParameters(SqlDatabase database, int tableId);
        /// <summary>
        /// Takes the version as an argument, so the caller supplies it, for instance from
        /// GetDatabaseVersion; the 2000 and 2005 variants below take none.
        /// </summary>
        SqlObjectCollection GetSqlObjects(SqlDatabase database, SqlDatabase.DatabaseVersion version);
        SqlObjectCollection GetSqlObjects2000(SqlDatabase database);
        SqlObjectCollection GetSqlObjects2005(SqlDatabase database);
        /// <summary>
        /// The three overloads name the object by owner and name, by name alone, or by a
        /// SqlOwnerObject.
        /// </summary>
        String GetSqlObjectText(SqlDatabase database, String owner, String objectName);
        String GetSqlObjectText(SqlDatabase database, String objectName);
        String GetSqlObjectText(SqlDatabase database, SqlOwnerObject obj);
        /// <summary>
        /// The same 2000 and 2005 split as GetSqlObjects, except that this entry point takes no
        /// version argument.
        /// </summary>
        String GetSqlServerLogFile(SqlLog log);
        String GetSqlServerLogFile2000(SqlLog log);
        String GetSqlServerLogFile2005(SqlLog log);
        SqlObjectCollection GetSqlServerLogins(SqlServerConnection connection);
        SqlObjectCollection GetSqlServerLogs(SqlServerConnection connection);
        SqlObjectCollection GetSqlStoredProcedureParameters(SqlDatabase database, int tableId);
        SqlObjectCollection GetSqlTableCheckConstaints(SqlTable table);
        SqlObjectCollection GetSqlTableColumns(SqlOwnerObject table, SqlDatabase.DatabaseVersion version);
        SqlObjectCollection GetSqlTableColumns2000(SqlOwnerObject table);
        SqlObjectCollection GetSqlTableColumns2005(SqlOwnerObject table);
        SqlObjectCollection GetSqlTableIndexes(SqlTable table);
        /// <summary>
        /// Takes the column collection as well as the table, so a caller passes columns it already
        /// holds, such as a result of GetSqlTableColumns.
        /// </summary>
        SqlObjectCollection GetSqlTablePrimaryKeys(SqlDatabase database, SqlTable table, SqlObjectCollection columns);
        SqlObjectCollection GetSqlTableRelationships(SqlTable table);
        SqlObjectCollection GetSqlTableTriggers(SqlOwnerObject table);
        /// <summary>
        /// Answers for a SqlServer.ClientSupports value, given a database collection to judge it
        /// against.
        /// </summary>
        Boolean Supports(SqlServer.ClientSupports supports, SqlDatabaseCollection databases);
    }
}
