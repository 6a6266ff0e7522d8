/*
 * Runs a remote pipeline on a workstream server as one step and saves its settings as an XML
 * element. Execute sends a start request built from the workstream URL, project name and context,
 * using the stored username and password. When the server replies that the run started, it polls a
 * status address built from the returned session until the run ends. GetConfig writes the five
 * settings as attributes of a HandlerOnlineStep element, and PutConfig reads them back from the
 * first such element.
 */
using System;
using System.Text;
using System.Net;
using System.Web;
using System.Xml;
using System.IO;
using Belverel.DataSync.Run.PropertyViews;

namespace Belverel.DataSync.Run.Handlers
{
    public partial class OnlineStepHandler : Handler
    {
        public OnlineStepHandler() : base()
        {
            
        }

        public string WorkstreamUrl { get; set; }

        public string ProjectName { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Context { get; set; }

        public override ProjectPropertyView PropertyView
        {
            get
            {
                // A new view is built on each read and bound to this handler, so edits made
                // through it change these properties.
                return new OnlineStepPropertyView(this);
            }
        }

        /// <summary>
        /// Blocks until the remote run ends. It returns on status 1 and throws on status 2. It also
        /// throws if the start reply is null, lacks "message", or holds any message other than
        /// "Started", in which case that message becomes the exception text.
        /// </summary>
        public override void Execute()
        {
            var credentials = new NetworkCredential(Username, Password);

            var fetcher = new HttpFetcher();

            // A null Context is sent as an empty value, so the parameter is always present. Both
            // values are escaped before they go into the query.
            var url = Utility.CombineWebPath(WorkstreamUrl, $"Api/PipelineRun?Name={HttpUtility.UrlPathEncode(ProjectName)}&Context={HttpUtility.UrlPathEncode(Context ?? string.Empty)}");

            var postResult = fetcher.DownloadString(url, credentials);

            if (postResult != null)
            {
                var obj = Json.Decode(postResult);

                if (obj.ContainsKey("message"))
                {
                    if (obj["message"] == "Started")
                    {
                        Log(LogSeverity.Info, "Pipeline {0}", (string)obj["name"]);
                        Log(LogSeverity.Info, "Pipeline {0}", (string)obj["session"]);

                        // The session id from the start reply is URL-encoded and placed as the
                        // path segment after Api/PipelineStatus, so one address serves every poll.
                        string statusUrl = Utility.CombineWebPath(Utility.CombineWebPath(WorkstreamUrl, "Api/PipelineStatus/"), HttpUtility.UrlEncode(obj["session"]));

                        // Only status 1 or 2 leaves this loop. A null reply, a reply without
                        // "status", or any other status value waits 500 ms and asks again with the
                        // same fetcher and credentials.
                        while (true)
                        {
                            var statusResult = fetcher.DownloadString(statusUrl, credentials);

                            if (statusResult != null)
                            {
                                var statusObj = Json.Decode(statusResult);

                                if (statusObj.ContainsKey("status"))
                                {
                                    // Throws if the status value cannot be converted to an
                                    // integer.
                                    int status = Convert.ToInt32(statusObj["status"]);

                                    if (status == 1)
                                    {
                                        return;
                                    }
                                    else if (status == 2)
                                    {
                                        throw new ApplicationException("Error");
                                    }
                                }
                            }

                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    else
                    {
                        throw new ApplicationException(obj["message"]);
                    }
                }
                else
                {
                    throw new ApplicationException("Error");
                }
            }
            else
            {
                throw new ApplicationException("Error");
            }
        }

        /// <summary>
        /// Text attributes are HTML-encoded so quotes or angle brackets in a value cannot break the
        /// element. The password instead goes through the security service, and PutConfig reverses
        /// both.
        /// </summary>
        public override string GetConfig()
        {
            return $@"<HandlerOnlineStep workstream_url=""{HttpUtility.HtmlEncode(WorkstreamUrl)}"" name=""{HttpUtility.HtmlEncode(ProjectName)}"" username=""{HttpUtility.HtmlEncode(Username)}"" password=""{ExecutionContext.SecurityService.EncryptValue(Password)}"" context=""{HttpUtility.HtmlEncode(Context)}""/>";
        }

        /// <summary>
        /// Null or empty data leaves every property unchanged. Only the first HandlerOnlineStep
        /// element, matched case-insensitively, is read, and the method returns right after it.
        /// </summary>
        public override void PutConfig(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                using (var stream = new StringReader(data))
                {
                    var reader = new XmlTextReader(stream);
                    // Refusing DTDs keeps the input from declaring its own entities.
                    reader.DtdProcessing = DtdProcessing.Prohibit;

                    while (reader.Read())
                    {
                        if ((reader.NodeType == XmlNodeType.Element) && (reader.Name.Equals("HandlerOnlineStep", StringComparison.OrdinalIgnoreCase)))
                            {
                            WorkstreamUrl = HttpUtility.HtmlDecode(XmlReaderHelper.GetAttributeValue<string>(reader, "workstream_url"));
                            ProjectName = HttpUtility.HtmlDecode(XmlReaderHelper.GetAttributeValue<string>(reader, "name"));
                            Username = HttpUtility.HtmlDecode(XmlReaderHelper.GetAttributeValue<string>(reader, "username"));
                            // Files saved before hold the password only Base64-encoded, under password_base64.
                            Password = reader.GetAttribute("password") != null ? ExecutionContext.SecurityService.DecyptValue(reader.GetAttribute("password")) : FromBase64String(XmlReaderHelper.GetAttributeValue<string>(reader, "password_base64"));
                            Context = HttpUtility.HtmlDecode(XmlReaderHelper.GetAttributeValue<string>(reader, "context"));
                            return;
                        }
                    }
                }
            }
        }

        static string ToBase64String(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Uses Encoding.Default, the same encoding FromBase64String decodes with. A null
                // or empty value comes back as it is.
                return Convert.ToBase64String(Encoding.Default.GetBytes(value));
            }

            return value;
        }

        static string FromBase64String(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Null or empty input passes through unchanged. Text that is not valid Base64
                // makes Convert.FromBase64String throw a FormatException.
                return Encoding.Default.GetString(Convert.FromBase64String(value));
            }

            return value;
        }

        public sealed partial class HttpFetcher
        {
            /// <summary>
            /// Execute creates one instance and shares it between the start request and every
            /// status poll.
            /// </summary>
            public HttpFetcher()
            {
            }
        }
    }
}
