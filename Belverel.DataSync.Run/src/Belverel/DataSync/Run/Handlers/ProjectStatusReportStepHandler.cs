/*
 * Sends an HTML email report on the current run, using the SMTP settings from the application
 * settings, and then returns success. Execute builds the message from handler properties that it
 * expands through the context tokeniser. The body and an HTML attachment come from two embedded
 * templates, each expanded by its own new TokeniserService that holds run figures read from the
 * execution context, so only the tokens added here resolve in them. The attachment also gets a
 * step table from GetStepDetails and a log table from GetLogEntries, whose cells take CSS classes
 * from the class-mapping methods.
 */
namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using Services;
    using System;
    using System.Net;
    using System.Net.Mail;
    using System.Net.Mime;
    using System.Text;

    public class ProjectStatusReportStepHandler : Handler
    {
        [HandlerProperty]
        public string From { get; set; } = "service@company.example";

        /// <summary>
        /// Holds one or more addresses separated by semicolons, which are expanded through the
        /// context tokeniser before splitting; Cc and Bcc take the same form and are skipped when
        /// null or empty.
        /// </summary>
        [HandlerProperty]
        public string To { get; set; } = "service@company.example";

        [HandlerProperty]
        public string Cc { get; set; }

        [HandlerProperty]
        public string Bcc { get; set; }

        /// <summary>
        /// Expanded through the context tokeniser both for the mail subject and for the
        /// attachment's file name.
        /// </summary>
        [HandlerProperty]
        public string Subject { get; set; } = "Job Completed: #{SolutionName}#";

        [HandlerProperty]
        public string Message { get; set; }

        public ProjectStatusReportStepHandler()
        {

        }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new ProjectStatusReportControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var applicationSettings = ExecutionContext.ApplicationSettings;

            // Both the client and the message are disposed when Execute leaves, including when
            // Send throws; a send failure comes out as an exception rather than as an error
            // result.
            using (var smtp = new SmtpClient(applicationSettings.SMTPServer, applicationSettings.SMTPPort))
            {
                smtp.EnableSsl = applicationSettings.SMTPUseSSL;

                if (String.IsNullOrEmpty(applicationSettings.SMTPUsername))
                {
                    // Windows default credentials; Mono's SmtpClient does not implement them.
                    if (Type.GetType("Mono.Runtime") == null)
                        smtp.UseDefaultCredentials = true;
                }
                else
                {
                    smtp.Credentials = new NetworkCredential(applicationSettings.SMTPUsername, applicationSettings.SMTPPassword);
                }

                using (var mail = new MailMessage())
                {
                    // A failed run is sent at High priority so it stands out; every other running
                    // status is sent at Normal.
                    mail.Priority = ExecutionContext.RunningStatus == RunCondition.Failure ? MailPriority.High : MailPriority.Normal;
                    // The expanded From value is both the sender and the only Reply-To address;
                    // MailAddress throws FormatException if it is not a valid address.
                    mail.From = new MailAddress(ExecutionContext.Tokeniser.Expand(this.From));
                    mail.ReplyToList.Add(new MailAddress(ExecutionContext.Tokeniser.Expand(this.From)));
                    mail.Subject = ExecutionContext.Tokeniser.Expand(this.Subject);
                    mail.IsBodyHtml = true;

                    // The null or empty check is made on the raw property, so a value that is
                    // present but expands to nothing gives no recipients rather than an error.
                    if (!String.IsNullOrEmpty(this.To))
                    {
                        // Addresses are separated by semicolons; an empty segment, such as one
                        // left by a trailing ';', is skipped.
                        foreach (var address in ExecutionContext.Tokeniser.Expand(this.To).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mail.To.Add(new MailAddress(address));
                        }
                    }

                    if (!String.IsNullOrEmpty(this.Cc))
                    {
                        foreach (var address in ExecutionContext.Tokeniser.Expand(this.Cc).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mail.CC.Add(new MailAddress(address));
                        }
                    }

                    if (!String.IsNullOrEmpty(this.Bcc))
                    {
                        foreach (var address in ExecutionContext.Tokeniser.Expand(this.Bcc).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            mail.Bcc.Add(new MailAddress(address));
                        }
                    }

                    // The body and the attachment are built by separate calls, and each reads
                    // DateTime.Now, so their EndTime and Duration values can differ slightly.
                    mail.Body = GetMessageBody();

                    // The file name is JobReport, a space, the expanded subject, a space, then
                    // StartTime in its default string form, followed by .html.
                    mail.Attachments.Add(Attachment.CreateAttachmentFromString(GetMessageAttachmentBody(), new ContentType("text/html") { Name = String.Format("JobReport {0} {1}.html", ExecutionContext.Tokeniser.Expand(Subject), ExecutionContext.StartTime) }));

                    // Send is synchronous, so success is returned only after the server has
                    // accepted the message.
                    smtp.Send(mail);

                    return StepExecuteResult.Success;
                }
            }
        }

        private string GetMessageBody()
        {
            var tokeniser = new TokeniserService();

            // Encoded because the solution name is inserted into HTML markup; the status tokens
            // are enum names and CSS class names, which need no encoding.
            tokeniser.Tokens.Add("SolutionName", WebUtility.HtmlEncode(ExecutionContext.Solution.SolutionName));
            // The "f" format gives a long date with a short time in the current culture.
            tokeniser.Tokens.Add("StartTime", ExecutionContext.StartTime.ToString("f"));
            tokeniser.Tokens.Add("EndTime", DateTime.Now.ToString("f"));
            // End time minus start time, as a TimeSpan string, for example 00:05:12.3456789 for
            // just over five minutes.
            tokeniser.Tokens.Add("Duration", DateTime.Now.Subtract(ExecutionContext.StartTime).ToString());
            tokeniser.Tokens.Add("RunningStatus", ExecutionContext.RunningStatus.ToString());
            tokeniser.Tokens.Add("RunningStatusClass", RunningStatusClass(ExecutionContext.RunningStatus));

            // If the resource name matches no embedded file, GetManifestResourceStream returns
            // null and the StreamReader constructor throws ArgumentNullException.
            using (var sr = new System.IO.StreamReader(typeof(ProjectStatusReportStepHandler).Assembly.GetManifestResourceStream("Belverel.DataSync.Run.Templates.ProjectReportNotifyMessage.htm")))
            {
                var file = sr.ReadToEnd();
                return tokeniser.Expand(file);
            }
        }

        /// <summary>
        /// Takes the same six tokens as GetMessageBody plus StepReport and LogFile, whose values
        /// are ready-built HTML table rows and are therefore not encoded again.
        /// </summary>
        private string GetMessageAttachmentBody()
        {
            var tokeniser = new TokeniserService();

            tokeniser.Tokens.Add("SolutionName", WebUtility.HtmlEncode(ExecutionContext.Solution.SolutionName));
            tokeniser.Tokens.Add("StartTime", ExecutionContext.StartTime.ToString("f"));
            tokeniser.Tokens.Add("EndTime", DateTime.Now.ToString("f"));
            tokeniser.Tokens.Add("Duration", DateTime.Now.Subtract(ExecutionContext.StartTime).ToString());
            tokeniser.Tokens.Add("RunningStatus", ExecutionContext.RunningStatus.ToString());
            tokeniser.Tokens.Add("RunningStatusClass", RunningStatusClass(ExecutionContext.RunningStatus));
            tokeniser.Tokens.Add("StepReport", GetStepDetails());
            tokeniser.Tokens.Add("LogFile", GetLogEntries());

            using (var sr = new System.IO.StreamReader(typeof(ProjectStatusReportStepHandler).Assembly.GetManifestResourceStream("Belverel.DataSync.Run.Templates.ProjectReport.htm")))
            {
                var file = sr.ReadToEnd();
                return tokeniser.Expand(file);
            }
        }

        private string GetStepDetails()
        {
            var output = new StringBuilder();

            // A step whose Result is null produces no row, so it is missing from the table rather
            // than shown as blank.
            foreach (var step in ExecutionContext.Steps)
            {
                if (step.Result != null)
                {
                    output.AppendLine("<tr>");
                    // A null class from StepTaskResultClass concatenates as an empty string,
                    // giving class="" for results other than Failure and UserAbort.
                    output.AppendLine("<td class=\"" + StepTaskResultClass(step.Result.Type) + "\">");
                    // The "g" TimeSpan format drops leading zero parts, so 1 minute 2.5 seconds
                    // prints as 0:01:02.5.
                    output.AppendLine(String.Format("{0:g}", step.Result.Duration));
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"" + StepTaskResultClass(step.Result.Type) + "\">");
                    output.AppendLine(WebUtility.HtmlEncode(step.Name));
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"" + StepTaskResultClass(step.Result.Type) + "\">");
                    output.AppendLine(WebUtility.HtmlEncode(step.Result.Type.ToString()));
                    output.AppendLine("</td>");
                    // The five count cells always use the num class, whatever the step's result.
                    output.AppendLine("<td class=\"num\">");
                    output.AppendLine(step.Result.SourceRowCount.ToString());
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"num\">");
                    output.AppendLine(step.Result.TargetRowCount.ToString());
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"num\">");
                    output.AppendLine(step.Result.AddCount.ToString());
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"num\">");
                    output.AppendLine(step.Result.UpdateCount.ToString());
                    output.AppendLine("</td>");
                    output.AppendLine("<td class=\"num\">");
                    output.AppendLine(step.Result.DeleteCount.ToString());
                    output.AppendLine("</td>");
                    output.AppendLine("</tr>");                    
                }
            }

            return output.ToString();
        }

        private string GetLogEntries()
        {
            var output = new StringBuilder();

            // Each log item gives one four-cell row, plus a second full-width row when it has a
            // trace.
            foreach (var logitem in ExecutionContext.LogItems)
            {
                output.AppendLine("<tr>");
                output.AppendLine("<td class=\"text-nowrap\">");
                // Only the time of day is shown, so entries from a run that passes midnight carry
                // no date.
                output.AppendLine(String.Format("{0:HH:mm:ss}", logitem.EventDateTime));
                output.AppendLine("</td>");
                // For severities other than Error and Warning, SeverityClass returns null, so the
                // attribute becomes " text-nowrap".
                output.AppendLine("<td class=\"" + SeverityClass(logitem.Severity) + " text-nowrap\">");
                output.AppendLine(WebUtility.HtmlEncode(logitem.StepName));
                output.AppendLine("</td>");
                output.AppendLine("<td class=\"" + SeverityClass(logitem.Severity) + " text-nowrap\">");
                // The Title cell stays empty when it only repeats the step name, which matches the
                // Title attribute rule in LogInstanceSerializer.
                if (!String.Equals(logitem.StepName, logitem.Title))
                {
                    output.AppendLine(WebUtility.HtmlEncode(logitem.Title));
                }
                output.AppendLine("</td>");
                output.AppendLine("<td class=\"" + SeverityClass(logitem.Severity) + "\">");
                output.AppendLine(WebUtility.HtmlEncode(logitem.Message));
                output.AppendLine("</td>");
                output.AppendLine("</tr>");

                if (!string.IsNullOrEmpty(logitem.Trace))
                {
                    output.AppendLine("<tr>");
                    // The trace is HTML-encoded inside pre and code, so stack traces and XML
                    // traces keep their line breaks and display as text.
                    output.AppendLine("<td colspan=\"4\"><pre><code>" + WebUtility.HtmlEncode(logitem.Trace) + "</code></pre></td>");
                    output.AppendLine("</tr>");
                }
            }

            return output.ToString();
        }

        private string SeverityClass(LogSeverity severity)
        {
            switch (severity)
            {
                case LogSeverity.Error:
                    return "text-danger";
                case LogSeverity.Warning:
                    return "text-warning";
                default:
                    return null;
            }
        }

        private string StepTaskResultClass(StepTaskResult result)
        {
            switch (result)
            {
                case StepTaskResult.Failure:
                    return "text-danger";
                case StepTaskResult.UserAbort:
                    return "text-warning";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Feeds the RunningStatusClass token in both templates, so only a failed run is given the
        /// danger class.
        /// </summary>
        private string RunningStatusClass(RunCondition severity)
        {
            switch (severity)
            {
                case RunCondition.Failure:
                    return "text-danger";
                default:
                    return null;
            }
        }
    }
}
