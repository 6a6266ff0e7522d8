/*
 * Carries a project, its steps as an indexable list, recent logs, the start flags, a hash and a
 * context string for the start-configuration page.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectStartConfigPageViewModel
    {
        public ProjectViewModel Project { get; set; }

        public IList<ProjectStartStepViewModel> Steps { get; set; }

        public IEnumerable<LogInstanceViewModel> Logs { get; set; }

        public bool StartEnabled { get; set; }

        public bool StartVisible { get; set; }

        public string Hash { get; set; }

        public string Context { get; set; }
    }
}
