/*
 * Calls a URL with the default credentials and fails the step when the response text does not
 * match ValidateExpression. HttpRequestData supplies the URL, the pattern and a TimeSpan timeout
 * string.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.Text.RegularExpressions;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "Http Web Request", Description = "Calls an external web page.")]
    public class HttpRequestStepHandler : StepHandler<HttpRequestData>
    {
        public override StepExecuteResult Execute(HttpRequestData data)
        {
            HttpWebRequestHelper http = new HttpWebRequestHelper
            {
                UseDefaultCredentials = true,
                Timeout = TimeSpan.Parse(data.Timeout)
            };

            var response = http.GetRequest("application/text", data.Url);

            // An empty expression skips validation entirely.
            if (!string.IsNullOrEmpty(data.ValidateExpression))
            {
                // The match is case-insensitive and multiline, and it may occur anywhere in the
                // body. The default "</?html>" accepts either an opening or a closing html tag. On
                // failure, the whole response body becomes the error trace.
                if (!Regex.IsMatch(response, data.ValidateExpression, RegexOptions.IgnoreCase | RegexOptions.Multiline))
                {
                    return StepExecuteResult.ErrorResult("Expression Validation Failed", response);
                }
            }

            return StepExecuteResult.Success;
        }
    }

    public class HttpRequestData
    {
        [Designer(ControlType = DesignerControlType.Text, Description = "Url", RequiredField = true)]
        public string Url { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Expression")]
        public string ValidateExpression { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Request Timeout")]
        public string Timeout { get; set; }

        public HttpRequestData()
        {
            // This default produces the string "00:00:10", which Execute parses back with
            // TimeSpan.Parse.
            Timeout = TimeSpan.FromSeconds(10).ToString();
            ValidateExpression = "</?html>";
        }
    }
}
