/*
 * Runs one non-query command and logs the affected row count at Debug level, together with the
 * start and end times in UTC. When a connection library is chosen, its profile overrides the
 * step's provider and connection string before anything is opened. The string then goes through
 * SecureSqlConnectionString, which receives an extra flag for Odbc. Execute has a single return,
 * Success; open or command errors propagate as exceptions.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Runs one SQL command over the chosen provider (SqlClient, OleDb or Odbc), with the connection string
    /// taken from the connection library when one is chosen.
    /// </summary>
    [Designer(DisplayName = "SQL Command", Description = "Executes a SQL Command against a SQL Database.")]
    public class SqlStepHandler : StepHandler<SqlStepData>
    {
        public override StepExecuteResult Execute(SqlStepData data)
        {
            data = UpdateConnectionLibrarySettings(ConnectionLibrary, data);

            // A null provider falls back to SqlClient. The Odbc flag on the next line is matched
            // case-insensitively, while GetConnection compares names exactly.
            var provider = data.ConnectionProvider ?? "SqlClient";
            var connectionString = new SecureSqlConnectionString(SecurityServiceForDataSync, data.ConnectionString, provider.Equals("Odbc", StringComparison.OrdinalIgnoreCase)).GetConnectionString();

            using (var connection = GetConnection(provider, connectionString))
            {
                connection.Open();

                using (var command = connection.CreateCommand())
                {
                    command.CommandText = data.Command;
                    command.CommandType = CommandType.Text;
                    // The timeout is set only if the text parses as an invariant-culture integer.
                    // Otherwise the connection's default timeout applies.
                    if (int.TryParse(data.CommandTimeOut, NumberStyles.Integer, CultureInfo.InvariantCulture, out var timeout))
                        command.CommandTimeout = timeout;

                    var startTime = DateTime.UtcNow;
                    // The count follows provider rules. With SqlClient, statements that change no
                    // rows, such as a plain SELECT, report -1.
                    var rows = command.ExecuteNonQuery();

                    LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Debug, "SqlStepHandler.Execute", $"Rows affected: {rows}", data.Command, startTime, DateTime.UtcNow);
                }
            }

            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Names are matched exactly and are case-sensitive. Any value other than "OleDb" or "Odbc"
        /// gets a SqlConnection, and OleDb is available only on Windows.
        /// </summary>
        private IDbConnection GetConnection(string connectionProvider, string connectionString)
        {
            switch (connectionProvider)
            {
                case "OleDb":
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        return new OleDbConnection(connectionString);
                    }

                    throw new PlatformNotSupportedException();
                case "Odbc":
                    return new OdbcConnection(connectionString);
                default:
                    return new SqlConnection(connectionString);
            }
        }

        /// <summary>
        /// Mutates and returns the same instance. With no library chosen, or "[NotSet]", the step's
        /// own settings are kept unchanged.
        /// </summary>
        private SqlStepData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, SqlStepData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary) && value.ConnectionLibrary != "[NotSet]")
            {
                var connectionProfile = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                // An unknown library name is logged as an error, and the step carries on with its
                // own provider and connection string.
                if (connectionProfile == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "SqlStepHandler.ConnectionLibraryDoesNotExist", value.ConnectionLibrary, null);
                    return value;
                }

                // Both the SQL and OleDb reader types map to the OleDb provider, the Odbc reader
                // maps to Odbc, and every other type, including the SQLClient reader, maps to
                // SqlClient.
                if (connectionProfile.DataType == "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers" || connectionProfile.DataType == "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "OleDb";
                }
                else if (connectionProfile.DataType == "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers")
                {
                    value.ConnectionProvider = "Odbc";
                }
                else
                {
                    value.ConnectionProvider = "SqlClient";
                }

                // Replaced even when the profile has no ConnectionString parameter, in which case
                // the step's connection string becomes null.
                value.ConnectionString = connectionProfile.GetParameter("ConnectionString")?.Value;
            }

            return value;
        }
    }
}
