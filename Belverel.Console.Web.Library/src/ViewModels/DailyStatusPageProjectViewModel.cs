using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A project's line in the daily status report: its runs in the period counted by result.
    /// </summary>
    public class DailyStatusPageProjectViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly Project _Project;
        private readonly List<LogInstance> _Instances;

        public DailyStatusPageProjectViewModel(TimeZoneManager timeZoneManager, Project project, IEnumerable<LogInstance> instanceLogs)
        {
            _TimeZoneManager = timeZoneManager;
            _Project = project;
            _Instances = instanceLogs.Where(i => i.ProjectID == project.ID).ToList();
        }

        public int ID => _Project.ID;

        public string Name => _Project.Name;

        public string Group => _Project.Group;

        public int Total => _Instances.Count;

        public int Succeeded => _Instances.Count(i => i.Result == LogInstanceResult.Ok || i.Result == LogInstanceResult.OkData || i.Result == LogInstanceResult.Warning);

        public int Failed => _Instances.Count(i => i.Result == LogInstanceResult.Failure || i.Result == LogInstanceResult.DependencyFail || i.Result == LogInstanceResult.TimedOut);

        public int Aborted => _Instances.Count(i => i.Result == LogInstanceResult.Aborted);

        public DateTime? LastRun => _TimeZoneManager.ToLocal(_Instances.Max(i => i.StartTime));
    }
}
