/*
 * Reports a configured file's last write time, shifted later by a delay, as the pulse value, and
 * converts the file name and delay to and from an XML Trigger element. Pulse reads the stored
 * configuration, expands tokens in both fields, and returns 0 when the file does not exist.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Xml;

namespace Belverel.Console.Triggers
{
    [DesignerAttribute(DisplayName = "File Trigger", Description = "Trigger that runs when a file is modified.")]
    public class FileTrigger : TriggerHandler, ITriggerData<FileTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);
            var message = TransformMessage(Trigger.ConfigurationData);
            message.Filename = tokeniser.Expand(message.Filename, Tokens);
            message.Delay = tokeniser.Expand(message.Delay, Tokens);

            TimeSpan delay;

            // A delay that does not parse, even after token expansion, counts as zero instead of
            // failing the pulse.
            if (!TimeSpan.TryParse(message.Delay, out delay))
                delay = TimeSpan.Zero;

            if (File.Exists(message.Filename))
            {
                var fileInfo = new FileInfo(message.Filename);               
                // The reported value is the write time plus the delay, e.g. a write at 10:00 with
                // Delay "00:05:00" reports 10:05.
                var modifiedTimestamp = fileInfo.LastWriteTime;
                
                modifiedTimestamp = modifiedTimestamp.Add(delay);

                return modifiedTimestamp.ToFileTimeUtc();
            }

            return 0;
        }

        public string TransformMessage(FileTriggerData message)
        {
            // Both values are HTML-encoded so quotes and ampersands cannot break the attribute;
            // TransformMessage(string) decodes them again.
            return string.Format(CultureInfo.InvariantCulture, "<Trigger Filename=\"{0}\" Delay=\"{1}\" />", 
                HttpUtility.HtmlEncode(message.Filename),
                HttpUtility.HtmlEncode(message.Delay));
        }

        public FileTriggerData TransformMessage(string message)
        {
            var retVal = new FileTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    XmlReader xmlReader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit };
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            // Filename is read with no fallback, while Delay passes the
                            // constructor's "00:00:00" as its fallback.
                            retVal.Filename = HttpUtility.HtmlDecode(xmlReader.GetAttributeVal("Filename"));
                            retVal.Delay = HttpUtility.HtmlDecode(xmlReader.GetAttributeVal("Delay", retVal.Delay));
                            break;
                        }
                    }
                }
            }

            return retVal;
        }
    }
}
