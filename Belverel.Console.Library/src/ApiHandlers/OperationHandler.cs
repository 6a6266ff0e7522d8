using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Queue;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Belverel.Console.Library.ApiHandlers
{
    /// <summary>
    /// The server side of the agent operation API. BeginOperation hands the calling agent the next
    /// message of its dependency: a step to run or a trigger to pulse, with the action configuration
    /// signed by the message signature key. Messages the server handles itself are worked off on the way:
    /// ProjectQueue (a project start: the instance starts and its first step is queued), TriggerStartQueue
    /// (queues a pulse for each enabled trigger, then waits TriggerServiceLoopTimeout seconds) and
    /// TriggerEndQueue (starts the projects of the triggers whose value went up). EndOperation takes the
    /// agent's result: a trigger value is stored; a step result is logged, counted, and decides with the
    /// next steps' run conditions which step follows or whether the project has ended.
    /// </summary>
    public class OperationHandler
    {
        public const string ProjectQueue = "ProjectQueue";
        public const string StepQueue = "StepQueue";
        public const string TriggerStartQueue = "TriggerStartQueue";
        public const string TriggerQueue = "TriggerQueue";
        public const string TriggerEndQueue = "TriggerEndQueue";

        private readonly IServiceContainer _container;

        public OperationHandler(IServiceContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        private IDataService DataService => _container.DataService;

        public async Task<BeginOperationResponse> BeginOperation(BeginOperationRequest request)
        {
            if (request.ServiceID > 0)
                DataService.ServiceCheckPoint(new Service { ID = request.ServiceID });

            while (true)
            {
                var message = await DataService.QueuePopMessageAsync(request.DependencyName).ConfigureAwait(false);

                if (message == null)
                {
                    return new BeginOperationResponse
                    {
                        QID = Guid.Empty,
                        QueueLength = await DataService.QueueGetLengthAsync().ConfigureAwait(false)
                    };
                }

                switch (message.QueueName)
                {
                    case StepQueue:
                        var stepResponse = BeginStep(message);
                        if (stepResponse != null)
                            return stepResponse;
                        break;
                    case TriggerQueue:
                        var triggerResponse = BeginTrigger(message);
                        if (triggerResponse != null)
                            return triggerResponse;
                        break;
                    case ProjectQueue:
                        await StartProjectInstance(message).ConfigureAwait(false);
                        break;
                    case TriggerStartQueue:
                        await QueueTriggers(message).ConfigureAwait(false);
                        break;
                    case TriggerEndQueue:
                        await StartTriggeredProjects(message).ConfigureAwait(false);
                        break;
                    default:
                        _container.LogService.LogEvent(LogSeverity.Warning, "OperationHandler.BeginOperation", $"No Queue Handler for: {message.QueueName}");
                        await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);
                        break;
                }
            }
        }

        private BeginOperationResponse NewResponse(QueueMessage message)
        {
            return new BeginOperationResponse
            {
                QID = message.QID ?? Guid.Empty,
                ParentInstanceID = message.ParentInstanceID,
                InstanceID = message.InstanceID,
                Name = message.Name,
                QueueName = message.QueueName,
                BranchName = message.BranchName,
                QueueTime = message.QueueTime,
                ActionContext = message.Context,
                State = message.State,
                ProjectID = message.ProjectID
            };
        }

        private string Sign(string configuration)
        {
            return SignatureHelper.CalculateSignature(_container.ConnectionStringService.MessageSignatureKey ?? string.Empty, configuration);
        }

        private BeginOperationResponse BeginStep(QueueMessage message)
        {
            ProjectStep step = int.TryParse(message.Message, NumberStyles.Integer, CultureInfo.InvariantCulture, out var stepID) ? DataService.StepGet(stepID) : null;
            var project = DataService.ProjectGet(message.ProjectID);

            if (step == null || project == null)
            {
                _container.LogService.LogEvent(message.InstanceID, message.ProjectID, stepID, LogSeverity.Error, "OperationHandler.BeginStep", "Step or project no longer exists", message.Message);
                DataService.QueueDeleteMessageAsync(message).GetAwaiter().GetResult();
                return null;
            }

            DataService.StepStart(project.ID, step.ID, message.InstanceID);

            var response = NewResponse(message);
            response.ProjectName = project.Name;
            response.ProjectCredentials = project.Credentials;
            response.StepID = step.ID;
            response.StepName = step.Name;
            response.StepIndex = step.Index;
            response.StepRunCondition = (int)step.RunCondition;
            response.StepRunningStatus = (int)StepStatus.Running;
            response.LastSuccessfulRun = step.LastSuccessfulRun;
            response.ActionType = step.Type;
            response.ActionConfiguration = step.ConfigurationData;
            response.ActionSignature = Sign(step.ConfigurationData);
            return response;
        }

        private BeginOperationResponse BeginTrigger(QueueMessage message)
        {
            Trigger trigger = int.TryParse(message.Message, NumberStyles.Integer, CultureInfo.InvariantCulture, out var triggerID) ? DataService.TriggerGet(triggerID) : null;

            if (trigger == null)
            {
                DataService.QueueDeleteMessageAsync(message).GetAwaiter().GetResult();
                return null;
            }

            var response = NewResponse(message);
            response.TriggerID = trigger.ID;
            response.TriggerName = trigger.Name;
            // the pulse covers the time from the previous pulse (kept in the message state) to now
            response.TriggerClock = DateTime.TryParse(message.State, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var previous) ? previous : message.QueueTime;
            response.QueueTime = DateTimeHelper.UtcNow;
            response.ActionType = trigger.Type;
            response.ActionConfiguration = trigger.ConfigurationData;
            response.ActionSignature = Sign(trigger.ConfigurationData);
            return response;
        }

        /// <summary>
        /// A queued project start: the instance starts and the first enabled step is queued; a project
        /// without steps ends at once.
        /// </summary>
        private async Task StartProjectInstance(QueueMessage message)
        {
            var project = DataService.ProjectGet(message.ProjectID);
            await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);

            if (project == null)
                return;

            var instanceID = message.InstanceID != 0 ? message.InstanceID : DataService.InstanceStart(message.ParentInstanceID, project.ID, DateTimeHelper.UtcNow);

            DataService.ProjectStart(project.ID, instanceID);
            DataService.InstanceUpdate(instanceID, LogInstanceResult.Running);

            var first = DataService.StepGetNext(project.ID, 0);
            if (first == null)
            {
                EndProject(project.ID, instanceID, false);
                return;
            }

            await QueueStep(message, instanceID, first).ConfigureAwait(false);
        }

        private Task QueueStep(QueueMessage from, long instanceID, ProjectStep step)
        {
            return DataService.QueuePushUniqueMessageAsync(new QueueMessage
            {
                ParentInstanceID = from.ParentInstanceID,
                InstanceID = instanceID,
                ProjectID = step.ProjectID,
                QueueName = StepQueue,
                DependencyName = string.IsNullOrEmpty(step.DependencyName) ? null : step.DependencyName,
                BranchName = from.BranchName,
                Name = step.Name,
                Message = step.ID.ToString(CultureInfo.InvariantCulture),
                Context = from.Context,
                QueueTime = DateTimeHelper.UtcNow
            });
        }

        private void EndProject(int projectID, long instanceID, bool failed)
        {
            DataService.ProjectEnd(projectID, instanceID, failed ? ProjectStatus.Failure : ProjectStatus.Success);
            DataService.InstanceEnd(instanceID, failed ? LogInstanceResult.Failure : LogInstanceResult.Ok);
        }

        /// <summary>
        /// Queues one pulse for every enabled trigger whose last run lies at least the loop timeout back,
        /// then the pass that starts their projects, and puts itself back on the queue.
        /// </summary>
        private async Task QueueTriggers(QueueMessage message)
        {
            var loopSeconds = _container.SettingsService.GetSetting("TriggerServiceLoopTimeout", 15);
            var now = DateTimeHelper.UtcNow;

            foreach (var trigger in DataService.TriggerGetList().Where(t => t.Status == TriggerStatus.Enabled))
            {
                var previous = trigger.LastRun;
                if (DataService.TriggerUpdateLastRun(trigger.ID, now, TimeSpan.FromSeconds(loopSeconds)))
                {
                    await DataService.QueuePushUniqueMessageAsync(new QueueMessage
                    {
                        QueueName = TriggerQueue,
                        ProjectID = 0,
                        BranchName = "T/" + trigger.ID.ToString(CultureInfo.InvariantCulture),
                        DependencyName = string.IsNullOrEmpty(trigger.DependencyName) ? null : trigger.DependencyName,
                        Name = trigger.Name,
                        Message = trigger.ID.ToString(CultureInfo.InvariantCulture),
                        State = (previous ?? now.AddSeconds(-loopSeconds)).ToString("o", CultureInfo.InvariantCulture),
                        QueueTime = now
                    }).ConfigureAwait(false);
                }
            }

            await DataService.QueuePushUniqueMessageAsync(new QueueMessage { QueueName = TriggerEndQueue, QueueTime = now }).ConfigureAwait(false);

            await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);
            await _container.QueueService.ReQueueMessageAsync(new QueueMessage { QueueName = TriggerStartQueue, QueueTime = now }, loopSeconds).ConfigureAwait(false);
        }

        private async Task StartTriggeredProjects(QueueMessage message)
        {
            await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);

            foreach (var project in DataService.TriggerPopProjectStartList(Guid.NewGuid(), DateTimeHelper.UtcNow))
            {
                if (project != null && project.Enabled)
                    _container.ConsoleControlService.StartProject(project, project.ExecutionContext);
            }
        }

        public async Task<EndOperationResponse> EndOperation(EndOperationRequest request)
        {
            var message = DataService.QueueMessageGet(request.QID);

            if (message != null)
            {
                switch (message.QueueName)
                {
                    case TriggerQueue:
                        if (int.TryParse(message.Message, NumberStyles.Integer, CultureInfo.InvariantCulture, out var triggerID))
                        {
                            var trigger = DataService.TriggerGet(triggerID);
                            if (trigger != null)
                                await DataService.TriggerSetCurrentValueAsync(trigger, request.TriggerValue).ConfigureAwait(false);
                        }
                        if (!string.IsNullOrEmpty(request.ExceptionMessage))
                            _container.LogService.LogEvent(LogSeverity.Error, request.ExceptionType ?? "TriggerQueue", request.ExceptionMessage, request.ExceptionStackTrace);
                        await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);
                        break;
                    case StepQueue:
                        await EndStep(message, request).ConfigureAwait(false);
                        break;
                    default:
                        await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);
                        break;
                }
            }

            return new EndOperationResponse { QueueLength = await DataService.QueueGetLengthAsync().ConfigureAwait(false) };
        }

        private async Task EndStep(QueueMessage message, EndOperationRequest request)
        {
            var result = (StepStatus)request.Result;
            var step = int.TryParse(message.Message, NumberStyles.Integer, CultureInfo.InvariantCulture, out var stepID) ? DataService.StepGet(stepID) : null;

            await DataService.QueueDeleteMessageAsync(message).ConfigureAwait(false);

            if (step == null)
                return;

            // a suspended (re-queued) step runs again after MessageQueueSleep seconds, with its state
            if (result == StepStatus.Suspended)
            {
                message.State = request.State;
                await _container.QueueService.ReQueueMessageAsync(message, _container.SettingsService.GetSetting(SettingKey.MessageQueueSleep, 30)).ConfigureAwait(false);
                return;
            }

            if (!string.IsNullOrEmpty(request.ExceptionMessage))
            {
                DataService.LoggingLogEvent(message.InstanceID, message.ProjectID, step.ID, LogSeverity.Error, request.ExceptionType ?? step.Name, request.ExceptionMessage, request.ExceptionStackTrace, request.StartTime, request.EndTime);
            }

            var failed = result == StepStatus.Failure || result == StepStatus.Aborted;

            // a failed step with retries left goes back on the queue
            if (failed && result != StepStatus.Aborted && message.RetryCount < step.RetryCount)
            {
                message.State = null;
                await _container.QueueService.ReQueueMessageAsync(message, _container.SettingsService.GetSetting(SettingKey.MessageQueueSleep, 30)).ConfigureAwait(false);
                return;
            }

            if (failed && step.SaveQueueFailure)
                _container.QueueService.QueueFailMessage(message);

            if (request.HasChanges && result == StepStatus.Success)
                result = StepStatus.Ok_Data_Changed;

            DataService.StepStatisticsAdd(message.InstanceID, message.ProjectID, step.ID, step.Name, request.StartTime, request.EndTime, result,
                request.SourceRowCount, request.TargetRowCount, request.AddCount, request.UpdateCount, request.DeleteCount);

            foreach (var item in request.StatisticItems ?? new List<OperationStatisticItem>())
            {
                DataService.StepStatisticsAdd(message.InstanceID, message.ProjectID, step.ID, item.Name, item.StartTime, item.EndTime, (StepStatus)item.Result,
                    item.SourceCount, item.TargetCount, item.AddCount, item.UpdateCount, item.DeleteCount);
            }

            DataService.StepEnd(step.ID, message.InstanceID, result);

            if (result == StepStatus.Aborted)
            {
                DataService.ProjectEnd(message.ProjectID, message.InstanceID, ProjectStatus.Aborted);
                DataService.InstanceEnd(message.InstanceID, LogInstanceResult.Aborted);
                return;
            }

            // the next enabled step whose run condition matches the last result runs next
            var next = DataService.StepGetNext(message.ProjectID, step.Index);
            while (next != null && !ShouldRun(next.RunCondition, failed))
            {
                DataService.StepEnd(next.ID, message.InstanceID, StepStatus.Skipped);
                next = DataService.StepGetNext(message.ProjectID, next.Index);
            }

            if (next == null)
            {
                EndProject(message.ProjectID, message.InstanceID, failed);
                return;
            }

            await QueueStep(message, message.InstanceID, next).ConfigureAwait(false);
        }

        private static bool ShouldRun(RunCondition condition, bool lastFailed)
        {
            switch (condition)
            {
                case RunCondition.LastStepSucceded:
                case RunCondition.SuccessDataChanges:
                    return !lastFailed;
                case RunCondition.LastStepFailed:
                    return lastFailed;
                case RunCondition.Disabled:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// The services the agent is to run; each one is marked as started.
        /// </summary>
        public StartServiceResponse StartService(StartServiceRequest request)
        {
            var response = new StartServiceResponse
            {
                InstanceId = _container.InstanceId
            };

            foreach (var service in DataService.ServicesGetList(request.AgentName))
            {
                service.RunningAs = request.Context;
                DataService.ServiceStart(service);

                response.Services.Add(new ServiceDescription
                {
                    ID = service.ID,
                    AgentName = service.AgentName,
                    DependencyName = service.DependencyName,
                    Name = service.Name,
                    Type = service.Type
                });
            }

            return response;
        }

        public void StopService(StopServiceRequest request)
        {
            foreach (var service in DataService.ServicesGetList(request.AgentName))
                DataService.ServiceStop(service);
        }
    }
}
