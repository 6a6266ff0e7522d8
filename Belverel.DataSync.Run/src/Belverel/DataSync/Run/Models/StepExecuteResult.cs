/*
 * Describes the outcome of running one step: its result type, error title, message and trace,
 * context and state text, source, target, add, update and delete counts, and elapsed time. The
 * static members build a new instance on every access, so a caller can fill in counts or messages
 * without touching a shared value. ErrorResult produces a Failure from either three strings or an
 * exception.
 */
using System;

namespace Belverel.DataSync.Run.Models
{
    public class StepExecuteResult
    {
        public StepExecuteResult()
        {
            Duration = TimeSpan.Zero;
        }

        public StepTaskResult Type { get; set; }

        public string Exception { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }

        public string Context { get; set; }

        public string State { get; set; }

        public int SourceRowCount { get; set; }

        public int TargetRowCount { get; set; }

        public int AddCount { get; set; }

        public int UpdateCount { get; set; }

        public int DeleteCount { get; set; }

        public TimeSpan Duration { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// True when any change count is positive, so adds 0, updates 2 and deletes 0 gives true.
        /// </summary>
        public bool HasDataChanges => AddCount + UpdateCount + DeleteCount > 0;

        public bool HasTrace => !string.IsNullOrEmpty(Trace);

        /// <summary>
        /// Only a trace that both begins with "&lt;?xml" and ends with "?&gt;" counts as XML.
        /// </summary>
        public bool HasXmlTrace => HasTrace && Trace.StartsWith(@"<?xml") && Trace.EndsWith(@"?>");

        /// <summary>
        /// Same content as Success.
        /// </summary>
        public static StepExecuteResult SuccessProjectStart => new StepExecuteResult { Type = StepTaskResult.Success };

        public static StepExecuteResult Success => new StepExecuteResult {Type = StepTaskResult.Success};

        public static StepExecuteResult Failure => new StepExecuteResult { Type = StepTaskResult.Failure };

        public static StepExecuteResult ReQueue => new StepExecuteResult { Type = StepTaskResult.ReQueue };

        public static StepExecuteResult UserAbort => new StepExecuteResult { Type = StepTaskResult.UserAbort };
        
        public static StepExecuteResult Skipped => new StepExecuteResult { Type = StepTaskResult.Skipped };

        public static StepExecuteResult Running => new StepExecuteResult { Type = StepTaskResult.Running };

        public static StepExecuteResult None => new StepExecuteResult { Type = StepTaskResult.None };

        public static StepExecuteResult ErrorResult(string title, string message, string trace)
        {
            return new StepExecuteResult { Type = StepTaskResult.Failure, Exception = title, Message = message, Trace = trace };
        }

        public static StepExecuteResult ErrorResult(Exception e)
        {
            // Title, message and trace all come from the wrapper, with the trace taken from its
            // ExceptionXml.
            var exceptionWrapper = new ExceptionWrapper<Exception>(e);

            return new StepExecuteResult
            {
                Type = StepTaskResult.Failure, 
                Exception = exceptionWrapper.Title, 
                Message = exceptionWrapper.Message, 
                Trace = exceptionWrapper.ExceptionXml
            };
        }
        
        public static StepExecuteResult FromResult(StepTaskResult result)
        {
            return new StepExecuteResult { Type = result };
        }
    }
}
