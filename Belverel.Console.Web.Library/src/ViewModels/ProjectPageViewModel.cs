/*
 * Gathers what a single project page shows: the project, its steps, triggers and logged runs,
 * favourite step handlers and triggers, and a list of projects. It also carries group and
 * dashboard drop-downs, start-button flags and paging numbers. All are plain settable properties
 * with no logic.
 */
using System.Collections.Generic;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectPageViewModel
    {
        public ProjectViewModel Project { get; set; }

        public IEnumerable<StepViewModel> Steps { get; set; }

        public IEnumerable<TriggerViewModel> Triggers { get; set; }

        public IEnumerable<LogInstanceViewModel> Logs { get; set; }

        public IEnumerable<StepHandlerFavoriteViewModel> FavoriteStepHandlers { get; set; }

        public IEnumerable<TriggerViewModel> FavoriteTriggers { get; set; }

        public IEnumerable<ProjectViewModel> ProjectList { get; set; }

        public bool StartEnabled { get; set; }

        public bool StartVisible { get; set; }

        public string Hash { get; set; }

        public SelectList GroupList { get; set; }

        public SelectList Dashboards { get; set; }

        // Paging

        public int PreviousPage { get; set; }

        public int NextPage { get; set; }
    }
}
