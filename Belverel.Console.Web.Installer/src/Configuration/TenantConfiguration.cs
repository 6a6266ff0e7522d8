using System;
using System.ComponentModel;

namespace Belverel.Console.Web.Installer.Configuration
{
    /// <summary>
    /// How the Ouvvi site signs users in; the Web.config authentication mode.
    /// </summary>
    public enum AuthMode
    {
        Forms,
        Windows
    }

    /// <summary>
    /// One Ouvvi tenant: its folder Path\Name holds Web and Service. A tenant without a
    /// WebConfiguration is an agent service install only.
    /// </summary>
    internal class TenantConfiguration
    {
        public string Name { get; set; }

        /// <summary>
        /// The folder that holds the tenant folder.
        /// </summary>
        public string Path { get; set; }

        public string MessageSignatureKey { get; set; }

        public AuthMode AuthMode { get; set; }

        public bool EncryptWebConfig { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public WebConfiguration WebConfiguration { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public ServiceConfiguration ServiceConfiguration { get; set; }

        [TypeConverter(typeof(ExpandableObjectConverter))]
        public DatabaseConfiguration DatabaseConfiguration { get; set; }

        [Browsable(false)]
        public string TenantPath => System.IO.Path.Combine(Path, Name);

        [Browsable(false)]
        public string WebPath => System.IO.Path.Combine(TenantPath, "Web");

        [Browsable(false)]
        public string ServicePath => System.IO.Path.Combine(TenantPath, "Service");

        [Browsable(false)]
        public bool IsServiceInstall => WebConfiguration == null;

        /// <summary>
        /// The Ouvvi site the tenant's agent talks to: the own site, or for a service install the
        /// site given in its ServiceConfiguration.
        /// </summary>
        [Browsable(false)]
        public string ServiceUrl => IsServiceInstall ? ServiceConfiguration?.ServiceUrl : WebConfiguration.ServiceUrl;

        [Browsable(false)]
        public Uri ServiceUri => new Uri(ServiceUrl);

        [Browsable(false)]
        public bool Installed { get; set; }

        [Browsable(false)]
        public bool ServiceRunning { get; set; }
    }

    /// <summary>
    /// The IIS site and application pool of a tenant.
    /// </summary>
    internal class WebConfiguration
    {
        internal object MemberwiseCopy() => MemberwiseClone();

        public string Name { get; set; }

        public string HostHeader { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Application pool identity.
        /// </summary>
        public string Username { get; set; }

        [PasswordPropertyText(true)]
        public string Password { get; set; }

        [Browsable(false)]
        public string ServiceUrl => string.Format("http://{0}:{1}/", string.IsNullOrEmpty(HostHeader) ? "localhost" : HostHeader, Port);

        [Browsable(false)]
        public Uri ServiceUri => new Uri(ServiceUrl);
    }

    /// <summary>
    /// The tenant's agent service (Belverel.Console.Service.exe).
    /// </summary>
    internal class ServiceConfiguration
    {
        internal object MemberwiseCopy() => MemberwiseClone();

        public string ServiceUrl { get; set; }

        public string ServiceName { get; set; }

        public string AgentName { get; set; }

        public string Username { get; set; }

        [PasswordPropertyText(true)]
        public string Password { get; set; }
    }

    /// <summary>
    /// The tenant's SQL Server database; no Username means Windows (integrated) sign-in.
    /// </summary>
    internal class DatabaseConfiguration
    {
        internal object MemberwiseCopy() => MemberwiseClone();

        public string ServerName { get; set; }

        public string DatabaseName { get; set; }

        public string Username { get; set; }

        [PasswordPropertyText(true)]
        public string Password { get; set; }

        public bool Encrypt { get; set; }

        public bool TrustServerCertificate { get; set; }

        public string GetConnectionString()
        {
            var builder = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder
            {
                DataSource = ServerName,
                InitialCatalog = DatabaseName,
                Encrypt = Encrypt,
                TrustServerCertificate = TrustServerCertificate
            };

            if (string.IsNullOrEmpty(Username))
            {
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = Username;
                builder.Password = Password;
            }

            return builder.ConnectionString;
        }
    }
}
