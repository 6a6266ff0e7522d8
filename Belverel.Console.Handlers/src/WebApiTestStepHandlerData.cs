/*
 * Holds the settings for the Web API test step and describes the designer form that edits them.
 * The constructor seeds defaults: GET, a 30-second timeout string, a User-Agent header line and
 * one assertion that expects status 200. The HttpPassword setter keeps the stored password when it
 * is given an empty value. GetLayout builds the form's groups of rows, one of them a table bound
 * to the Assertions list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class WebApiTestStepHandlerData : IStepDataLayout
    {
        public WebApiTestStepHandlerData()
        {
            // A new step starts with one assertion that the status code equals "200".
            Assertions = new List<WebApiTestStepHandlerAssertion>()
            {
                new WebApiTestStepHandlerAssertion()
                {
                    Type = WebApiTestStepHandlerAssertionType.StatusCode,
                    Property = "",
                    Comparison = WebApiTestStepHandlerAssertionComparison.Equals,
                    Value = "200"
                }
            };

            // TimeSpan.ToString gives "00:00:30", the form the handler reads back as the request
            // timeout.
            HttpTimeout = TimeSpan.FromSeconds(30).ToString();
            HttpMethod = "GET";
            // The default header uses the "Name: Value" line format that the handler parses, and
            // User-Agent is routed to request.UserAgent there.
            HttpHeaders = "User-Agent: Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
        }

        [Designer(RequiredField = true)]
        public string HttpMethod { get; set; }

        [Designer(RequiredField = true)]
        public string HttpUrl { get; set; }

        [Designer(RequiredField = false)]
        public string HttpHeaders { get; set; }

        [Designer(RequiredField = false)]
        public string HttpBody { get; set; }

        [Designer(RequiredField = false)]
        public string HttpAuthentication { get; set; }

        [Designer(RequiredField = false)]
        public string HttpUsername { get; set; }

        /// <summary>
        /// Backing store for HttpPassword, changed only through PasswordValue.
        /// </summary>
        private string _httpPassword;

        [Designer(RequiredField = false)]
        public string HttpPassword
        {
            get
            {
                return _httpPassword;
            }
            set
            {
                // The setter checks HttpUsername as it stands when the assignment runs. The
                // password is kept only if the user name has already been set by then.
                _httpPassword = PasswordValue(HttpUsername, _httpPassword, value);
            }
        }

        public List<WebApiTestStepHandlerAssertion> Assertions { get; set; }

        /// <summary>
        /// With no user name the result is null, so a password is never stored without one. An
        /// empty new value returns the current one, so assigning blank leaves the stored password
        /// unchanged. Otherwise the new value replaces it. For example, user "svc", current "p1"
        /// and new "" gives "p1".
        /// </summary>
        private string PasswordValue(string username, string currentValue, string value)
        {
            if (String.IsNullOrEmpty(username))
                return null;

            if (String.IsNullOrEmpty(value))
                return currentValue;

            return value;
        }

        [Designer(RequiredField = true)]
        public string HttpTimeout { get; set; }

        [Designer(RequiredField = false)]
        public string FileName { get; set; }

        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // In edit mode, five assertions with default property values are appended to the list
            // on each call, giving the table empty rows to fill in.
            if (options.EditMode)
            {
                Assertions.Add(new WebApiTestStepHandlerAssertion());
                Assertions.Add(new WebApiTestStepHandlerAssertion());
                Assertions.Add(new WebApiTestStepHandlerAssertion());
                Assertions.Add(new WebApiTestStepHandlerAssertion());
                Assertions.Add(new WebApiTestStepHandlerAssertion());
            }
            
            var httpMethod = DesignerListCollection.FromString("POST", "GET", "PUT", "DELETE");

            // The method picker and URL share one row without labels, with the URL taking the
            // wider span.
            var row1 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("HttpMethod", HttpMethod) { ControlType = DesignerControlType.List, ShowLabel = false, Span = DesignerLayoutSpanEnum.Span1, ListValues = httpMethod },
                new DynamicLayoutControl("HttpUrl", HttpUrl) { ShowLabel = false, Span = DesignerLayoutSpanEnum.Span9 }
            });
            
            var row2 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("HttpHeaders", HttpHeaders) { Description="HTTP Headers", ControlType = DesignerControlType.Text, RequiredField = false}
            });

            var row3 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("HttpBody", HttpBody) { Description="Body", ControlType = DesignerControlType.Text, RequiredField = false}
            });

            var row4 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("HttpTimeout", HttpTimeout) { Description="HTTP Timeout"}
            });

            // These names match the upper-cased values the handler switches on.
            var httpAuthenticationType = DesignerListCollection.FromString("NONE", "NTLM", "BASIC");

            var row5 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("HttpAuthentication", HttpAuthentication) { ControlType = DesignerControlType.List, ShowLabel = false, Span=DesignerLayoutSpanEnum.Span1, ListValues = httpAuthenticationType, RequiredField = false },
                new DynamicLayoutControl("HttpUsername", HttpUsername) { ShowLabel = false, ShowStringBuilder=false, Span=DesignerLayoutSpanEnum.Span4, ListValues = httpMethod, RequiredField = false },
                new DynamicLayoutControl("HttpPassword", HttpPassword) { ControlType=DesignerControlType.Password, ShowLabel = false, Span=DesignerLayoutSpanEnum.Span4, RequiredField = false }
            });
            
            // The Source and Comparison pickers list the members of the two assertion enums.
            var type = DesignerListCollection.FromEnum(typeof(WebApiTestStepHandlerAssertionType));
            var compare = DesignerListCollection.FromEnum(typeof(WebApiTestStepHandlerAssertionComparison));

            // These controls carry names but no values. The names match
            // WebApiTestStepHandlerAssertion's properties, and the row serves as the per-item
            // template for the Assertions table group below.
            var row6 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
                {
                    new DynamicLayoutControl("Type") { ControlType=DesignerControlType.List, Description="Source", Span=DesignerLayoutSpanEnum.Span1, ListValues = type},
                    new DynamicLayoutControl("Property") { Description="Property", Span=DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false},
                    new DynamicLayoutControl("Comparison") { ControlType=DesignerControlType.List, Description="Comparision", Span=DesignerLayoutSpanEnum.Span3, ListValues = compare},
                    new DynamicLayoutControl("Value") { Description="Value", RequiredField = false, Span=DesignerLayoutSpanEnum.Span3, ShowStringBuilder = false}
                });
            
            var row9 = DynamicLayoutRow.FromControls(new DynamicLayoutControl[]
            {
                new DynamicLayoutControl("FileName", FileName) { Description="Output Filename", RequiredField = false }
            });

            // The form shows four groups in order: request configuration, authentication, the
            // assertions table and the output file.
            return new DynamicLayoutGroupList(new DynamicLayoutGroup[]
            {
                new DynamicLayoutGroup(row1, row2, row3, row4) { Title = "Configuration", Description="Call Web API Endpoints"},
                new DynamicLayoutGroup(row5) { Title = "Request Authentication Details", Description="HTTP Authentication Method User name & Password"},
                new DynamicLayoutTableGroup( "Assertions", row6, Assertions) { Title = "Assertions", Description="List of Properties to assert" },
                new DynamicLayoutGroup(row9) { Title = "Response", Description="Write HTTP response to a file" }
            });
        }
    }

    /// <summary>
    /// One assertion row. Type picks the source in GetActual. Property is a header name or a JSON
    /// path and is not read for StatusCode or the default body source. Value is the expected text
    /// that Compare checks.
    /// </summary>
    public class WebApiTestStepHandlerAssertion
    {
        public WebApiTestStepHandlerAssertionType Type { get; set; }
        public string Property { get; set; }
        public WebApiTestStepHandlerAssertionComparison Comparison { get; set; }
        public string Value { get; set; }
    }
}
