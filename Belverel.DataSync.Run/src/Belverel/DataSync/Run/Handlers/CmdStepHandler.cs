/*
 * Runs an external program as a step, with program, arguments and working directory expanded
 * through the tokeniser. Standard output and error are collected asynchronously while the step
 * polls for cancellation. After exit, output is logged as info, and a non-zero exit code turns the
 * step into an error carrying the captured standard error.
 */
using System.Diagnostics;
using System.Text;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class CmdStepHandler : Handler
    {
        [HandlerProperty]
        public string Program { get; set; }

        /// <summary>
        /// The default is a token, resolved by the tokeniser at run time.
        /// </summary>
        [HandlerProperty]
        public string WorkDir { get; set; } = @"%ProjectDir%";

        [HandlerProperty]
        public string Arguments { get; set; }

        [HandlerProperty]
        public bool HiddenWindow { get; set; } = true;

        public override StepHandlerControl GetConfigurationUI()
        {
            return new CmdStepEditorControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var program = ExecutionContext.Tokeniser.Expand(Program);
            var workDir = ExecutionContext.Tokeniser.Expand(WorkDir);
            var arguments = ExecutionContext.Tokeniser.Expand(Arguments);

            // An empty expansion falls back to the solution's directory.
            if (string.IsNullOrEmpty(workDir))
            {
                workDir = ExecutionContext.Solution.SolutionPath;
            }

            // Redirection requires UseShellExecute to be false, so Program must name an executable
            // rather than a document. Standard input is redirected but nothing is written to it.
            var psi = new ProcessStartInfo(program, arguments)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                CreateNoWindow = HiddenWindow
            };

            using (var process = new Process() { StartInfo = psi })
            {
                var errLog = new StringBuilder();
                var outLog = new StringBuilder();

                process.OutputDataReceived += (sender, e) =>
                {
                    // Null marks end of stream and blank lines are dropped, so neither adds to the
                    // log.
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        outLog.AppendLine(e.Data);
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        errLog.AppendLine(e.Data);
                    }
                };

                process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                // Polling every 200 ms lets a user stop take effect; on abort the step returns
                // UserAbort without waiting further for the process.
                while (!process.WaitForExit(200))
                {
                    if (!ExecutionContext.ContinueProcessing) return StepExecuteResult.UserAbort;
                }

                // The process has exited; this waits for the async readers to finish.
                process.WaitForExit();

                if (outLog.Length > 0)
                {
                    // Standard output is logged whatever the exit code.
                    ExecutionContext.LogEvent(LogSeverity.Info, "CmdStepHandler", "Info", outLog.ToString());
                }

                // For exit code 2 the result message reads Exit code was non-zero. (2). Standard
                // error is logged only in this case and only if it is non-empty.
                if (process.ExitCode != 0)
                {
                    if (errLog.Length > 0)
                    {
                        ExecutionContext.LogEvent(LogSeverity.Error, "CmdStepHandler", "Exit code was non-zero.", errLog.ToString());
                    }

                    return StepExecuteResult.ErrorResult("CmdStepHandler", $"Exit code was non-zero. ({process.ExitCode})", null);
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
