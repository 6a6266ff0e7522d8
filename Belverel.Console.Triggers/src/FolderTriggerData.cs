/*
 * Holds a folder trigger's settings as strings for the designer, marking the directory path and
 * delay as required text boxes; Delay starts as a zero duration, "00:00:00".
 */
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class FolderTriggerData
    {
        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Directory Path", RequiredField = true)]
        public string Directory { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Time between Trigger Capture", RequiredField = true)]
        public string Delay { get; set; }

        public FolderTriggerData()
        {
            Delay = "00:00:00";
        }
    }
}
