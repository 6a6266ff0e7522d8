/*
 * Holds the Atom trigger's settings. The Designer attributes give each property its control type,
 * label and whether it is required; the URL and timeout are required, the credentials optional.
 */
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class AtomTriggerData
    {
        [Designer(ControlType = DesignerControlType.T_Text, Description = "URL of Atom Feed", RequiredField = true)]
        public string FeedUrl { get; set; }

        [Designer(ControlType = DesignerControlType.T_Text, Description = "Username", RequiredField = false)]
        public string Username { get; set; }

        [Designer(ControlType = DesignerControlType.T_Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }

        /// <summary>
        /// Pulse parses this with TimeSpan.Parse, so the default means 15 seconds.
        /// </summary>
        [Designer(ControlType = DesignerControlType.T_Text, Description = "TimeOut", RequiredField = true)]
        public string TimeOut { get; set; } = "00:00:15";
    }
}
