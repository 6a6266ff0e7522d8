/*
 * Emails an HTML project status report built by DataService.ProjectStatusReport for the current
 * instance. From, To, Cc, Bcc and Subject come from the step data. The message gets high priority
 * when the running status is Error and is disposed once EmailService.SendMessage returns.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.Net.Mail;

namespace Belverel.Console.Handlers
{
    public class ProjectStatusReportStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "From", RequiredField = true)]
        public string From { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "To", RequiredField = true)]
        public string To { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Cc", RequiredField = false)]
        public string Cc { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Bcc", RequiredField = false)]
        public string Bcc { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Subject", RequiredField = true)]
        public string Subject { get; set; }

        public ProjectStatusReportStepData()
        {
            From = "{{SupportEmail}}";
            Subject = @"{{ProjectName}} - Status Report";
        }
    }

    [Designer(DisplayName = "Ouvvi Project Status Report", Description = "Sends a Project Status Report Email.")]
    public class ProjectStatusReportStepHandler : StepHandler<ProjectStatusReportStepData>
    {
        public override StepExecuteResult Execute(ProjectStatusReportStepData data)
        {
            using (var message = new MailMessage())
            {
                // Only StepStatus.Error raises the priority; every other status sends at normal
                // priority.
                message.Priority = RunningStatus == StepStatus.Error ? MailPriority.High : MailPriority.Normal;
                // From must be a valid address, because MailAddress throws on null, empty or
                // malformed text. Replies go to the same address.
                message.From = new MailAddress(data.From);
                message.ReplyToList.Add(new MailAddress(data.From));
                message.Subject = data.Subject;

                if (!string.IsNullOrEmpty(data.To))
                {
                    // Address lists are separated by semicolons. An empty entry, as in "a@x;", is
                    // skipped; an address with padding around it makes MailAddress throw.
                    var toList = data.To.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var to in toList)
                    {
                        message.To.Add(new MailAddress(to));
                    }
                }

                if (!string.IsNullOrEmpty(data.Cc))
                {
                    // Cc and Bcc follow the same splitting rules as To, and an empty field adds no
                    // one.
                    var ccList = data.Cc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var to in ccList)
                    {
                        message.CC.Add(new MailAddress(to));
                    }
                }

                if (!string.IsNullOrEmpty(data.Bcc))
                {
                    var bccList = data.Bcc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var to in bccList)
                    {
                        message.Bcc.Add(new MailAddress(to));
                    }
                }

                // The body is flagged as HTML, so the report markup is rendered rather than shown
                // as text.
                message.IsBodyHtml = true;

                // The report covers the instance this step is running in.
                message.Body = DataService.ProjectStatusReport(new ProjectStatusReportOptions()
                {
                    InstanceID = InstanceID
                });

                EmailService.SendMessage(message);
            }

            return StepExecuteResult.Success;
        }
    }
}
