/*
 * Implements IDataService by calling a remote HTTP JSON API, using one HttpWebRequestHelper that
 * the constructor configures for every request. Every endpoint path is combined with
 * ConnectionStringService.OuvviServiceUrl. Reads GET /api/list endpoints, take rows from the
 * "data" array and, for some lists, follow "nextpage" until it is zero. Updates PUT a
 * {"data":[row]} envelope holding only chosen columns, and operations POST request objects and
 * read typed responses. Several methods log a caught SystemException through ILogService and
 * rethrow it, and many interface members throw NotSupportedException instead of calling the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Queue;

namespace Belverel.Console.Services
{
    public class AgentDataService : IDataService
    {
        /// <summary>
        /// Shared by every remote call in the class. Credentials and OAuth2 settings are set once
        /// in the constructor, and the OAuth2 token fields are later overwritten by the two
        /// callbacks wired up there.
        /// </summary>
        private readonly HttpWebRequestHelper WebRequestHelper;
        /// <summary>
        /// Supplies OuvviServiceUrl, the base every endpoint is built on, plus the username and
        /// password read in the constructor.
        /// </summary>
        private readonly IConnectionStringService ConnectionStringService;
        /// <summary>
        /// Receives the exceptions caught in the try/catch methods just before they are rethrown,
        /// so a failure is both logged and still seen by the caller.
        /// </summary>
        private readonly ILogService LogService;

        /// <summary>
        /// The helper must exist before Credentials and OAuth2Settings are assigned to it, so the
        /// order of the steps below matters. Both the configuration service and the connection
        /// string service stay captured by the OAuth2 lambdas after construction.
        /// </summary>
        public AgentDataService(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService, ILogService logService)
        {
            this.ConnectionStringService = connectionStringService;
            this.LogService = logService;

            // Requests start out using the process's default credentials. The blocks below may
            // replace that with an explicit account or add OAuth2 settings.
            this.WebRequestHelper = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true,
                KeepAlive = false
            };

            // Explicit credentials are used only when a username is present. A null or empty
            // username keeps the default credentials, and the password is not checked at all.
            if (!string.IsNullOrEmpty(connectionStringService.OuvviUsername))
            {
                this.WebRequestHelper.Credentials = new System.Net.NetworkCredential(connectionStringService.OuvviUsername, connectionStringService.OuvviPassword);
            }

            // OAuth2 settings are attached only when the configuration service reports itself
            // configured. Otherwise the helper's OAuth2Settings stay as the helper itself leaves
            // them.
            if (oauthConfigurationService.IsConfigured)
            {
                // Copies the configuration's token values into the helper once, at construction
                // time. The two callbacks below keep the helper and the configuration service in
                // step after that.
                this.WebRequestHelper.OAuth2Settings = new HttpWebRequestHelper.OAuth2Configuration
                {
                    AuthoriseUrl = oauthConfigurationService.AuthoriseUrl,
                    TokenUrl = oauthConfigurationService.TokenUrl,
                    ClientId = oauthConfigurationService.ClientId,
                    ClientSecret = oauthConfigurationService.ClientSecret,
                    Resource = oauthConfigurationService.Resource,
                    RedirectUrl = oauthConfigurationService.RedirectUrl,
                    Code = oauthConfigurationService.Code,
                    Scope = oauthConfigurationService.Scope,
                    GrantType = oauthConfigurationService.GrantType,
                    AccessToken = oauthConfigurationService.AccessToken,
                    RefreshToken = oauthConfigurationService.RefreshToken,
                    TokenExpires = oauthConfigurationService.TokenExpires,
                    TokenType = oauthConfigurationService.TokenType,
                    OnValidateToken = () =>
                    {
                        // OnValidateToken pulls the current token, refresh token and expiry from
                        // the configuration service into the helper. A token saved there by
                        // another path is therefore picked up before it is checked. The lambda
                        // reads this.WebRequestHelper.OAuth2Settings when it runs, which is after
                        // the object has been assigned.
                        this.WebRequestHelper.OAuth2Settings.AccessToken = oauthConfigurationService.AccessToken;
                        this.WebRequestHelper.OAuth2Settings.RefreshToken = oauthConfigurationService.RefreshToken;
                        this.WebRequestHelper.OAuth2Settings.TokenExpires = oauthConfigurationService.TokenExpires;
                    },
                    OnTokenRefresh = () =>
                    {
                        // OnTokenRefresh does the reverse of OnValidateToken: it writes the
                        // helper's newly obtained tokens into the configuration service. It then
                        // calls Save with the service URL so the new values persist beyond this
                        // instance.
                        oauthConfigurationService.AccessToken = this.WebRequestHelper.OAuth2Settings.AccessToken;
                        oauthConfigurationService.RefreshToken = this.WebRequestHelper.OAuth2Settings.RefreshToken;
                        oauthConfigurationService.TokenExpires = this.WebRequestHelper.OAuth2Settings.TokenExpires;
                        oauthConfigurationService.Save(connectionStringService.OuvviServiceUrl);
                    }
                };
            }
        }

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName)
        {
            throw new NotSupportedException();
        }

        public ICollection<LogInstance> InstanceDailyGetLog(DateTime date)
        {
            throw new NotSupportedException();
        }

        public void InstanceEnd(long instanceID, LogInstanceResult result)
        {
            throw new NotSupportedException();
        }

        public void InstanceUpdate(long instanceID, LogInstanceResult result)
        {
            throw new NotSupportedException();
        }

        public LogInstance InstanceGet(long instanceID)
        {
            throw new NotSupportedException();
        }

        public ICollection<LogInstance> InstanceGetByParentInstance(long parentInstanceID)
        {
            throw new NotImplementedException();
        }

        public ICollection<LogInstance> InstanceGetLog(DateTime startTime)
        {
            throw new NotSupportedException();
        }

        public ICollection<LogInstance> InstanceGetLogByProject(int projectID, int skip, int take)
        {
            throw new NotSupportedException();
        }

        public ICollection<LogInstance> InstancePeriodGetLog(DateTime startDate, DateTime endDate)
        {
            throw new NotSupportedException();
        }

        public long InstanceStart(long parentInstanceID, int projectID)
        {
            throw new NotSupportedException();
        }

        public long InstanceStart(long parentInstanceID, int projectID, DateTime startTime)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Asks for at most one instance row whose Result is 2, sorted by EndTime descending
        /// because of the leading minus. The result is the row with the latest end time, or null
        /// when the service returns none.
        /// </summary>
        public LogInstance InstanceGetLatestFailure()
        {
            try
            {
                var query = "/api/list/instance?orderby=-EndTime&filter=Result+eq+2&limit=1";
                // The query string is part of the path passed to CombinePaths, so the service
                // receives orderby, filter and limit on a single GET.
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                // The loop returns on its first element, so it acts as "first or default". An
                // empty "data" array falls through to the null return below.
                foreach (JToken item in result["data"])
                {
                    return item.ToObject<LogInstance>();
                }
            }
            catch (SystemException ex)
            {
                // Only exceptions derived from SystemException are logged here. The bare throw
                // rethrows the same exception with its original stack trace.
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        public LogEntry LogGet(long id)
        {
            throw new NotSupportedException();
        }

        public ICollection<LogEntry> LoggingGetList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Collects every log entry for one instance by requesting page 1, 2, … until the service
        /// sends a "nextpage" of zero or less. For example, replies with nextpage 2 and then 0 mean
        /// two requests, with both pages' rows added in order. Nothing is caught here, so a failed
        /// request propagates without being logged.
        /// </summary>
        public ICollection<LogEntry> LoggingGetList(long instanceID)
        {
            var results = new List<LogEntry>();
            var nextPage = 1;

            do
            {
                // The filter is escaped as a whole. For instance 42 it is "[InstanceID] eq 42",
                // sent as %5BInstanceID%5D%20eq%2042.
                var query = $"/api/list/logs?page={nextPage}&filter={Uri.EscapeDataString($"[InstanceID] eq {instanceID}")}";
                var queryResults = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                // The next page number is read before this page's rows are added. The do/while
                // condition then decides whether another request follows.
                nextPage = queryResults["nextpage"].ToObject<int>();

                foreach (JToken item in queryResults["data"])
                {
                    results.Add(item.ToObject<LogEntry>());
                }

            } while (nextPage > 0);

            return results;
        }

        public PagedResult<LogEntry> LoggingGetList(int pageSize, int page)
        {
            throw new NotSupportedException();
        }

        public PagedResult<LogEntry> LoggingGetList(int pageSize, int page, int severity)
        {
            throw new NotSupportedException();
        }

        public PagedResult<LogEntry> LoggingGetList(long instanceID, int pageSize, int page, int severity)
        {
            throw new NotSupportedException();
        }

        public void LoggingLogEvent(LogSeverity severity, string category, string message, string trace)
        {
            throw new NotSupportedException();
        }

        public void LoggingLogEvent(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            throw new NotSupportedException();
        }

        public Task LoggingLogEventAsync(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            throw new NotSupportedException();
        }

        public void LoggingLogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace)
        {
            throw new NotSupportedException();
        }

        public void LoggingLogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            throw new NotSupportedException();
        }

        public void LoggingLogEvent(IEnumerable<LogEntry> logEntries)
        {

        }

        public Task LoggingLogEventAsync(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            throw new NotSupportedException();
        }

        public Task LoggingLogEventAsync(IEnumerable<LogEntry> logEntries)
        {
            throw new NotSupportedException();
        }

        public void ProjectAdd(Project project)
        {
            throw new NotSupportedException();
        }

        public void ProjectDelete(int projectID)
        {
            throw new NotSupportedException();
        }

        public void ProjectEnd(int projectID, long instanceID, ProjectStatus result)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the first project whose Name equals the argument, or null when "data" is empty.
        /// If projectName is null, the ?. operator produces null, which interpolation renders as
        /// nothing, so the filter becomes [Name] eq ''.
        /// </summary>
        public Project ProjectGet(string projectName)
        {
            try
            {
                // The name is placed inside single quotes in the filter expression, with any single
                // quote in it doubled. The whole expression is then escaped for the URL.
                var query = $"/api/list/projects?filter={Uri.EscapeDataString($"[Name] eq '{projectName?.Replace("'", "''")}'")}";
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    return item.ToObject<Project>();
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Looks up one project by ID in the path rather than by filter. The reply is still read as
        /// a "data" array, and the first element is returned, or null if there is none.
        /// </summary>
        public Project ProjectGet(int projectID)
        {
            try
            {
                var query = $"/api/list/projects/{projectID}";
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    return item.ToObject<Project>();
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        public ICollection<Project> ProjectGetList()
        {
            throw new NotSupportedException();
        }

        public ICollection<string> ProjectGroupNamesList()
        {
            throw new NotSupportedException();
        }

        public void ProjectInstanceAbortDelete(DateTime expires)
        {
            throw new NotSupportedException();
        }

        public long ProjectInstanceAbortGet(long instanceID)
        {
            // The whole JSON reply is converted straight to a long, so the endpoint must return a
            // bare number. No try/catch surrounds this, so a failure here is not logged.
            return WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, $"/api/operation/projectinstanceabortget/{instanceID}")).ToObject<long>();
        }

        public void ProjectInstanceAbortInsert(long instanceID)
        {
            throw new NotSupportedException();
        }

        public void ProjectMoveTo(Project project, int index)
        {
            throw new NotSupportedException();
        }

        public void ProjectsReindex()
        {
            throw new NotSupportedException();
        }

        public void ProjectStart(int projectID, long instanceID)
        {
            throw new NotSupportedException();
        }

        public void ProjectTriggerAdd(int projectID, int triggerID, string createdBy, DateTime created)
        {
            throw new NotSupportedException();
        }

        public void ProjectTriggerDelete(int projectID, int triggerID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sends only ID and Enabled, so changes to any other property of the project are not
        /// written by this method.
        /// </summary>
        public void ProjectUpdateMetaData(Project project)
        {
            try
            {
                var endpoint = WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/projects");

                var post = new Dictionary<string, object>
                {
                    ["ID"] = project.ID,
                    ["Enabled"] = project.Enabled
                };

                // The body is {"data":[{"ID":…,"Enabled":…}]}, the same single-row envelope the
                // other metadata updates use.
                WebRequestHelper.PutRequestAsJson(new { data = new[] { post } }, endpoint);
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void ProjectGroupsAdd(ProjectGroup group)
        {
            throw new NotSupportedException();
        }

        public ICollection<ProjectGroup> ProjectGroupsListGet()
        {
            throw new NotSupportedException();
        }

        public ProjectGroup ProjectGroupsGet(int id)
        {
            throw new NotSupportedException();
        }

        public void ProjectGroupsUpdate(ProjectGroup group)
        {
            throw new NotSupportedException();
        }

        public void ProjectGroupsDelete(ProjectGroup group)
        {
            throw new NotSupportedException();
        }

        public void QueueDeleteMessage(QueueMessage message)
        {
            throw new NotSupportedException();
        }

        public void QueueFailMessage(QueueMessage message)
        {
            throw new NotSupportedException();
        }

        public void QueueFailureDelete(long queueMessageID)
        {
            throw new NotSupportedException();
        }

        public QueueMessage QueueFailureGet(long id)
        {
            throw new NotSupportedException();
        }

        public void QueueUnlockMessage(long queueMessageID)
        {
            throw new NotSupportedException();
        }

        public PagedResult<QueueMessage> QueueFailuresGetList(int pageSize, int page)
        {
            throw new NotSupportedException();
        }

        public Task<int> QueueGetLengthAsync()
        {
            throw new NotSupportedException();
        }

        public Task<int> QueueGetLengthAsync(string queueName)
        {
            throw new NotSupportedException();
        }

        public QueueMessage QueueMessageGet(Guid quid)
        {
            throw new NotSupportedException();
        }

        public PagedResult<QueueMessage> QueueMessageGetList(int pageSize, int page)
        {
            throw new NotSupportedException();
        }

        public List<QueueMessage> QueuePeekMessages(int projectID)
        {
            throw new NotSupportedException();
        }

        public List<QueueMessage> QueuePeekMessages(long instanceID)
        {
            throw new NotSupportedException();
        }

        public List<QueueMessage> QueuePeekMessages(string queueName)
        {
            throw new NotSupportedException();
        }

        public List<QueueMessage> QueuePeekMessagesByParentInstanceID(long parentInstanceID)
        {
            throw new NotSupportedException();
        }

        public QueueMessage QueuePopMessage()
        {
            throw new NotSupportedException();
        }

        public QueueMessage QueuePopMessage(string queueName)
        {
            throw new NotSupportedException();
        }

        public QueueMessage QueuePopMessage(string queueName, string dependencyName)
        {
            throw new NotSupportedException();
        }

        public void QueuePushMessage(QueueMessage message)
        {
            throw new NotSupportedException();
        }

        public long QueuePushUniqueMessage(QueueMessage message)
        {
            throw new NotSupportedException();
        }

        public void QueueReQueueMessage(QueueMessage message)
        {
            throw new NotSupportedException();
        }

        public void QueueReQueueMessage(long id)
        {
            throw new NotSupportedException();
        }

        public void RegistryAdd(RegistryItem registry)
        {
            throw new NotSupportedException();
        }

        public void RegistryDelete(string registryKey)
        {
            throw new NotSupportedException();
        }

        public RegistryItem RegistryGet(string registryItemName)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<RegistryItem> RegistryListGet()
        {
            throw new NotSupportedException();
        }

        public string RegistryPathGet()
        {
            throw new NotSupportedException();
        }

        public void RegistryUpdate(RegistryItem registryItem)
        {
            // Posts the item's Configuration text as application/xml to /api/connections. The
            // escaped Key is appended as an id query parameter after CombinePaths, so a key such
            // as "a b" is sent as id=a%20b.
            this.WebRequestHelper.PostRequestAsString(registryItem.Configuration, "application/xml", $"{ WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/connections") }?id={Uri.EscapeDataString(registryItem.Key)}");
        }

        public void ServiceAdd(Service service)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Records a heartbeat by writing only CheckPointAt, set to the current UTC time, on the
        /// service row with this ID.
        /// </summary>
        public void ServiceCheckPoint(Service service)
        {
            var put = new Dictionary<string, object>
            {
                ["ID"] = service.ID,
                ["CheckPointAt"] = DateTime.UtcNow
            };


            WebRequestHelper.PutRequestAsJson(new { data = new[] { put } }, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/services"));
        }

        public ICollection<Service> ServicesGetList()
        {
            throw new NotSupportedException();
        }

        public Service ServiceGet(int id)
        {
            throw new NotSupportedException();
        }

        public void ServiceUpdateMetadata(Service service)
        {
            throw new NotSupportedException();
        }

        public ICollection<string> ServiceGetDependencyList()
        {
            throw new NotSupportedException();
        }

        public ICollection<string> ServiceGetRunningDependencyList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the list of services running on agentName.
        /// The agentName could be Environment.MachineName ('.')
        /// or an AppService('!') or a name held in db.
        /// </summary>
        /// <param name="agentName"></param>
        /// <returns></returns>
        public ICollection<Service> ServicesGetList(string agentName)
        {
            // Two reasons explain why the result can hold fewer rows than the service returns: the
            // request below also asks for rows stored under the "." and "!" placeholders, and each
            // placeholder is resolved to a real host name before matching.
            var result = new List<Service>();    // not all services returned are wanted: just return those that are matched
            // Posts an "in" query on AgentName with three values. The reply holds services stored
            // under the requested name and under either placeholder.
            var post = new
            {
                value = new[] { agentName, ".", "!" },
                field = "AgentName"
            };

            // The endpoint is built by plain string interpolation here rather than with
            // CombinePaths as elsewhere in the class.
            var httpResult = WebRequestHelper.PostRequestAsJson(post, $"{ConnectionStringService.OuvviServiceUrl}/api/list/services/in");
            foreach (JToken item in httpResult["data"])
            {
                var s = item.ToObject<Service>();
                var agentname = s.AgentName;
                // A stored "." stands for the machine running this code, so it is replaced with
                // Environment.MachineName before the comparison.
                if (agentname.Equals(".", StringComparison.Ordinal))
                {
                    agentname = Environment.MachineName;
                } // if
                  // conversion from database to run
                if (agentname.Equals("!", StringComparison.Ordinal))
                {
                    // A stored "!" is replaced with the WEBSITE_HOSTNAME environment variable. If
                    // that variable is not set, the result is null, which cannot equal a non-null
                    // agentName, so the row is skipped.
                    agentname = Environment.GetEnvironmentVariable("WEBSITE_HOSTNAME");
                } // if
                  // ignore case when match
                if (string.Equals(agentname, agentName, StringComparison.OrdinalIgnoreCase))
                {
                    // Builds a new Service carrying the resolved AgentName, so callers see the
                    // concrete host name instead of "." or "!". Any property not listed here keeps
                    // its default value.
                    result.Add(new Service
                    {
                        ID = s.ID,
                        AgentName = agentname,
                        Name = s.Name,
                        StartMode = s.StartMode,
                        Type = s.Type,
                        Status = s.Status,
                        StartedAt = s.StartedAt,
                        CheckPointAt = s.CheckPointAt,
                        RunningAs = s.RunningAs,
                        DependencyName = s.DependencyName
                    });
                }
            } // foreach
            return result;
        }

        public ICollection<string> ServicesGetRunningServers()
        {
            throw new NotSupportedException();
        }

        public ICollection<string> ServicesGetRunningServers(string machineName)
        {
            throw new NotSupportedException();
        }

        public void ServiceStart(Service service)
        {
            var put = new Dictionary<string, object>
            {
                ["ID"] = service.ID,
                ["Status"] = ServiceStatus.Running,
                ["StartedAt"] = DateTime.UtcNow,
                ["CheckPointAt"] = DateTime.UtcNow,
                ["RunningAs"] = $"{Environment.UserDomainName}\\{Environment.UserName}"
            };

            WebRequestHelper.PutRequestAsJson(new { data = new[] { put } }, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/services"));
        }

        /// <summary>
        /// Resets the service row: Status goes to None, and StartedAt and CheckPointAt are sent as
        /// JSON nulls so both timestamps are cleared.
        /// </summary>
        public void ServiceStop(Service service)
        {
            var put = new Dictionary<string, object>
            {
                ["ID"] = service.ID,
                ["Status"] = ServiceStatus.None,
                ["StartedAt"] = null,
                ["CheckPointAt"] = null
            };

            WebRequestHelper.PutRequestAsJson(new { data = new[] { put } }, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/services"));
        }

        /// <summary>
        /// Asks the service to begin stopping the given service ID. Only the ID is sent and the
        /// reply is not read. Unlike ServiceStop, this method writes no status itself.
        /// </summary>
        public void ServiceStopRequest(Service service)
        {
            var beginStop = new BeginStopServiceRequest
            {
                ServiceID = service.ID
            };

            WebRequestHelper.PostRequestAsJson(beginStop, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/operation/beginstop"));
        }

        public void StepAdd(ProjectStep projectStep)
        {
            throw new NotSupportedException();
        }

        public void StepDelete(ProjectStep projectStep)
        {
            throw new NotSupportedException();
        }

        public void StepEnd(int stepID, long instanceID, StepStatus status)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fetches one step by ID in the path and returns the first "data" element, or null when
        /// the array is empty.
        /// </summary>
        public ProjectStep StepGet(int stepID)
        {
            try
            {
                var query = $"/api/list/steps/{stepID}";
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    return item.ToObject<ProjectStep>();
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Pages through all steps of one project the same way LoggingGetList pages through log
        /// entries, stopping when "nextpage" is zero or less.
        /// </summary>
        public ICollection<ProjectStep> StepGetList(int projectID)
        {
            var results = new List<ProjectStep>();
            var nextPage = 1;

            do
            {
                // The request names its columns explicitly. Content1, Content2 and
                // ConfigurationData are not among them, although StepUpdateMetaData writes those
                // fields, so a step returned here should not be treated as a complete record to
                // write back.
                const string expandColumns = "ID,UID,ProjectID,Index,Name,Status,Type,RunCondition,DependencyName,RetryCount,SaveQueueFailure,Enabled,Created,CreatedBy,Updated,UpdatedBy,LastInstanceID,LastSuccessfulRun,LastRun";
                // Both the project filter and the comma-separated column list are escaped for the
                // query string. The page number is inserted as a plain integer.
                var query = $"/api/list/steps?page={nextPage}&filter={Uri.EscapeDataString($"[ProjectID] eq {projectID}")}&columns={Uri.EscapeDataString(expandColumns)}";
                var queryResults = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                nextPage = queryResults["nextpage"].ToObject<int>();

                foreach (JToken item in queryResults["data"])
                {
                    results.Add(item.ToObject<ProjectStep>());
                }

            } while (nextPage > 0);

            return results;
        }

        public ProjectStep StepGetNext(int projectID, int index)
        {
            throw new NotSupportedException();
        }

        public void StepHandlerAssemblyAdd(StepHandlerAssembly assembly, byte[] data)
        {
            throw new NotSupportedException();
        }

        public StepHandlerAssembly StepHandlerAssemblyGet(string name)
        {
            throw new NotSupportedException();
        }

        public StepHandlerAssembly StepHandlerAssemblyGet(int assemblyID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Requests only the AssemblyData column for one assembly and decodes it from Base64 into
        /// the raw bytes. An empty "data" array returns null.
        /// </summary>
        public byte[] StepHandlerAssemblyGetAssembly(int assemblyID)
        {
            try
            {
                var query = $"/api/list/assemblies/{assemblyID}?columns=AssemblyData";
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    // Text that is not valid Base64 raises FormatException, a SystemException, so
                    // the catch below logs it and rethrows it.
                    return Convert.FromBase64String(item["AssemblyData"].AsString());
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Lists assemblies with only ID, Name, FileName and Load, leaving out AssemblyData. The
        /// bytes are fetched one assembly at a time through StepHandlerAssemblyGetAssembly.
        /// </summary>
        public ICollection<StepHandlerAssembly> StepHandlerAssemblyGetList()
        {
            var results = new List<StepHandlerAssembly>();

            try
            {
                var query = "/api/list/assemblies?columns=ID,Name,FileName,Load";
                // Makes a single request and does not follow "nextpage", unlike the paged step,
                // trigger and log lists.
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    results.Add(item.ToObject<StepHandlerAssembly>());
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return results;
        }

        public void StepHandlerAssemblyUpdate(StepHandlerAssembly assembly, byte[] data)
        {
            throw new NotSupportedException();
        }

        public ICollection<string> StepHandlerGetFavoriteList()
        {
            throw new NotSupportedException();
        }

        public void StepHistoryAdd(ProjectStepHistory history)
        {
            throw new NotSupportedException();
        }

        public ProjectStepHistory StepHistoryGet(int id)
        {
            throw new NotSupportedException();
        }

        public ICollection<ProjectStepHistory> StepHistoryGetList(int stepID)
        {
            throw new NotSupportedException();
        }

        public void StepMoveTo(ProjectStep projectStep, int index)
        {
            throw new NotSupportedException();
        }

        public void StepMoveToProject(ProjectStep projectStep, int newProjectID)
        {
            throw new NotSupportedException();
        }

        public void StepsReindex(int projectID)
        {
            throw new NotSupportedException();
        }

        public void StepStart(int projectID, int stepID, long instanceID)
        {
            throw new NotSupportedException();
        }

        public void StepStatisticsAdd(long instanceID, int projectID, int stepID, DateTime startTime, DateTime endTime, StepStatus result, int sourceCount, int targetCount, int totalAdd, int totalUpdate, int totalDelete)
        {
            throw new NotSupportedException();
        }

        public void StepStatisticsAdd(long instanceID, int projectID, int stepID, string name, DateTime startTime, DateTime endTime, StepStatus result, int sourceCount, int targetCount, int totalAdd, int totalUpdate, int totalDelete)
        {
            throw new NotSupportedException();
        }

        public void StepStatisticsDelete()
        {
            throw new NotSupportedException();
        }

        public DateTime StepStatisticsGetLastSuccessfulRun(int stepID)
        {
            throw new NotSupportedException();
        }

        public ICollection<StepStatistic> StepStatisticsGetList(long instanceID)
        {
            throw new NotSupportedException();
        }

        public ICollection<StepStatistic> StepStatisticsGetList(DateTime startTime, int projectID)
        {
            throw new NotSupportedException();
        }

        public IDictionary<long, LogInstanceSummary> StepStatisticsGetInstanceSummary(long[] instance_ids)
        {
            throw new NotSupportedException();
        }

        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime)
        {
            throw new NotSupportedException();
        }

        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime, int projectID)
        {
            throw new NotSupportedException();
        }

        public ICollection<ProjectStatisticStatItem> StepStatisticsGetStatList(DateTime startTime, DateTime endTime)
        {
            throw new NotSupportedException();
        }

        public ProjectStatisticStatItem StepStatisticsStatGet(long instanceID, int projectID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes a step's editable fields as one row keyed by ID. Properties missing from the
        /// dictionary, such as Status or Type, are not sent.
        /// </summary>
        public void StepUpdateMetaData(ProjectStep projectStep)
        {
            try
            {
                var endpoint = WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/steps");

                var post = new Dictionary<string, object>
                {
                    ["ID"] = projectStep.ID,
                    ["Name"] = projectStep.Name,
                    ["ProjectID"] = projectStep.ProjectID,
                    ["Index"] = projectStep.Index,
                    ["Content1"] = projectStep.Content1.OrNullAndTrim(),
                    ["Content2"] = projectStep.Content2.OrNullAndTrim(),
                    ["RunCondition"] = (int)projectStep.RunCondition,
                    ["ConfigurationData"] = projectStep.ConfigurationData,
                    ["DependencyName"] = projectStep.DependencyName.OrNullAndTrim(),
                    ["RetryCount"] = projectStep.RetryCount,
                    ["SaveQueueFailure"] = projectStep.SaveQueueFailure,
                    ["Enabled"] = projectStep.Enabled,
                    ["Updated"] = projectStep.Updated,
                    ["UpdatedBy"] = projectStep.UpdatedBy
                };

                // PUTs the single-row envelope to /api/list/steps. A SystemException is logged and
                // rethrown, as in the other updates.
                WebRequestHelper.PutRequestAsJson(new { data = new[] { post } }, endpoint);
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void StepUpdateIndex(int stepId, int index)
        {
            throw new NotSupportedException();
        }

        public void TriggerAdd(Trigger trigger)
        {
            throw new NotSupportedException();
        }

        public void TriggerDelete(int triggerID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Fetches one trigger by ID in the path and returns the first "data" element, or null when
        /// the array is empty.
        /// </summary>
        public Trigger TriggerGet(int triggerID)
        {
            try
            {
                var query = $"/api/list/triggers/{triggerID}";
                var result = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                foreach (JToken item in result["data"])
                {
                    return item.ToObject<Trigger>();
                }
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Collects every trigger with no filter, requesting pages from 1 until the reply's
        /// "nextpage" is zero or less. Failures are not caught here.
        /// </summary>
        public ICollection<Trigger> TriggerGetList()
        {
            var results = new List<Trigger>();
            var nextPage = 1;

            do
            {
                var query = $"/api/list/triggers?page={nextPage}";
                var queryResults = WebRequestHelper.GetRequestAsJson(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, query));

                nextPage = queryResults["nextpage"].ToObject<int>();

                foreach (JToken item in queryResults["data"])
                {
                    results.Add(item.ToObject<Trigger>());
                }

            } while (nextPage > 0);

            return results;
        }

        public ICollection<Project> TriggerGetProjectList(int triggerID)
        {
            throw new NotSupportedException();
        }

        public ICollection<Trigger> TriggerGetRecentList()
        {
            throw new NotSupportedException();
        }

        public ICollection<Trigger> TriggersGetListByProject(int projectID)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes a trigger's editable fields as one row keyed by ID. Properties left out of the
        /// dictionary are not changed by this call.
        /// </summary>
        public void TriggerUpdateMetaData(Trigger trigger)
        {
            try
            {
                var endpoint = WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "/api/list/triggers");

                var post = new Dictionary<string, object>
                {
                    ["ID"] = trigger.ID,
                    ["Name"] = trigger.Name,
                    ["Content1"] = trigger.Content1.OrNullAndTrim(),
                    ["Type"] = trigger.Type,
                    ["ConfigurationData"] = trigger.ConfigurationData,
                    ["Status"] = trigger.Status,
                    ["Updated"] = trigger.Updated,
                    ["UpdatedBy"] = trigger.UpdatedBy
                };

                WebRequestHelper.PutRequestAsJson(new { data = new[] { post } }, endpoint);
            }
            catch (SystemException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void TriggerSetCurrentValue(Trigger trigger, DateTime value)
        {
            throw new NotSupportedException();
        }

        public void TriggerSetCurrentValue(Trigger trigger, long value)
        {
            throw new NotSupportedException();
        }

        public ICollection<Project> TriggerPopProjectStartList(Guid qid, DateTime currentTime)
        {
            throw new NotSupportedException();
        }

        public void TriggerReset()
        {
            throw new NotImplementedException();
        }

        public void UserAdd(User user)
        {
            throw new NotSupportedException();
        }

        public void UserDelete(int userID)
        {
            throw new NotSupportedException();
        }

        public int UsersCount()
        {
            throw new NotSupportedException();
        }

        public User UsersGet(int userID)
        {
            throw new NotSupportedException();
        }

        public User UsersGet(string logonName)
        {
            throw new NotImplementedException();
        }

        public Task<User> UsersGetAsync(string logonName)
        {
            throw new NotImplementedException();
        }

        public Task<int> UsersGetRoleMaskAsync(string logonName)
        {
            throw new NotSupportedException();
        }

        public Task<UserIdentityInfo> UsersGetUserRolesAsync(string identity)
        {
            throw new NotSupportedException();
        }

        public ICollection<User> UsersListGet()
        {
            throw new NotSupportedException();
        }

        public void UserUpdate(User user)
        {
            throw new NotSupportedException();
        }

        public void UserUpdatePassword(User user)
        {
            throw new NotSupportedException();
        }

        public Task UsersUpdateSignInTokenAsync(User user)
        {
            throw new NotImplementedException();

        }

        public Task UsersUpdateSignInAsync(User user)
        {
            throw new NotImplementedException();

        }

        public DateTime? ChangeGet(Guid changeId)
        {
            throw new NotSupportedException();
        }

        public void ChangeUpdate(Guid changeId, DateTime value)
        {
            throw new NotSupportedException();
        }

        public void ChangeAdd(Guid changeId, DateTime value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Posts the backup file name and timeout to the maintenance endpoint. The only value
        /// returned to the caller is FileSize from the typed response.
        /// </summary>
        public long BackupDatabase(string fileName, int timeout)
        {
            var beginBackupDatabaseRequest = new BeginBackupDatabaseRequest
            {
                FileName = fileName,
                Timeout = timeout
            };

            // This path has no leading slash, unlike most others in the class, and is joined to
            // the base URL by CombinePaths like the rest.
            return WebRequestHelper.PostRequestAsJson(beginBackupDatabaseRequest, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/maintenance/backupdatabase")).ToObject<BeginBackupDatabaseResponse>().FileSize;
        }

        public string StatusReport(StatusReportOptions options)
        {
            // Normalises ReportName to start with "/". This changes the caller's options object.
            // For example, "daily" becomes "/daily" and the request goes to /status/daily. A null
            // or empty name leaves the URL as /status with no extra segment.
            if (!string.IsNullOrEmpty(options.ReportName) && !options.ReportName.StartsWith("/"))
            {
                options.ReportName = "/" + options.ReportName;
            }

            // Since is written in the round-trip "o" format and escaped, because that format
            // contains characters such as ':' and '+'. Total and Exclude are inserted as they
            // format by default. The reply is returned as raw text.
            return WebRequestHelper.GetRequestAsString(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, $"/status{options.ReportName}?total={options.Total}&since={Uri.EscapeDataString(options.Since.ToString("o"))}&exclude={options.Exclude}"));
        }

        public string ProjectStatusReport(ProjectStatusReportOptions options)
        {
            // Returns the raw text of the status report for one instance ID without parsing it.
            return WebRequestHelper.GetRequestAsString(WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, $"/status/project/{options.InstanceID}"));
        }

        public void DashboardAdd(Dashboard dashboard)
        {
            throw new NotImplementedException();
        }

        public ICollection<Dashboard> DashboardListGet()
        {
            throw new NotImplementedException();
        }

        public Dashboard DashboardGet(int id)
        {
            throw new NotImplementedException();
        }

        public void DashboardUpdate(Dashboard dashboard)
        {
            throw new NotImplementedException();
        }

        public void DashboardDelete(Dashboard dashboard)
        {
            throw new NotImplementedException();
        }

        public ICollection<Project> ProjectGetDashboardList(int id)
        {
            throw new NotImplementedException();
        }

        public ICollection<ProjectStatisticsItem> DashboardProjectStatisticsGetList(int dashboardID, DateTime since)
        {
            throw new NotImplementedException();
        }

        public SearchResult Search(SearchTerm search)
        {
            throw new NotImplementedException();
        }

        public SolutionImportResult SolutionImport(byte[] data)
        {
            // Posts the solution bytes inside a BeginSolutionImportRequest and reads the reply as
            // a BeginSolutionImportResponse.
            var beginSolutionImportResponse = WebRequestHelper.PostRequestAsJson(new BeginSolutionImportRequest
            {
                Data = data
            }, WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/maintenance/solutionimport")).ToObject<BeginSolutionImportResponse>();

            // Copies Success, ReQueue and ValidationErrors from the response into the result type
            // the interface expects.
            return new SolutionImportResult
            {
                Success = beginSolutionImportResponse.Success,
                ReQueue = beginSolutionImportResponse.ReQueue,
                ValidationErrors = beginSolutionImportResponse.ValidationErrors
            };
        }

        public void QueueReset()
        {
            throw new NotImplementedException();
        }

        public T GetSetting<T>(SettingKey key, T defaultValue)
        {
            throw new NotImplementedException();
        }

        public Task<T> GetSettingAsync<T>(SettingKey key, T defaultValue)
        {
            throw new NotImplementedException();
        }

        public Task<ConfigurationCollection> GetSettingsAsync(IEnumerable<SettingKey> keys)
        {
            throw new NotImplementedException();
        }

        public Task SetSettingAsync(SettingKey key, string value)
        {
            throw new NotImplementedException();
        }

        public void SetSetting(SettingKey key, string value)
        {
            throw new NotImplementedException();
        }

        public T GetSystemSetting<T>(SystemSettingKey key, T defaultValue)
        {
            // No request is made: the caller's default is returned as is, so every system setting
            // read through this class resolves to the supplied fallback.
            return defaultValue;
        }

        public Task<T> GetSystemSettingAsync<T>(SystemSettingKey key, T defaultValue)
        {
            // The asynchronous form returns an already completed task holding the caller's
            // default.
            return Task.FromResult(defaultValue);
        }

        public Task<ConfigurationCollection> GetSystemSettingAsync(IEnumerable<SystemSettingKey> keys)
        {
            // Returns a collection built from an empty dictionary, whatever keys are asked for.
            return Task.FromResult(new ConfigurationCollection(new Dictionary<string, string>()));
        }

        public ConfigurationCollection GetSystemSetting(IEnumerable<SystemSettingKey> keys)
        {
            // The synchronous form likewise returns a collection built from an empty dictionary,
            // whatever keys are passed in.
            return new ConfigurationCollection(new Dictionary<string, string>());
        }

        public Task SetSystemSettingAsync(SystemSettingKey key, string value)
        {
            throw new NotImplementedException();
        }

        public void SetSystemSetting(SystemSettingKey key, string value)
        {
            throw new NotImplementedException();
        }

        public void ServiceDelete(Service service)
        {
            throw new NotImplementedException();
        }

        public Task QueueDeleteMessageAsync(QueueMessage message)
        {
            throw new NotImplementedException();
        }

        public Task<QueueMessage> QueuePopMessageAsync(string dependencyName)
        {
            throw new NotImplementedException();
        }

        public Task<IList<QueueMessage>> QueuePeekMessagesAsync(string queueName)
        {
            throw new NotImplementedException();
        }

        public Task<long> QueuePushUniqueMessageAsync(QueueMessage message)
        {
            throw new NotImplementedException();
        }

        public Task QueuePushUniqueMessagesAsync(IEnumerable<QueueMessage> messages)
        {
            throw new NotImplementedException();
        }

        public Task QueueReQueueMessageAsync(QueueMessage message)
        {
            throw new NotImplementedException();
        }

        public DateTime? QueueNextMessage(string depedencyName)
        {
            throw new NotImplementedException();
        }

        public Task<ICollection<Trigger>> TriggerGetListAsync()
        {
            throw new NotImplementedException();
        }

        public bool TriggerUpdateLastRun(int triggerID, DateTime lastRun, TimeSpan window)
        {
            throw new NotImplementedException();
        }

        public bool TriggerUpdateLastRun(int triggerID, DateTime lastRun)
        {
            throw new NotImplementedException();
        }

        public Task TriggerSetCurrentValueAsync(Trigger trigger, DateTime value)
        {
            throw new NotImplementedException();
        }

        public Task TriggerSetCurrentValueAsync(Trigger trigger, long value)
        {
            throw new NotImplementedException();
        }

        public Task ServiceCheckPointAsync(int[] serviceIds)
        {
            throw new NotImplementedException();
        }

        public IDictionary<int, List<string>> TriggersGetListByDashboard(int dashboardID)
        {
            throw new NotImplementedException();
        }
    }
}
