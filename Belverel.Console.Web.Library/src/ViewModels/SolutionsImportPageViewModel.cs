/*
 * Carries an uploaded solution package for the import page. Data holds the raw bytes, the lists
 * hold the definitions of each kind, and the validation outcome is kept as a flag, a summary
 * string and a list of individual errors. Every list stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class SolutionsImportPageViewModel
    {
        public byte[] Data { get; set; }
        public IList<SolutionSettingDefinition> Settings { get; set; }
        public IList<SolutionDashboardDefinition> Dashboards { get; set; }
        public IList<SolutionGroupDefinition> Groups { get; set; }
        public IList<SolutionProjectDefinition> Projects { get; set; }
        public IList<SolutionTriggerDefinition> Triggers { get; set; }
        public IList<SolutionConnectionDefinition> Connections { get; set; }
        
        public string ErrorSummary { get; set; }
        public bool IsValid { get; set; }

        public IList<string> ValidationErrors { get; set; }
    }
}
