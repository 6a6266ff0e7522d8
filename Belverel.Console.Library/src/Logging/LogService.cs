/*
 * Writes log events to System.Diagnostics.Trace and, filtered by a configured bitmask, to the data
 * service. The short overloads fill in the current UTC time for start and end, or wrap an
 * exception into a formatted message and XML trace, and then call a full overload. The full
 * overloads write a Trace line chosen by severity, then store the event when every bit of its
 * severity is enabled in the log level. Database errors are caught so that logging does not fail
 * the caller, and the instance-scoped overloads add instance, project and step IDs to both
 * outputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System.Diagnostics;
using System.Data.Common;

namespace Belverel.Console.Library.Logging
{

    public class LogService : ILogService
    {
        readonly ISettings _settings;
        readonly IDataService _dataService;
        /// <summary>
        /// This bitmask is read once in the constructor from the LogLevel setting, so changing the
        /// setting later has no effect on this instance.
        /// </summary>
        readonly int _logLevel;

        public LogService(ISettings settings, IDataService dataService)
        {
            this._settings = settings;
            this._dataService = dataService;
            // A null settings argument makes this call throw NullReferenceException.
            _logLevel = this._settings.GetSetting<int>(Configuration.SettingKey.LogLevel);
        }

        public void LogEvent(Exception e)
        {
            // DateTime.UtcNow is read twice, so start and end may differ by a few ticks.
            LogEvent(e, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Exception e, String category)
        {
            LogEvent(e, category, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Entities.LogSeverity severity, String category, String message, String trace)
        {
            LogEvent(severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, Exception e)
        {
            LogEvent(instanceID, projectID, stepID, e, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, Exception e, String category)
        {
            LogEvent(instanceID, projectID, stepID, e, category, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, LogSeverity severity, String category, String message, String trace)
        {
            LogEvent(instanceID, projectID, stepID, severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);
        }

        public void LogEvent(Exception e, DateTime startTime, DateTime endTime)
        {
            OuvviExceptionWrapper<Exception> wrapper = new OuvviExceptionWrapper<Exception>(e);
            // The exception's Source becomes the category in overloads that take no category.
            LogEvent(LogSeverity.Error, e.Source, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(Exception e, String category, DateTime startTime, DateTime endTime)
        {
            OuvviExceptionWrapper<Exception> wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(LogSeverity.Error, category, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(Entities.LogSeverity severity, String category, String message, String trace, DateTime startTime, DateTime endTime)
        {
            // Produces 'category message (trace)', or 'category message ' with a trailing space
            // when trace is null or empty.
            var traceLine = category + " " + message + " " + (string.IsNullOrEmpty(trace) ? string.Empty : "(" + trace + ")");

            switch (severity)
            {
                case LogSeverity.Trace:
                    // Trace-severity lines reach the Trace listeners only when running
                    // interactively or when bit 1 of the log level is set. Information, Warning,
                    // Error and Audit lines are always written there.
                    if (_settings.IsInteractive || (_logLevel & 1) == 1)
                    {
                        Trace.TraceInformation(traceLine);
                    }
                    break;
                case LogSeverity.Information:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Warning:
                    Trace.TraceWarning(traceLine);
                    break;
                case LogSeverity.Error:
                    Trace.TraceError(traceLine);
                    break;
                case LogSeverity.Audit:
                    Trace.TraceInformation(traceLine);
                    break;
                // The combined Trace|Information value writes nothing to Trace, and neither does
                // any severity that matches no case. Either can still be stored below.
                case LogSeverity.Trace | LogSeverity.Information:
                    break;
            }

            // An event is stored only when all bits of its severity are in the log level. For
            // example, a severity of value 4 passes for level 5 (5 & 4 = 4) but not for level 3 (3
            // & 4 = 0), and a severity of value 0 would always pass.
            if ((_logLevel & (int)severity) == (int)severity)
            {
                try
                {
                    // Only DbException is caught and written to Trace; any other failure from the
                    // data service propagates to the caller.
                    _dataService.LoggingLogEvent(severity, category, message, trace, startTime, endTime);
                }
                catch (DbException de)
                {
                    Trace.TraceError(de.ToString());
                }
            }
        }

        public Task LogEventAsync(Exception e, String category)
        {
            return LogEventAsync(e, category, DateTime.UtcNow, DateTime.UtcNow);
        }

        public Task LogEventAsync(Exception e, string category, DateTime startTime, DateTime endTime)
        {
            // This method is not async, so an exception thrown while building the wrapper is
            // raised at the call instead of being placed in the returned task.
            OuvviExceptionWrapper<Exception> wrapper = new OuvviExceptionWrapper<Exception>(e);
            return LogEventAsync(LogSeverity.Error, category, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public Task LogEventAsync(Entities.LogSeverity severity, String category, String message, String trace)
        {
            return LogEventAsync(severity, category, message, trace, DateTime.UtcNow, DateTime.UtcNow);
        }

        public async Task LogEventAsync(Entities.LogSeverity severity, String category, String message, String trace, DateTime startTime, DateTime endTime)
        {
            // Uses the same Trace routing and storage filter as the synchronous overload. The
            // database write is awaited with ConfigureAwait(false), so the remainder does not
            // return to the caller's context.
            var traceLine = category + " " + message + " " + (string.IsNullOrEmpty(trace) ? string.Empty : "(" + trace + ")");

            switch (severity)
            {
                case LogSeverity.Trace:
                    if (_settings.IsInteractive || (_logLevel & 1) == 1)
                    {
                        Trace.TraceInformation(traceLine);
                    }
                    break;
                case LogSeverity.Information:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Warning:
                    Trace.TraceWarning(traceLine);
                    break;
                case LogSeverity.Error:
                    Trace.TraceError(traceLine);
                    break;
                case LogSeverity.Audit:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Trace | LogSeverity.Information:
                    break;
            }

            if ((_logLevel & (int)severity) == (int)severity)
            {
                try
                {
                    await _dataService.LoggingLogEventAsync(severity, category, message, trace, startTime, endTime)
                            .ConfigureAwait(false);
                }
                catch (DbException de)
                {
                    //Log Event Errors on the DB Should not cause us to bomb the step execution.
                    Trace.TraceError(de.ToString());
                }
            }
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, Exception e, DateTime startTime, DateTime endTime)
        {
            OuvviExceptionWrapper<Exception> wrapper = new OuvviExceptionWrapper<Exception>(e);
            // The category here is e.Source, as in the overload without instance IDs.
            LogEvent(instanceID, projectID, stepID, LogSeverity.Error, e.Source, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, Exception e, String category, DateTime startTime, DateTime endTime)
        {
            OuvviExceptionWrapper<Exception> wrapper = new OuvviExceptionWrapper<Exception>(e);
            LogEvent(instanceID, projectID, stepID, LogSeverity.Error, category, wrapper.FormattedMessage, wrapper.ExceptionXml, startTime, endTime);
        }

        public void LogEvent(Int64 instanceID, Int32 projectID, Int32 stepID, Entities.LogSeverity severity, String category, String message, String trace, DateTime startTime, DateTime endTime)
        {
            // With an empty trace this gives a line such as 'InstanceID:5, ProjectID:2, StepID:7,
            // Copy Done '. The IDs go into the Trace text and are also passed separately to the
            // data service.
            var traceLine = string.Format(@"InstanceID:{0}, ProjectID:{1}, StepID:{2}, {3} {4} {5}", instanceID, projectID, stepID, category, message, string.IsNullOrEmpty(trace) ? string.Empty : "(" + trace + ")");

            switch (severity)
            {
                case LogSeverity.Trace:
                    if (_settings.IsInteractive || (_logLevel & 1) == 1)
                    {
                        Trace.TraceInformation(traceLine);
                    }
                    break;
                case LogSeverity.Information:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Warning:
                    Trace.TraceWarning(traceLine);
                    break;
                case LogSeverity.Error:
                    Trace.TraceError(traceLine);
                    break;
                case LogSeverity.Audit:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Trace | LogSeverity.Information:
                    break;
            }

            if ((_logLevel & (int)severity) == (int)severity)
            {
                try
                {
                    _dataService.LoggingLogEvent(instanceID, projectID, stepID, severity, category, message, trace, startTime, endTime);
                }
                catch (DbException de)
                {
                    //Log Event Errors on the DateBase should not cause us to bomb the step execution.
                    Trace.TraceError(de.ToString());
                }
            }
        }

        public async Task LogEventAsync(Int64 instanceID, Int32 projectID, Int32 stepID, Entities.LogSeverity severity, String category, String message, String trace, DateTime startTime, DateTime endTime)
        {
            // Builds the same text as the synchronous instance overload, using an interpolated
            // string.
            var traceLine = $@"InstanceID:{instanceID}, ProjectID:{projectID}, StepID:{stepID}, {category} {message} {(string.IsNullOrEmpty(trace) ? string.Empty : "(" + trace + ")")}";

            switch (severity)
            {
                case LogSeverity.Trace:
                    if (_settings.IsInteractive || (_logLevel & 1) == 1)
                    {
                        Trace.TraceInformation(traceLine);
                    }
                    break;
                case LogSeverity.Information:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Warning:
                    Trace.TraceWarning(traceLine);
                    break;
                case LogSeverity.Error:
                    Trace.TraceError(traceLine);
                    break;
                case LogSeverity.Audit:
                    Trace.TraceInformation(traceLine);
                    break;
                case LogSeverity.Trace | LogSeverity.Information:
                    break;
            }

            if ((_logLevel & (int)severity) == (int)severity)
            {
                try
                {
                    // As in the synchronous version, only DbException is absorbed, and the await
                    // uses ConfigureAwait(false).
                    await _dataService.LoggingLogEventAsync(instanceID, projectID, stepID, severity, category, message, trace, startTime, endTime)
                            .ConfigureAwait(false);
                }
                catch (DbException de)
                {
                    //Log Event Errors on the DateBase should not cause us to bomb the step execution.
                    Trace.TraceError(de.ToString());
                }
            }
        }

        public void LogEvents(IEnumerable<LogEntry> logEntries)
        {
            try
            {
                // The filter is lazy, so entries are tested only as the data service enumerates
                // them, and an empty or fully filtered sequence is still passed on. A null
                // logEntries makes Where throw ArgumentNullException, which is not caught. These
                // batch methods write nothing to Trace except database errors.
                _dataService.LoggingLogEvent(logEntries.Where(p => (_logLevel & (int)p.Severity) == (int)p.Severity));
            }
            catch (DbException de)
            {
                //Log Event Errors on the DateBase should not cause us to bomb the step execution.
                Trace.TraceError(de.ToString());
            }
        }

        /// <summary>
        /// This is the async counterpart of LogEvents, with the same lazy severity filter; its
        /// await uses ConfigureAwait(false).
        /// </summary>
        public async Task LogEventsAsync(IEnumerable<LogEntry> logEntries)
        {
            try
            {
                // A DbException thrown while the task is created or while it runs is caught here.
                await _dataService.LoggingLogEventAsync(logEntries.Where(p => (_logLevel & (int)p.Severity) == (int)p.Severity))
                        .ConfigureAwait(false);
            }
            catch (DbException de)
            {
                //Log Event Errors on the DateBase should not cause us to bomb the step execution.
                Trace.TraceError(de.ToString());
            }
        }
    }
}
