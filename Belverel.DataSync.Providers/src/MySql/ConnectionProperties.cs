/*
 * Describes MySQL connection settings for a property grid. Username and Password are hidden there.
 * The visible Credentials entry shows the username and opens CredentialsTypeEditor, which fills
 * both hidden properties.
 */
using System.ComponentModel;
using System.Drawing.Design;

namespace Belverel.DataSync.Providers.MySql
{
    class ConnectionProperties
    {
        [Category("Connection")]
        [Description("The MySQL Server Name.")]
        [DisplayName("Server Name")]
        public string ServerName { get; set; }

        [Category("Connection")]
        [DisplayName("TCP Port")]
        [Description("The TCP port to connect to.")]
        public int Port { get; set; }

        [Browsable(false)]
        public string Username { get; set; }

        [Browsable(false)]
        public string Password { get; set; }

        [Category("Connection")]
        [Description("The credentials to use to connect to your MySQL Database.")]
        [Editor(typeof(CredentialsTypeEditor), typeof(UITypeEditor))]
        public string Credentials
        {
            get { return Username; }
            // The value is discarded because the editor has already written Username and Password,
            // so the getter then shows the new username.
            set {  }
        }

        public ConnectionProperties()
        {
            // 3306 is MySQL's default server port.
            Port = 3306;
        }
    }
}
