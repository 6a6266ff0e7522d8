/*
 * Sets a process-level environment variable from a tokeniser-expanded name and value, so it is
 * seen by this process and by child processes started afterwards. An empty expanded name is always
 * an error. An empty value is an error by default; when ThrowErrorIfNull is false it is a plain
 * success, and any existing variable is left unchanged.
 */
namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using System;

    public class SetEnvironmentVariableStepHandler : Handler
    {
        /// <summary>
        /// When true, an empty value returns an error result; nothing is thrown.
        /// </summary>
        [HandlerProperty]
        public bool ThrowErrorIfNull { get; set; } = true;

        public SetEnvironmentVariableStepHandler()
        {
        }

        [HandlerProperty]
        public string VariableName { get; set; }

        [HandlerProperty]
        public string VariableValue { get; set; }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new SetEnvironmentVariableControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var varname = ExecutionContext.Tokeniser.Expand(VariableName);
            var varvalue = ExecutionContext.Tokeniser.Expand(VariableValue);

            if (string.IsNullOrEmpty(varname))
            {
                return StepExecuteResult.ErrorResult("Set Environment Variable", "Variable name is empty.", null);
            }

            if (!string.IsNullOrEmpty(varvalue))
            {
                Environment.SetEnvironmentVariable(varname, varvalue, EnvironmentVariableTarget.Process);

                // The value is passed as the last argument, beside the message rather than inside
                // it.
                ExecutionContext.LogEvent(LogSeverity.Information, "Set Environment Variable", "Variable \"" + varname + "\" was set.", varvalue);

                return StepExecuteResult.Success;
            }

            if (!this.ThrowErrorIfNull)
            {
                return StepExecuteResult.Success;
            }

            return StepExecuteResult.ErrorResult("Set Environment Variable", "Variable Value for \"" + varname + "\" is empty.", null);
        }
    }
}
