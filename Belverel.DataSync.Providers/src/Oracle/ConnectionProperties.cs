using System.ComponentModel;

namespace Belverel.DataSync.Providers.Oracle
{
    /// <summary>
    /// The settings of the Oracle connection view, turned into its connection string.
    /// </summary>
    internal class ConnectionProperties
    {
        [Category("Connection")]
        [DisplayName("Data Source")]
        [Description("The Oracle data source (TNS name or host:port/service).")]
        public string Datasource { get; set; }

        [Category("Credentials")]
        [Description("The Oracle user.")]
        public string Username { get; set; }

        [Category("Credentials")]
        [PasswordPropertyText(true)]
        [Description("The Oracle password.")]
        public string Password { get; set; }
    }
}
