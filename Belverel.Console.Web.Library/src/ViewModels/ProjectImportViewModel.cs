/*
 * Describes one project read for import, together with its steps, its triggers, an ID and a flag
 * marking a duplicate.
 */
using System.Collections.Generic;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectImportViewModel
    {
        /// <summary>
        /// Starts with an empty Project and empty lists, so callers can add items without null
        /// checks.
        /// </summary>
        public ProjectImportViewModel()
        {
            Project = new Project();
            Steps = new List<ProjectStep>();
            Triggers = new List<Trigger>();
        }

        public Project Project { get; set; }

        public List<ProjectStep> Steps { get; set; }

        public List<Trigger> Triggers { get; set; }

        public int ID { get; set; }

        public bool HasDuplicate { get; set; }
    }
}
