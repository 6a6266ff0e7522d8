/*
 * Does database housekeeping through the injected container. QueueMaintenance releases stale
 * message-queue locks and, when the request flags a startup, also resets project and step
 * statuses. LogMaintenance deletes expired rows, most of them in batches of bounded size. Both
 * methods read their limits from the settings service, run their SQL inside Task.Run, and write
 * Start and End trace events. Any exception is logged and not rethrown, so the caller gets back a
 * newly created response object either way.
 */
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System;
using System.Threading.Tasks;

namespace Belverel.Console.Library.ApiHandlers
{
    public class MaintenanceHandler
    {
        /// <summary>
        /// Supplies the log, data, settings and connection-string services that both methods use.
        /// </summary>
        private readonly IServiceContainer _container;

        public MaintenanceHandler(IServiceContainer container)
        {
            // A null container fails here, at construction, rather than later inside a maintenance
            // call.
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public async Task<BeginQueueMaintenanceResponse> QueueMaintenance(BeginQueueMaintenanceRequest request)
        {
            BeginQueueMaintenanceResponse model = new BeginQueueMaintenanceResponse();

            _container.LogService.LogEvent(LogSeverity.Trace, "QueueMaintenance.Execute", "Start");

            try
            {
                // This runs before any setting is read, so if it throws, none of the queue resets
                // run; the exception is only logged.
                _container.DataService.ServiceCheckPoint(new Service() { ID = request.ServiceID });

                // Defaults are 3 retries, a lock timeout of 240 minutes and a trigger-queue
                // timeout of 5 minutes; the timeouts are later passed to AddMinutes.
                int retryCount = _container.SettingsService.GetSetting<int>(SettingKey.MessageQueueRetryCount, 3);

                int timeout = _container.SettingsService.GetSetting<int>(SettingKey.MessageQueueTimeout, 240);

                int triggerQueueTimeout = _container.SettingsService.GetSetting<int>(SettingKey.TriggerMessageQueueTimeout, 5);

                // A positive timeout is negated so that AddMinutes moves the cutoff into the past;
                // for example, 240 becomes -240, giving a cutoff four hours before now. A negative
                // value is used as it is, and zero makes the cutoff now.
                if (timeout > 0)
                {
                    timeout *= -1;
                }

                // In the general reset, a startup uses a cutoff of now and a retry cap of
                // int.MaxValue, so every row with a non-zero status that was popped before now is
                // released. Otherwise, only rows popped before the cutoff and with RetryCount
                // below retryCount are released. The trigger-queue reset ignores RetryCount and
                // uses triggerQueueTimeout, which is also negated when positive. The last
                // statement inserts a TriggerStartQueue row if none of the three trigger queues
                // has a row.
                await Task.Run(() =>
                {
                    // Reset Project and Step Statuses.

                    if (request.Startup)
                    {
                        _container.LogService.LogEvent(LogSeverity.Trace, "QueueMaintenance.ProjectStatusRestart");

                        // On startup, projects in status 1 move to 3 and steps in status 1 move to
                        // 4, so no row keeps status 1 across the restart.
                        DynamicModels.Any(_container.ConnectionStringService).Execute("UPDATE [Projects] SET Status=3 WHERE Status=1");

                        DynamicModels.Any(_container.ConnectionStringService).Execute("UPDATE [Steps] SET Status=4 WHERE Status=1");

                        // The IF NOT EXISTS guard keeps repeated startups from inserting duplicate
                        // TriggerStartQueue rows.
                        DynamicModels.Any(_container.ConnectionStringService).Execute("IF NOT(EXISTS(SELECT [ID] FROM [Queue] WHERE [QueueName]='TriggerStartQueue')) INSERT INTO [Queue] ([QueueName]) VALUES('TriggerStartQueue')");
                    }

                    // Reset any message queue locks on other operations.
                    DynamicModels.Any(_container.ConnectionStringService).Execute("UPDATE [Queue] SET QID = NULL, PopTime = NULL, RetryCount = RetryCount + 1, Status = 0 WHERE PopTime < @0 AND RetryCount < @1 AND Status <> 0",

                        request.Startup ? DateTime.UtcNow : DateTime.UtcNow.AddMinutes(timeout),

                        request.Startup ? int.MaxValue : retryCount);

                    // Reset any message queue locks on trigger queue items.
                    DynamicModels.Any(_container.ConnectionStringService).Execute("UPDATE [Queue] SET QID = NULL, PopTime = NULL, RetryCount = RetryCount + 1, Status = 0 WHERE [QueueName] IN ('TriggerStartQueue', 'TriggerQueue', 'TriggerEndQueue') AND PopTime < @0 AND Status <> 0",

                        request.Startup ? DateTime.UtcNow : DateTime.UtcNow.AddMinutes(triggerQueueTimeout > 0 ? -triggerQueueTimeout : triggerQueueTimeout));

                    // Fail Safe Check

                    DynamicModels.Any(_container.ConnectionStringService).Execute("IF NOT(EXISTS(SELECT [ID] FROM [Queue] WHERE [QueueName] IN ('TriggerStartQueue', 'TriggerQueue', 'TriggerEndQueue'))) INSERT INTO [Queue] ([QueueName]) VALUES('TriggerStartQueue')");
                });
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so the returned model does not show
                // whether the resets ran.
                _container.LogService.LogEvent(ex, "QueueMaintenance.Execute");
            }
            finally
            {
                // Runs on both the success path and the failure path, so every Start event gets a
                // matching End.
                _container.LogService.LogEvent(LogSeverity.Trace, "QueueMaintenance.Execute", "End");
            }

            return model;
        }

        public async Task<BeginLogMaintenanceResponse> LogMaintenance(BeginLogMaintenanceRequest request)
        {
            BeginLogMaintenanceResponse model = new BeginLogMaintenanceResponse();

            _container.LogService.LogEvent(LogSeverity.Trace, "LogCleanUpService.Execute", "Start");

            try
            {
                // Defaults to 5000 rows per table on each call.
                int logDeleteBatchSize = _container.SettingsService.GetSetting<int>(SettingKey.LogDeleteBatchSize, 5000);

                await Task.Run(() =>
                {
                    // Expired ProjectAbort rows are deleted without a TOP limit, so all of them go
                    // in a single statement.
                    DynamicModels.Any(_container.ConnectionStringService).Execute($"DELETE FROM [ProjectAbort] WHERE GETUTCDATE() > [Expires]");

                    // Each of these tables loses at most logDeleteBatchSize rows per call. For
                    // example, 12000 expired Logs rows with a batch size of 5000 need three calls
                    // to clear.
                    DynamicModels.Any(_container.ConnectionStringService).Execute("DELETE TOP (@0) [Instance] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize);

                    DynamicModels.Any(_container.ConnectionStringService).Execute("DELETE TOP (@0) [StepStatistics] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize);

                    DynamicModels.Any(_container.ConnectionStringService).Execute("DELETE TOP (@0) [StepChangeSets] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize);

                    DynamicModels.Any(_container.ConnectionStringService).Execute("DELETE TOP (@0) [Logs] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize);
                });
            }
            catch (Exception ex)
            {
                // Logged and not rethrown; a failure in one DELETE skips the tables after it until
                // the next call.
                _container.LogService.LogEvent(ex, "LogCleanUpService.Execute");
            }
            finally
            {
                _container.LogService.LogEvent(LogSeverity.Trace, "LogCleanUpService.Execute", "End");
            }

            return model;
        }
    }
}
