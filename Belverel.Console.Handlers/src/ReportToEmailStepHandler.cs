/*
 * Sends an HTML email whose body is fetched from a report URL and whose attachments come from
 * local files, wildcard patterns or downloaded URLs. Execute first sets up one
 * HttpWebRequestHelper with credentials, then builds a MailMessage from the step data: sender,
 * subject, the To, Cc and Bcc lists, and the attachments. Only after all attachments are gathered
 * is the report fetched into the body and the message passed to EmailService.SendMessage. The step
 * reports success once that call returns, and any exception along the way ends it before anything
 * is sent.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.IO;
using System.Net.Mail;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "Report to Email", Description = "Sends a HTML Report via Email.")]
    public class ReportToEmailStepHandler : StepHandler<ReportToEmailStepHandlerData>
    {
        public override StepExecuteResult Execute(ReportToEmailStepHandlerData data)
        {
            // The same helper authenticates both the URL attachment downloads and the report fetch
            // for the body, so its credentials must be set before either is used.
            var request = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true
            };

            // An explicit Username wins and is sent as basic authentication; otherwise the
            // handler's AuthorizationToken is sent; with neither, only the default credentials
            // apply.
            if (!string.IsNullOrEmpty(data.Username))
            {
                request.SetBasicAuthHeader(data.Username, data.Password);
            }
            else if (!string.IsNullOrEmpty(AuthorizationToken))
            {
                request.SetAuthorizationHeader(AuthorizationToken);
            }

            // Disposing the message also disposes its attachments, which closes the opened files
            // and response streams once sending is done.
            using (var message = new MailMessage())
            {
                // From is also added as the reply-to address. An address that MailAddress cannot
                // parse throws FormatException and ends the step before anything is sent.
                message.From = new MailAddress(data.From);
                message.ReplyToList.Add(new MailAddress(data.From));

                message.Subject = data.Subject;

                // To, Cc and Bcc are semicolon-separated lists; an empty entry, such as one left
                // by a trailing semicolon, is skipped.
                if (!string.IsNullOrEmpty(data.To))
                {
                    var toAddresses = data.To.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var mailTo in toAddresses)
                    {
                        message.To.Add(new MailAddress(mailTo));
                    }
                }

                if (!string.IsNullOrEmpty(data.Cc))
                {
                    var addresses = data.Cc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var mailTo in addresses)
                    {
                        message.CC.Add(new MailAddress(mailTo));
                    }
                }

                if (!string.IsNullOrEmpty(data.Bcc))
                {
                    var addresses = data.Bcc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var mailTo in addresses)
                    {
                        message.Bcc.Add(new MailAddress(mailTo));
                    }
                }

                // Each semicolon-separated entry is either a local path or a URL. An entry that
                // cannot be parsed as an absolute Uri, such as a relative path, makes the Uri
                // constructor throw.
                if (!string.IsNullOrWhiteSpace(data.AttachFile))
                {
                    var uriList = data.AttachFile.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var attachmentUri in uriList)
                    {
                        var fileAttachment = new Uri(attachmentUri);
                        if (fileAttachment.IsFile)
                        {
                            // A name containing * or ? is treated as a pattern inside its
                            // directory. For example, C:\out\*.pdf searches C:\out for *.pdf. If
                            // that directory does not exist, nothing is attached and nothing is
                            // logged.
                            if (IsWildCardMatch(attachmentUri))
                            {
                                var root = Path.GetDirectoryName(attachmentUri);

                                if (Directory.Exists(root))
                                {
                                    foreach (var filename in Directory.GetFiles(root, Path.GetFileName(attachmentUri)))
                                    {
                                        message.Attachments.Add(new Attachment(filename));
                                    }
                                }
                            }
                            else if (File.Exists(attachmentUri))
                            {
                                message.Attachments.Add(new Attachment(attachmentUri));
                            }
                            else
                            {
                                // A missing file is always logged, but it only fails the step when
                                // CheckFileExists is true; otherwise the mail goes out without it.
                                LogService.LogEvent(InstanceID, ProjectID, StepID, Library.Entities.LogSeverity.Error, "File Not Found.", attachmentUri, null);

                                if (BooleanHelper.GetBoolValue(data.CheckFileExists))
                                {
                                    throw new FileNotFoundException($"'{attachmentUri}' File not Found.");
                                }
                            }
                        }
                        else
                        {
                            // Any non-file URI is downloaded through the helper. The response's
                            // content type, plus the file name from a Content-Disposition header
                            // when one is present, labels the attachment.
                            var response = request.CreateRequest(attachmentUri).GetResponse();

                            var contentType = new System.Net.Mime.ContentType(response.ContentType);

                            var contentDisposition = response.Headers["Content-Disposition"];

                            if (contentDisposition != null)
                            {
                                var disposition = new System.Net.Mime.ContentDisposition(contentDisposition);
                                contentType.Name = disposition.FileName;
                            }

                            // Add the attachment
                            message.Attachments.Add(new Attachment(response.GetResponseStream(), contentType));
                        }
                    }
                }

                message.IsBodyHtml = true;
                // The body is the HTML returned from ReportUrl. It is fetched after all
                // attachments are gathered, so an attachment failure stops the step before the
                // report is requested.
                message.Body = request.GetRequest("text/html", data.ReportUrl);

                EmailService.SendMessage(message);
            }
            return StepExecuteResult.Success;
        }

        /// <summary>
        /// Returns true when the value contains * or ?, and false for null or empty input.
        /// </summary>
        private static bool IsWildCardMatch(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains("*"))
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
