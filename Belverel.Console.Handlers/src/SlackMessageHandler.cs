/*
 * Posts a Slack webhook message. The data class pre-fills a webhook URL placeholder and a JSON
 * body with a text line and one attachment that links to the project. Execute sends that body
 * unchanged.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Handlers
{
    public class SlackMessageStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Slack Web Hook URL", RequiredField = true)]
        public string SlackWebHookURL { get; set; }

        [Designer(ControlType = DesignerControlType.Code, Description = "Slack Message", RequiredField = true)]
        public string Message { get; set; }


        public SlackMessageStepData()
        {
            var r = new HttpWebRequestHelper();
            // The default body is serialised here once, so the user edits JSON text, and the
            // {{...}} placeholders sit inside it as plain strings.
            Message = r.ToJsonStringIndented(new {

                text = "Slack Message",
                attachments = new[] {
                    new Dictionary<string,object>() {
                        { "title", "{{PROJECTNAME}}" },
                        { "title_link", "{{ThisServiceEndpoint}}projects/open/{{PROJECTID}}"  }
                    }
                }
            });
            SlackWebHookURL = "{{SlackWebHookURL}}";
        }
    }

    [Designer(DisplayName = "Slack Message", Description = "Sends a WebHook message to a Slack Channel.")]
    public class SlackMessageStepHandler : StepHandler<SlackMessageStepData>
    {
        public override StepExecuteResult Execute(SlackMessageStepData data)
        {
            var r = new HttpWebRequestHelper();
            // Message is posted as-is with content type application/json; the reply is not read,
            // and the step returns Success whenever the post does not throw.
            r.PostRequestAsString(data.Message, "application/json", data.SlackWebHookURL);
            return StepExecuteResult.Success;
        }
    }
}
