/*
 * Holds a file trigger's settings as strings, with designer attributes marking both as required
 * text boxes; Delay starts as a zero duration, "00:00:00".
 */
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class FileTriggerData
    {
        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Filename", RequiredField = true)]
        public string Filename { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Time between Trigger Capture", RequiredField = true)]
        public string Delay { get; set; }

        public FileTriggerData()
        {
            Delay = "00:00:00";
        }
    }
}
