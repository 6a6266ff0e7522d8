/*
 * Starts the Run Tool as a hidden child process with redirected output and polls it every 200 ms
 * for cancellation and an optional timeout. Captured standard output and error are logged, and a
 * non-zero exit code becomes an error result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Runs a Run Tool project with the Run Tool program from the Data Sync install folder
    /// (Belverel.DataSync.Run.exe, or Belverel.DataSync.Run32.exe for the 32-bit runtime): the project file,
    /// /silent, /settings:{Configuration} and one /p:Name=Value per app setting. The connection library
    /// path goes to the program as its ConnectionRegistry environment value.
    /// </summary>
    [Designer(DisplayName = "Data Sync Run Tool", Description = "Runs a Data Sync Run Tool project.")]
    public class DataSyncRunToolStepHandler : StepHandler<DataSyncRunToolStepHandlerData>
    {
        public override StepExecuteResult Execute(DataSyncRunToolStepHandlerData data)
        {
            // Without a configured install path the handler's own base directory is used; only
            // Runtime "32Bit", ignoring case, selects the 32-bit program.
            var program = Path.Combine(Settings.DataSyncInstallPath ?? AppDomain.CurrentDomain.BaseDirectory,
                string.Equals(data.Runtime, "32Bit", StringComparison.OrdinalIgnoreCase) ? "Belverel.DataSync.Run32.exe" : "Belverel.DataSync.Run.exe");

            var arguments = new StringBuilder();
            arguments.Append(Quote(data.RunToolProject)).Append(" /silent");
            if (!string.IsNullOrEmpty(data.Configuration))
                arguments.Append(' ').Append(Quote("/settings:" + data.Configuration));
            // Blank rows from the editor are skipped; names and values are token-expanded and each
            // pair is quoted as one argument, e.g. Region and West give "/p:Region=West".
            foreach (var setting in data.AppSettings.Where(s => s != null && !string.IsNullOrEmpty(s.Name)))
                arguments.Append(' ').Append(Quote($"/p:{Tokeniser.Expand(setting.Name, Tokens)}={Tokeniser.Expand(setting.Value, Tokens)}"));

            var startinfo = new ProcessStartInfo(program, arguments.ToString())
            {
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(data.RunToolProject)),
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            if (!string.IsNullOrEmpty(data.ConnectionLibraryPath))
                startinfo.EnvironmentVariables["ConnectionRegistry"] = data.ConnectionLibraryPath;

            var timeout = DateTimeHelper.TryGetTimeSpan(data.Timeout, TimeSpan.Zero);
            // A zero timeout means no deadline; e.g. "00:30:00" gives a deadline thirty minutes
            // after this line.
            var timeoutat = timeout == TimeSpan.Zero ? DateTime.MaxValue : DateTime.UtcNow.Add(timeout);

            using (var process = new Process { StartInfo = startinfo })
            {
                var stdOutput = new StringBuilder();
                var stdError = new StringBuilder();
                // Handlers are attached before Start and the asynchronous reads begin right after
                // it, so no output lines are missed.
                process.OutputDataReceived += (sender, e) => { if (!string.IsNullOrEmpty(e.Data)) stdOutput.AppendLine(e.Data); };
                process.ErrorDataReceived += (sender, e) => { if (!string.IsNullOrEmpty(e.Data)) stdError.AppendLine(e.Data); };

                process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();

                try
                {
                    // Each 200 ms wait checks for cancellation and the deadline; after a timeout
                    // the loop keeps going until the killed process has exited.
                    while (!process.WaitForExit(200))
                    {
                        ThrowIfCancellationRequested();

                        if (DateTime.UtcNow > timeoutat)
                        {
                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "DataSyncRunToolStepHandler.Execute", string.Format("Timeout Expired - Process ({0}) Aborting.", process.Id), null);
                            process.Kill();
                        }
                    }
                    // The parameterless wait also waits for the redirected streams to finish, so
                    // both buffers are complete before they are logged.
                    process.WaitForExit();
                }
                catch (OperationCanceledException)
                {
                    // The child is killed before the cancellation is rethrown; the finally block
                    // still logs whatever output was captured.
                    process.Kill();
                    throw;
                }
                finally
                {
                    if (stdOutput.Length > 0)
                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, "DataSyncRunToolStepHandler.Execute", "StandardOutput", stdOutput.ToString());
                    if (stdError.Length > 0)
                        LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, "DataSyncRunToolStepHandler.Execute", "StandardError", stdError.ToString());
                }

                return process.ExitCode != 0
                    ? StepExecuteResult.ErrorResult(string.Format("Process Exit Code: {0}", process.ExitCode), stdError.ToString())
                    : StepExecuteResult.Success;
            }
        }

        /// <summary>
        /// Wraps a value in double quotes and escapes inner quotes with a backslash, e.g. a"b
        /// becomes "a\"b"; null becomes an empty quoted string.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", "\\\"") + "\"";
        }
    }
}
