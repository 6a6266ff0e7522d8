/*
 * Checks an Atom feed and returns the time it was last modified as a UTC file-time number, or 0
 * when no time can be read. The trigger's settings are stored as one XML Trigger element. The
 * first TransformMessage overload writes that element and the second reads it back. Pulse reads
 * the settings, expands tokens in the URL and timeout, fetches the feed, and reads the feed's
 * modified element. Any exception along the way is logged, and Pulse then returns 0.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    [DesignerAttribute(DisplayName="Atom Trigger",Description="Trigger that runs when an RSS Feed is updated.")]
    public class AtomTrigger : TriggerHandler, ITriggerData<AtomTriggerData>
    {
        /// <summary>
        /// The result is the feed's modified time as UTC file time, which counts 100-nanosecond
        /// intervals since 1601. It is 0 when the feed has no matching modified element or when any
        /// step throws.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);

            var config = TransformMessage(Trigger.ConfigurationData);

            // Only FeedUrl and TimeOut go through token expansion. Username and Password are used
            // exactly as stored.
            config.FeedUrl = tokeniser.Expand(config.FeedUrl, Tokens);
            config.TimeOut = tokeniser.Expand(config.TimeOut, Tokens);

            try
            {
                // TimeSpan.Parse reads text such as the default "00:00:15" as 15 seconds. Badly
                // formed text throws a FormatException, which the catch below logs before Pulse
                // returns 0.
                var request = new HttpWebRequestHelper
                {
                    Timeout = TimeSpan.Parse(config.TimeOut),
                };
                
                // When no username is given, the request uses the default network credentials of
                // the running process.
                if (string.IsNullOrEmpty(config.Username))
                {
                    request.Credentials = CredentialCache.DefaultNetworkCredentials;
                }
                else
                {
                    request.Credentials = new NetworkCredential(config.Username, config.Password);
                }

                var httpRequest = request.CreateRequest(config.FeedUrl);
                httpRequest.Accept = "text/html";

                using (var response = httpRequest.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var responseBody = reader.ReadToEnd();

                        var doc = new XmlDocument();
                        doc.LoadXml(responseBody);

                        var nsManager = new XmlNamespaceManager(doc.NameTable);
                        // The ns1 prefix is bound to the Atom 0.3 namespace. A feed whose root
                        // element is in any other namespace selects no nodes, so Pulse falls
                        // through and returns 0.
                        nsManager.AddNamespace("ns1", "http://purl.org/atom/ns#");

                        // The path names the document root, so this selects at most one node and
                        // the loop runs at most once.
                        var nodes = doc.SelectNodes("/ns1:feed", nsManager);

                        if (nodes != null)
                        {
                            foreach (var node in nodes)
                            {
                                var modified = ((XmlNode) node).SelectSingleNode("ns1:modified", nsManager);

                                if (modified != null)
                                {
                                    // DateTime.Parse takes any time-zone designator in the text
                                    // into account. ToFileTimeUtc then converts the result to UTC.
                                    // Text that cannot be parsed throws and is logged below.
                                    var modifiedDate = DateTime.Parse(modified.InnerText);

                                    return modifiedDate.ToFileTimeUtc();
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // The feed URL is logged as the context, so a failing feed can be found in the
                // log.
                LogService.LogEvent(LogSeverity.Error, "AtomTrigger.Pulse", config.FeedUrl, ex.ToString());
            }
            
            return 0;
        }

        /// <summary>
        /// Values are HTML-encoded so quotes and ampersands cannot break the attribute syntax. The
        /// password is encrypted through SecurityService, or written as an empty string when there
        /// is none. The attribute is named Timeout, and the parsing overload reads that same name.
        /// </summary>
        public string TransformMessage(AtomTriggerData message)
        {
            return string.Format("<Trigger FeedUrl=\"{0}\" Timeout=\"{1}\" Username=\"{2}\" Password=\"{3}\" />",
                System.Web.HttpUtility.HtmlEncode(message.FeedUrl),
                System.Web.HttpUtility.HtmlEncode(message.TimeOut),
                System.Web.HttpUtility.HtmlEncode(message.Username),
                string.IsNullOrEmpty(message.Password) ? string.Empty : SecurityService.EncryptString(message.Password));
        }

        /// <summary>
        /// A null or empty message gives a new object, so TimeOut keeps its default "00:00:15" and
        /// every other field is null.
        /// </summary>
        public AtomTriggerData TransformMessage(string message)
        {
            var result = new AtomTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var messageReader = new StringReader(message))
                {
                    var reader = new XmlTextReader(messageReader);
                    // With no resolver, any external DTDs or entities referenced in the text are
                    // not fetched while the message is parsed.
                    reader.XmlResolver = null;

                    while (reader.Read())
                    {
                        // Only the first element named Trigger, matched without regard to case, is
                        // read. The break statements stop the loop after it.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            result.FeedUrl = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "FeedUrl"));
                            result.TimeOut = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Timeout"));
                            result.Username = System.Web.HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Username"));

                            // The password is not HTML-decoded, because the encoding overload
                            // writes it as SecurityService output rather than as encoded text.
                            var password = XmlHelper.GetAttributeVal<string>(reader, "Password");

                            if (string.IsNullOrEmpty(password))
                                break;

                            try
                            {
                                // If this throws a FormatException, Password stays null instead of
                                // the whole parse failing.
                                result.Password = SecurityService.GetEncryptedString(password);
                            }
                            catch (FormatException)
                            {
                                //Do nothing, no password
                            }

                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
