/*
 * Writes a configured entry to the run log at the chosen severity, with the category, message and
 * trace each expanded through the context tokeniser.
 */
namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using System;
    using System.ComponentModel;

    public class TraceStepHandler : Handler
    {
        /// <summary>
        /// Stored as text and parsed case-insensitively when the step runs, so "warning" gives
        /// Warning; a name that matches no LogSeverity member makes Enum.Parse throw
        /// ArgumentException.
        /// </summary>
        [HandlerProperty]
        public string Severity { get; set; } = LogSeverity.Information.ToString();

        public TraceStepHandler()
        {
        }

        [HandlerProperty]
        public string Category { get; set; }

        [HandlerProperty]
        public string Message { get; set; }

        [HandlerProperty]
        public string Trace { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new TraceStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            ExecutionContext.LogEvent((LogSeverity)Enum.Parse(typeof(LogSeverity), Severity, true), ExecutionContext.Tokeniser.Expand(Category), ExecutionContext.Tokeniser.Expand(Message), ExecutionContext.Tokeniser.Expand(Trace));
            return StepExecuteResult.Success;
        }
    }
}
