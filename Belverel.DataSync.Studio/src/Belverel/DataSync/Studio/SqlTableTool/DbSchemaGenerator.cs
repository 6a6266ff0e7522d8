/*
 * Produces a create-table script for a table model by choosing a schema provider from the engine
 * type and handing the scripting to it.
 */
using Belverel.DataSync.Studio.SqlTableTool.Interfaces;
using Belverel.DataSync.Studio.SqlTableTool.Models;

namespace Belverel.DataSync.Studio.SqlTableTool
{
    class DbSchemaGenerator
    {
        public enum DbEngineType
        {
            SqlClient,
            Npgsql,
            MySql
        }

        public string ScriptTable(DbEngineType dbType, DbSchemaTable table)
        {
            // An engine value outside the three cases gets null from GetEngine, so this returns
            // null instead of throwing.
            return GetEngine(dbType)?.GenerateCreateTableObject(table);
        }

        private IDbSchemaProvider GetEngine(DbEngineType dbEngineType)
        {
            switch (dbEngineType)
            {
                case DbEngineType.SqlClient:
                    return new SqlClientDbProvider();

                case DbEngineType.Npgsql:
                    return new PostgreSqlDbProvider();

                case DbEngineType.MySql:
                    return new MySqlDbProvider();
            }

            return null;
        }
    }
}
