/*
 * Gathers everything the step editing page renders: the current project and step, the project's
 * step list, and dropdowns for projects, retry counts and dependencies. It also holds the
 * neighbouring step numbers for navigation, the dynamic layout of the step's fields and a
 * configuration string builder.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepPageViewModel
    {
        public ProjectViewModel Project { get; set; }

        public StepViewModel Step { get; set; }

        public ICollection<StepViewModel> StepList { get; set; }

        public SelectList ProjectList { get; set; }

        public SelectList RetryCountList { get; set; }

        public SelectList DependencyList { get; set; }

        public int PreviousStep { get; set; }

        public int NextStep { get; set; }

        public DynamicLayoutGroupList StepLayout { get; set; }

        public ConfigurationStringBuilderViewModel StringBuilder { get; set; }
    }
}
