/*
 * Options for a status report (Since, Total, ReportName, Exclude), and a separate options type
 * that selects a single instance by InstanceID.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class StatusReportOptions
    {
        public DateTime Since { get; set; }

        public int Total { get; set; }

        public string ReportName { get; set; }

        public int Exclude { get; set; }
    }

    public class ProjectStatusReportOptions
    {
        public long InstanceID { get; set; }
    }
}
