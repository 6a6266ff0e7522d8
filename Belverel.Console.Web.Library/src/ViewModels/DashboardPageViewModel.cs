using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A dashboard page: its projects in the chosen layout and order, with status counts.
    /// </summary>
    public class DashboardPageViewModel
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public IEnumerable<DashboardViewModel> Dashboards { get; set; }

        public IList<string> LayoutOptions { get; set; }

        public IEnumerable<DashboardPageProjectViewModel> Projects { get; set; }

        /// <summary>
        /// Changes when a project's status or runs change; the page polls it to know when to reload.
        /// </summary>
        public string Hash { get; set; }

        public string Layout { get; set; }

        public string OrderBy { get; set; }

        public int RunningCount { get; set; }

        public int SuccessCount { get; set; }

        public int FailedCount { get; set; }

        public int AbortedCount { get; set; }
    }
}
