/*
 * Copies an environment variable into the tokeniser under the variable's own name, so later steps
 * can expand it as a token. The name may itself contain tokens, and any %VAR% references inside
 * the value are expanded before it is stored.
 */
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.UI.Controls;
using System;

namespace Belverel.DataSync.Run.Handlers
{
    public class EnvironmentVariableStepHandler : Handler
    {
        public EnvironmentVariableStepHandler()
        {
        }

        [HandlerProperty]
        public string VariableName { get; set; }

        /// <summary>
        /// Decides whether a missing variable fails the step; when false, the step succeeds without
        /// adding a token.
        /// </summary>
        [HandlerProperty]
        public bool ThrowErrorIfNull { get; set; } = true;

        public override StepHandlerControl GetConfigurationUI()
        {
            return new EnvironmentVariableStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var expandedName = ExecutionContext.Tokeniser.Expand(VariableName);
            var envVariable = Environment.GetEnvironmentVariable(expandedName);

            // An empty value is treated the same as a missing variable.
            if (!string.IsNullOrEmpty(envVariable))
            {
                ExecutionContext.Tokeniser.AddToken(expandedName, Environment.ExpandEnvironmentVariables(envVariable));
                ExecutionContext.LogEvent(LogSeverity.Information, "EnvironmentVariable", "Environment Variable:" + expandedName + " Added to Tokeniser", null);
                return StepExecuteResult.Success;
            }

            if (!ThrowErrorIfNull)
            {
                return StepExecuteResult.Success;
            }

            return StepExecuteResult.ErrorResult("EnvironmentVariable", "Environment Variable:" + expandedName + " Not Found.", null); 
        }
    }
}
