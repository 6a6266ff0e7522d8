/*
 * Reports the newest write or creation time among a configured folder's files, shifted later by a
 * delay, as the pulse value, and converts the path and delay to and from an XML Trigger element.
 * Pulse reads the stored configuration, expands tokens in both fields, and treats a delay that
 * does not parse as zero. A missing folder, or one with no files, returns 0.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;

namespace Belverel.Console.Triggers
{
    [DesignerAttribute(DisplayName = "Folder Trigger", Description = "Trigger that runs when a folder is modified.")]
    public class FolderTrigger : TriggerHandler, ITriggerData<FolderTriggerData>
    {
        protected override long Pulse(DateTime pTrigger, DateTime cTrigger)
        {
            var tokeniser = new Tokeniser(Settings, SecurityService);
            var message = TransformMessage(Trigger.ConfigurationData);
            message.Directory = tokeniser.Expand(message.Directory, Tokens);
            message.Delay = tokeniser.Expand(message.Delay, Tokens);

            TimeSpan delay;

            if (!TimeSpan.TryParse(message.Delay, out delay))
                delay = TimeSpan.Zero;

            if (Directory.Exists(message.Directory))
            {
                var directoryInfo = new DirectoryInfo(message.Directory);
                
                // Seeding with the minimum time lets only file times decide the result. An empty
                // folder still returns 0, because the seed is only used when files exist.
                var modifiedTimestamp = DateTime.MinValue;
                // GetFiles lists only the folder's top-level files, so changes inside subfolders
                // are not seen.
                var files = directoryInfo.GetFiles();

                //Return the most recent write or creation time of the files.
                if (files.Any())
                {
                    foreach (var fileInfo in files)
                    {
                        // UTC times keep every file on one clock; a file copied in with an old
                        // write time but a new creation time still counts as recent.
                        if (fileInfo.LastWriteTimeUtc > modifiedTimestamp)
                            modifiedTimestamp = fileInfo.LastWriteTimeUtc;

                        if (fileInfo.CreationTimeUtc > modifiedTimestamp)
                            modifiedTimestamp = fileInfo.CreationTimeUtc;
                    }

                    // E.g. a newest file time of 08:00 UTC with Delay "00:10:00" reports 08:10
                    // UTC.
                    return modifiedTimestamp.Add(delay).ToFileTimeUtc();
                }
            }

            return 0;
        }

        public string TransformMessage(FolderTriggerData message)
        {
            // Values are HTML-encoded for the attribute and decoded again by
            // TransformMessage(string).
            return string.Format(CultureInfo.InvariantCulture, "<Trigger Directory=\"{0}\" Delay=\"{1}\" />", 
                HttpUtility.HtmlEncode(message.Directory),
                HttpUtility.HtmlEncode(message.Delay));
        }

        public FolderTriggerData TransformMessage(string message)
        {
            var retVal = new FolderTriggerData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var sr = new StringReader(message))
                {
                    XmlReader xmlReader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Prohibit };
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Trigger", StringComparison.OrdinalIgnoreCase))
                        {
                            // Directory is read with no fallback, while Delay passes the
                            // constructor's "00:00:00" as its fallback.
                            retVal.Directory = HttpUtility.HtmlDecode(xmlReader.GetAttributeVal("Directory"));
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
