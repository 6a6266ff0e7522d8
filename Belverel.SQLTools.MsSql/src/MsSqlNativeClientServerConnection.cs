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
                // A User ID or Password containing a semicolon, equals sign, quote or outer blanks
                // is put in double quotes, so it is parsed as one value.
                return String.Format("Provider=SQLNCLI;Server={0};{1}Database=;Trusted_Connection=No;User ID={2};Password={3}{4};", this._serverName, NetworkLibrary.Length > 0 ? string.Format("Network Library={0};", NetworkLibrary) : string.Empty, QuoteValue(this.UserName), QuoteValue(this.Password), GetPoolingStatus());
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
                return String.Format("Provider=SQLNCLI;Server={0};Database={1};Trusted_Connection=No;User ID={2};Password={3}{4};", this._serverName, databaseName, QuoteValue(this.UserName), QuoteValue(this.Password), GetPoolingStatus());
            }
        }

        private static string QuoteValue(string value)
        {
            if (string.IsNullOrEmpty(value) || (value.IndexOfAny(new[] { ';', '=', '"', '\'' }) < 0 && value.Trim() == value))
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
