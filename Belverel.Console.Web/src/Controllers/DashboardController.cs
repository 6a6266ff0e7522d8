/*
 * Builds the dashboard page from a dashboard's projects, their triggers, last week's run log and
 * recent statistics, then derives per-project sparkline strings, status counts and a SHA-1
 * fingerprint of project state. Open attaches statistics through AddStat before sorting, so the
 * sort sees the finished view models. Hash recomputes the same fingerprint from the project list
 * alone, letting a client compare it with the page's Hash value to see whether any project's
 * status or run times changed.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorize]
    public class DashboardController : DefaultController
    {
        public DashboardController(IServiceContainer container) : base(container) { }

        public ActionResult Open(int id = 0, string layout = null, string orderBy = null)
        {
            var dashboardEntity = Container.DataService.DashboardGet(id);
            // A null dashboard sends the user to the projects list rather than rendering an empty
            // page.
            if (dashboardEntity == null)
            {
                return new RedirectResult(NavigateHelper.ToProjects);
            }

            var dashboardProjects = Container.DataService
                .ProjectGetDashboardList(dashboardEntity.ID)
                .Select(p => new ProjectViewModel(TimeZoneManager, p, null)).ToList();

            // Triggers for each project
            var dashboardTriggers = Container.DataService.TriggersGetListByDashboard(dashboardEntity.ID);

            // Run history of the last week
            var logInstance = Container.DataService.InstanceGetLog(DateTime.Today.AddDays(-7))
                .Select(p => new LogInstanceViewModel(TimeZoneManager, p))
                .ToList();

            // Calculate Statistics
            var projectStats = Container.DataService
                .DashboardProjectStatisticsGetList(dashboardEntity.ID, TimeZoneManager.Today.AddDays(-3).ToUniversalTime());

            // Keyed by project ID; a project with no entry gets a null SparklineGraphPoints.
            var stats = ProjectGetStatList(dashboardProjects, logInstance, projectStats);

            var projectViewModels = dashboardProjects.Select(p => new DashboardPageProjectViewModel
            {
                Project = p,
                SparklineGraphPoints = stats.ContainsKey(p.ID) ? stats[p.ID] : null,
                Triggers = dashboardTriggers.TryGetValue(p.ID, out var triggers) ? triggers : new List<string>(0)
            }).ToDictionary(k => k.Project.ID);

            // The indexer throws if a statistic's ProjectID is not among this dashboard's
            // projects, so both lists must be loaded for the same dashboard ID.
            foreach (var stat in projectStats)
            {
                projectViewModels[stat.ProjectID].AddStat(stat);
            }

            var dashboardViewModel = new DashboardPageViewModel
            {
                ID = dashboardEntity.ID,
                Name = dashboardEntity.Name,
                Description = dashboardEntity.Description,
                Dashboards = Container.DataService.DashboardListGet().Select(d => new DashboardViewModel(d)),
                LayoutOptions = new List<string>(new string[]
                {
                    "List", "Card"
                }),
                Projects = GetSortedDashboardProjects(projectViewModels.Values, orderBy),
                Hash = CalculateHash(dashboardProjects),
                Layout = string.IsNullOrEmpty(layout) ? dashboardEntity.DefaultView.ToString() : layout,
                OrderBy = orderBy
            };

            // SuccessCount also requires a non-null LastRun, so a project that reports Succeeded
            // but has never run is not counted.
            dashboardViewModel.RunningCount = dashboardViewModel.Projects.Count(p => p.Project.Status == ProjectStatus.Running);
            dashboardViewModel.SuccessCount = dashboardViewModel.Projects.Count(p => p.Project.LastRun != null && p.Project.Status == ProjectStatus.Succeeded);
            dashboardViewModel.FailedCount = dashboardViewModel.Projects.Count(p => p.Project.Status == ProjectStatus.Failed);
            dashboardViewModel.AbortedCount = dashboardViewModel.Projects.Count(p => p.Project.Status == ProjectStatus.Aborted);

            ViewData["MenuItem"] = TabPage.Dashboards.ToString();

            return View(dashboardViewModel);
        }

        [HttpPost]
        public ActionResult Hash(int id)
        {
            var dashboardProjects = Container.DataService
                .ProjectGetDashboardList(id)
                .Select(p => new ProjectViewModel(TimeZoneManager, p, null));

            return new JsonResult() { Data = CalculateHash(dashboardProjects) };
        }

        /// <summary>
        /// Concatenates ID, Status, LastRun and LastSuccessfulRun for each project in enumeration
        /// order, so the same projects in another order give a different hash. A null LastRun
        /// interpolates as empty, giving a fragment such as "5-Running--". An empty list hashes the
        /// empty string.
        /// </summary>
        private static string CalculateHash(IEnumerable<ProjectViewModel> projects)
        {
            var output = string.Empty;
            foreach (var project in projects)
            {
                output += $"{project.ID}-{project.Status}-{project.LastRun}-{project.LastSuccessfulRun}";
            }

            return HashHelper.GetSHA1HashValue(output);
        }

        /// <summary>
        /// For each project, its log entries are ordered by ID and each becomes a "success:failure"
        /// pair. The duration goes in the first slot for Succeeded, Warning or TimedOut and in the
        /// second otherwise, so a 1500 ms failure yields "0:1500". Only the last 16 pairs are kept,
        /// so 20 runs skip 4. A leading "0:0" point is always prepended, which makes a project with
        /// no runs yield "0:0,".
        /// </summary>
        private static IDictionary<int, string> ProjectGetStatList(IEnumerable<ProjectViewModel> projects,
            IEnumerable<LogInstanceViewModel> logInstance, IEnumerable<ProjectStatisticsItem> projectStats)
        {
            Dictionary<int, string> statusStr = new Dictionary<int, string>();
            foreach (var project in projects)
            {
                var logs = logInstance.Where(l => l.ProjectID == project.ID).OrderBy(o => o.ID);
                var stats = projectStats.Where(l => l.ProjectID == project.ID).OrderBy(o => o.ID);

                var stStr = logs.Select(l => (l.Result == LogInstanceResult.Succeeded || 
                                           l.Result == LogInstanceResult.Warning || 
                                           l.Result == LogInstanceResult.TimedOut) ?
                                        $"{GetTotalMilliseconds(l, stats)}:0" :
                                        $"0:{GetTotalMilliseconds(l, stats)}")
                    .ToList();

                statusStr.Add(project.ID, "0:0," + string.Join(",", stStr.Skip(stStr.Count > 16 ? stStr.Count - 16 : 0).Take(16)));
            }

            return statusStr;
        }

        /// <summary>
        /// OrderBy is stable, so sorting by name before the descending sort keeps projects with
        /// equal keys in name order. ToList makes the sort run once instead of on every later
        /// enumeration. A null or unrecognised orderBy returns the dictionary's values unsorted.
        /// </summary>
        private IEnumerable<DashboardPageProjectViewModel> GetSortedDashboardProjects(IEnumerable<DashboardPageProjectViewModel> projects, string orderBy)
        {
            switch (orderBy)
            {
                case "Name":
                    return projects.OrderBy(p => p.Project.Name).ToList();
                case "LastRun":
                    return projects.OrderBy(p => p.Project.Name).OrderByDescending(p => p.Project.LastRun).ToList();
                case "Rows":
                    return projects.OrderBy(p => p.Project.Name).OrderByDescending(p => p.RowsAffected).ToList();
                case "Status":
                    return projects.OrderBy(p => p.Project.Name).OrderByDescending(p => p.Project.Status).ToList();
                case "RunTime":
                    return projects.OrderBy(p => p.Project.Name).OrderByDescending(p => p.LastTime).ToList();
                default:
                    return projects;
            }
        }

        private static double GetTotalMilliseconds(LogInstanceViewModel l, IOrderedEnumerable<ProjectStatisticsItem> stats)
        {
            // The statistic is matched by its own ID against the log instance ID. When there is no
            // match, the duration is 0, so the sparkline point for that run is "0:0".
            var stat = stats.FirstOrDefault(p => p.ID == l.ID);
            return stat == null ? 0 : stat.Duration.TotalMilliseconds;
        }
    }
}
