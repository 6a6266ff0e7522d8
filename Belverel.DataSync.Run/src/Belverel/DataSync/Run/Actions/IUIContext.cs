/*
 * Declares what a UI action may use and call on the main window: the owning control, the loaded
 * solution, the current and selected steps, settings and the security service, plus calls to open
 * solutions, refresh views, add or delete steps, log and report run progress. SchemaExportAction
 * uses MainForm as the owner of its dialogs, then calls OpenSolution, UpdateProjectView and
 * UpdateSettingView in that order.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Actions
{
	interface IUIContext
	{
        bool Dirty { get; set; }

		void Close();
        Control MainForm { get;  }
        Solution Solution { get; }
        IStepHandler Step { get; }
        int StepIndex { get; }
        ICollection<IStepHandler> SelectedSteps { get; }
        IApplicationSettings ApplicationSettings { get; }
        IDataSourceSecurityService SecurityService { get; }
        bool Stop { get; set; }

        void OpenProject(string fileName);
        void OpenSolution(string fileName, string configuration);
		void UpdateProjectView();
		void UpdateSettingView();
		void UpdateStep(IStepHandler step);
		void UpdateStepStatus(IStepHandler step);
        void DeleteStep(IStepHandler steps);
        void DeleteStep(ICollection<IStepHandler> steps);
        
        void AddStep(IStepHandler step);
        void AddStep(IStepHandler step, int index);

		void SolutionSaved(string fileName);
		void SolutionNew();

		void LogEvent(LogSeverity severity, int index, string title, System.DateTime time, string message, string trace);
		void LogClear();

        /// <summary>
        /// Progress takes doubles here, while IRunHost.Progress takes integer counts.
        /// </summary>
        void Progress(double total, double current);
        void ExecuteStep(IStepHandler step);
        void ExecuteComplete(RunCondition condition, System.TimeSpan elapsed);
        void UpdateTime(System.TimeSpan elapsed);

        void SetRun(bool value);
        void UpdateRegistryPath(string path);
    }
}
