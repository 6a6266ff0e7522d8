/*
 * Serves the reporting page and the data behind it. Index sets up the day navigation, and
 * ReportData turns one local day of run statistics into a hand-built JSON timeline of 48 sections.
 * Each instance in that timeline gets a bar height from its duration, scaled between the day's
 * shortest and longest runs. InstanceDetails builds a partial view for one instance from 14 days
 * of project stats, 7 days of step stats and a sparkline of the project's last 60 runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Library;
using Belverel.Console.Web.Library.ViewModels;
using System.Text;
using System.Web;

namespace Belverel.Console.Web.Controllers
{
    [UserAuthorize]
    public class ReportingController : DefaultController
    {
        public ReportingController(IServiceContainer container) : base(container)
        {
        }

        /// <summary>
        /// Negative days look back from today, and a null value means today.
        /// </summary>
        public ActionResult Index(int? days)
        {
            ViewData["MenuItem"] = TabPage.Reporting.ToString();

            var model = new ReportingViewModel()
            {
                Days = (days.GetValueOrDefault()),
                NextDay = (days < 0),
                PreviousDay = true
            };

            return View(model);
        }

        public ActionResult ReportData(int? days)
        {
            var s = new StringBuilder();
           
            double min = 0.0;
            double step = 1.0;

            // This is the local calendar day being reported, and it is also written into the JSON
            // as Date.
            var toDate = TimeZoneManager.Today.AddDays(days.GetValueOrDefault());

            var utcNow = TimeZoneManager.ToUtc(toDate);
            utcNow = TimeZoneManager.Offset(utcNow);

            // ToDictionary throws if two projects share an ID.
            var projects = Container.DataService.ProjectGetList().ToDictionary(k => k.ID);

            // Only statistics starting within 24 hours of the converted day start are included.
            var stats =
                Container.DataService.StepStatisticsGetStatList(utcNow, utcNow.AddDays(1))
                    .Select(p => new ProjectStatisticStatViewModel(TimeZoneManager, p)).ToList();

            if (stats.Any())
            {
                min = stats.OrderBy(m => m.DurationTimeSpan).First().DurationTimeSpan.TotalSeconds;

                var max = stats.OrderByDescending(m => m.DurationTimeSpan).First().DurationTimeSpan;
                // Step is one tenth of the duration range, so durations map onto 0 to 10. For
                // example, min 20s and max 120s give a step of 10s.
                step = (max - stats.OrderBy(m => m.DurationTimeSpan).First().DurationTimeSpan).TotalSeconds / 10.0;

                // A range under 10 seconds, including a single run or equal durations, would make
                // step tiny or zero, so it is floored at 1.
                if (step < 1.0)
                {
                    step = 1.0;
                }
            }


            s.Append("{");
            s.Append($"\"Date\":\"{toDate:yyyy-MM-dd}\",");
            s.Append($"\"DateTitle\":\"{DateTimeHelper.GetDisplayTime(toDate, true)}\",");
            s.Append("\"Sections\":");
            s.Append("[");
            // Each of the 48 sections matches stats whose ReportSection equals i. Even sections
            // are labelled i/2, so the labels run 0 to 23.
            for (int i = 0; i < 48; i++)
            {
                s.Append("{");
                s.Append($"\"Title\":\"{(i % 2 == 0 ? (i/2).ToString() : string.Empty)}\",");
                s.Append("\"Instances\":");
                s.Append("[");
                foreach (var stat in stats.Where(a => a.ReportSection == i))
                {
                    var height = ((stat.DurationTimeSpan.TotalSeconds - min) / step);

                    // This equals 0.9 times height plus 1, so the bars fall between 1 and 10. With
                    // min 20s and step 10s, a 20s run gives 0 and then 1, and a 120s run gives 10
                    // and stays 10.
                    height = height + 0.1 * (10.0 - height);

                    s.Append("{");
                    s.Append($"\"ID\":{stat.InstanceID},");
                    // An instance whose project is missing from the list gets an empty name.
                    s.Append($"\"ProjectName\":\"{HttpUtility.JavaScriptStringEncode(projects.ContainsKey(stat.ProjectID) ? projects[stat.ProjectID].Name : null)}\",");
                    s.Append($"\"Status\":\"{GetProjectStatus(stat.Result)}\",");
                    s.Append($"\"Height\":{(Math.Round(height))}");
                    s.Append("},");
                }
                // This drops the comma left by the last instance. If the section is empty, the
                // last character is "[", so nothing is removed.
                s.Replace(",", string.Empty, s.Length - 1, 1);
                s.Append("]");
                s.Append("}");
                // Commas go only between sections, so the array has no trailing comma.
                if (i + 1 < 48)
                {
                    s.Append(",");
                }
            }
            s.Append("]");
            s.Append("}");

            return new ContentResult { Content = s.ToString(), ContentType = "application/json", ContentEncoding = Encoding.UTF8};
        }

        public ActionResult InstanceDetails(long id)
        {
            var instance = Container.DataService.InstanceGet(id);
            var project = Container.DataService.ProjectGet(instance.ProjectID);

            var stats =
                            Container.DataService.StepStatisticsGetStatList(TimeZoneManager.ToUtc(TimeZoneManager.Today.AddDays(-14)), project.ID);

            var steps = Container.DataService.StepStatisticsGetList(TimeZoneManager.ToUtc(TimeZoneManager.Today.AddDays(-7)), project.ID);

            // Each of the last 60 runs becomes "a:b". Ok and Running runs put their seconds in a
            // and 0 in b, and any other result puts 0 in a and its seconds in b.
            var logs =
              Container.DataService.InstanceGetLogByProject(project.ID, 0, 60)
                  .Select(l => new LogInstanceViewModel(TimeZoneManager, l)).Select(l => string.Format("{0}:{1}", l.Result == LogInstanceResult.Ok || l.Result == LogInstanceResult.Running ? l.DurationTimeSpan.TotalSeconds : 0,
                  l.Result == LogInstanceResult.Ok || l.Result == LogInstanceResult.Running ? 0 : l.DurationTimeSpan.TotalSeconds)).ToList();

            // The list is reversed so the sparkline runs in the opposite order from the one the
            // data service returned.
            logs.Reverse();

            if (project != null && stats != null && steps != null)
            {
                var model = new ProjectStatsViewModel(TimeZoneManager, new ProjectViewModel(TimeZoneManager, project, null), new LogInstanceViewModel(TimeZoneManager, instance),
                    stats.Select(p => new ProjectStatisticStatViewModel(TimeZoneManager, p)).ToList(), steps.Select(p => new StepStatisticViewModel(TimeZoneManager, p)).ToList())
                {
                    // A leading "0:0" point anchors the sparkline at zero.
                    SparklineGraphPoints = "0:0," + string.Join(",", logs)
                };

                return PartialView(model);
            }
            // If the project or either statistics list is null, the response is empty instead of a
            // view.
            return new EmptyResult();
        }

        private string GetProjectStatus(LogInstanceResult result)
        {
            switch (result)
            {
                case LogInstanceResult.Ok:
                    return "ok";
                case LogInstanceResult.Running:
                // Recovered runs are shown with the same status as running ones.
                case LogInstanceResult.Recovered:
                    return "running";
                case LogInstanceResult.DependencyFail:
                    return "aborted";
                // Any result not listed, including new enum values, is reported as failed.
                default:
                    return "failed";
            }
        }
    }
}
