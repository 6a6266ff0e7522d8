namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using System;
    using System.Net;
    using System.Net.Mail;

    /// <summary>
    /// Sends an email notification through the SMTP server of the application settings. Every
    /// field is token-expanded; To, Cc and Bcc take ';'-separated addresses.
    /// </summary>
    public class EmailStepHandler : Handler
    {
        [HandlerProperty]
        public string From { get; set; } = "service@company.example";

        [HandlerProperty]
        public string To { get; set; } = "service@company.example";

        [HandlerProperty]
        public string Cc { get; set; }

        [HandlerProperty]
        public string Bcc { get; set; }

        [HandlerProperty]
        public string Subject { get; set; } = "#{SolutionName}#";

        [HandlerProperty]
        public string Message { get; set; }

        [HandlerProperty]
        public bool HtmlBody { get; set; }

        public EmailStepHandler()
        {
        }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new UI.Controls.EmailStepControl(this);
        }

        public override StepExecuteResult Execute()
        {
            var applicationSettings = ExecutionContext.ApplicationSettings;

            using (var smtp = new SmtpClient(applicationSettings.SMTPServer, applicationSettings.SMTPPort))
            {
                smtp.EnableSsl = applicationSettings.SMTPUseSSL;

                // Without a user name the mail is sent without credentials.
                if (!String.IsNullOrEmpty(applicationSettings.SMTPUsername))
                {
                    smtp.Credentials = new NetworkCredential(applicationSettings.SMTPUsername, applicationSettings.SMTPPassword);
                }

                using (var mail = new MailMessage())
                {
                    mail.From = new MailAddress(ExecutionContext.Tokeniser.Expand(this.From));
                    mail.Subject = ExecutionContext.Tokeniser.Expand(this.Subject);
                    mail.Body = ExecutionContext.Tokeniser.Expand(this.Message ?? string.Empty);
                    mail.IsBodyHtml = this.HtmlBody;

                    AddAddresses(mail.To, this.To);
                    AddAddresses(mail.CC, this.Cc);
                    AddAddresses(mail.Bcc, this.Bcc);

                    smtp.Send(mail);
                }
            }

            return StepExecuteResult.Success;
        }

        private void AddAddresses(MailAddressCollection collection, string addresses)
        {
            if (String.IsNullOrEmpty(addresses))
                return;

            foreach (var address in ExecutionContext.Tokeniser.Expand(addresses).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                collection.Add(new MailAddress(address.Trim()));
            }
        }
    }
}
