/*
 * Polls a remote change service and turns its last-change time into a number for the trigger
 * framework. Pulse reads the stored XML configuration through TransformMessage(string), expands
 * tokens in each field, then sends a JSON GET to ServiceUrl/change/ChangeGuid. It returns the
 * "lastchange" value as a UTC file time, or 0 when there is none. The two TransformMessage
 * overloads write and read the same single Trigger element, so their attribute names must stay in
 * step.
 */
using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System.IO;
using System.Web;
using System.Net;
using System.Xml;

namespace Belverel.Console.Triggers
{
    public class BelverelChangeTriggerData
    {
        [DesignerAttribute(Description = "Belverel Change Service URL", ControlType = DesignerControlType.TextBox, RequiredField = true)]
        public string ServiceUrl { get; set; }

        [DesignerAttribute(Description = "Belverel Change Guid", ControlType = DesignerControlType.TextBox, RequiredField = true)]
        public string ChangeGuid { get; set; }

        [DesignerAttribute(Description = "Http Timeout", ControlType = DesignerControlType.TextBox, RequiredField = true)]
        public string Timeout { get; set; }

        public BelverelChangeTriggerData()
        {
            // Stored as text such as "00:00:15" and read back with TimeSpan.Parse in Pulse, so an
            // edited value must keep a form that TimeSpan.Parse accepts.
            Timeout = TimeSpan.FromSeconds(15).ToString();
            // A token string that Pulse passes through the tokeniser's Expand before use.
            ServiceUrl = "{{ThisServiceEndpoint}}";
        }
    }

    /// <summary> 
    /// Trigger for Belverel Change
    /// </summary>
    [Designer(DisplayName = "Belverel Change Service Trigger", Description = "Trigger that runs by checking for updates on Belverel Online Change Service.")]
    public class BelverelChangeTrigger : TriggerHandler, ITriggerData<BelverelChangeTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);
            var triggerData = TransformMessage(Trigger.ConfigurationData);
            triggerData.ServiceUrl = tokeniser.Expand(triggerData.ServiceUrl);
            triggerData.ChangeGuid = tokeniser.Expand(triggerData.ChangeGuid);
            triggerData.Timeout = tokeniser.Expand(triggerData.Timeout);

            // Checked after expansion, so a token that expands to empty also fails here.
            if (string.IsNullOrEmpty(triggerData.ServiceUrl))
                throw new ArgumentException("Service URL cannot be NULL");
 
            // Only WebException is caught and logged; anything else, such as a FormatException
            // from TimeSpan.Parse, propagates out of Pulse.
            try
            {
                var client = new HttpWebRequestHelper { Timeout = TimeSpan.Parse( triggerData.Timeout ), UseDefaultCredentials = true };

                var endpoint = client.CombinePaths(triggerData.ServiceUrl, @"change", triggerData.ChangeGuid);

                var result = client.GetRequestAsJson(endpoint);

                var time = result["lastchange"].ToObject<DateTime?>();

                // A null lastchange gives no value and falls through to return 0.
                if (time.HasValue)
                    return time.Value.ToFileTimeUtc();
            }
            catch (WebException ex)
            {
                LogService.LogEvent(LogSeverity.Error, "BelverelChangeTrigger.Pulse", triggerData.ChangeGuid, ex.ToString());
            }
            
            return 0;
        }

        public string TransformMessage(BelverelChangeTriggerData message)
        {
            // Each value is HtmlEncoded so quotes and angle brackets cannot break the attribute
            // quoting.
            return string.Format(@"<Trigger ServiceUrl=""{0}"" ChangeGuid=""{1}"" Timeout=""{2}"" />", HttpUtility.HtmlEncode(message.ServiceUrl), HttpUtility.HtmlEncode(message.ChangeGuid), HttpUtility.HtmlEncode( message.Timeout ));
        }

        public BelverelChangeTriggerData TransformMessage(string message)
        {
            var result = new BelverelChangeTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (StringReader sr = new StringReader(message))
                {
                    // With Prohibit, a DTD in the stored text makes Read throw an XmlException.
                    XmlReader reader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit };

                    while (reader.Read())
                    {
                        // Only the first Trigger element is read, and break ends the loop; a null
                        // or empty message, or one with no Trigger element, returns the
                        // constructor defaults.
                        if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            result.ServiceUrl = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "ServiceUrl"));
                            result.ChangeGuid = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "ChangeGuid"));
                            result.Timeout = HttpUtility.HtmlDecode(XmlHelper.GetAttributeVal<string>(reader, "Timeout"));

                            break;
                        }
                    }
                }
            }

            return result;
        }
    }
}
