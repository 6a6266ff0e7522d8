/*
 * Saves the current solution through the execution context, logs an Information entry naming the
 * saved file and reports success.
 */
namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using System.Net.Mail;

    public class SaveSolutionStepHandler : Handler
    {
        public SaveSolutionStepHandler()
        {
        }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new SaveSolutionControl(this);
        }

        public override StepExecuteResult Execute()
        {
            // An exception from SaveProject leaves Execute before the log entry is written, so the
            // entry appears only after a completed save.
            ExecutionContext.Solution.SaveProject(ExecutionContext);
            ExecutionContext.LogEvent(LogSeverity.Information, "Save Solution", "Successfully saved the solution file: " + ExecutionContext.Solution.SolutionFileName, null);
            return StepExecuteResult.Success;
        }
    }
}
