using System;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// Produces OLE DB connection strings for the SQLNCLI provider, choosing Windows or
    /// user-and-password sign-in from ConnectionType.
    /// </summary>
    public class MsSqlNativeClientServerConnection : MsSqlServerConnection
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MsSqlNativeClientServerConnection()
        {
        }

        /// <summary>
        /// Gets the ConnectionString for the SQL Server Connection
        /// </summary>
        public override string GetConnectionString()
        {
            if (this.ConnectionType == SqlServerConnection.SqlServerConnectionType.Trusted)
            {
                // Network Library is only emitted when set, and its segment carries its own
                // trailing semicolon so the format needs no extra separator. Database is left
                // empty here, so the server's default database for the sign-in applies.
                return String.Format("Provider=SQLNCLI;Server={0};{1}Database=;Trusted_Connection=Yes{2};", this._serverName, NetworkLibrary.Length > 0 ? string.Format("Network Library={0};", NetworkLibrary) : string.Empty, GetPoolingStatus());
            }
            else
            {
                // User ID and Password are inserted as given, so a value containing a semicolon or
                // equals sign changes how the string is parsed.
                return String.Format("Provider=SQLNCLI;Server={0};{1}Database=;Trusted_Connection=No;User ID={2};Password={3}{4};", this._serverName, NetworkLibrary.Length > 0 ? string.Format("Network Library={0};", NetworkLibrary) : string.Empty, this.UserName, this.Password, GetPoolingStatus());
            }
        }

        /// <summary>
        /// Gets the ConnectionString for the SQL Server Connection
        /// </summary>
        /// <param name="databaseName">The database to connect to</param>
        public override string GetConnectionString(string databaseName)
        {
            if (this.ConnectionType == SqlServerConnection.SqlServerConnectionType.Trusted)
            {
                // Unlike the parameterless overload, this form never adds Network Library, even
                // when one is set.
                return String.Format("Provider=SQLNCLI;Server={0};Database={1};Trusted_Connection=Yes{2};", this._serverName, databaseName, GetPoolingStatus());
            }
            else
            {
                return String.Format("Provider=SQLNCLI;Server={0};Database={1};Trusted_Connection=No;User ID={2};Password={3}{4};", this._serverName, databaseName, this.UserName, this.Password, GetPoolingStatus());
            }
        }
    }
}
