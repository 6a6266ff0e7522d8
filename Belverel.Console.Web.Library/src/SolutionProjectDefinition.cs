/*
 * Holds one solution-file project; the importer writes its fields to a stored project, syncs its
 * steps, and links its triggers by name.
 */
namespace Belverel.Console.Web.Library
{
    using System.Collections.Generic;
    using Belverel.Console.Library.Entities;

    public class SolutionProjectDefinition
    {
        public int Index { get; set; }
        /// <summary>
        /// Starts as AllSteps and enabled unless set.
        /// </summary>
        public ProjectStartMode StartMode { get; set; } = ProjectStartMode.AllSteps;
        public string Group { get; set; }
        public string Dashboard { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Both lists start empty, so an import of a definition left with no steps deletes all
        /// stored steps of an existing project.
        /// </summary>
        public IList<SolutionProjectStepDefinition> Steps { get; set; } = new List<SolutionProjectStepDefinition>();
        public IList<string> Triggers { get; set; } = new List<string>();
    }
}
