/*
 * Holds the settings for a directory delete step: a required path and a Recursive flag kept as a
 * string, which the constructor sets to BooleanHelper's string for true.
 */
using System.IO;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class DirectoryDeleteStepData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Path", RequiredField = true)]
        public string Path { get; set; }

        [Designer(ControlType = DesignerControlType.Boolean, Description = "Include sub folders")]
        public string Recursive { get; set; }

        public DirectoryDeleteStepData()
        {
            Recursive = BooleanHelper.GetBoolString(true);
        }
    }
}
