/*
 * Runs a PowerShell script in a new runspace, taken from a file, from inline text or both. Each
 * output object and each verbose, debug, warning and error record goes into the step log as it
 * arrives. Execute subscribes the handlers, starts the script asynchronously and waits up to the
 * timeout, stopping the script if it is unfinished; a finally block then unsubscribes and clears
 * the shared collections. TransformMessage converts step data to and from a Command XML element,
 * and the log overrides move messages over 200 characters into the detail field.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Globalization;
using System.IO;
using System.Management.Automation;
using System.Web;
using System.Xml;

namespace Belverel.Console.Handlers
{
    public class PowerShellStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "PowerShell Script Filename", RequiredField = false)]
        public string ScriptFileName { get; set; }

        [Designer(ControlType = DesignerControlType.TextMultiLine, Rows = 20, Description = "PowerShell Script", RequiredField = false)]
        public string Script { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Timeout")]
        public string Timeout { get; set; }

        public PowerShellStepData()
        {
            // The default is "00:00:00", which Execute treats as waiting with no limit.
            Timeout = TimeSpan.FromMinutes(0).ToString();
        }
    }

    [Designer(DisplayName = "PowerShell", Description = "Run a PowerShell Script.")]
    public class PowerShellStepHandler : StepHandler<PowerShellStepData>
    {
        private const string CATEGORY_NAME = "PowerShell";

        /// <summary>
        /// Receives the script's output objects. It lives on the handler rather than in Execute, so
        /// it is cleared after every run.
        /// </summary>
        private readonly PSDataCollection<PSObject> outputCollection = new PSDataCollection<PSObject>();

        /// <summary>
        /// Passed as the pipeline input. Nothing is added to it here, so the script receives no
        /// input objects.
        /// </summary>
        private readonly PSDataCollection<PSObject> inputCollection = new PSDataCollection<PSObject>();

        public override StepExecuteResult Execute(PowerShellStepData data)
        {
            // Parse throws on text that is not a TimeSpan, before any runspace is created.
            var timeout = TimeSpan.Parse(data.Timeout);

            using (var psi = PowerShell.Create(RunspaceMode.NewRunspace))
            {
                //register for streams notifications
                psi.Streams.Verbose.DataAdded += DataAdded;
                psi.Streams.Warning.DataAdded += DataAdded;
                psi.Streams.Error.DataAdded += DataAdded;
                psi.Streams.Debug.DataAdded += DataAdded;
                // Progress is subscribed, but DataAdded has no branch for progress records, so
                // they are never logged.
                psi.Streams.Progress.DataAdded += DataAdded;
                // Each output object is logged as it is added, not after the script ends.
                outputCollection.DataAdded += OutputCollection_DataAdded;

                try
                {
                    if (!string.IsNullOrEmpty(data.ScriptFileName)) //Running a file?
                    {
                        var fileScript = File.ReadAllText(data.ScriptFileName);
                        // When both are set, the inline script runs after the file content, joined
                        // by a newline.
                        if (!string.IsNullOrWhiteSpace(data.Script))
                        {
                            fileScript += Environment.NewLine + data.Script;
                        }

                        psi.AddScript(fileScript);
                    }
                    else if (!string.IsNullOrWhiteSpace(data.Script))
                    {
                        //Running a script
                        psi.AddScript(data.Script);
                    }

                    var psiSettings = new PSInvocationSettings
                    {
                        ExposeFlowControlExceptions = true
                    };

                    // Output goes into outputCollection, which fires OutputCollection_DataAdded
                    // while the script is still running.
                    var async = psi.BeginInvoke<PSObject, PSObject>(inputCollection, outputCollection, psiSettings, null, null);

                    if (timeout == TimeSpan.Zero)
                    {
                        // A zero timeout waits until the script completes.
                        async.AsyncWaitHandle.WaitOne();
                    }
                    else
                    {
                        async.AsyncWaitHandle.WaitOne(timeout, false);
                    }

                    // The wait returning is not enough on its own. IsCompleted tells a finished
                    // script from a timed-out one, and a timed-out script is stopped before the
                    // error is returned.
                    if (!async.IsCompleted)
                    {
                        psi.Stop();
                        return StepExecuteResult.ErrorResult("Script Timeout!");
                    }

                    // HadErrors is also set by non-terminating error records, so a script that
                    // writes an error fails the step even if it ran to the end.
                    return psi.HadErrors ? StepExecuteResult.ErrorResult(GetErrorMessage(psi), GetErrorTrace(psi)) : StepExecuteResult.Success;
                }
                finally
                {
                    //unregister event handlers
                    psi.Streams.Verbose.DataAdded -= DataAdded;
                    // Handlers are removed in finally so that a timeout or exception does not
                    // leave outputCollection wired up, and a later run on this handler does not
                    // log each object twice.
                    psi.Streams.Warning.DataAdded -= DataAdded;
                    psi.Streams.Error.DataAdded -= DataAdded;
                    psi.Streams.Debug.DataAdded -= DataAdded;
                    psi.Streams.Progress.DataAdded -= DataAdded;
                    outputCollection.DataAdded -= OutputCollection_DataAdded;

                    //Clear.
                    outputCollection.Clear();
                    // Both collections are emptied so the next Execute on this handler starts
                    // clean.
                    inputCollection.Clear();
                }
            }
        }

        private string GetErrorMessage(PowerShell psi)
        {
            if (psi.HadErrors)
            {
                // Returns the full type name of the exception that ended the script. If errors
                // were written but no exception is recorded, it returns "Completed with Errors".
                return psi.InvocationStateInfo != null ? psi.InvocationStateInfo.Reason?.GetType().FullName ?? "Completed with Errors" : null;
            }

            return null;
        }

        private string GetErrorTrace(PowerShell psi)
        {
            if (psi.HadErrors)
            {
                // Returns the matching exception message, which becomes the error trace; it is
                // null when there is no Reason.
                return psi.InvocationStateInfo != null ? psi.InvocationStateInfo.Reason?.Message : null;
            }

            return null;
        }

        /// <summary>
        /// Every stream handler shares this method and tells the streams apart by the sender's
        /// element type. Verbose and debug records are logged as information, warnings as warnings
        /// and errors as errors.
        /// </summary>
        private void DataAdded(object sender, DataAddedEventArgs e)
        {
            // NOTE: Streams are used to indicate specific call to an Stream.
            if (sender is PSDataCollection<VerboseRecord> verboseCollection)
            {
                if (verboseCollection[e.Index] != null)
                {
                    LogInformationMessage(CATEGORY_NAME, verboseCollection[e.Index].Message);
                }

                return;
            }

            if (sender is PSDataCollection<DebugRecord> debugCollection)
            {
                if (debugCollection[e.Index] != null)
                {
                    LogInformationMessage(CATEGORY_NAME, debugCollection[e.Index].Message);
                }

                return;
            }

            if (sender is PSDataCollection<WarningRecord> warningCollection)
            {
                if (warningCollection[e.Index] != null)
                {
                    LogWarningMessage(CATEGORY_NAME, warningCollection[e.Index].Message);
                }

                return;
            }

            if (sender is PSDataCollection<ErrorRecord> errorCollection)
            {
                if (errorCollection[e.Index] != null)
                {
                    // The record's ToString supplies the error text that is logged.
                    LogErrorMessage(CATEGORY_NAME, errorCollection[e.Index].ToString());
                }
            }
        }

        private void OutputCollection_DataAdded(object sender, DataAddedEventArgs e)
        {
            // Logs only an index inside the current count that holds a non-null object, using
            // PSObject.ToString for the text.
            if (outputCollection.Count > e.Index && outputCollection[e.Index] != null)
            {
                LogInformationMessage(CATEGORY_NAME, outputCollection[e.Index].ToString());
            }
        }

        public override string TransformMessage(PowerShellStepData message)
        {
            // Each value is HTML-encoded so quotes and angle brackets cannot break the element;
            // for example, a Script of "a<b" is stored as "a&lt;b".
            return string.Format(CultureInfo.InvariantCulture,
                "<Command ScriptFileName=\"{0}\" Timeout=\"{1}\">{2}</Command>",
                HttpUtility.HtmlEncode(message.ScriptFileName),
                HttpUtility.HtmlEncode(message.Timeout),
                HttpUtility.HtmlEncode(message.Script));
        }

        public override PowerShellStepData TransformMessage(string message)
        {
            var command = new PowerShellStepData();

            // An empty message returns default data with the zero timeout.
            if (!string.IsNullOrEmpty(message))
            {
                using (var rdr = new StringReader(message))
                {
                    var xtr = new XmlTextReader(rdr);
                    // With no resolver set, external entities and DTD references are not fetched.
                    xtr.XmlResolver = null;

                    while (xtr.Read())
                    {
                        // Only the first Command element is read, because break ends the loop.
                        if (xtr.NodeType == XmlNodeType.Element && xtr.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            command.ScriptFileName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xtr, "ScriptFileName"));
                            command.Timeout = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(xtr, "Timeout"));
                            // ReadInnerXml returns the body still escaped, so "a&lt;b" decodes
                            // back to "a<b".
                            command.Script = HttpUtility.HtmlDecode(xtr.ReadInnerXml());
                            break;
                        }
                    }
                }
            }

            return command;
        }
        protected override void LogInformationMessage(string category, string message)
        {
            // A message of up to 200 characters goes in the message field. A longer one goes whole
            // into the detail field with the message field left null, so a 250-character line is
            // stored only as detail.
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, category, message.Length > 200 ? null : message, message.Length > 200 ? message : null);
        }

        protected override void LogWarningMessage(string category, string message)
        {
            // Uses the same 200-character split as the information log, at warning severity.
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Warning, category, message.Length > 200 ? null : message, message.Length > 200 ? message : null);
        }

        protected override void LogErrorMessage(string category, string message)
        {
            // Uses the same 200-character split, at error severity.
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, category, message.Length > 200 ? null : message, message.Length > 200 ? message : null);
        }
    }
}
