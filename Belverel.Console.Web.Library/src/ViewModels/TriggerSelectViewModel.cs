/*
 * Pairs a project with the triggers offered for selection on it.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class TriggerSelectViewModel
    {
        public ProjectViewModel Project { get; set; }

        public IEnumerable<TriggerViewModel> Triggers { get; set; }
    }
}
