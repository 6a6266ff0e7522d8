/*
 * Holds one log entry with its severity, time, step and text, plus two checks on its trace.
 */
namespace Belverel.DataSync.Run.Models
{
    using System;

    public class LogItem
    {
        public LogItem()
        {
        }

        public LogSeverity Severity { get; set; }

        public DateTime EventDateTime { get; set; }

        public int StepIndex { get; set; }       

        public string StepName { get; set; }
        
        public string Title { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }

        public bool HasTrace
        {
            get
            {
                return !String.IsNullOrEmpty(Trace);
            }
        }

        /// <summary>
        /// A trace counts as XML only if its first character is &lt; and its last is &gt;, so one
        /// with surrounding whitespace is treated as plain text; this check does not ensure that it
        /// parses.
        /// </summary>
        public bool HasXmlTrace
        {
            get
            {
                return HasTrace && Trace.StartsWith("<") && Trace.EndsWith(">");
            }
        }
    }
}
