using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Belverel.Console.Library;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Sends the agent's log entries to the server (api/operation/logevent, logevents and logmessage); the
    /// server keeps them by its log level. Every entry is also written to the trace output, and a server
    /// that cannot be reached only costs the entry.
    /// </summary>
    public class AgentLogService : ILogService
    {
        private readonly IConnectionStringService ConnectionStringService;
        private readonly HttpWebRequestHelper WebRequestHelper;

        public AgentLogService(IConnectionStringService connectionStringService, IOAuthConfigurationService oauthConfigurationService)
        {
            ConnectionStringService = connectionStringService;
            WebRequestHelper = AgentWebRequest.Create(connectionStringService, oauthConfigurationService);
        }

        private string Endpoint(string action) => WebRequestHelper.CombinePaths(ConnectionStringService.OuvviServiceUrl, "api/operation", action);

        private static void TraceEntry(LogSeverity severity, string category, string message, string trace)
        {
            var text = category + " " + message + " " + (string.IsNullOrEmpty(trace) ? string.Empty : "(" + trace + ")");
            switch (severity)
            {
                case LogSeverity.Error:
                    Trace.TraceError(text);
                    break;
                case LogSeverity.Warning:
                    Trace.TraceWarning(text);
                    break;
                default:
                    Trace.TraceInformation(text);
                    break;
            }
        }

        private void Post(object request, string action)
        {
            try
            {
                WebRequestHelper.PostRequestAsJson(request, Endpoint(action));
            }
            catch (WebException e)
            {
                Trace.TraceError("AgentLogService: " + e.Message);
            }
        }

        public void LogEvent(Exception e) => LogEvent(e, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(Exception e, string category) => LogEvent(e, category, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(LogSeverity severity, string category, string message = null, string trace = null) =>
            LogEvent(severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(long instanceID, int projectID, int stepID, Exception e) =>
            LogEvent(instanceID, projectID, stepID, e, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(long instanceID, int projectID, int stepID, Exception e, string category) =>
            LogEvent(instanceID, projectID, stepID, e, category, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message = null, string trace = null) =>
            LogEvent(instanceID, projectID, stepID, severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);

        public void LogEvent(Exception e, DateTime startTime, DateTime endTime)
        {
            var wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(LogSeverity.Error, e.Source, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(Exception e, string category, DateTime startTime, DateTime endTime)
        {
            var wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(LogSeverity.Error, category, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            TraceEntry(severity, category, message, trace);
            Post(new LogOperationMessageRequest
            {
                Severity = severity.ToString(),
                Category = category,
                Message = message,
                Trace = trace,
                StartTime = startTime,
                EndTime = endTime
            }, "logmessage");
        }

        public void LogEvent(long instanceID, int projectID, int stepID, Exception e, DateTime startTime, DateTime endTime)
        {
            var wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(instanceID, projectID, stepID, LogSeverity.Error, e.Source, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(long instanceID, int projectID, int stepID, Exception e, string category, DateTime startTime, DateTime endTime)
        {
            var wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(instanceID, projectID, stepID, LogSeverity.Error, category, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            TraceEntry(severity, category, message, trace);
            Post(ToRequest(instanceID, projectID, stepID, severity, category, message, trace, startTime, endTime), "logevent");
        }

        private static LogOperationEventRequest ToRequest(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime)
        {
            return new LogOperationEventRequest
            {
                InstanceID = instanceID,
                ProjectID = projectID,
                StepID = stepID,
                Severity = severity.ToString(),
                Category = category,
                Message = message,
                Trace = trace,
                StartTime = startTime,
                EndTime = endTime
            };
        }

        public Task LogEventAsync(Exception e, string category) => Task.Run(() => LogEvent(e, category));

        public Task LogEventAsync(Exception e, string category, DateTime startTime, DateTime endTime) => Task.Run(() => LogEvent(e, category, startTime, endTime));

        public Task LogEventAsync(LogSeverity severity, string category, string message = null, string trace = null) => Task.Run(() => LogEvent(severity, category, message, trace));

        public Task LogEventAsync(LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime) =>
            Task.Run(() => LogEvent(severity, category, message, trace, startTime, endTime));

        public Task LogEventAsync(long instanceID, int projectID, int stepID, LogSeverity severity, string category, string message, string trace, DateTime startTime, DateTime endTime) =>
            Task.Run(() => LogEvent(instanceID, projectID, stepID, severity, category, message, trace, startTime, endTime));

        public void LogEvents(IEnumerable<LogEntry> logEntries)
        {
            var request = new LogOperationEventsRequest();
            foreach (var entry in logEntries)
            {
                TraceEntry(entry.Severity, entry.Category, entry.Message, entry.Trace);
                request.LogEntries.Add(ToRequest(entry.InstanceID ?? 0, entry.ProjectID ?? 0, entry.StepID ?? 0, entry.Severity, entry.Category, entry.Message, entry.Trace, entry.StartTime ?? DateTime.UtcNow, entry.EndTime ?? DateTime.UtcNow));
            }

            if (request.LogEntries.Any())
                Post(request, "logevents");
        }

        public Task LogEventsAsync(IEnumerable<LogEntry> logEntries) => Task.Run(() => LogEvents(logEntries.ToList()));
    }
}
