/*
 * Posts a JSON message card to a Teams incoming web hook. The data class's constructor fills
 * Message with a default card full of {{...}} tokens and sets the URL to a token, so a new step
 * opens with an editable template. The handler sends the Message text unchanged as the request
 * body.
 */
using System;
using Newtonsoft.Json.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class TeamsMessageStepData
    {
        public TeamsMessageStepData()
        {
            // The doubled quotes are verbatim-string escapes. Parsing the literal checks that it
            // is valid JSON and drops its tab indentation before the text is written back out
            // below.
            var message = JToken.Parse(@"{
	                        ""@type"": ""MessageCard"",
	                        ""@context"": ""http://schema.org/extensions"",
	                        ""summary"": ""{{STEPNAME}}"",
	                        ""themeColor"": ""0078D7"",
	                        ""title"": """",
	                        ""sections"": [
		                        {
			                        ""activityTitle"": ""{{STEPNAME}}"",
			                        ""activitySubtitle"": ""{{DATE}} {{TIME}}"",
			                        ""facts"": [
				                        {
					                        ""name"": ""Project:"",
					                        ""value"": ""{{PROJECTNAME}}""
				                        },
				                        {
					                        ""name"": ""Instance #:"",
					                        ""value"": ""{{INSTANCEID}}""
				                        },
				                        {
					                        ""name"": ""Status:"",
					                        ""value"": ""{{RUNNINGSTATUS}}""
				                        }
			                        ],
			                        ""text"": """"
		                        }
	                        ],
	                        ""potentialAction"": [
		                        {
			                        ""@type"": ""OpenUri"",
			                        ""name"": ""View in Ouvvi"",
			                        ""targets"": [
				                        { ""os"": ""default"", ""uri"": ""{{ThisServiceEndpoint}}log/instance/{{INSTANCEID}}"" }
			                        ]
		                        }
	                        ]
                        }");

            // Indented output keeps the card readable in the 50-row text editor declared on
            // Message.
            Message = message.ToString(Newtonsoft.Json.Formatting.Indented);
            // The URL starts out as a token of the same {{...}} form as those inside the card, so
            // it can be filled in the same way.
            TeamsWebHookURL = "{{TeamsWebHookURL}}";
        }

        [Designer(ControlType = DesignerControlType.String, Description = "Teams Web Hook URL", RequiredField = true)]
        public string TeamsWebHookURL { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Teams Message", Rows = 50, RequiredField = true)]
        public string Message { get; set; }
    }

    [Designer(DisplayName = "Teams Message", Description = "Sends a WebHook message to a Teams Channel.")]
    public class TeamsMessageStepHandler : StepHandler<TeamsMessageStepData>
    {
        public override StepExecuteResult Execute(TeamsMessageStepData data)
        {
            var client = new HttpWebRequestHelper();
            
            // The posted text is sent exactly as stored, with content type application/json, and
            // the helper's return value is not inspected. The step therefore succeeds unless the
            // call throws.
            client.PostRequestAsString(data.Message, "application/json", data.TeamsWebHookURL);

            return StepExecuteResult.Success;
        }
    }
}
