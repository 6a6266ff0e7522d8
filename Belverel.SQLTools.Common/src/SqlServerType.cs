using System.Data.SqlClient;

namespace Belverel.SQLTools.Common
{
    /// <summary>
    /// Allows you to work with different kind of SQL databases (SQL Server, Azure, Access, MySql, etc...)
    /// </summary>
    public enum SqlServerType
    {
        /// <summary>
        /// The type of database is unknown
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// The type of database is SQL Server
        /// </summary>
        MsSqlServer = 1,
        /// <summary>
        /// The type of database is Azure
        /// </summary>
        MsAzure = 2,
        /// <summary>
        /// The type of database is Access
        /// </summary>
        MsAccess = 3,
        /// <summary>
        /// The type of database is MySql
        /// </summary>
        MySql = 4,
        /// <summary>
        /// The type of database is SQLite using the SQL Server interface.
        /// </summary>
        SqLiteSqlServer = 5,
        /// <summary>
        /// The type of database is PostgreSQL.
        /// </summary>
        Postgres = 6,
        /// <summary>
        /// Names the newer callers use for the SQL Server and Azure types.
        /// </summary>
        Standard = MsSqlServer,
        SqlServer2005 = MsSqlServer,
        SqlAzure = MsAzure,
        SQLAzure = MsAzure
    }
}
