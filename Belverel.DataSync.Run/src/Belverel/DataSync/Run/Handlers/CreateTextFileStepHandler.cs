/*
 * Writes tokenised text to a tokenised file path as a step. Its settings are stored as a single
 * CreateTextFileStep element whose attributes hold the path and overwrite flag and whose content
 * holds the text.
 */
using System.IO;
using System.Xml.Linq;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;

namespace Belverel.DataSync.Run.Handlers
{
    public class CreateTextFileStepHandler : Handler
    {
        public string FileName { get; set; }

        public string Text { get; set; }

        public bool Overwrite { get; set; } = true;

        public override StepHandlerControl GetConfigurationUI()
        {
            return new CreateTextFileStepEditor(this);
        }

        public override StepExecuteResult Execute()
        {
            var fileName = ExecutionContext.Tokeniser.Expand(FileName);
            var text = ExecutionContext.Tokeniser.Expand(Text);

            // With Overwrite false, an existing file fails the step and is left untouched;
            // otherwise WriteAllText creates or replaces it.
            if (!Overwrite && File.Exists(fileName))
            {
                return StepExecuteResult.ErrorResult("CreateTextFileStep", @"File already exists.", fileName);
            }

            File.WriteAllText(fileName, text);

            return StepExecuteResult.Success;
        }

        public override string GetConfig()
        {
            // Text goes in as element content, so XElement escapes characters like < and &, and
            // PutConfig reads it back intact.
            return new XElement("CreateTextFileStep", new ConfigAttribute("FileName", FileName), new ConfigAttribute("Overwrite", Overwrite.ToString()), Text).ToString();
        }

        public override void PutConfig(Solution solution, string data)
        {
            XmlHelpers.ForEachElement(data, (name, r) =>
            {
                if (name == "CreateTextFileStep")
                {
                    FileName = XmlHelpers.GetAttributeOrDefault<string>(r, "FileName");
                    Overwrite = XmlHelpers.GetAttributeOrDefault<bool>(r, "Overwrite");

                    // The flag is taken from the string form only when it parses as true or false,
                    // in any letter case; otherwise the earlier value stays.
                    if (bool.TryParse(XmlHelpers.GetAttributeOrDefault<string>(r, "Overwrite"), out bool result))
                    {
                        Overwrite = result;
                    }

                    // ReadElementContentAsString consumes the element, so it must come after all
                    // attribute reads.
                    Text = r.ReadElementContentAsString();
                }
            });
        }
    }
}
