/*
 * Sends an email built from step settings that are stored as a single XML Command element. Execute
 * parses the configuration string into SmtpStepData through the string overload of
 * TransformMessage and expands tokens in the text fields. It then builds a MailMessage with
 * recipients, attachment files and, optionally, the instance's log as a text file, and hands it to
 * EmailService. The SmtpStepData overload writes the same XML form, so an attribute added to one
 * overload must be added to the other to survive a round trip.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web;
using System.Xml;

namespace Belverel.Console.Handlers
{
    public class SmtpStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "From", RequiredField = true)]
        public string From { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "To", RequiredField = true)]
        public string To { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Cc", RequiredField = false)]
        public string Cc { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Bcc", RequiredField = false)]
        public string Bcc { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Subject")]
        public string Subject { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "Attach Log")]
        public string AttachLog { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Attach File(s)")]
        public string AttachFile { get; set; }

        [Designer(ControlType = DesignerControlType.Checkbox, Description = "Check File Exists")]
        public string CheckFileExists { get; set; }

        [Designer(ControlType = DesignerControlType.MultilineText, Description = "Message")]
        public string Message { get; set; }

        /// <summary>
        /// The AttachLog and CheckFileExists values set here are passed as defaults when
        /// TransformMessage(string) reads those attributes; empty input keeps every value set here.
        /// </summary>
        public SmtpStepData()
        {
            From = "{{SupportEmail}}";
            AttachLog = BooleanHelper.GetBoolString(true);
            CheckFileExists = BooleanHelper.GetBoolString(false);
        }
    }

    [Designer(DisplayName = "Email Message", Description = "Sends an Email via your SMTP Server.")]
    public class SmtpStepHandler : StepHandler, IStepData<SmtpStepData>
    {
        public Type DataType => typeof(SmtpStepData);

        public override StepExecuteResult Execute()
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Debug, "SmtpStepHandler.Execute", "Start", Name);

            // ConfigurationData is parsed as XML; text with no Command element yields a fresh
            // SmtpStepData holding the constructor defaults.
            var message = TransformMessage(ConfigurationData);

            // Every text field goes through Tokeniser.Expand with the step's Tokens after parsing;
            // AttachLog and CheckFileExists are not expanded.
            message.From = Tokeniser.Expand(message.From, Tokens);
            message.To = Tokeniser.Expand(message.To, Tokens);
            message.Cc = Tokeniser.Expand(message.Cc, Tokens);
            message.Bcc = Tokeniser.Expand(message.Bcc, Tokens);
            message.Subject = Tokeniser.Expand(message.Subject, Tokens);
            message.Message = Tokeniser.Expand(message.Message, Tokens);

            message.AttachFile = Tokeniser.Expand(message.AttachFile, Tokens);

            using (var mmsg = new MailMessage())
            {
                // From is used for both the sender and the reply-to address; MailAddress throws
                // when From is empty or cannot be parsed, which ends the step before anything is
                // sent.
                mmsg.From = new MailAddress(message.From);
                mmsg.ReplyToList.Add(new MailAddress(message.From));

                mmsg.Subject = message.Subject;
                mmsg.Body = message.Message;

                if (!string.IsNullOrEmpty(message.To))
                {
                    // Addresses are separated by ';'. An empty part, such as one left by a
                    // trailing ';', is skipped.
                    foreach (string toValue in message.To.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        mmsg.To.Add(new MailAddress(toValue));
                    }
                }

                if(!string.IsNullOrEmpty(message.Cc))
                {
                    // Cc and Bcc follow the same ';' rule as To.
                    foreach (string toValue in message.Cc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        mmsg.CC.Add(new MailAddress(toValue));
                    }
                }

                if (!string.IsNullOrEmpty(message.Bcc))
                {
                    foreach (string toValue in message.Bcc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        mmsg.Bcc.Add(new MailAddress(toValue));
                    }
                }

                if (!string.IsNullOrWhiteSpace(message.AttachFile))
                {
                    // Each ';'-separated entry is checked in turn as a wildcard pattern, then as
                    // an existing file, and otherwise treated as missing.
                    foreach (string attach in message.AttachFile.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if(IsWildCardMatch(attach))
                        {
                            // Only the file-name part may hold wildcards. With no directory part,
                            // e.g. *.log, GetDirectoryName returns an empty string,
                            // Directory.Exists is false, and nothing is attached, with no warning
                            // logged.
                            var directoryName = Path.GetDirectoryName(attach);

                            if (Directory.Exists(directoryName))
                            {
                                foreach (var matchingFile in Directory.GetFiles(directoryName, Path.GetFileName(attach)))
                                {
                                    mmsg.Attachments.Add(new Attachment(matchingFile));
                                }
                            }
                        } else if (File.Exists(attach))
                        {
                            mmsg.Attachments.Add(new Attachment(attach));
                        }
                        else
                        {
                            // A missing plain path is always logged as a warning; it stops the
                            // step with a FileNotFoundException only when CheckFileExists is true,
                            // otherwise the mail goes out without it.
                            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Warning, "File Not Found.", attach);

                            if (BooleanHelper.GetBoolValue(message.CheckFileExists))
                            {
                                throw new FileNotFoundException(string.Format("'{0}' File not Found.", attach));
                            }
                        }
                    }
                }

                // The body is always sent as HTML, whatever the Message text contains.
                mmsg.IsBodyHtml = true;

                if (BooleanHelper.GetBoolValue(message.AttachLog))
                {
                    var logItems = DataService.LoggingGetList(InstanceID);

                    using (var stream = new MemoryStream())
                    {
                        using (var sw = new StreamWriter(stream, new UTF8Encoding()))
                        {
                            // The columns have fixed widths, e.g. ID padded to 8 and Category to
                            // 40. Each time takes 19 characters as yyyy-MM-dd HH:mm:ss plus a
                            // space, matching the header widths, so the rows line up.
                            sw.WriteLine("{0,-8}{1,-19} {2,-19} {3,-16}{4,-40}{5,-30}{6,-30}{7,-40}{8}", "ID", "StartTime", "EndTime", "Severity", "Category", "ProjectName", "StepName", "Message", "Trace");

                            foreach (var item in logItems)
                            {
                                sw.WriteLine("{0,-8}{1:yyyy-MM-dd HH:mm:ss} {2:yyyy-MM-dd HH:mm:ss} {3,-16}{4,-40}{5,-30}{6,-30}{7,-40}{8}",
                                    item.ID, item.StartTime, item.EndTime, item.Severity, item.Category, item.ProjectName, item.StepName, item.Message, item.Trace);
                            }

                            // Flush pushes the writer's buffered text into the MemoryStream;
                            // without it the attachment could be empty or cut short.
                            sw.Flush();

                            // The Attachment reads from the stream's current position, so the
                            // stream is rewound after writing.
                            stream.Seek(0, SeekOrigin.Begin);

                            mmsg.Attachments.Add(new Attachment(stream, string.Format("LogData_{0}_{1:yyyy-MM-ddHHmmss}.txt", InstanceID, DateTime.UtcNow)));

                            // The send happens inside both using blocks, because disposing the
                            // writer also disposes the stream the attachment reads from; the early
                            // return skips the send below, so the mail goes out only once.
                            EmailService.SendMessage(mmsg);

                            return StepExecuteResult.Success;
                        }
                    }
                }

                EmailService.SendMessage(mmsg);
            }

            return StepExecuteResult.Success;
        }

        public string TransformMessage(SmtpStepData message)
        {
            // Text fields are HTML-encoded so that quotes, ampersands and angle brackets cannot
            // break the attribute or element syntax; AttachLog and CheckFileExists are written
            // without encoding.
            return string.Format(CultureInfo.InvariantCulture, "<Command From=\"{0}\" To=\"{1}\" Cc=\"{2}\" Bcc=\"{3}\" AttachLog=\"{4}\" AttachFile=\"{5}\" CheckFileExists=\"{6}\" Subject=\"{7}\">{8}</Command>",
                                            HttpUtility.HtmlEncode(message.From),
                                            HttpUtility.HtmlEncode(message.To),
                                            HttpUtility.HtmlEncode(message.Cc),
                                            HttpUtility.HtmlEncode(message.Bcc),
                                            message.AttachLog,
                                            HttpUtility.HtmlEncode(message.AttachFile),
                                            message.CheckFileExists,
                                            HttpUtility.HtmlEncode(message.Subject),
                                            HttpUtility.HtmlEncode(message.Message)
                                        );
        }

        public SmtpStepData TransformMessage(string message)
        {
            var result = new SmtpStepData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var stringReader = new StringReader(message))
                {
                    // DTD processing is prohibited and no resolver is set, so input that carries a
                    // DTD raises an XmlException instead of expanding entities or loading
                    // anything.
                    XmlReader reader = new XmlTextReader(stringReader) { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };

                    while (reader.Read())
                    {
                        // Only the first element named Command, in any letter case, is read; the
                        // loop breaks after it.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            result.From = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("From"));
                            result.To = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("To"));
                            result.Cc = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("Cc"));
                            result.Bcc = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("Bcc"));
                            // AttachLog and CheckFileExists are given their constructor values as
                            // a second argument, and they are not HTML-decoded because
                            // TransformMessage(SmtpStepData) writes them unencoded.
                            result.AttachLog = reader.GetAttributeVal<string>("AttachLog", result.AttachLog);
                            result.AttachFile = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("AttachFile"));
                            result.Subject = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("Subject"));
                            result.CheckFileExists = reader.GetAttributeVal<string>("CheckFileExists", result.CheckFileExists);
                            // ReadInnerXml returns the content with its entities still encoded,
                            // and HtmlDecode restores it; e.g. the Message <b>Hi</b> is written as
                            // &lt;b&gt;Hi&lt;/b&gt; and read back as <b>Hi</b>.
                            result.Message = HttpUtility.HtmlDecode(reader.ReadInnerXml());
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same rule as the S3 handler's check: a * or ? anywhere marks a pattern, and null or
        /// empty input gives false.
        /// </summary>
        private static bool IsWildCardMatch(string value)
        {
            if(!string.IsNullOrEmpty(value))
            {
                if(value.Contains("*"))
                {
                    return true;
                }

                if (value.Contains("?"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
