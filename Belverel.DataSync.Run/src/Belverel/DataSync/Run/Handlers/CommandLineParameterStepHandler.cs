/*
 * Copies a named command-line argument into the tokeniser so later steps can expand it under the
 * same name. The step fails when the argument is absent, unless ThrowErrorIfNull is off.
 */
using System;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class CommandLineParameterStepHandler : Handler
    {
        [HandlerProperty]
        public string ParameterName { get; set; }

        [HandlerProperty]
        public bool ThrowErrorIfNull { get; set; } = true;

        public override StepHandlerControl GetConfigurationUI()
        {
            return new CommandLineParameterControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var name = ExecutionContext.Tokeniser.Expand(ParameterName);
            // The arguments are re-read from the process command line on each run.
            var args = CommandLineOptions.Parse(Environment.GetCommandLineArgs()).GetProperties();

            if (args.TryGetValue(name, out string argument))
            {
                // An argument that is present but empty counts as not found, so it fails the step
                // when ThrowErrorIfNull is true.
                if (!string.IsNullOrEmpty(argument))
                {
                    ExecutionContext.Tokeniser.AddToken(name, argument);
                    ExecutionContext.LogEvent(LogSeverity.Info, "CommandLineParameterStep", @"Parameter: " + name + @" found.", null);
                    return StepExecuteResult.Success;
                }
            }

            if (!ThrowErrorIfNull)
            {
                return StepExecuteResult.Success;
            }

            return StepExecuteResult.ErrorResult("CommandLineParameterStep", @"Parameter: " + name + @" not found.", null);
        }
    }
}
