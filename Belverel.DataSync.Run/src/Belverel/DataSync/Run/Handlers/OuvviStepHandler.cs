/*
 * Starts a remote process by project name and context through HTTP calls to the configured
 * OuvviUrl, then blocks, polling the process state every half second until it reports a finishing
 * exit code. The start call returns JSON whose keys are looked up through ResourceStrings; from it
 * the step takes a process instance id for the poll URL and a second value for the log. Settings
 * persist as attributes named after the properties, with the password encrypted on save unless it
 * is a delimited token.
 */
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class OuvviStepHandler : Handler
    {
        public OuvviStepHandler()
        {
        }

        public string OuvviUrl { get; set; }
        public string ProjectName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Context { get; set; }

        /// <summary>
        /// Custom UI for the Step Handler
        /// </summary>
        /// <returns></returns>
        public override StepHandlerControl GetConfigurationUI()
        {
            return new OuvviStepControl(this);
        }

        /// <summary>
        /// Execute the Step
        /// </summary>
        /// <returns></returns>
        public override StepExecuteResult Execute()
        {
            var ouvviUrl = ExecutionContext.Tokeniser.Expand(OuvviUrl);
            var projectName = ExecutionContext.Tokeniser.Expand(ProjectName);
            var username = ExecutionContext.Tokeniser.Expand(Username);
            var password = ExecutionContext.Tokeniser.Expand(Password);
            var context = ExecutionContext.Tokeniser.Expand(Context);

            // An empty username falls back to the default credentials of the running process.
            var helper = new HttpWebRequestHelper
                         {
                             Credentials = !string.IsNullOrEmpty(username) ? new NetworkCredential(username, password) : CredentialCache.DefaultCredentials
                         };

            // Both path segments are URL-encoded and a null context becomes an empty segment; for
            // example project Daily Load with no context gives start/Project/Daily%20Load/Context/
            // under the base URL.
            var startUrl = helper.CombinePaths(ouvviUrl, $"start/Project/{HttpUtility.UrlPathEncode(projectName)}/Context/{HttpUtility.UrlPathEncode(context ?? string.Empty)}");

            var startResponse = helper.GetRequestAsJson(startUrl);

            // Check Process Started
            if (startResponse != null && startResponse[ResourceStrings.GetString(-1051496147)] != null)
            {
                // Check we have a status of ok
                if (startResponse[ResourceStrings.GetString(-1051496147)].ToObject<string>() == ResourceStrings.GetString(-1051498827))
                {
                    // Each value is taken from the first of two keys that is present, so either
                    // response shape works; if neither is present the id is null.
                    var id = startResponse[ResourceStrings.GetString(-1051493424)]?.ToObject<string>() ?? startResponse[ResourceStrings.GetString(-1051501577)]?.ToObject<string>();

                    var customValue = startResponse[ResourceStrings.GetString(-1051507687)]?.ToObject<string>() ??
                                      startResponse[ResourceStrings.GetString(-1051507703)]?.ToObject<string>();

                    // Log Process Started
                    ExecutionContext.LogEvent(LogSeverity.Information, "Process Start", $"Process: {projectName} Started, ProcessInstanceId: {customValue}", $"ProcessInstanceId: {id}");

                    // Start Polling..
                    var pollUrl = helper.CombinePaths(ouvviUrl, "state", id);

                    // There is no time limit: the loop ends only when the state carries exit code
                    // 1, 2 or 3.
                    while (true)
                    {
                        JToken pollResponse = helper.GetRequestAsJson(pollUrl);
                        // A null response, a missing exit code field or any other code such as 0
                        // counts as still running and is polled again after the sleep.
                        if (pollResponse != null && pollResponse[ResourceStrings.GetString(-1051507616)] != null)
                        {
                            var exitCode = pollResponse[ResourceStrings.GetString(-1051507616)].ToObject<int>();

                            switch (exitCode)
                            {
                                // Exit code 1 ends the step with Success; 2 and 3 both end it with
                                // an error that quotes the code.
                                case 1:
                                    return StepExecuteResult.Success;
                                case 2:
                                case 3:
                                    return StepExecuteResult.ErrorResult("Process Start", $"Process Returned the following exit code: {exitCode}");
                            }
                        }

                        Thread.Sleep(500);
                    }
                }

                // Reached when the start response carries a status other than the expected one;
                // the actual status is quoted in the error.
                return StepExecuteResult.ErrorResult("Process Start", $"Expected an OK Response but got {startResponse[ResourceStrings.GetString(-1051496147)].ToObject<string>()}");
            }
            // A null start response, or one without a status field, fails without any error
            // message.
            return StepExecuteResult.Failure;
        }

        public override string GetConfig()
        {
            // Attribute names come from nameof, so renaming any of these properties changes the
            // saved XML and older saved values would no longer be read into it.
            return new XElement("config", new[]
            {
                new ConfigAttribute(nameof(OuvviUrl), OuvviUrl),
                new ConfigAttribute(nameof(ProjectName), ProjectName),
                new ConfigAttribute(nameof(Username), Username),
                new ConfigAttribute(nameof(Password), DelimitedText.IsDelimited(Password) ? Password : ExecutionContext.SecurityService.EncryptValue(Password)),
                new ConfigAttribute(nameof(Context), Context)
            }).ToString();
        }

        public override void PutConfig(Solution solution, string data)
        {
            XmlHelpers.ForEachElement(data, (name, reader) =>
            {
                if (name == "config")
                {
                    OuvviUrl = XmlHelpers.GetAttributeOrDefault<string>(reader, nameof(OuvviUrl));
                    ProjectName = XmlHelpers.GetAttributeOrDefault<string>(reader, nameof(ProjectName));
                    Username = XmlHelpers.GetAttributeOrDefault<string>(reader, nameof(Username));
                    // A delimited token is kept as saved; any other password is decrypted on load,
                    // as GetConfig encrypted it. Unlike the HTTP download step, this ignores the solution version.
                    var password = XmlHelpers.GetAttributeOrDefault<string>(reader, nameof(Password));
                    Password = DelimitedText.IsDelimited(password) ? password : ExecutionContext.SecurityService.DecyptValue(password);
                    Context = XmlHelpers.GetAttributeOrDefault<string>(reader, nameof(Context));
                }
            });
        }
    }
}
