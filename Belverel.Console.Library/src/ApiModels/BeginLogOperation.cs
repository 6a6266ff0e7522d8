/*
 * Carries a single log entry for an operation: its severity, category, message, trace, and start
 * and end times. The response is empty.
 */
using Belverel.DataSync.Serializers;
using System;

namespace Belverel.Console.Library.ApiModels
{
    [SupportsXsDynamicSerializer("LogOperationMessageRequest", "")]
    public class LogOperationMessageRequest
    {
        public string Severity { get; set; }

        public string Category { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }
    }

    [SupportsXsDynamicSerializer("LogOperationMessageResponse", "")]
    public class LogOperationMessageResponse
    { }
}
