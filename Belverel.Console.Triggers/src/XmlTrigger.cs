/*
 * Defines the settings for a trigger that calls an XML HTTP service and reads a date from the
 * response with an XPath expression. Pulse gets these settings from the stored configuration
 * string through TransformMessage and expands tokens in every field. It then sends the request and
 * returns the selected date as a UTC file time, or 0. The two TransformMessage overloads turn the
 * settings into one Trigger element and back, so they must use the same attribute names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    /// <summary>
    /// Xml Data for the Trigger.
    /// </summary>
    public class XmlTriggerData
    {
        /// <summary>
        /// Any URL that HttpWebRequestHelper.CreateRequest accepts; it is used as given, without
        /// added path segments.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "Service Url", RequiredField = true)]
        public string Url { get; set; }

        /// <summary>
        /// An XPath expression given to SelectSingleNode; the inner text of the first matching node
        /// must parse as a date.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "Xml Expression", RequiredField = true)]
        public string Expression { get; set; }

        [Designer(ControlType = DesignerControlType.Dropdown, Description = "Http Method", RequiredField = true, ListValuesDataSource = typeof(HttpMethodTypeListItems))]
        public string Method { get; set; }

        /// <summary>
        /// Stored as text and later read with TimeSpan.Parse, so it must be in a TimeSpan format
        /// such as "00:00:30".
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "Http Timeout", RequiredField = true)]
        public string Timeout { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Username", RequiredField = false)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Domain", RequiredField = false)]
        public string Domain { get; set; }

        /// <summary>
        /// The defaults apply when the designer creates new settings and also when parsing finds no
        /// Trigger element.
        /// </summary>
        public XmlTriggerData()
        {
            Method = "GET";
            // TimeSpan.ToString of ten seconds gives "00:00:10", which TimeSpan.Parse reads back
            // in Pulse.
            Timeout = TimeSpan.FromSeconds(10).ToString();
        }
    }

    [Designer(DisplayName = "Xml Trigger", Description = "Trigger that runs by calling a remote Xml Http Service.")]
    public class XmlTrigger : TriggerHandler, ITriggerData<XmlTriggerData>
    {
        /// <summary>
        /// Only WebException is caught here; a bad Timeout string or a response body that is not
        /// well-formed XML throws out of the method instead of returning 0.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tok = new Tokeniser(Settings, SecurityService);
            var data = TransformMessage(Trigger.ConfigurationData);

            data.Url = tok.Expand(data.Url, Tokens);
            data.Expression = tok.Expand(data.Expression, Tokens);
            data.Method = tok.Expand(data.Method, Tokens);
            data.Timeout = tok.Expand(data.Timeout, Tokens);
            data.Username = tok.Expand(data.Username, Tokens);
            data.Password = tok.Expand(data.Password, Tokens);
            data.Domain = tok.Expand(data.Domain, Tokens);

            try
            {
                var reqHelper = new HttpWebRequestHelper
                {
                    Timeout = TimeSpan.Parse(data.Timeout),
                };

                // With no username, the current process's default network credentials are sent;
                // the domain is used only when a username is also set.
                if (string.IsNullOrEmpty(data.Username))
                    reqHelper.Credentials = CredentialCache.DefaultNetworkCredentials;
                else
                {
                    if (string.IsNullOrEmpty(data.Domain))
                        reqHelper.Credentials = new NetworkCredential(data.Username, data.Password);
                    else
                        reqHelper.Credentials = new NetworkCredential(data.Username, data.Password, data.Domain);
                }

                var req = reqHelper.CreateRequest(data.Method, data.Url);
                // Asks the service for an XML response body.
                req.Accept = "text/xml";

                using (var response = req.GetResponse())
                {
                    using (var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        var rd = streamReader.ReadToEnd();

                        var document = new XmlDocument();
                        // With a null resolver, external DTDs and entities in the response are not
                        // fetched while the document loads.
                        document.XmlResolver = null;
                        document.LoadXml(rd);

                        var n = document.SelectSingleNode(data.Expression);
                        // The text is parsed with the invariant culture, and whitespace around it
                        // is allowed, so a date padded with spaces or a newline still parses; a
                        // missing node or text that is not a date gives 0.
                        if (n != null && DateTime.TryParse(n.InnerText, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var datetime))
                        {
                            return datetime.ToFileTimeUtc();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                LogService.LogEvent(LogSeverity.Error, "XmlTrigger.Pulse", data.Url, ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// The text fields are HTML-encoded so they are safe inside the quoted attributes; the
        /// password goes through SecurityService.EncryptString instead, and an empty password is
        /// stored as an empty attribute.
        /// </summary>
        public string TransformMessage(XmlTriggerData message)
        {
            return string.Format("<Trigger Url=\"{0}\" Expression=\"{1}\" Method=\"{2}\" Timeout=\"{3}\" Username=\"{4}\" Password=\"{5}\" Domain=\"{6}\" />",
                HttpUtility.HtmlEncode(message.Url),
                HttpUtility.HtmlEncode(message.Expression),
                HttpUtility.HtmlEncode(message.Method),
                HttpUtility.HtmlEncode(message.Timeout),
                HttpUtility.HtmlEncode(message.Username),
                string.IsNullOrEmpty(message.Password) ? string.Empty : SecurityService.EncryptString(message.Password),
                HttpUtility.HtmlEncode(message.Domain)
            );
        }

        /// <summary>
        /// Reads only the first element named Trigger, matched without regard to case; any
        /// attribute that is not read keeps its value from the constructor, so Method and Timeout
        /// keep their defaults only if that element is never found.
        /// </summary>
        public XmlTriggerData TransformMessage(string message)
        {
            var d = new XmlTriggerData();
            if (!string.IsNullOrEmpty(message))
            {
                using (var input = new StringReader(message))
                {
                    var r = new XmlTextReader(input);
                    while (r.Read())
                    {
                        if (r.NodeType != XmlNodeType.Element || !r.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                            continue;

                        d.Url = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Url"));
                        d.Expression = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Expression"));
                        d.Method = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Method"));
                        d.Timeout = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Timeout"));
                        d.Username = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Username"));

                        // An empty password attribute is skipped; unlike the web list trigger,
                        // reading goes on so that Domain is still filled in.
                        var pwd = XmlHelper.GetAttributeVal<string>(r, "Password");
                        if (!string.IsNullOrEmpty(pwd))
                        {
                            try
                            {
                                // A FormatException here leaves Password unset while every other
                                // field is still read.
                                d.Password = SecurityService.GetEncryptedString(pwd);
                            }
                            catch (FormatException)
                            {
                                // Error.
                            }
                        }

                        d.Domain = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Domain"));
                        break;
                    }
                }
            }

            return d;
        }
    }
}
