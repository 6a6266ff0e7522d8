/*
 * Builds status pages for logged runs from the container's data and settings services, converting
 * times through TimeZoneManager. The Project action gathers one run with its project, log entries,
 * step statistics and child runs into a single view model. Any other action name renders a view of
 * that name with a daily report of projects filtered by query-string values.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorize]
    public class StatusController : DefaultController
    {
        public StatusController(IServiceContainer container) : base(container)
        {
        }

        public ActionResult Project(long id)
        {
            var logInstance = Container.DataService.InstanceGet(id);
            
            if (logInstance == null)
            {
                return new RedirectResult(NavigateHelper.ToLogNotFound(id));
            }

            var instanceViewModel = new LogInstanceViewModel(TimeZoneManager, logInstance);
            // A run with no EndTime is given the current UTC time, so it is shown as ending now.
            instanceViewModel.EndTime = instanceViewModel.EndTime ?? TimeZoneManager.UtcNow;

            var projectViewModel = new ProjectViewModel(TimeZoneManager, Container.DataService.ProjectGet(instanceViewModel.ProjectID), Container.SettingsService.GetSetting<string>(SettingKey.Internal_Interaction_UserAccessKey));
            var logEntries = Container.DataService.LoggingGetList(id);

            var logEntriesViewModel = new PagedResult<LogEntryViewModel>()
            {
                Items = logEntries.Select(l => new LogEntryViewModel(TimeZoneManager, l)).ToList()
            };

            var stepStatisticViewModel = Container.DataService.StepStatisticsGetList(id).Select(p => new StepStatisticViewModel(TimeZoneManager, p));

            var childInstances = Container.DataService.InstanceGetByParentInstance(id).Select(p => new LogInstanceViewModel(TimeZoneManager, p));

            // Only a successful run is marked as having changed data or warnings.
            if (instanceViewModel.Result == LogInstanceResult.Ok)
            {
                // The loop stops at the first step that changed data or warned, so step order
                // decides the outcome: a Warning step listed before an Ok_Data_Changed step gives
                // Warn, not OkData.
                foreach (var v in stepStatisticViewModel)
                {
                    if (v.Result == StepStatus.Ok_Data_Changed)
                    {
                        logInstance.Result = LogInstanceResult.OkData;
                        break;
                    }

                    if (v.Result == StepStatus.Warning)
                    {
                        logInstance.Result = LogInstanceResult.Warn;
                        break;
                    }
                }
            }
            
            var vm = new LogAllInstanceViewModel(TimeZoneManager, instanceViewModel, projectViewModel, logEntriesViewModel, stepStatisticViewModel, childInstances, false)
            {
                BaseUrl = Request.Url.GetLeftPart(UriPartial.Authority)
            };

            return View(vm);
        }

        /// <summary>
        /// Runs for any action name without a matching method, using that name as the view to
        /// render.
        /// </summary>
        protected override void HandleUnknownAction(string actionName)
        {
            var reportVm = new DailyStatusPageViewModel();
            var since = HttpContextHelper.GetQueryStringValue<string>("since", null);
            var total = HttpContextHelper.GetQueryStringValue<int>("total", 0);
            var exclude = HttpContextHelper.GetQueryStringValue<int>("exclude", 0);

            // Without a since value, the report covers the last day, counted from the current UTC
            // time.
            reportVm.ReportDate = TimeZoneManager.UtcNow.AddDays(-1);

            if (!string.IsNullOrEmpty(since))
            {
                // Parsing uses the current culture, and text that is not a date throws
                // FormatException.
                reportVm.ReportDate = DateTime.Parse(since).ToUniversalTime();
            }

            var instanceLogs = Container.DataService.InstanceGetLog(reportVm.ReportDate);

            reportVm.ApplicationName = Container.SettingsService.GetSetting<string>(SettingKey.Internal_Server_ApplicationName);
            reportVm.BaseUrl = Request.Url.GetLeftPart(UriPartial.Authority);
            
            // The date goes to local time only after the log query, which takes the UTC value.
            reportVm.ReportDate = TimeZoneManager.ToLocal(reportVm.ReportDate);
            // Projects whose Total is below total are dropped, and a project whose ID equals
            // exclude is left out, so the default exclude of 0 removes only a project with ID 0.
            reportVm.Projects = Container.DataService.ProjectGetList().Select(p => new DailyStatusPageProjectViewModel(TimeZoneManager, p, instanceLogs)).Where(f => f.Total >= total).Where(e => e.ID != exclude);

            // The override returns nothing, so the view result is executed directly against the
            // current controller context.
            View(actionName, reportVm).ExecuteResult(ControllerContext);
        }
    }
}
