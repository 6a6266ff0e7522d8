/*
 * Asks the controller service to synchronise this instance's other project threads for the current
 * project and branch, then shapes the step's outcome from its result. A failure is handed back
 * only when FailIfError reads true. Any other outcome that gets past that check is logged, except
 * BranchComplete.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class ProjectThreadSynchroniseStepData
    {
        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Return Project Error Status")]
        public string FailIfError { get; set; }

        public ProjectThreadSynchroniseStepData()
        {
            // The checkbox value is kept as text ("True" here) and turned back into a bool by
            // BooleanHelper when the step runs.
            FailIfError = true.ToString();
        }
    }

    [Designer(DisplayName = "Project Synchronise Threads", Description = "Synchronises all other projects for this instance before continuing.")]
    public class ProjectThreadSynchroniseStepHandler : StepHandler<ProjectThreadSynchroniseStepData>
    {
        public override StepExecuteResult Execute(ProjectThreadSynchroniseStepData data)
        {
            var result = ControllerService.SynchroniseThreads(InstanceID, ProjectID, BranchName);

            // Failures are returned only when FailIfError is set. Otherwise the step carries on,
            // logs the synchronisation and succeeds.
            if (BooleanHelper.GetBoolValue(data.FailIfError) && result.Type == StepExecuteResultType.Failure)
            {
                return result;
            }

            // The log entry is skipped when the result is BranchComplete.
            if (result.Type != StepExecuteResultType.BranchComplete)
            {
                LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, $"{GetType().Name}.Execute", "Project Synchronised", Name);
            }

            // A failure reaching this point means FailIfError was off, so it becomes Success;
            // every other result, BranchComplete included, passes through unchanged.
            return result.Type == StepExecuteResultType.Failure ? StepExecuteResult.Success : result;
        }
    }
}
