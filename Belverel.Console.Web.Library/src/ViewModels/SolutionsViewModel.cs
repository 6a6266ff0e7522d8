/*
 * Lists projects for the solutions page, with two flags that choose whether user settings and
 * connections are included.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class SolutionsViewModel
    {
        public IEnumerable<ProjectViewModel> Projects { get; set; }

        public bool IncludeUserSettings { get; set; }

        public bool IncludeConnections { get; set; }
    }
}
