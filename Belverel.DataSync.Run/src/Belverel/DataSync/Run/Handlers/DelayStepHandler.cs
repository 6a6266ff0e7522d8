/*
 * Pauses a step sequence for a configurable time span, checking every 100 ms whether the run has
 * been stopped. Interval is token-expanded and parsed as a TimeSpan each time Execute runs, so
 * tokens can set the delay.
 */
using System;
using System.Threading;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.UI.Controls;

namespace Belverel.DataSync.Run.Handlers
{
    public class DelayStepHandler : Handler
    {
        /// <summary>
        /// TimeSpan text, "00:00:05" by default.
        /// </summary>
        [HandlerProperty]
        public string Interval { get; set; } = TimeSpan.FromSeconds(5).ToString();

        public DelayStepHandler()
        {
        }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new DelayStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            if (TimeSpan.TryParse(ExecutionContext.Tokeniser.Expand(Interval), out var duration))
            {
                // Polling instead of a single long sleep lets a stop request end the wait within
                // about 100 ms. A zero or negative duration returns Success at once, and
                // unparseable text gives an error result.
                var deadline = DateTime.Now.Add(duration);
                while (DateTime.Now < deadline)
                {
                    if (!ExecutionContext.ContinueProcessing)
                    {
                        return StepExecuteResult.UserAbort;
                    }
                    Thread.Sleep(100);
                }
                return StepExecuteResult.Success;
            }

            return StepExecuteResult.ErrorResult("Delay", "Unable to determine a valid time delay", null);
        }
    }
}
