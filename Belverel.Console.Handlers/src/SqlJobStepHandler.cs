/*
 * Starts a SQL Server Agent job by name by calling msdb.dbo.sp_start_job over a connection built
 * from the tokenised connection string. Both TransformMessage overrides route the data through
 * UpdateConnectionLibrarySettings, so a selected library entry supplies the connection string
 * whenever the step is saved or loaded.
 */
using Microsoft.Data.SqlClient;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Data;
using System.Globalization;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "SQL Job", Description = "Starts a SQL Server Agent Job.")]
    public class SqlJobStepHandler : StepHandler<SqlJobStepData>
    {
        public override StepExecuteResult Execute(SqlJobStepData data)
        {
            SecureSqlConnectionString connectionString = new SecureSqlConnectionString(SecurityServiceForDataSync, Tokeniser.Expand(data.ConnectionString, Tokens));

            using (SqlConnection connection = new SqlConnection(connectionString.GetConnectionString()))
            {
                if (connection.State != ConnectionState.Open)
                    connection.Open();

                using (SqlCommand cmd = new SqlCommand("msdb.dbo.sp_start_job", connection))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Only the job name is given a value; the other parameters are created with a
                    // null value rather than DBNull.
                    cmd.Parameters.AddRange(new[]
                    {
                        new SqlParameter("@job_name", data.JobName),
                        new SqlParameter("@job_id", null),
                        new SqlParameter("@error_flag", null),
                        new SqlParameter("@server_name", null),
                        new SqlParameter("@step_name", null),
                        new SqlParameter("@output_flag", null)
                    });

                    // ExecuteScalar returns null when no row comes back, and that counts as
                    // success; only a non-null, non-DBNull value other than zero fails the step.
                    var ret = cmd.ExecuteScalar();

                    // Check the return values by SP
                    if (ret != null && ret.GetType() != typeof(DBNull))
                    {
                        // Example: a returned 1 throws StepExecutionException, while 0 lets
                        // Execute return Success.
                        if (Convert.ToInt32(ret, CultureInfo.InvariantCulture) != 0)
                        {
                            throw new StepExecutionException("Cannot start SQL Job");
                        }
                    }
                }
            }

            return StepExecuteResult.Success;
        }

        public override string TransformMessage(SqlJobStepData message)
        {
            message = UpdateConnectionLibrarySettings(ConnectionLibrary, message);
            return base.TransformMessage(message);
        }

        public override SqlJobStepData TransformMessage(string message)
        {
            SqlJobStepData data = base.TransformMessage(message);
            return UpdateConnectionLibrarySettings(ConnectionLibrary, data);
        }

        /// <summary>
        /// With no library key, the value passes through unchanged. A key with no registry entry is
        /// logged and keeps the existing connection string. Otherwise the connection string is
        /// replaced by the entry's ConnectionString parameter, or null if that parameter is
        /// missing.
        /// </summary>
        private SqlJobStepData UpdateConnectionLibrarySettings(IConnectionLibraryService connectionLibraryService, SqlJobStepData value)
        {
            if (!string.IsNullOrEmpty(value.ConnectionLibrary))
            {
                var connectionProfile = connectionLibraryService.ConnectionRegistryItemGet(value.ConnectionLibrary);

                if (connectionProfile == null)
                {
                    LogService.LogEvent(LogSeverity.Error, "SqlJobStepData.ConnectionLibraryDoesNotExist", value.ConnectionLibrary, null);
                    return value;
                }

                value.ConnectionString = connectionProfile.GetParameter("ConnectionString")?.Value;
            }

            return value;
        }
    }
}
