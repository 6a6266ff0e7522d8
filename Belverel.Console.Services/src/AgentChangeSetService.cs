using System;
using System.IO;
using Belverel.Console.Library;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Sends the change sets of steps run on the agent to the server (api/operation/changesetsave, then
    /// changesetappend for the rest of a large file). Reading change sets back is done on the server.
    /// </summary>
    public class AgentChangeSetService : IChangeSetService
    {
        private const int BLOCK_SIZE = 1024 * 1024;

        private readonly IConnectionStringService ConnectionStringService;
        private readonly HttpWebRequestHelper WebRequestHelper;

        public AgentChangeSetService(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService)
        {
            ConnectionStringService = connectionStringService;
            WebRequestHelper = AgentWebRequest.Create(connectionStringService, oauthConfigurationService);
        }

        private string Endpoint(string action) => WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/operation", action);

        public int ChangeSetSave(long instanceID, int projectID, int stepID, string path)
        {
            using (var file = File.OpenRead(path))
            {
                var buffer = new byte[BLOCK_SIZE];
                var read = file.Read(buffer, 0, buffer.Length);
                var first = new byte[read];
                Array.Copy(buffer, first, read);

                var id = ChangeSetSave(instanceID, projectID, stepID, first);

                while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var block = new byte[read];
                    Array.Copy(buffer, block, read);
                    ChangeSetAppend(id, block);
                }

                return id;
            }
        }

        public int ChangeSetSave(long instanceID, int projectID, int stepID, byte[] data)
        {
            var response = WebRequestHelper.PostRequestAsJson(new BeginStepChangeSetRequest
            {
                InstanceID = instanceID,
                ProjectID = projectID,
                StepID = stepID,
                Data = data
            }, Endpoint("changesetsave")).ToObject<EndStepChangeSetResponse>();

            return response?.ID ?? 0;
        }

        public void ChangeSetAppend(int id, byte[] data)
        {
            WebRequestHelper.PostRequestAsJson(new BeginStepChangeSetAppendRequest { ID = id, Data = data }, Endpoint("changesetappend"));
        }

        public ChangeSet ChangeSetGet(long instanceID, int projectID, int stepID)
        {
            throw new NotSupportedException();
        }

        public ChangeSetResult ChangeSetGetDataSet(int id)
        {
            throw new NotSupportedException();
        }
    }
}
