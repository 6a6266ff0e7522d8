/*
 * Holds the project being created, plus group and dashboard choices as SelectLists for drop-down
 * lists.
 */
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class NewProjectPageViewModel
    {
        public ProjectViewModel Project { get; set; }

        public SelectList GroupList { get; set; }

        public SelectList DashboardList { get; set; }
    }
}
