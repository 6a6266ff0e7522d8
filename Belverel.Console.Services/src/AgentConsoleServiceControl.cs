using System;
using System.Collections.Generic;
using Belverel.Console.Library;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Project control for handlers running on the agent: the server starts projects and answers the
    /// synchronise checks (api/operation/startproject, synchroniseinstance, synchronisethreads).
    /// </summary>
    public class AgentConsoleServiceControl : IConsoleServiceControl
    {
        private readonly IConnectionStringService ConnectionStringService;
        private readonly HttpWebRequestHelper WebRequestHelper;

        public AgentConsoleServiceControl(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService)
        {
            ConnectionStringService = connectionStringService;
            WebRequestHelper = AgentWebRequest.Create(connectionStringService, oauthConfigurationService);
        }

        private string Endpoint(string action) => WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/operation", action);

        public long StartProject(Project project) => StartProject(project, null);

        public long StartProject(Project project, string context) => StartProject(project, context, 0L, null);

        public long StartProject(Project project, string context, long parentInstanceID, string branchName)
        {
            var response = WebRequestHelper.PostRequestAsJson(new BeginStartProjectRequest
            {
                ProjectID = project.ID,
                Context = context,
                InstanceID = parentInstanceID,
                Branch = branchName
            }, Endpoint("startproject")).ToObject<EndStartProjectResponse>();

            return response?.InstanceID ?? 0;
        }

        public long StartProject(Project project, string context, long parentInstanceID, string branchName, DateTime queueTime, IEnumerable<int> stepIDs)
        {
            // the server queues the start at once and runs every step
            return StartProject(project, context, parentInstanceID, branchName);
        }

        public StepExecuteResult SynchroniseInstance(long instanceID)
        {
            var response = WebRequestHelper.PostRequestAsJson(new BeginSynchroniseInstanceOperationRequest { InstanceID = instanceID }, Endpoint("synchroniseinstance"))
                .ToObject<BeginSynchroniseInstanceOperationResponse>();

            return new StepExecuteResult { Type = (StepExecuteResultType)response.Type, Message = response.Message, Trace = response.Trace };
        }

        public StepExecuteResult SynchroniseThreads(long instanceID, int projectID, string branchName)
        {
            var response = WebRequestHelper.PostRequestAsJson(new BeginSynchroniseThreadsOperationRequest { InstanceID = instanceID, ProjectID = projectID, BranchName = branchName }, Endpoint("synchronisethreads"))
                .ToObject<BeginSynchroniseThreadsOperationResponse>();

            return new StepExecuteResult { Type = (StepExecuteResultType)response.Type, Message = response.Message, Trace = response.Trace };
        }
    }
}
