/*
 * Sends one MailMessage over SMTP using connection values read from settings. Each call builds a
 * client from the server, port, SSL flag and username settings, picks credentials, sends and
 * disposes the client.
 */
using System.Net;
using System.Net.Mail;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    public class SmtpEmailService : IEmailService
    {
        private readonly ISettings _settingsService;
        private readonly ISecurityService _securityService;

        public SmtpEmailService(ISettings settingsService, ISecurityService securityService)
        {
            _settingsService = settingsService;
            _securityService = securityService;
        }

        /// <summary>
        /// Settings are read again on every call, so a changed setting applies to the next message.
        /// </summary>
        public void SendMessage(MailMessage message)
        {
            string smtpServer = _settingsService.GetSetting<string>(SettingKey.SMTPServer);
            int smtpPort = _settingsService.GetSetting<int>(SettingKey.SMTPPort);
            bool smtpSSL = _settingsService.GetSetting<bool>(SettingKey.SMTPUseSSL);
            string smtpUser = _settingsService.GetSetting<string>(SettingKey.SMTPUsername);

            using (var smtp = new SmtpClient(smtpServer , smtpPort))
            {
                smtp.EnableSsl = smtpSSL;

                // A null or empty username selects default network credentials, and the password
                // setting is then never read.
                if (string.IsNullOrEmpty(smtpUser))
                    smtp.Credentials = CredentialCache.DefaultNetworkCredentials; // same as UseDefaultCredentials, whose setter throws under Mono
                else
                {
                    // The stored password setting is passed through GetEncryptedString before it
                    // is paired with the username.
                    string smtpPassword = _securityService.GetEncryptedString(_settingsService.GetSetting<string>(SettingKey.SMTPPassword));
                    smtp.Credentials = new NetworkCredential( smtpUser , smtpPassword);
                }

                smtp.Send(message);
            }
        }
    }
}
