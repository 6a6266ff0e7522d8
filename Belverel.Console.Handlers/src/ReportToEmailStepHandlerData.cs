/*
 * Holds the fields a designer form collects for emailing a report. These are the sender,
 * recipients and subject, the report URL with optional server credentials, the files to attach and
 * a flag for checking that those files exist. Only From has a default.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.IO;
using System.Net.Mail;

namespace Belverel.Console.Handlers
{
    public class ReportToEmailStepHandlerData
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

        /// <summary>
        /// The only required field here that is not a mail setting.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Report Url", RequiredField = true)]
        public string ReportUrl { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Server Username", RequiredField = false)]
        public string Username { get; set; }

        /// <summary>
        /// Edited through a password textbox control, unlike the other text fields.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Textbox_Password, Description = "Server Password", RequiredField = false)]
        public string Password { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Attach File(s)")]
        public string AttachFile { get; set; }

        /// <summary>
        /// Stored as a string rather than a bool, like the other checkbox values in these handlers.
        /// </summary>
        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Check File Exists")]
        public string CheckFileExists { get; set; }

        public ReportToEmailStepHandlerData()
        {
            // Uses the same "{{SupportEmail}}" default as ProjectStatusReportStepData.From.
            From = "{{SupportEmail}}";
        }
    }
}
