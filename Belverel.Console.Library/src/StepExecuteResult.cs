/*
 * Carries the outcome of running a step: a result type, message and trace, context and state
 * strings, row counts, and a list of per-step timing and count records. Static members build
 * common outcomes. The error helpers fill Message and Trace, and the requeue helper fills State.
 */
using System;
using System.Collections.Generic;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library
{
    public class StepExecuteResult
    {
        public StepExecuteResultType Type { get; set; }

        public string Message { get; set; }

        public string Trace { get; set; }

        public string Context { get; set; }

        public string State { get; set; }

        public int SourceRowCount { get; set; }

        public int TargetRowCount { get; set; }

        public int AddCount { get; set; }

        public int UpdateCount { get; set; }

        public int DeleteCount { get; set; }

        /// <summary>
        /// Starts as an empty list, so callers can add entries without a null check.
        /// </summary>
        public List<StepExecuteStatistic> StepStatistics { get; set; } = new List<StepExecuteStatistic>();

        /// <summary>
        /// Each of these expression-bodied properties builds a fresh instance on every read, so
        /// changing one returned result never affects another. SuccessProjectStart sets the same
        /// type as Success.
        /// </summary>
        public static StepExecuteResult SuccessProjectStart => new StepExecuteResult() { Type = StepExecuteResultType.Success };

        public static StepExecuteResult Success => new StepExecuteResult() { Type = StepExecuteResultType.Success };

        public static StepExecuteResult Failure => new StepExecuteResult() { Type = StepExecuteResultType.Failure };

        public static StepExecuteResult ReQueue => new StepExecuteResult() { Type = StepExecuteResultType.ReQueue };

        public static StepExecuteResult ErrorResult(Exception e)
        {
            // Message and Trace come from the wrapper's FormattedMessage and ExceptionXml.
            OuvviExceptionWrapper<Exception> ew = new OuvviExceptionWrapper<Exception>(e);

            return new StepExecuteResult() { Type = StepExecuteResultType.Failure, Message = ew.FormattedMessage, Trace = ew.ExceptionXml };
        }

        public static StepExecuteResult ErrorResult(string message)
        {
            // Trace is left null.
            return ErrorResult(message, null);
        }

        public static StepExecuteResult ErrorResult(string message, string trace)
        {
            return new StepExecuteResult() { Type = StepExecuteResultType.Failure, Message = message, Trace = trace };
        }

        /// <summary>
        /// The state string travels with the ReQueue result.
        /// </summary>
        public static StepExecuteResult ReQueueResult(string state)
        {
            return new StepExecuteResult() { Type = StepExecuteResultType.ReQueue, State = state };
        }
    }

    public class StepExecuteStatistic
    {
        public string Name { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public StepStatus Result { get; set; }

        public int SourceCount { get; set; }

        public int TargetCount { get; set; }

        public int AddCount { get; set; }

        public int UpdateCount { get; set; }

        public int DeleteCount { get; set; }
    }
}
