/*
 * Sends trace output to one callback as an event type plus text. The source, id and event cache
 * are ignored, and with a null callback output is dropped.
 */
using System;
using System.Diagnostics;

namespace Belverel.DataSync.Studio
{
    internal class LogTraceListener : TraceListener
    {
        private readonly Action<TraceEventType, string> CallbackListener;

        public LogTraceListener(Action<TraceEventType, string> callback)
        {
            CallbackListener = callback;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            CallbackListener?.Invoke(eventType, message);
        }

        /// <summary>
        /// The format and args are merged with string.Format before the callback runs, so the
        /// callback always receives finished text.
        /// </summary>
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            CallbackListener?.Invoke(eventType, string.Format(format, args));
        }

        /// <summary>
        /// Plain writes carry no event type, so both are reported as Information.
        /// </summary>
        public override void Write(string message)
        {
            CallbackListener?.Invoke(TraceEventType.Information, message);
        }

        public override void WriteLine(string message)
        {
            CallbackListener?.Invoke(TraceEventType.Information, message);
        }
    }
}
