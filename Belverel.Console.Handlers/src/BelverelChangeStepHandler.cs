/*
 * Touches a remote change endpoint. The data class holds the service URL, change GUID and timeout
 * text that a step designer edits. Execute turns them into one GET request and reports success.
 * The timeout stays as text until the step runs, when it is parsed.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;

namespace Belverel.Console.Handlers
{
    public class BelverelChangeStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Belverel Change Service URL", RequiredField = true)]
        public string ServiceUrl { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Belverel Change Guid", RequiredField = true)]
        public string ChangeGuid { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Http Timeout", RequiredField = true)]
        public string Timeout { get; set; }

        public BelverelChangeStepHandlerData()
        {
            // TimeSpan.ToString gives 00:00:15 here, the same text form that TimeSpan.Parse in
            // Execute reads back.
            Timeout = TimeSpan.FromSeconds(15).ToString();
            ServiceUrl = "{{ThisServiceEndpoint}}";
        }
    }

    [Designer(DisplayName = "Belverel Change Service", Description = "Touches the Belverel Change Service to update the timestamp.")]
    public class BelverelChangeStepHandler : StepHandler<BelverelChangeStepHandlerData>
    {
        public override StepExecuteResult Execute(BelverelChangeStepHandlerData data)
        {
            // Timeout is parsed here, so text TimeSpan.Parse cannot read, such as 15s, throws a
            // FormatException before any request is made.
            var jsonHelper = new HttpWebRequestHelper()
            {
                Timeout = TimeSpan.Parse(data.Timeout),
                UseDefaultCredentials = true
            };

            // The request path is the service URL followed by change, update and the change GUID,
            // in that order.
            var sourceServiceUrl = jsonHelper.CombinePaths(data.ServiceUrl, "change", "update", data.ChangeGuid);

            // The response is discarded; the step returns Success whenever this call returns
            // without throwing.
            jsonHelper.GetRequestAsJson(sourceServiceUrl);

            return StepExecuteResult.Success;
        }
    }
}
