/*
 * Supplies the groups and projects listed in a project menu, along with the layout name.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectMenuViewModel
    {
        public string Layout { get; set; }

        public IEnumerable<ProjectGroupViewModel> Groups { get; set; }

        public IEnumerable<ProjectViewModel> Projects { get; set; }
    }
}
