/*
 * Implements ITraceWriter by forwarding every call to the static System.Diagnostics.Trace class,
 * so output reaches whichever trace listeners the process has configured.
 */
using System.Diagnostics;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    public class ProjectTraceWriter : ITraceWriter
    {
        public void Write(object obj)
        {
            Trace.Write(obj);
        }

        public void Write(string s)
        {
            Trace.Write(s);
        }

        /// <summary>
        /// Formats here with string.Format before writing, so a format string that does not match
        /// args throws FormatException in this call; Trace.Write only receives the finished text.
        /// </summary>
        public void Write(string format, params object[] args)
        {
            Trace.Write(string.Format(format, args));
        }

        public void WriteLine(object obj)
        {
            Trace.WriteLine(obj);
        }

        public void WriteLine(string s)
        {
            Trace.WriteLine(s);
        }

        public void WriteLine(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }

        public void TraceError(string message)
        {
            Trace.TraceError(message);
        }

        /// <summary>
        /// Unlike Write and WriteLine, this hands format and args to Trace unformatted, leaving the
        /// formatting to Trace and its listeners.
        /// </summary>
        public void TraceError(string format, params object[] args)
        {
            Trace.TraceError(format, args);
        }

        public void TraceInformation(string message)
        {
            Trace.TraceInformation(message);
        }

        public void TraceInformation(string format, params object[] args)
        {
            Trace.TraceInformation(format, args);
        }

        public void TraceWarning(string message)
        {
            Trace.TraceWarning(message);
        }

        public void TraceWarning(string format, params object[] args)
        {
            Trace.TraceWarning(format, args);
        }
    }
}
