/*
 * Holds the projects list page: projects and groups, the layout and its options, group and filter
 * text, and stats keyed by an integer. It also carries running, success, failed and aborted counts
 * and whether the user may export projects.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectsPageViewModel
    {
        public IEnumerable<string> LayoutOptions { get; set; }

        public IEnumerable<ProjectViewModel> Projects { get; set; }

        public string Hash { get; set; }

        public string Layout { get; set; }

        public string Group { get; set; }

        public string Filter { get; set; }

        public IEnumerable<ProjectGroupViewModel> Groups { get; set; }

        public IDictionary<int, string> StatsView {get; set;}

        public int RunningCount { get; set; }

        public int SuccessCount { get; set; }

        public int FailedCount { get; set; }

        public int AbortedCount { get; set; }

        public bool UserCanExportProjects { get; set; }
    }
}
