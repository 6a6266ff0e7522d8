/*
 * Serves the console's log pages. It shows a paged, severity-filtered list of all log entries and
 * a detail page for one run instance, with its entries, step statistics, child instances and links
 * to neighbouring runs. It also records abort requests, returns an HTML fragment with one entry's
 * trace, and produces a plain-text export. Every action reads through Container.DataService and
 * wraps records in view models built with TimeZoneManager. The abort post and the detail page
 * share state only through the stored abort record, which the detail page compares with its id.
 */
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorize]
    public class LogController : DefaultController
    {
        public LogController(IServiceContainer container) : base(container)
        {
            
        }

        public ActionResult Index(int? severity, int? page)
        {
            ViewData["MenuItem"] = TabPage.Log.ToString();

            // When no severity is given, 31 is used, and the same value goes into ViewData so the
            // view can show which filter was applied.
            var severityLevel = severity ?? 31;

            // Page defaults to 1. The page size and total in the result come from what the data
            // service returns, not from the 30 passed in.
            var logEntries = Container.DataService.LoggingGetList(30, page ?? 1, severityLevel);
            var result = new PagedResult<LogEntryViewModel>
            {
                PageSize = logEntries.PageSize,
                Total = logEntries.Total,
                Items = logEntries.Items.Select(l => new LogEntryViewModel(TimeZoneManager, l)).ToList()
            };

            ViewData["SeverityLevel"] = severityLevel;
            return View(result);
        }


        public ActionResult Instance(long id, int? severity, int? page)
        {
            ViewData["MenuItem"] = TabPage.Log.ToString();

            var severityLevel = severity ?? 31;
            var logInstance = Container.DataService.InstanceGet(id);

            // An unknown id redirects to the NotFound URL instead of rendering an empty page.
            if (logInstance == null)
            {
                return new RedirectResult(NavigateHelper.ToLogNotFound(id));
            }

            var logInstanceModel = new LogInstanceViewModel(TimeZoneManager, logInstance);
            var projectModel = new ProjectViewModel(TimeZoneManager, Container.DataService.ProjectGet(logInstanceModel.ProjectID), Container.SettingsService.GetSetting<string>(SettingKey.ServerAllowControl));

            var loggingEntries = Container.DataService.LoggingGetList(id, 30, page ?? 1, severityLevel);
            var loggingResult = new PagedResult<LogEntryViewModel>
            {
                PageSize = loggingEntries.PageSize,
                Total = loggingEntries.Total,
                Items = loggingEntries.Items.Select(l => new LogEntryViewModel(TimeZoneManager, l)).ToList()
            };

            
            var stepStatistics = Container.DataService.StepStatisticsGetList(id)
                .Select(p => new StepStatisticViewModel(TimeZoneManager, p));

            var childInstances = Container.DataService.InstanceGetByParentInstance(id)
                .Select(p => new LogInstanceViewModel(TimeZoneManager, p)).ToList();

            //Get all the child log instance summaries
            var instanceSummary = Container.DataService.StepStatisticsGetInstanceSummary(childInstances.Select(l => l.ID).ToArray());
            foreach (var instance in childInstances)
            {
                // Children with no entry in the summary keep the totals their view model was built
                // with.
                if (instanceSummary.TryGetValue(instance.ID, out var summary))
                {
                    instance.TotalAdded = summary.TotalAdded;
                    instance.TotalUpdated = summary.TotalUpdated;
                    instance.TotalDeleted = summary.TotalDeleted;
                }
            }

            // The abort flag is true only when the stored abort record holds exactly this instance
            // id.
            var instance_abort = Container.DataService.ProjectInstanceAbortGet(id);

            var model = new LogAllInstanceViewModel(TimeZoneManager, logInstanceModel, projectModel, loggingResult, stepStatistics, childInstances, instance_abort == id)
            {
                SeverityLevel = severityLevel
            };

            var projectInstances = Container.DataService.InstanceGetLogByProject(logInstanceModel.ProjectID, 0, 100).ToList();
            // Finds this run in the project's instance list and links its neighbours. For IDs [50,
            // 42, 37] and id 42, PreviousInstance is 50 and NextInstance is 37; for id 37 only
            // PreviousInstance is set. If the id is not in the list, neither is set.
            for (var i = 0; i < projectInstances.Count; i++)
            {
                if (projectInstances[i].ID == id)
                {
                    if (i > 0)
                    {
                        model.PreviousInstance = projectInstances[i - 1].ID;
                    }

                    if (i >= projectInstances.Count - 1)
                    {
                        break;
                    }

                    model.NextInstance = projectInstances[i + 1].ID;

                    break;
                }
            }

            return View(model);
        }


        [HttpPost]
        public ActionResult Instance(long id, bool abort)
        {
            if (abort)
            {
                // When abort is false nothing is stored. Either way the browser is redirected to
                // the GET page, so a refresh does not repost the form.
                Container.DataService.ProjectInstanceAbortInsert(id);
            }
            
            return new RedirectResult(NavigateHelper.ToLogInstance(id));
        }

        public ActionResult NotFound(long id)
        {
            return View(id);
        }

        public ContentResult StackTrace(long id)
        {
            var logEntry = Container.DataService.LogGet(id);
            return new ContentResult
            {
                Content = logEntry != null ? "<textarea rows=\"15\">" + HttpUtility.HtmlEncode(logEntry.Trace) + "</textarea>" : string.Empty,
                ContentType = "text/html"
            };
        }

        public FileStreamResult Export(long? id) {

            var stream = new System.IO.MemoryStream();
            var writer = new System.IO.StreamWriter(stream);

            // Negative widths left-align and pad each column so the header and rows line up. The
            // two dates carry no width because their fixed format already gives 19 characters,
            // each followed by a space.
            writer.WriteLine($"{"ID", -8}{"StartTime", -19} {"EndTime", -19} {"Severity", -16}{"Category", -40}{"ProjectName", -30}{"StepName", -30}{"Message", -40}{"Trace"}");

            // Without an id, the export uses the items of LoggingGetList(10000, 1) instead of the
            // per-instance list.
            var collection = id != null ? Container.DataService.LoggingGetList(id.Value) : Container.DataService.LoggingGetList(10000, 1).Items;
            foreach (var l in collection)
            {
                writer.WriteLine($"{l.ID, -8}{l.StartTime:yyyy-MM-dd HH:mm:ss} {l.EndTime:yyyy-MM-dd HH:mm:ss} {l.Severity, -16}{l.Category, -40}{l.ProjectName, -30}{l.StepName, -30}{l.Message, -40}{l.Trace}");
            }

            // Flushing moves the writer's buffered text into the memory stream, and rewinding lets
            // the result read it from the start. Without either step the download would be short
            // or empty.
            writer.Flush();
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            return new FileStreamResult(stream, "text/plain")
            {
                FileDownloadName = $"Log_{TimeZoneManager.UtcNow:yyyyMMddHHmmss}.txt"
            };
        }
    }
}
