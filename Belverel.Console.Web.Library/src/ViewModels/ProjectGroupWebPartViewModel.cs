/*
 * Bundles one project group with its projects, a layout name and sparkline points keyed by an
 * integer.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectGroupWebPartViewModel
    {
        public IEnumerable<ProjectViewModel> Projects { get; set; }

        public ProjectGroupViewModel Group { get; set; }

        public string Layout { get; set; }

        public IDictionary<int, string> SparklineGraphPoints { get; set; }
    }
}
