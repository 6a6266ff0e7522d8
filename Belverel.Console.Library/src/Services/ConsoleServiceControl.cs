using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Queue;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Server side project control: a start opens an instance and queues the project on the ProjectQueue,
    /// the synchronise calls read the state of instances and of the queue.
    /// </summary>
    public class ConsoleServiceControl : IConsoleServiceControl
    {
        private readonly ISettings Settings;
        private readonly IDataService DataService;

        public ConsoleServiceControl(ISettings settings, IDataService dataService)
        {
            Settings = settings;
            DataService = dataService;
        }

        public long StartProject(Project project)
        {
            return StartProject(project, null);
        }

        public long StartProject(Project project, string context)
        {
            return StartProject(project, context, 0L, null);
        }

        public long StartProject(Project project, string context, long parentInstanceID, string branchName)
        {
            return StartProject(project, context, parentInstanceID, branchName, DateTimeHelper.UtcNow, null);
        }

        /// <summary>
        /// Returns the new instance ID, or 0 when the project is already waiting on the queue for this branch.
        /// stepIDs, when given, limits the run to those steps.
        /// </summary>
        public long StartProject(Project project, string context, long parentInstanceID, string branchName, DateTime queueTime, IEnumerable<int> stepIDs)
        {
            if (project == null)
                throw new ArgumentNullException(nameof(project));

            var queueName = QueueKey.ProjectQueue.ToString();

            if (DataService.QueuePeekMessages(project.ID).Any(m => m.QueueName == queueName && m.BranchName == branchName && m.Status == QueueMessageStatus.Queued))
                return 0;

            var instanceID = DataService.InstanceStart(parentInstanceID, project.ID, queueTime);

            var id = DataService.QueuePushUniqueMessageAsync(new QueueMessage
            {
                ParentInstanceID = parentInstanceID,
                InstanceID = instanceID,
                ProjectID = project.ID,
                QueueName = queueName,
                BranchName = branchName,
                Name = project.Name,
                Message = stepIDs == null ? null : string.Join(",", stepIDs.Select(s => s.ToString(CultureInfo.InvariantCulture))),
                Context = context ?? project.ExecutionContext,
                QueueTime = queueTime
            }).GetAwaiter().GetResult();

            if (id == 0)
            {
                DataService.InstanceEnd(instanceID, LogInstanceResult.Aborted);
                return 0;
            }

            return instanceID;
        }

        /// <summary>
        /// Success once the instance has ended well, Failure once it ended badly, otherwise ReQueue.
        /// </summary>
        public StepExecuteResult SynchroniseInstance(long instanceID)
        {
            var instance = DataService.InstanceGet(instanceID);

            if (instance == null)
                return StepExecuteResult.ErrorResult($"Instance {instanceID} not found", null);

            if (instance.EndTime == null || instance.Result == LogInstanceResult.Pending || instance.Result == LogInstanceResult.Running)
                return StepExecuteResult.ReQueueResult(instanceID.ToString(CultureInfo.InvariantCulture));

            switch (instance.Result)
            {
                case LogInstanceResult.Ok:
                case LogInstanceResult.OkData:
                case LogInstanceResult.Warning:
                case LogInstanceResult.Recovered:
                    return StepExecuteResult.Success;
                default:
                    return StepExecuteResult.ErrorResult($"Instance {instanceID} ended with {instance.Result}", null);
            }
        }

        /// <summary>
        /// Waits for the projects this branch started (child instances and queued work under the branch):
        /// ReQueue while any runs, Failure when one failed. When they are done, Success if no other branch of
        /// the instance is still queued, else BranchComplete: this branch ends here and the last one goes on.
        /// </summary>
        public StepExecuteResult SynchroniseThreads(long instanceID, int projectID, string branchName)
        {
            var branchPrefix = (branchName ?? string.Empty) + "/";

            var children = DataService.InstanceGetByParentInstance(instanceID);

            var queued = DataService.QueuePeekMessagesByParentInstanceID(instanceID)
                .Concat(DataService.QueuePeekMessages(instanceID))
                .ToList();

            var childQueued = queued.Any(m => m.BranchName != null && m.BranchName.StartsWith(branchPrefix, StringComparison.OrdinalIgnoreCase));
            var childRunning = children.Any(c => c.EndTime == null || c.Result == LogInstanceResult.Pending || c.Result == LogInstanceResult.Running);

            if (childQueued || childRunning)
                return StepExecuteResult.ReQueueResult(null);

            var failed = children.FirstOrDefault(c => c.Result == LogInstanceResult.Failure || c.Result == LogInstanceResult.Aborted || c.Result == LogInstanceResult.DependencyFail || c.Result == LogInstanceResult.TimedOut);
            if (failed != null)
                return StepExecuteResult.ErrorResult($"Instance {failed.ID} ended with {failed.Result}", null);

            var otherBranches = queued.Any(m => m.InstanceID == instanceID && m.ProjectID == projectID && !string.Equals(m.BranchName, branchName, StringComparison.OrdinalIgnoreCase) && !(m.BranchName ?? string.Empty).StartsWith(branchPrefix, StringComparison.OrdinalIgnoreCase));

            return otherBranches ? new StepExecuteResult { Type = StepExecuteResultType.BranchComplete } : StepExecuteResult.Success;
        }
    }
}
