/*
 * Holds an uploaded import's raw bytes, the projects read from it and an error summary; Projects
 * is not initialized and stays null until assigned.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ProjectsImportPageViewModel
    {
        public ProjectsImportPageViewModel()
        {
        }

        public byte[] Data { get; set; }

        public List<ProjectImportViewModel> Projects { get; set; }

        public string ErrorSummary { get; set; }
    }
}
