// Stand-in for the automation server (035 Belverel.Console.Web with its SQL Server database), which
// cannot run here. It serves on 127.0.0.1 the endpoints the agent calls: the agent's services
// (api/list/services), projects, triggers, instances and logs (api/list/...), the settings
// (api/list/configuration), the status pages, solution import and backup, the uploaded handler assemblies (none,
// api/list/assemblies), the operation queue
// (api/operation/beginoperation, endoperation: a queue in memory, each action signed with
// HMAC-SHA256 under the message signature key as the server signs it), the log (logevent, logevents,
// logmessage), abort checks, project starts and synchronise checks, change sets and the maintenance
// calls. Everything the agent sends is kept in memory for the caller to read.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Belverel.Console.ServerStandIn
{
    public class ServerStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly ConcurrentQueue<JObject> _queue = new ConcurrentQueue<JObject>();
        private readonly Thread _thread;
        private long _nextInstanceID = 1000;

        public ServerStandIn(int port, string messageSignatureKey)
        {
            Port = port == 0 ? GetFreePort() : port;
            MessageSignatureKey = messageSignatureKey ?? string.Empty;
            Url = $"http://127.0.0.1:{Port}";
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _thread = new Thread(Listen) { IsBackground = true, Name = "ServerStandIn" };
            _thread.Start();
        }

        public int Port { get; private set; }
        public string Url { get; private set; }
        public string MessageSignatureKey { get; private set; }

        /// <summary>The services of each agent, as api/list/services/in returns them.</summary>
        public List<JObject> Services { get; } = new List<JObject>();

        /// <summary>Projects (ID, Name, Enabled, ...) returned by api/list/projects.</summary>
        public List<JObject> Projects { get; } = new List<JObject>();

        /// <summary>Triggers (ID, Name, Status, ...) returned by api/list/triggers/{id}.</summary>
        public List<JObject> Triggers { get; } = new List<JObject>();

        /// <summary>Instances (ID, ProjectID, Result, EndTime) returned by api/list/instance.</summary>
        public List<JObject> Instances { get; } = new List<JObject>();

        /// <summary>Rows the agent wrote with PUT api/list/{list}, by list name.</summary>
        public ConcurrentQueue<Tuple<string, JObject>> ListUpdates { get; } = new ConcurrentQueue<Tuple<string, JObject>>();

        /// <summary>Solution files sent to api/maintenance/solutionimport.</summary>
        public ConcurrentQueue<byte[]> ImportedSolutions { get; } = new ConcurrentQueue<byte[]>();

        /// <summary>HTML the status pages (/status..., /status/project/{id}) answer with.</summary>
        public string StatusPage { get; set; } = "<html><body>status</body></html>";

        /// <summary>Configuration rows (Type, Name, Value) returned by api/list/configuration.</summary>
        public Dictionary<string, string> Settings { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConcurrentQueue<JObject> EndOperations { get; } = new ConcurrentQueue<JObject>();
        public ConcurrentQueue<JObject> LogEntries { get; } = new ConcurrentQueue<JObject>();
        public ConcurrentQueue<JObject> ServiceUpdates { get; } = new ConcurrentQueue<JObject>();
        public ConcurrentQueue<string> MaintenanceCalls { get; } = new ConcurrentQueue<string>();
        public ConcurrentQueue<JObject> StartedProjects { get; } = new ConcurrentQueue<JObject>();
        public ConcurrentQueue<JObject> ChangeSets { get; } = new ConcurrentQueue<JObject>();

        /// <summary>Requests no endpoint here answers (method and path).</summary>
        public ConcurrentQueue<string> UnknownRequests { get; } = new ConcurrentQueue<string>();

        /// <summary>Instances flagged for abort (projectinstanceabortget answers their ID).</summary>
        public HashSet<long> AbortedInstances { get; } = new HashSet<long>();

        /// <summary>Synchronise answers by instance ID: StepExecuteResultType number (0 Success, 1 Failure, 2 ReQueue).</summary>
        public Dictionary<long, int> InstanceResults { get; } = new Dictionary<long, int>();

        public void AddService(int id, string agentName, string name, string type, string dependencyName = null)
        {
            Services.Add(new JObject
            {
                ["ID"] = id,
                ["AgentName"] = agentName,
                ["Name"] = name,
                ["Type"] = type,
                ["StartMode"] = 0,
                ["Status"] = 0,
                ["DependencyName"] = dependencyName
            });
        }

        public static string Sign(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key ?? string.Empty)))
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(value)).Select(b => b.ToString("x2")));
        }

        /// <summary>Queues a step; returns the QID the end operation reports.</summary>
        public Guid EnqueueStep(string actionType, string configuration, string state = null, long instanceID = 0, string signature = null)
        {
            var qid = Guid.NewGuid();
            _queue.Enqueue(new JObject
            {
                ["QID"] = qid,
                ["QueueName"] = "StepQueue",
                ["InstanceID"] = instanceID == 0 ? Interlocked.Increment(ref _nextInstanceID) : instanceID,
                ["ProjectID"] = 1,
                ["ProjectName"] = "Stand-in Project",
                ["StepID"] = 1,
                ["StepName"] = "Stand-in Step",
                ["Name"] = "Stand-in Step",
                ["BranchName"] = "B",
                ["ActionType"] = actionType,
                ["ActionConfiguration"] = configuration,
                ["ActionSignature"] = signature ?? Sign(MessageSignatureKey, configuration),
                ["State"] = state,
                ["QueueTime"] = DateTime.UtcNow
            });
            return qid;
        }

        /// <summary>Queues a trigger pulse; returns the QID the end operation reports.</summary>
        public Guid EnqueueTrigger(string actionType, string configuration, int triggerID = 1, DateTime? triggerClock = null, DateTime? queueTime = null)
        {
            var qid = Guid.NewGuid();
            _queue.Enqueue(new JObject
            {
                ["QID"] = qid,
                ["QueueName"] = "TriggerQueue",
                ["TriggerID"] = triggerID,
                ["TriggerName"] = "Stand-in Trigger",
                ["TriggerClock"] = triggerClock ?? DateTime.UtcNow,
                ["QueueTime"] = queueTime ?? DateTime.UtcNow,
                ["ActionType"] = actionType,
                ["ActionConfiguration"] = configuration,
                ["ActionSignature"] = Sign(MessageSignatureKey, configuration)
            });
            return qid;
        }

        /// <summary>Waits for the end operation of a queued action.</summary>
        public JObject WaitForEnd(Guid qid, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < until)
            {
                var end = EndOperations.FirstOrDefault(e => (Guid?)e["QID"] == qid);
                if (end != null)
                    return end;
                Thread.Sleep(50);
            }
            return null;
        }

        private static int GetFreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();

                var path = context.Request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
                var method = context.Request.HttpMethod.ToUpperInvariant();
                var response = Route(method, path, context.Request.QueryString, body);
                if (response == null)
                    UnknownRequests.Enqueue(method + " " + context.Request.Url.PathAndQuery);

                var raw = response is JValue value && value.Type == JTokenType.String;
                var bytes = Encoding.UTF8.GetBytes(raw ? (string)response : response?.ToString(Formatting.None) ?? string.Empty);
                context.Response.StatusCode = response == null ? 404 : 200;
                context.Response.ContentType = raw ? "text/html" : "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 500;
                var bytes = Encoding.UTF8.GetBytes(e.Message);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                context.Response.Close();
            }
        }

        private static JToken Parse(string body) => string.IsNullOrWhiteSpace(body) ? new JObject() : JToken.Parse(body);

        private JToken Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            switch (path)
            {
                case "api/list/services/in":
                {
                    var request = Parse(body);
                    var names = request["value"]?.ToObject<string[]>() ?? new string[0];
                    lock (Services)
                        return new JObject { ["data"] = new JArray(Services.Where(s => names.Contains((string)s["AgentName"], StringComparer.OrdinalIgnoreCase))) };
                }
                case "api/list/services":
                    foreach (var item in Parse(body)["data"] ?? new JArray())
                        ServiceUpdates.Enqueue((JObject)item);
                    return new JObject();
                case "api/list/projects" when method == "GET":
                {
                    // filter=[Name] eq 'x'
                    var filter = query["filter"] ?? string.Empty;
                    var start = filter.IndexOf('\'');
                    var name = start >= 0 ? filter.Substring(start + 1, filter.LastIndexOf('\'') - start - 1).Replace("''", "'") : null;
                    lock (Projects)
                        return new JObject { ["data"] = new JArray(Projects.Where(p => name == null || string.Equals((string)p["Name"], name, StringComparison.OrdinalIgnoreCase))) };
                }
                case "api/list/assemblies":
                    // no handler assemblies are uploaded to the stand-in
                    return new JObject { ["nextpage"] = 0, ["data"] = new JArray() };
                case "api/list/configuration" when method == "PUT" || method == "POST":
                    foreach (JObject item in Parse(body)["data"] ?? new JArray())
                    {
                        lock (Settings)
                            Settings[(string)item["Name"]] = (string)item["Value"];
                        ListUpdates.Enqueue(Tuple.Create("configuration", item));
                    }
                    return new JObject();
                case "api/list/projects" when method == "PUT":
                case "api/list/triggers" when method == "PUT":
                    foreach (JObject item in Parse(body)["data"] ?? new JArray())
                        ListUpdates.Enqueue(Tuple.Create(path.Substring("api/list/".Length), item));
                    return new JObject();
                case "api/list/instance":
                    // the latest failed instance: orderby=-EndTime&filter=Result eq 2&limit=1
                    lock (Instances)
                        return new JObject { ["nextpage"] = 0, ["data"] = new JArray(Instances.Where(i => (int)i["Result"] == 2).OrderByDescending(i => (DateTime?)i["EndTime"]).Take(1)) };
                case "api/list/logs":
                    return new JObject { ["nextpage"] = 0, ["data"] = new JArray(LogEntries.ToArray()) };
                case "api/maintenance/solutionimport":
                    ImportedSolutions.Enqueue(Parse(body)["Data"]?.ToObject<byte[]>() ?? new byte[0]);
                    return new JObject { ["Success"] = true };
                case "api/maintenance/backupdatabase":
                    MaintenanceCalls.Enqueue(path);
                    return new JObject { ["FileSize"] = 0 };
                case "api/list/configuration":
                    lock (Settings)
                        return new JObject
                        {
                            ["nextpage"] = 0,
                            ["data"] = new JArray(Settings.Select(s => new JObject { ["Type"] = 0, ["Name"] = s.Key, ["Value"] = s.Value }))
                        };
                case "api/operation/beginoperation":
                    return _queue.TryDequeue(out var action) ? action : new JObject { ["QID"] = Guid.Empty };
                case "api/operation/endoperation":
                    EndOperations.Enqueue((JObject)Parse(body));
                    return new JObject();
                case "api/operation/logevent":
                case "api/operation/logmessage":
                    LogEntries.Enqueue((JObject)Parse(body));
                    return new JObject();
                case "api/operation/logevents":
                    foreach (var entry in Parse(body)["LogEntries"] ?? new JArray())
                        LogEntries.Enqueue((JObject)entry);
                    return new JObject();
                case "api/operation/startproject":
                {
                    var request = (JObject)Parse(body);
                    var instanceID = Interlocked.Increment(ref _nextInstanceID);
                    request["StartedInstanceID"] = instanceID;
                    StartedProjects.Enqueue(request);
                    return new JObject { ["InstanceID"] = instanceID };
                }
                case "api/operation/synchroniseinstance":
                case "api/operation/synchronisethreads":
                {
                    var instanceID = Parse(body)["InstanceID"]?.ToObject<long>() ?? 0;
                    int type;
                    lock (InstanceResults)
                        type = InstanceResults.TryGetValue(instanceID, out var t) ? t : 0;
                    return new JObject { ["Type"] = type };
                }
                case "api/operation/changesetsave":
                {
                    var request = (JObject)Parse(body);
                    ChangeSets.Enqueue(request);
                    return new JObject { ["ID"] = ChangeSets.Count };
                }
                case "api/operation/changesetappend":
                    ChangeSets.Enqueue((JObject)Parse(body));
                    return new JObject();
                case "api/maintenance/queuemaintenance":
                case "api/maintenance/logmaintenance":
                    MaintenanceCalls.Enqueue(path);
                    return new JObject();
            }

            if (path.StartsWith("api/list/triggers/", StringComparison.Ordinal))
            {
                var id = int.Parse(path.Substring(path.LastIndexOf('/') + 1));
                lock (Triggers)
                    return new JObject { ["data"] = new JArray(Triggers.Where(t => (int)t["ID"] == id)) };
            }

            if (path == "status" || path.StartsWith("status", StringComparison.Ordinal))
                return new JValue(StatusPage);

            if (path.StartsWith("api/list/projects/", StringComparison.Ordinal))
            {
                var id = int.Parse(path.Substring(path.LastIndexOf('/') + 1));
                lock (Projects)
                    return new JObject { ["data"] = new JArray(Projects.Where(p => (int)p["ID"] == id)) };
            }

            if (path.StartsWith("api/operation/projectinstanceabortget/", StringComparison.Ordinal))
            {
                var id = long.Parse(path.Substring(path.LastIndexOf('/') + 1));
                lock (AbortedInstances)
                    return new JValue(AbortedInstances.Contains(id) ? id : 0);
            }

            return null;
        }

        public void Dispose()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
