/*
 * Polls an Exchange inbox for recent mail and converts the trigger's stored configuration to and
 * from a single XML element. Pulse reads the stored string through the string overload of
 * TransformMessage, expands tokens in each field, asks the server for inbox items received in the
 * last hour and reports the newest received time as a UTC file time. The other TransformMessage
 * overload writes the same four attributes back, HTML-encoding the text fields and encrypting the
 * password, so both overloads must agree on attribute names. Pulse returns zero when no message is
 * found or the query fails with an XML or web error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using Independentsoft.Exchange;
using Service = Independentsoft.Exchange.Service;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    [Designer(
        DisplayName = "Exchange Server Mailbox Trigger",
        Description = "Trigger that runs when a new message is received."
    )]
    public class ExchangeTrigger : TriggerHandler, ITriggerData<ExchangeTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokenizer = new Tokeniser(Settings, SecurityService);
            var message = TransformMessage(Trigger.ConfigurationData);

            // Tokens are expanded only on the copy used for this poll, so the stored configuration
            // keeps its tokens.
            message.ExchangeUrl = tokenizer.Expand(message.ExchangeUrl);
            message.Mailbox = tokenizer.Expand(message.Mailbox);
            message.Username = tokenizer.Expand(message.Username);
            message.Password = tokenizer.Expand(message.Password);

            try
            {
                // With no user name the request runs as the process's default network identity and
                // any password is ignored.
                var credentials = string.IsNullOrEmpty(message.Username) ? CredentialCache.DefaultNetworkCredentials : new NetworkCredential(message.Username, message.Password);
                var service = new Service(message.ExchangeUrl, credentials);

                // An empty mailbox targets the inbox of the authenticated account; otherwise the
                // inbox of the named mailbox is searched.
                var folder = string.IsNullOrEmpty(message.Mailbox) ? (FolderId)new StandardFolderId(StandardFolder.Inbox) : new StandardFolderId(StandardFolder.Inbox, new Mailbox(message.Mailbox));

                List<PropertyPath> sortFields = new List<PropertyPath> { MessagePropertyPath.ReceivedTime };

                // The window is one hour back from local time, so a message received earlier than
                // that is never reported.
                IsGreaterThanOrEqualTo restriction = new IsGreaterThanOrEqualTo(MessagePropertyPath.ReceivedTime, DateTime.Now.AddHours(-1));

                var result = service.FindItem(folder, sortFields, restriction);
                var lastReceived = DateTime.MinValue;

                for (int i = 0; i < result.Items.Count; i++)
                {
                    if (result.Items[i] is Message emailMessage)
                    {
                        if (emailMessage.ReceivedTime > lastReceived)
                            lastReceived = emailMessage.ReceivedTime;
                    }
                }
                
                // MinValue remains only when no Message item was returned, which gives 0; messages
                // received at 10:05 and 10:40 yield the 10:40 time as a UTC file time.
                return lastReceived > DateTime.MinValue ? lastReceived.ToFileTimeUtc() : 0;
            }
            catch (XmlException ex)
            {
                LogService.LogEvent(LogSeverity.Error, "ExchangeTrigger.Pulse", message.ExchangeUrl, ex.ToString());
            }
            catch (WebException ex)
            {
                LogService.LogEvent(LogSeverity.Error, "ExchangeTrigger.Pulse", message.ExchangeUrl, ex.ToString());
            }

            // Only XML and web failures reach this point; any other exception leaves the method.
            return 0;
        }
        
        public string TransformMessage(ExchangeTriggerData message)
        {
            return string.Format(CultureInfo.InvariantCulture, "<Trigger ExchangeUrl=\"{0}\" Mailbox=\"{1}\" Username=\"{2}\" Password=\"{3}\" />",
                HttpUtility.HtmlEncode(message.ExchangeUrl),
                HttpUtility.HtmlEncode(message.Mailbox),
                HttpUtility.HtmlEncode(message.Username),
                string.IsNullOrEmpty(message.Password) ? string.Empty : SecurityService.EncryptString(message.Password));
        }

        public ExchangeTriggerData TransformMessage(string message)
        {
            var buffer = new ExchangeTriggerData();

            // A null or empty string yields an ExchangeTriggerData with no fields set.
            if (!string.IsNullOrEmpty(message))
            {
                using (var sReader = new StringReader(message))
                {
                    // DTDs are ignored and no resolver is set, so no external resources are
                    // fetched while reading.
                    XmlReader reader = new XmlTextReader(sReader) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                            {
                                buffer.ExchangeUrl = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("ExchangeUrl"));
                                buffer.Mailbox = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("Mailbox"));
                                buffer.Username = HttpUtility.HtmlDecode(reader.GetAttributeVal<string>("Username"));

                                var sPassword = reader.GetAttributeVal<string>("Password");

                                // Without a password the three text fields are kept and reading
                                // stops.
                                if (string.IsNullOrEmpty(sPassword))
                                    break;

                                try
                                {
                                    buffer.Password = SecurityService.GetEncryptedString(sPassword);
                                }
                                catch (FormatException) { }

                                // Only the first Trigger element is read; any later ones are
                                // ignored.
                                break;
                            }
                        }
                    }
                }
            }

            return buffer;
        }
    }
}
