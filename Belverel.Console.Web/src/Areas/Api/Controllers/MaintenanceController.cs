/*
 * Provides admin-only maintenance endpoints: reset stuck queue rows, purge expired rows, back up
 * the database to disk and import a solution file. Queue and log maintenance run raw SQL on a
 * thread-pool task, log start and end, and log and swallow any exception. Either way they return
 * their response model without setting it. Backup and import catch nothing, so their exceptions
 * reach the caller. Import is refused while a project queue message still points at an affected
 * project.
 */
namespace Belverel.Console.Web.Areas.Api.Controllers
{
    #region using...

    using Belverel.Console.Library;
    using Belverel.Console.Library.ApiModels;
    using Belverel.Console.Library.Configuration;
    using Belverel.Console.Library.Entities;
    using Belverel.Console.Library.Interfaces;
    using Belverel.Console.Library.Queue;
    using Belverel.Console.Web.Library;
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Web.Hosting;
    using System.Web.Mvc;
        
    #endregion

    [AdminApiAuthorize]
    public class MaintenanceController : Controller
    {
        private readonly IServiceContainer Container;

        public MaintenanceController(IServiceContainer container)
        {
            this.Container = container;
        }

        [HttpPost]
        [ActionName("QueueMaintenance")]
        public async Task<JsonResult> QueueMaintenance(BeginQueueMaintenanceRequest request)
        {
            var model = new BeginQueueMaintenanceResponse();

            Container.LogService.LogEvent(LogSeverity.Verbose, "QueueMaintenance.Execute", "Start");

            try
            {
                // A checkpoint is recorded for the calling service before any queue work.
                Container.DataService.ServiceCheckPoint(new Service() { ID = request.ServiceID });

                // The defaults apply when a setting is absent: 3 retries, a 240-minute queue
                // timeout and a 5-minute trigger-queue timeout, used as minutes below.
                var retryCount = Container.SettingsService.GetSetting(SettingKey.GENERAL_RETRY_COUNT, 3);
                var timeout = Container.SettingsService.GetSetting(SettingKey.GENERAL_QUEUE_TIMEOUT, 240);
                var triggerQueueTimeout = Container.SettingsService.GetSetting(SettingKey.GENERAL_TRIGGER_QUEUE_TIMEOUT, 5);

                // The timeout is made negative so AddMinutes gives a past cutoff, e.g. 240 becomes
                // -240, four hours ago. A zero or already negative setting is left as it is.
                if (timeout > 0)
                {
                    timeout *= -1;
                }

                await Task.Run(() =>
                {
                    // On startup, rows with status 1 are moved to 3 for projects and 4 for steps,
                    // and a TriggerStartQueue row is inserted if none exists.
                    if (request.Startup)
                    {
                        Container.LogService.LogEvent(LogSeverity.Verbose, "QueueMaintenance.ProjectStatusRestart");

                        DynamicModels.Any(Container.ConnectionStringService)
                            .Execute("UPDATE [Projects] SET Status=3 WHERE Status=1");
                        DynamicModels.Any(Container.ConnectionStringService)
                            .Execute("UPDATE [Steps] SET Status=4 WHERE Status=1");
                        DynamicModels.Any(Container.ConnectionStringService)
                            .Execute("IF NOT(EXISTS(SELECT [ID] FROM [Queue] WHERE [QueueName]='TriggerStartQueue')) INSERT INTO [Queue] ([QueueName]) VALUES('TriggerStartQueue')");
                    }

                    // Rows popped before the cutoff and below the retry limit are released back to
                    // status 0, with RetryCount raised by one. On startup the cutoff is now and
                    // the limit int.MaxValue, so nearly every non-zero row is reset. Otherwise,
                    // with limit 3, a row at RetryCount 2 popped five hours ago becomes 3 and is
                    // not matched again.
                    DynamicModels.Any(Container.ConnectionStringService).Execute(
                        "UPDATE [Queue] SET QID = NULL, PopTime = NULL, RetryCount = RetryCount + 1, Status = 0 WHERE PopTime < @0 AND RetryCount < @1 AND Status <> 0",
                        request.Startup ? DateTime.UtcNow : DateTime.UtcNow.AddMinutes(timeout),
                        request.Startup ? int.MaxValue : retryCount);

                    // The three trigger queues use their own shorter cutoff and no retry limit.
                    // Math.Abs makes the sign of the setting irrelevant, e.g. 5 or -5 both mean
                    // five minutes ago.
                    DynamicModels.Any(Container.ConnectionStringService).Execute(
                        "UPDATE [Queue] SET QID = NULL, PopTime = NULL, RetryCount = RetryCount + 1, Status = 0 WHERE [QueueName] IN ('TriggerStartQueue', 'TriggerQueue', 'TriggerEndQueue') AND PopTime < @0 AND Status <> 0",
                        request.Startup ? DateTime.UtcNow : DateTime.UtcNow.AddMinutes(-Math.Abs(triggerQueueTimeout))
                        );


                    // Afterwards at least one trigger row exists, seeded as TriggerStartQueue if
                    // all three are absent.
                    DynamicModels.Any(Container.ConnectionStringService)
                        .Execute(
                            "IF NOT(EXISTS(SELECT [ID] FROM [Queue] WHERE [QueueName] IN ('TriggerStartQueue', 'TriggerQueue', 'TriggerEndQueue'))) INSERT INTO [Queue] ([QueueName]) VALUES('TriggerStartQueue')");
                });
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex, "QueueMaintenance.Execute");
            }
            finally
            {
                Container.LogService.LogEvent(LogSeverity.Verbose, "QueueMaintenance.Execute", "End");
            }

            return new JsonResult()
            {
                Data = model
            };
        }

        [HttpPost]
        [ActionName("LogMaintenance")]
        public async Task<JsonResult> LogMaintenance(BeginQueueMaintenanceRequest request)
        {
            var model = new BeginLogMaintenanceResponse();

            Container.LogService.LogEvent(LogSeverity.Verbose, "LogCleanUpService.Execute", "Start");

            try
            {
                // The batch size, default 5000, is used as the TOP limit in the deletes below.
                var logDeleteBatchSize = Container.SettingsService.GetSetting(SettingKey.GENERAL_LOG_DELETE_TOP, 5000);

                await Task.Run(() =>
                {
                    // Expired ProjectAbort rows are all removed in one statement. The other four
                    // tables lose at most the batch size per call, so a larger backlog clears over
                    // several calls.
                    DynamicModels.Any(Container.ConnectionStringService).Execute(String.Format("DELETE FROM [ProjectAbort] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize));
                    DynamicModels.Any(Container.ConnectionStringService).Execute(String.Format("DELETE TOP ({0}) [Instance] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize));
                    DynamicModels.Any(Container.ConnectionStringService).Execute(String.Format("DELETE TOP ({0}) [StepStatistics] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize));
                    DynamicModels.Any(Container.ConnectionStringService).Execute(String.Format("DELETE TOP ({0}) [StepChangeSets] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize));
                    DynamicModels.Any(Container.ConnectionStringService).Execute(String.Format("DELETE TOP ({0}) [Logs] WHERE GETUTCDATE() > [Expires]", logDeleteBatchSize));
                });
            }
            catch (Exception ex)
            {
                Container.LogService.LogEvent(ex, "LogCleanUpService.Execute");
            }
            finally
            {
                Container.LogService.LogEvent(LogSeverity.Verbose, "LogCleanUpService.Execute", "End");
            }

            return new JsonResult()
            {
                Data = model
            };
        }


        public async Task<JsonResult> BackupDatabase(BeginBackupDatabaseRequest request)
        {
            var model = new BeginBackupDatabaseResponse();

            using (var connection = DynamicModels.Any(Container.ConnectionStringService).OpenConnection())
            {
                // The |DataDirectory| token is replaced, ignoring case, with the physical App_Data
                // path. For example, |DataDirectory|db.bak becomes a file inside App_Data.
                var file = request.FileName.Replace("|DataDirectory|", HostingEnvironment.MapPath("~/App_Data/"), StringComparison.OrdinalIgnoreCase);
                var folder = Path.GetDirectoryName(file);

                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }

                // The database name comes from the open connection and sits inside brackets; the
                // path is passed as the @path parameter. STATS = 10 makes the server report
                // progress every 10 percent.
                var sql = $"BACKUP DATABASE [{connection.Database}] TO DISK = @path WITH NOFORMAT, STATS = 10";

                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.CommandType = CommandType.Text;
                    // The command timeout is taken from the request, in seconds.
                    cmd.CommandTimeout = request.Timeout;
                    cmd.Parameters.AddWithValue("@path", file);

                    await cmd.ExecuteNonQueryAsync();
                }

                // The size is read from the path as this process sees it once the backup command
                // has completed.
                var fileInfo = new FileInfo(file);

                model.FileSize = fileInfo.Length;
            }

            return new JsonResult()
            {
                Data = model
            };
        }

        public async Task<JsonResult> SolutionImport(BeginSolutionImportRequest request)
        {
            var model = new BeginSolutionImportResponse();

            // Parsing receives the retry-count setting; the validator decides whether anything is
            // imported.
            var solution = SolutionFileParser.Parse(request.Data, Container.SettingsService.GetSetting<int>(SettingKey.GENERAL_RETRY_COUNT));
            var validator = SolutionFileValidator.Validate(solution);

            if (validator.IsValid)
            {
                var importer = new SolutionFileImporter(Container, DateTime.UtcNow, HttpContextHelper.UserName);

                var projects = importer.GetAffectedProjectList(solution.Projects);

                foreach (var p in projects)
                {
                    // The project queue is peeked again for each affected project. The first match
                    // returns at once with Success false and ReQueue true, so the caller can retry
                    // later, and nothing is imported.
                    var queueMessages = await Container.QueueService.PeekMessagesAsync(QueueKey.ProjectQueue);
                    foreach (var q in queueMessages)
                    {
                        if (q.ProjectID == p.ID)
                        {
                            model.Success = false;
                            model.ReQueue = true;
                            model.ValidationErrors = validator.ValidationErrors;
                            return new JsonResult()
                            {
                                Data = model
                            };
                        }
                    }
                }

                // The names of every dashboard, group, project, trigger, setting and connection in
                // the file are passed on, so the whole solution is selected for import.
                var dashboards = solution.Dashboards.Select(p => p.Name).ToArray();
                var groupFolders = solution.Groups.Select(p => p.Name).ToArray();
                var projectNames = solution.Projects.Select(p => p.Name).ToArray();
                var triggerNames = solution.Triggers.Select(p => p.Name).ToArray();
                var settingNames = solution.Settings.Select(p => p.Name).ToArray();
                var connectionNames = solution.Connections.Select(p => p.Name).ToArray();

                importer.Import(solution, dashboards, groupFolders, projectNames, triggerNames, settingNames, connectionNames);

                model.Success = true;
            }
            else
            {
                // On validation failure the errors are returned and ReQueue stays unset.
                model.Success = false;
                model.ValidationErrors = validator.ValidationErrors;
            }

            return new JsonResult()
            {
                Data = model
            };
        }
    }
}
