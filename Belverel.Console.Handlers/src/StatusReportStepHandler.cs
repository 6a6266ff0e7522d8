/*
 * Builds and sends an HTML email whose body is a status report produced by the data service.
 * StatusReportTimeWindowListItems offers numbered time windows, from "0" (Now) to "10" (Last 7
 * Days). Execute turns the chosen number into a fixed offset back from the trigger time, or from
 * the current UTC time, and passes that as the report's start point. Recipients are read from
 * semicolon-separated To, Cc and Bcc strings.
 */
using System;
using System.Net.Mail;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// The Value strings are read back as integers by the switch in
    /// StatusReportStepHandler.Execute, so each value here must match a case label there.
    /// </summary>
    public class StatusReportTimeWindowListItems : DesignerListCollection
    {
        public StatusReportTimeWindowListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "0", Text = "Now" });
            Add(new DesignerListItem() { Value = "1", Text = "Last 5 Minutes" });
            Add(new DesignerListItem() { Value = "2", Text = "Last 10 Minutes"  });
            Add(new DesignerListItem() { Value = "3", Text = "Last 30 Minutes" });
            Add(new DesignerListItem() { Value = "4", Text = "Last 1 Hour" });
            Add(new DesignerListItem() { Value = "5", Text = "Last 4 Hours" });
            Add(new DesignerListItem() { Value = "6", Text = "Last 8 Hours" });
            Add(new DesignerListItem() { Value = "7", Text = "Last 1 Day" });
            Add(new DesignerListItem() { Value = "8", Text = "Last 2 Days" });
            Add(new DesignerListItem() { Value = "9", Text = "Last 3 Days" });
            Add(new DesignerListItem() { Value = "10", Text = "Last 7 Days" });
        }
    }

    [Designer(DisplayName = "Ouvvi Status Report", Description = "Sends a Project(s) Status Report Email.")]
    public class StatusReportStepHandler : StepHandler<StatusReportStepData>
    {
        public override StepExecuteResult Execute(StatusReportStepData data)
        {
            using (var message = new MailMessage())
            {
                // The From address is also the only reply-to entry, so replies go back to the
                // sender.
                message.From = new MailAddress(data.From);
                message.ReplyToList.Add(new MailAddress(data.From));
                message.Subject = data.Subject;
                
                if (!String.IsNullOrEmpty(data.To))
                {
                    foreach (var to in data.To.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.To.Add(new MailAddress(to));
                    }
                }
                    
                if (!String.IsNullOrEmpty(data.Cc))
                {
                    foreach (var cc in data.Cc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.CC.Add(new MailAddress(cc));
                    }
                }
                
                if (!String.IsNullOrEmpty(data.Bcc))
                {
                    foreach (var bcc in data.Bcc.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        message.Bcc.Add(new MailAddress(bcc));
                    }
                }

                message.IsBodyHtml = true;

                // The window is measured back from the step's trigger time when there is one,
                // converted to UTC so it matches the UTC fallback.
                var since = TriggerTime.HasValue ? TriggerTime.Value.ToUniversalTime() : DateTimeHelper.UtcNow;

                // Convert.ToInt32 turns a null string into 0 and throws FormatException on
                // non-numeric text. Value 0, or any number without a case, leaves since unchanged,
                // which is the "Now" choice. For example, "4" with a trigger at 10:00 UTC gives
                // 09:00 UTC.
                switch (Convert.ToInt32(data.TimeWindow))
                {
                    case 1:
                        since = since.AddMinutes(-5);
                        break;
                    case 2:
                        since = since.AddMinutes(-10);
                        break;
                    case 3:
                        since = since.AddMinutes(-30);
                        break;
                    case 4:
                        since = since.AddHours(-1);
                        break;
                    case 5:
                        since = since.AddHours(-4);
                        break;
                    case 6:
                        since = since.AddHours(-8);
                        break;
                    case 7:
                        since = since.AddDays(-1);
                        break;
                    case 8:
                        since = since.AddDays(-2);
                        break;
                    case 9:
                        since = since.AddDays(-3);
                        break;
                    case 10:
                        since = since.AddDays(-7);
                        break;
                }

                // Total is 1 when OnlyRun is set and 0 otherwise. Exclude is given the current
                // project's ID.
                message.Body = DataService.StatusReport(new StatusReportOptions() { Since = since, Total = BooleanHelper.GetBoolValue(data.OnlyRun) ? 1 : 0, Exclude = ProjectID });

                // Sending happens inside the using block, so the message is disposed only after it
                // has been sent.
                EmailService.SendMessage(message);
            }
            
            // Invalid addresses, a bad time window or a send failure surface as exceptions before
            // this point, so reaching it means the mail was handed to EmailService.
            return StepExecuteResult.Success;
        }
    }
}
