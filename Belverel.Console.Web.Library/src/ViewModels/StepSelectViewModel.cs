/*
 * Pairs a project with the discovered step handlers the user can choose from when adding a step.
 */
using System.Collections.Generic;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepSelectViewModel
    {
        public ProjectViewModel Project { get; set; }
        public IEnumerable<DiscoveryItem> StepHandlers { get; set; }
    }
}
