/*
 * Loads a sync job from disk and runs it from the console, acting as the run host that the
 * execution engine reports back to. Open picks the loader by extension: a .djsx project is wrapped
 * into a fresh solution, while a .djsproj solution is read whole and optionally overlaid with a
 * configuration file. ExecuteSteps must come after Open, since until then Solution is an empty
 * instance. It builds the user settings and tokeniser, runs the engine to completion and turns its
 * final status into 0 or 1. Application settings and the security service are created on first
 * need and then reused by every later call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Engine;
using Belverel.DataSync.Run.Factories;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;

namespace Belverel.DataSync.Run
{
    class ExecuteHandler : IRunHost
    {
        /// <summary>
        /// Starts as an empty solution and is replaced wholesale by OpenSolution or OpenProject.
        /// </summary>
        public Solution Solution { get; private set; } = new Solution();

        public ExecuteHandler()
        {
        }

        public bool Stop { get; set; }

        public string Context { get; private set; }

        public IList<IStepHandler> Steps => Solution.Steps;

        public ITokeniser Tokeniser { get; private set; }

        public IApplicationSettings ApplicationSettings { get; private set; }

        public IDataSourceSecurityService SecurityService { get; private set; }

        public IDictionary<string, UserSetting> UserSettings { get; private set; }

        public void Open(string fileName, string configuration)
        {
            // Extension matching is case-insensitive, so Job.DJSX loads as a project. Any other
            // extension only prints a message and leaves Solution unchanged. The configuration
            // argument is used only for solutions.
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".djsx":
                    OpenProject(fileName);
                    break;
                case ".djsproj":
                    OpenSolution(fileName, configuration);
                    break;
                default:
                    Console.WriteLine(@"A .djsx or .djsproj extension was not provided.");
                    break;
            }
        }

        public void OpenSolution(string fileName, string configuration)
        {
            // The ?? assignments create each dependency at most once per handler instance, so
            // opening and then executing share the same settings and security service.
            ApplicationSettings = ApplicationSettings ?? AppEnvironment.Current().GetMailSettings();
            SecurityService = SecurityService ?? SecurityServiceFactory.GetService();

            Solution = SolutionFactory.GetSolution(fileName, ApplicationSettings, SecurityService);

            if (!string.IsNullOrEmpty(configuration))
            {
                SolutionFactory.MergeSolution(Solution, configuration);
            }
        }

        public void OpenProject(string fileName)
        {
            ApplicationSettings = ApplicationSettings ?? AppEnvironment.Current().GetMailSettings();
            SecurityService = SecurityService ?? SecurityServiceFactory.GetService();

            // The solution file name is derived from the project path, e.g. jobs/sync.djsx becomes
            // jobs/sync.djsproj.
            Solution = new Solution() { SolutionFileName = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".djsproj") };

            var project = ProjectFactory.GetProject(Solution, fileName, ApplicationSettings, SecurityService);

            // If the solution already holds steps when the project is added, the project is set to
            // run only on Success; otherwise it keeps its own run condition.
            if (Solution.Steps.Count > 0)
                project.RunCondition = RunCondition.Success;

            Solution.AddStep(project);
        }

        public int ExecuteSteps()
        {
            ApplicationSettings = ApplicationSettings ?? AppEnvironment.Current().GetMailSettings();
            SecurityService = SecurityService ?? SecurityServiceFactory.GetService();

            // Settings and tokeniser are rebuilt on every call, so token values reflect the
            // solution's settings at execution time.
            UserSettings = Solution.GetRuntimeUserSettings();
            Tokeniser = TokeniserService.GetDefaultTokeniser(Solution, UserSettings.Values.ToList(), SecurityService);

            var engine = new ExecutionEngine(this);
            // Blocks until the engine's run has finished, so the return value below reads its
            // final status.
            engine.Execute().Wait();

            // Both Success and SuccessDataChanges map to 0; every other final status maps to 1.
            return (engine.RunningStatus == RunCondition.Success || engine.RunningStatus == RunCondition.SuccessDataChanges) ? 0 : 1;
        }

        public void ExecuteStep(IStepHandler step)
        {
        }

        public void ExecuteComplete(RunCondition value, TimeSpan elapsed)
        {
        }

        public void LogEvent(LogSeverity severity, int stepIndex, string title, DateTime time, string message, string trace)
        {
            // Errors go to standard error and everything else to standard output. With stepIndex
            // 3, title Copy and message failed, an error prints Error: Step 3 - Copy: failed, a
            // warning prints Warning: Step 3 - Copy: failed, and other severities print [3][Copy]
            // failed. An empty title prints only the prefix and message.
            switch (severity)
            {
                case LogSeverity.Error:
                    Console.Error.WriteLine(string.IsNullOrEmpty(title) ? $@"Error: {message}" : $@"Error: Step {stepIndex} - {title}: {message}");
                    if (!string.IsNullOrEmpty(trace)) Console.Error.WriteLine(trace);
                    break;
                case LogSeverity.Warning:
                    Console.WriteLine(string.IsNullOrEmpty(title) ? $@"Warning: {message}" : $@"Warning: Step {stepIndex} - {title}: {message}");
                    if (!string.IsNullOrEmpty(trace)) Console.WriteLine(trace);
                    break;
                default:
                    Console.WriteLine(string.IsNullOrEmpty(title) ? message : $@"[{stepIndex}][{title}] {message}");
                    if (!string.IsNullOrEmpty(trace)) Console.WriteLine(trace);
                    break;
            }

            // Settings are fetched again on each call rather than taken from ApplicationSettings.
            // When enabled, the solution log receives the bracketed form for every severity, with
            // no Error or Warning prefix and without the trace.
            if (AppEnvironment.Current().GetMailSettings().LogToSolution())
            {
                Solution.LogEvent(severity, stepIndex, string.IsNullOrEmpty(title) ? message : $@"[{stepIndex}][{title}] {message}");
            }
        }

        public void Progress(int value, int max)
        {
        }

        public void SetRun(bool value)
        {
        }
    }
}
