using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Sends mail through Microsoft Graph (users/{mailbox}/sendMail) with an app token from the tenant's
    /// token endpoint (client credentials).
    /// </summary>
    public class GraphEmailService : IEmailService
    {
        private readonly ISettings _settingsService;
        private readonly ISecurityService _securityService;

        public GraphEmailService(ISettings settingsService, ISecurityService securityService)
        {
            _settingsService = settingsService;
            _securityService = securityService;
        }

        private static JArray ToRecipients(IEnumerable<MailAddress> addresses)
        {
            return new JArray(addresses.Select(a => new JObject { ["emailAddress"] = new JObject { ["address"] = a.Address, ["name"] = a.DisplayName ?? string.Empty } }));
        }

        public void SendMessage(MailMessage message)
        {
            var mailbox = _settingsService.GetSetting<string>(SettingKey.GraphMailbox);
            var tenantId = _settingsService.GetSetting<string>(SettingKey.GraphTenantId);
            var clientId = _settingsService.GetSetting<string>(SettingKey.GraphClientId);
            var clientSecret = _securityService.GetEncryptedString(_settingsService.GetSetting<string>(SettingKey.GraphClientSecret));

            var http = new HttpWebRequestHelper
            {
                OAuth2Settings = new HttpWebRequestHelper.OAuth2Configuration
                {
                    TokenUrl = $"https://login.microsoftonline.com/{Uri.EscapeDataString(tenantId ?? string.Empty)}/oauth2/v2.0/token",
                    ClientId = clientId,
                    ClientSecret = clientSecret,
                    GrantType = "client_credentials",
                    Scope = "https://graph.microsoft.com/.default"
                }
            };

            var attachments = new JArray();
            foreach (var attachment in message.Attachments)
            {
                using (var ms = new MemoryStream())
                {
                    attachment.ContentStream.CopyTo(ms);
                    attachments.Add(new JObject
                    {
                        ["@odata.type"] = "#microsoft.graph.fileAttachment",
                        ["name"] = attachment.Name,
                        ["contentType"] = attachment.ContentType?.MediaType ?? "application/octet-stream",
                        ["contentBytes"] = Convert.ToBase64String(ms.ToArray())
                    });
                }
            }

            var body = new JObject
            {
                ["message"] = new JObject
                {
                    ["subject"] = message.Subject ?? string.Empty,
                    ["body"] = new JObject { ["contentType"] = message.IsBodyHtml ? "HTML" : "Text", ["content"] = message.Body ?? string.Empty },
                    ["toRecipients"] = ToRecipients(message.To),
                    ["ccRecipients"] = ToRecipients(message.CC),
                    ["bccRecipients"] = ToRecipients(message.Bcc),
                    ["attachments"] = attachments
                },
                ["saveToSentItems"] = true
            };

            if (message.From != null)
                ((JObject)body["message"])["from"] = new JObject { ["emailAddress"] = new JObject { ["address"] = message.From.Address } };

            http.PostRequestAsString(body.ToString(), "application/json", $"https://graph.microsoft.com/v1.0/users/{Uri.EscapeDataString(mailbox ?? string.Empty)}/sendMail");
        }
    }
}
