/*
 * Holds an FTP trigger's settings as strings, each tagged with the designer control that edits it
 * and whether it is required.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class FtpTriggerData
    {
        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "FTP Server File Path", RequiredField = true)]
        public string FTPServer { get; set; }

        /// <summary>
        /// The checkbox options are kept as strings, and the constructor fills them through
        /// BooleanHelper.GetBoolString.
        /// </summary>
        [DesignerAttribute(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses Passive Mode", RequiredField = true)]
        public string FTPServerPassive { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Checkbox, Description = "FTP Server uses SSL", RequiredField = true)]
        public string FTPServerSSL { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.Checkbox, Description = "FTP Server accept SSL certificate", RequiredField = true)]
        public string FTPServerAcceptSSLCertificate { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Username", RequiredField = true)]
        public string Username { get; set; }

        /// <summary>
        /// Password is marked not required and Timeout sets no RequiredField at all; every other
        /// field is marked required.
        /// </summary>
        [DesignerAttribute(ControlType = DesignerControlType.Password, Description = "Password", RequiredField = false)]
        public string Password { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Timeout")]
        public string Timeout { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Time between Trigger Capture", RequiredField = true)]
        public string Delay { get; set; }

        /// <summary>
        /// Defaults are SSL off, certificate acceptance off, passive mode on, a 30-second timeout
        /// and zero delay, all as strings; server, username and password stay null.
        /// </summary>
        public FtpTriggerData()
        {
            FTPServerSSL = BooleanHelper.GetBoolString(false);
            FTPServerAcceptSSLCertificate = BooleanHelper.GetBoolString(false);
            FTPServerPassive = BooleanHelper.GetBoolString(true);
            Timeout = "00:00:30";
            Delay = "00:00:00";
        }
    }
}
