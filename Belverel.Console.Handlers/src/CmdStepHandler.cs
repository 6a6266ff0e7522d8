/*
 * Runs an external program as a step, capturing its standard output and error through asynchronous
 * readers while polling for exit. Polling lets the step observe cancellation and an optional
 * timeout, and it kills the process in either case. Output is always logged when present, error
 * text only for a non-zero exit code, and the exit code decides between success and an error
 * result.
 */
using System;
using System.Diagnostics;
using System.Text;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Step settings; Timeout is a TimeSpan string where "00:00:00" means no limit.
    /// </summary>
    public class CmdStepData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Working Directory")]
        public string WorkDir { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Program", RequiredField = true)]
        public string Program { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Arguments")]
        public string Arguments { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "Timeout")]
        public string Timeout { get; set; }
        
        public CmdStepData()
        {
            Timeout = "00:00:00";
        }
    }

    [Designer(DisplayName = "External Program", Description = "Starts an External Program.")]
    public class CmdStepHandler : StepHandler<CmdStepData>
    {
        /// <summary>
        /// This handler never runs under impersonation.
        /// </summary>
        public override bool CanImpersonate
        {
            get { return false; }
        }

        public override StepExecuteResult Execute(CmdStepData data)
        {
            if(string.IsNullOrWhiteSpace(data.Timeout))
                data.Timeout = "00:00:00";

            // TimeSpan.Parse throws on text it cannot read; "00:05:00" sets a deadline five
            // minutes after this point, and zero maps to DateTime.MaxValue so the deadline is
            // never reached.
            var timeout = TimeSpan.Parse(data.Timeout);
            var timeoutat = timeout == TimeSpan.Zero ? DateTime.MaxValue : DateTime.UtcNow.Add(timeout);

            // UseShellExecute must be false for standard output and error to be redirected.
            var startinfo = new ProcessStartInfo(data.Program, data.Arguments)
            {
                WorkingDirectory = data.WorkDir,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };

            using (var process = new Process { StartInfo = startinfo })
            {
                var stdOutput = new StringBuilder();
                var stdError = new StringBuilder();

                // A null Data marks the end of a stream, and empty lines are skipped as well, so
                // blank output lines are not kept.
                DataReceivedEventHandler outputHandler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        stdOutput.AppendLine(e.Data);
                };

                DataReceivedEventHandler errorHandler = (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        stdError.AppendLine(e.Data);
                };

                process.OutputDataReceived += outputHandler;
                process.ErrorDataReceived += errorHandler;

                // The asynchronous reads start right after Start so neither pipe fills up and
                // blocks the child.
                process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                
                try
                {
                    // Polls every 200 ms; after a timeout kill the loop keeps waiting until the
                    // process has actually exited.
                    while (!process.WaitForExit(200))
                    {
                        ThrowIfCancellationRequested();

                        if (DateTime.UtcNow > timeoutat)
                        {
                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "CmdStepHandler.Execute", string.Format("Timeout Expired - Process ({0}) Aborting.", process.Id), null);
                            process.Kill();
                        }
                    }

                    // The parameterless wait also waits for the asynchronous readers to reach the end
                    // of both streams, so no output line comes after the handlers are removed.
                    process.WaitForExit();
                }
                catch (OperationCanceledException)
                {
                    // On cancellation the process is killed before the exception is passed on, so
                    // the child does not outlive the step. Kill only starts the end, so the wait lets
                    // the finally below read ExitCode.
                    process.Kill();
                    process.WaitForExit();
                    LogInformationMessage("CmdStepHandler.KillProcess", process.Id.ToString());
                    throw;
                }
                finally
                {
                    // The handlers are removed before the buffers are read, on success, on
                    // cancellation and on any other exception from the wait.
                    process.OutputDataReceived -= outputHandler;
                    process.ErrorDataReceived -= errorHandler;

                    if (stdOutput.Length > 0)
                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Info, "CmdStepHandler.Execute", "StandardOutput", stdOutput.ToString());

                    // Error output is logged only for a failing exit code, so warnings written to
                    // standard error by a successful run are dropped.
                    if (process.ExitCode != 0 && stdError.Length > 0)
                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "CmdStepHandler.Execute", "StandardError", stdError.ToString());
                }

                // Any non-zero exit code, including one left by a timeout kill, turns into an
                // error result carrying that code.
                return process.ExitCode != 0
                    ? StepExecuteResult.ErrorResult(string.Format("Process Exit Code: {0}", process.ExitCode))
                    : StepExecuteResult.Success;
            }
        }
    }
}
