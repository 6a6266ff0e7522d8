/*
 * Polls a web list for the time it last changed and returns that time as a UTC file time, or 0
 * when no time could be read. Pulse reads the stored configuration string through the string
 * overload of TransformMessage and expands tokens in every field. It then sends a JSON GET to the
 * list's lastchange path. The other overload writes the same four attributes back, so the
 * attribute names in both overloads must match.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.Xml;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Utility = Belverel.DataSync.Utility;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    [Designer(DisplayName = "Web List Trigger", Description = "Trigger that runs when an Item is changed on a Belverel Online WebStore List.")]
    public class WebListTrigger : TriggerHandler, ITriggerData<WebListTriggerData>
    {
        /// <summary>
        /// Returns the list's last-change time as a UTC file time; any exception is logged and the
        /// method falls through to return 0.
        /// </summary>
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tok = new Tokeniser(Settings, SecurityService);
            var data = TransformMessage(Trigger.ConfigurationData);

            // Tokens are expanded only after parsing, so the stored configuration keeps its tokens
            // and each pulse resolves them again.
            data.WorkstreamUrl = tok.Expand(data.WorkstreamUrl, Tokens);
            data.ListName = tok.Expand(data.ListName, Tokens);
            data.Username = tok.Expand(data.Username, Tokens);
            data.Password = tok.Expand(data.Password, Tokens);

            try
            {
                var reqHelper = new HttpWebRequestHelper();

                // Credentials are sent only when a username is set; the password is used only
                // together with a username.
                if (!string.IsNullOrEmpty(data.Username))
                    reqHelper.Credentials = new NetworkCredential(data.Username, data.Password);

                // The list name is path-encoded, so a list named "My List" gives the relative path
                // "list/My%20List/lastchange".
                var url = Utility.CombineWebPath(data.WorkstreamUrl, $"list/{HttpUtility.UrlPathEncode(data.ListName)}/lastchange");
                var verify = reqHelper.GetRequestAsJson(url);

                if (verify != null)
                {
                    // The JSON value returned by the endpoint must convert to a DateTime; if it
                    // does not, the exception goes to the catch block and the result is 0.
                    var dt = verify.ToObject<DateTime>();
                    return dt.ToFileTimeUtc();
                }
            }
            catch (Exception ex)
            {
                LogService.LogEvent(LogSeverity.Error, "WebListTrigger.Pulse", data.ListName, ex.ToString());
            }

            return 0;
        }

        /// <summary>
        /// The text fields are HTML-encoded so quotes and angle brackets cannot break the attribute
        /// syntax; the password is passed through SecurityService.EncryptString instead, and an
        /// empty password is stored as an empty attribute.
        /// </summary>
        public string TransformMessage(WebListTriggerData message)
        {
            return string.Format("<Trigger WorkstreamUrl=\"{0}\" ListName=\"{1}\" Username=\"{2}\" Password=\"{3}\"></Trigger>",
                HttpUtility.HtmlEncode(message.WorkstreamUrl),
                HttpUtility.HtmlEncode(message.ListName),
                HttpUtility.HtmlEncode(message.Username),
                string.IsNullOrEmpty(message.Password) ? string.Empty : SecurityService.EncryptString(message.Password)
            );
        }

        /// <summary>
        /// Reads only the first element named Trigger, matched without regard to case; an empty
        /// string or a message with no such element yields a data object whose fields are all
        /// unset.
        /// </summary>
        public WebListTriggerData TransformMessage(string message)
        {
            var d = new WebListTriggerData();
            if (!string.IsNullOrEmpty(message))
            {
                using (var input = new StringReader(message))
                {
                    XmlReader r = new XmlTextReader(input);
                    while (r.Read())
                    {
                        if (r.NodeType != XmlNodeType.Element || !r.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                            continue;

                        d.WorkstreamUrl = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "WorkstreamUrl"));
                        d.ListName = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "ListName"));
                        d.Username = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(r, "Username"));

                        var pwd = XmlHelper.GetAttributeVal<string>(r, "Password");
                        // An empty password attribute leaves Password unset and stops reading.
                        if (string.IsNullOrEmpty(pwd))
                            break;

                        // A FormatException from the password conversion is swallowed, so Password
                        // stays unset while the other fields keep their values.
                        try
                        {
                            d.Password = SecurityService.GetEncryptedString(pwd);
                        }
                        catch (FormatException)
                        {
                            // Error.
                        }

                        break;
                    }
                }
            }

            return d;
        }
    }
}
