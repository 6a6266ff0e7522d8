/*
 * Routes ITraceWriter calls into an IDataSourceLog, with each call producing exactly one LogEvent.
 * Severity is Information except for TraceError (Error) and TraceWarning (Warning), and the other
 * three LogEvent arguments are always null. Write and WriteLine behave the same, because no line
 * terminator is added. Format overloads build the message with string.Format before logging.
 */
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    public class SynchronisationTraceWriter : ITraceWriter
    {
        /// <summary>
        /// Every method dereferences this, so it must be non-null before the first write.
        /// </summary>
        private readonly IDataSourceLog Log;

        public SynchronisationTraceWriter(IDataSourceLog log)
        {
            this.Log = log;
        }

        public void Write(object obj)
        {
            // A null obj yields a null message instead of an exception.
            this.Log.LogEvent(LogSeverity.Information, null, obj?.ToString(), null, null);
        }

        public void Write(string s)
        {
            this.Log.LogEvent(LogSeverity.Information, null, s, null, null);
        }

        public void Write(string format, params object[] args)
        {
            // string.Format throws if format is null or references a missing argument, e.g. "{1}"
            // with one arg.
            this.Log.LogEvent(LogSeverity.Information, null, string.Format(format, args), null, null);
        }

        public void WriteLine(object obj)
        {
            // Identical to Write(object); the "Line" variants add nothing.
            this.Log.LogEvent(LogSeverity.Information, null, obj?.ToString(), null, null);
        }

        public void WriteLine(string s)
        {
            this.Log.LogEvent(LogSeverity.Information, null, s, null, null);
        }

        public void WriteLine(string format, params object[] args)
        {
            this.Log.LogEvent(LogSeverity.Information, null, string.Format(format, args), null, null);
        }

        public void TraceError(string message)
        {
            // Only the TraceError overloads log at Error severity.
            this.Log.LogEvent(LogSeverity.Error, null, message, null, null);
        }

        public void TraceError(string format, params object[] args)
        {
            this.Log.LogEvent(LogSeverity.Error, null, string.Format(format, args), null, null);
        }

        public void TraceInformation(string message)
        {
            this.Log.LogEvent(LogSeverity.Information, null, message, null, null);
        }

        public void TraceInformation(string format, params object[] args)
        {
            this.Log.LogEvent(LogSeverity.Information, null, string.Format(format, args), null, null);
        }

        public void TraceWarning(string message)
        {
            // Only the TraceWarning overloads log at Warning severity.
            this.Log.LogEvent(LogSeverity.Warning, null, message, null, null);
        }

        public void TraceWarning(string format, params object[] args)
        {
            this.Log.LogEvent(LogSeverity.Warning, null, string.Format(format, args), null, null);
        }
    }
}
