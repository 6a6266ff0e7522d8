/*
 * Runs an SSIS package by starting a DTEXEC process and turning its exit code into the step
 * result. Execute reads the step configuration through TransformMessage(string) and expands tokens
 * in the paths and arguments. If the configuration holds an inline package, Execute writes it to
 * disk, then polls the process until it exits, is cancelled or times out, and deletes any package
 * file it wrote. The two TransformMessage overloads are a pair: one writes a Command element with
 * encoded attributes and the package as its content, and the other reads that element back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "SQL SSIS DTEXEC Project", Description = "Executes a SSIS Project on a SQL Server via DTEXEC.exe")]
    public class SqlSsisStepHandler : StepHandler, Library.Interfaces.IStepData<SqlSsisStepData>
    {
        public override bool CanImpersonate => false;

        public Type DataType => typeof(SqlSsisStepData);

        public override Library.StepExecuteResult Execute()
        {
            this.LogService.LogEvent(this.InstanceID, this.ProjectID, this.StepID, Library.Entities.LogSeverity.Information, "SqlSsisStepHandler.Execute", "Start", this.Name);
            // Publishes the configured DTEXEC location as a token, so the step's own DTExecPath
            // can refer to it instead of holding a fixed path.
            this.Tokens.Add(new Library.Token() { Key = "DTExecPath", Value = this.Settings.GetSetting<string>(Library.Configuration.SettingKey.DataSyncSsisApplicationPath) });
            var data = this.TransformMessage(ConfigurationData);

            // A blank timeout becomes zero, which the deadline below treats as no limit.
            if (string.IsNullOrWhiteSpace(data.Timeout)) data.Timeout = "00:00:00";

            data.PackagePath = Tokeniser.Expand(data.PackagePath, Tokens);
            data.PackageName = Tokeniser.Expand(data.PackageName, Tokens);
            // PackagePath and PackageName are expanded and added as tokens before DTExecPath and
            // DTExecArguments are expanded, so the arguments can refer to the package location;
            // moving these lines later would hide those tokens from that expansion.
            this.Tokens.Add(new Library.Token() { Key = "PackagePath", Value = data.PackagePath });
            this.Tokens.Add(new Library.Token() { Key = "PackageName", Value = data.PackageName });
            data.DTExecPath = Tokeniser.Expand(data.DTExecPath, Tokens);
            data.DTExecArguments = Tokeniser.Expand(data.DTExecArguments, Tokens);

            // A malformed timeout throws here, before any file is written; "01:30:00" gives a
            // deadline 90 minutes from now in UTC.
            var timeout = TimeSpan.Parse(data.Timeout);
            // Zero maps to DateTime.MaxValue, so the deadline check in the wait loop never fires.
            DateTime timeoutDateTime = timeout == TimeSpan.Zero ? DateTime.MaxValue : DateTime.UtcNow.Add(timeout);

            // Set only after the write succeeds, so the finally block deletes the package file
            // only when this call wrote it.
            var hasPackage = false;
            try
            {
                if (!string.IsNullOrWhiteSpace(data.Package))
                {
                    if (!Directory.Exists(data.PackagePath)) Directory.CreateDirectory(data.PackagePath);

                    // Any existing file with the same path and name is overwritten and later
                    // deleted.
                    File.WriteAllText(Path.Combine(data.PackagePath, data.PackageName), data.Package);

                    hasPackage = true;
                }

                // UseShellExecute must be false for output redirection; the working directory is
                // the package folder, so relative paths in the arguments resolve there.
                var dtExecInfo = new ProcessStartInfo(data.DTExecPath, data.DTExecArguments)
                {
                    WorkingDirectory = data.PackagePath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    UseShellExecute = false,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                //Create a process to run the configuration.
                var dtExecProcess = new Process
                {
                    StartInfo = dtExecInfo
                };

                // Filled by the asynchronous reader callbacks; empty lines are dropped.
                var stdOutput = new StringBuilder();
                var stdError = new StringBuilder();

                dtExecProcess.OutputDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        stdOutput.AppendLine(e.Data);
                };

                dtExecProcess.ErrorDataReceived += (sender, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                        stdError.AppendLine(e.Data);
                };

                dtExecProcess.Start();

                // Asynchronous reading starts right after Start, so a child that writes a lot of
                // output cannot stall on a full pipe while this method waits.
                dtExecProcess.BeginErrorReadLine();
                dtExecProcess.BeginOutputReadLine();

                //Poll if the process exists, if not then it's finished
                try
                {
                    // Waits in 200 ms slices, so cancellation and the deadline are checked about
                    // five times a second.
                    while (!dtExecProcess.WaitForExit(200))
                    {
                        //Check for Cancellation
                        this.ThrowIfCancellationRequested();

                        //Check the Timeout
                        if (DateTime.UtcNow > timeoutDateTime)
                        {
                            this.LogService.LogEvent(this.InstanceID, this.ProjectID, this.StepID, Library.Entities.LogSeverity.Error, "SqlSsisStepHandler.Execute", $"Timeout Expired - Process ({dtExecProcess.Id}) Aborting.", null);
                            // The loop keeps going after Kill until the process has ended; the
                            // exit code of the killed process then decides the result below.
                            dtExecProcess.Kill();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // The child is killed before rethrowing, so a cancelled step leaves no DTEXEC
                    // running; the finally block still removes the written package.
                    dtExecProcess.Kill();
                    this.LogInformationMessage("SqlSsisStepHandler.KillProcess", dtExecProcess.Id.ToString());
                    throw;
                }

                // The process has exited; this waits for the async readers to finish.
                dtExecProcess.WaitForExit();

                //Check if we have anything to log from console out.
                if (stdOutput.Length > 0)
                    this.LogService.LogEvent(this.InstanceID, this.ProjectID, this.StepID, Library.Entities.LogSeverity.Information, "SqlSsisStepHandler.Execute", "StandardOutput", stdOutput.ToString());

                // Only a nonzero exit code fails the step, and only then is standard error logged,
                // so on success its content is dropped.
                if (dtExecProcess.ExitCode != 0)
                {
                    if (stdError.Length > 0)
                        this.LogService.LogEvent(this.InstanceID, this.ProjectID, this.StepID, Library.Entities.LogSeverity.Error, "SqlSsisStepHandler.Execute", "StandardError", stdError.ToString());

                    return Library.StepExecuteResult.ErrorResult("Process Exit Code", dtExecProcess.ExitCode.ToString());
                }
            }
            finally
            {
                if (hasPackage) File.Delete(Path.Combine(data.PackagePath, data.PackageName));
            }

            return Library.StepExecuteResult.Success;
        }

        /// <summary>
        /// Writes the step data as the single Command element that TransformMessage(string) parses
        /// back.
        /// </summary>
        public string TransformMessage(SqlSsisStepData message)
        {
            // Attributes are HTML-encoded and must be HTML-decoded on read; the package goes in
            // raw without its XML declaration, so it has to be well-formed XML to parse back.
            return $"<Command PackagePath=\"{HttpUtility.HtmlEncode(message.PackagePath)}\" PackageName=\"{HttpUtility.HtmlEncode(message.PackageName)}\" DTExecPath=\"{HttpUtility.HtmlEncode(message.DTExecPath)}\" DTExecArguments=\"{HttpUtility.HtmlEncode(message.DTExecArguments)}\" Timeout=\"{HttpUtility.HtmlEncode(message.Timeout)}\">{StripXmlDeclaration(message.Package)}</Command>";
        }

        /// <summary>
        /// Drops a leading XML declaration so the package can sit inside Command. "  &lt;?xml
        /// version=\"1.0\"?&gt;&lt;Project/&gt;" gives "&lt;Project/&gt;". Text without a
        /// declaration, or without a closing "?&gt;", comes back unchanged, leading whitespace
        /// included.
        /// </summary>
        private static string StripXmlDeclaration(string package)
        {
            if (package == null) return null;
            var trimmed = package.TrimStart();
            // The whitespace check after "<?xml" leaves other processing instructions alone;
            // "<?xml-stylesheet ...?>" has '-' at index 5 and is kept.
            if (trimmed.Length <= 5 || !trimmed.StartsWith("<?xml", StringComparison.Ordinal) || !char.IsWhiteSpace(trimmed[5])) return package;
            var end = trimmed.IndexOf("?>", StringComparison.Ordinal);
            return end < 0 ? package : trimmed.Substring(end + 2);
        }

        /// <summary>
        /// Stops at the first element named Command, matched without regard to case. A null or
        /// empty message, or one with no such element, yields an object with default property
        /// values.
        /// </summary>
        public SqlSsisStepData TransformMessage(string message)
        {
            var data = new SqlSsisStepData() { };
            
            if (!string.IsNullOrEmpty(message))
            {
                using (StringReader stringReader = new StringReader(message))
                {
                    // A null resolver keeps the reader from fetching external resources referenced
                    // in the message.
                    XmlReader reader = new XmlTextReader(stringReader) { XmlResolver = null };
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            data.PackagePath = HttpUtility.HtmlDecode(reader.GetAttributeVal("PackagePath", data.PackagePath));
                            data.PackageName = HttpUtility.HtmlDecode(reader.GetAttributeVal("PackageName", data.PackageName));
                            data.DTExecPath = HttpUtility.HtmlDecode(reader.GetAttributeVal("DTExecPath", data.DTExecPath));
                            data.DTExecArguments = HttpUtility.HtmlDecode(reader.GetAttributeVal("DTExecArguments", data.DTExecArguments));
                            data.Timeout = HttpUtility.HtmlDecode(reader.GetAttributeVal("Timeout", data.Timeout));
                            // ReadInnerXml returns the element's content as markup text, which
                            // Execute writes to disk as the package, without the declaration the
                            // writer removed.
                            data.Package = reader.ReadInnerXml();
                            break;
                        }
                    }
                }
            }

            return data;
        }
    }
}
