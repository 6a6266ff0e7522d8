using System;
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The daily status report: each project's runs since the report date.
    /// </summary>
    public class DailyStatusPageViewModel
    {
        public DateTime ReportDate { get; set; }

        public string ApplicationName { get; set; }

        public string BaseUrl { get; set; }

        public IEnumerable<DailyStatusPageProjectViewModel> Projects { get; set; }
    }
}
