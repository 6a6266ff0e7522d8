using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// Confirms deleting several steps of a project.
    /// </summary>
    public class DeleteStepsViewModel
    {
        public ProjectViewModel Project { get; set; }

        public IList<StepViewModel> Steps { get; set; }
    }
}
