/*
 * Plain data holders with no behaviour. Tenant carries one tenant's connection, key material
 * references, license state and Azure sign-in values, and MultiTenantLicenseService reads and
 * writes it through IDataService's TenantGet and TenantUpdate. TenantUsage pairs current counts
 * with limits for users, apps, projects, steps, triggers and services.
 */
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Entities
{
    public class Tenant
    {
        public int ID { get; set; }
        public string TID { get; set; }
        public string Name { get; set; }
        public string Schema { get; set; }
        public string DBConnectionString { get; set; }
        public string EncryptionKey { get; set; }
        public string CertificateThumbprint { get; set; }
        public string OAuthSecretKey { get; set; }
        public string LicenseKey { get; set; }
        public string LicenseClientID { get; set; }
        public int LicenseStatus { get; set; }
        /// <summary>
        /// The three license dates are nullable. MultiTenantLicenseService.RemoveLicense sets them
        /// back to null, and a null LicenseActivationExpiryDateTime makes its IsLicenseActivated
        /// return false.
        /// </summary>
        public System.DateTime? LicenseExpiryDateTime { get; set; }
        public System.DateTime? LicenseActivationDateTime { get; set; }
        public System.DateTime? LicenseActivationExpiryDateTime { get; set; }
        public System.DateTime Created { get; set; }
        public System.DateTime Updated { get; set; }
        public int Status { get; set; }

        // Site Authentication
        public string AzureAAD { get; set; }
        public string AzureClientID { get; set; }
        public string AzureTenantID { get; set; }
        public string AzureClientSecret { get; set; }
        public string AzureRedirectUrl { get; set; }
        /// <summary>
        /// Held as the AuthMode enum here, while the Tenants table stores it as an integer
        /// defaulting to zero.
        /// </summary>
        public AuthMode AuthMode { get; set; }
    }

    /// <summary>
    /// Each count starts at zero and each limit has a fixed default until set otherwise. For
    /// example, UsersLimit is 5, StepsLimit is 100 and ServicesLimit is 2.
    /// </summary>
    public class TenantUsage
    {
        public int Users { get; set; } = 0;
        public int UsersLimit { get; set; } = 5;
        public int Apps { get; set; } = 0;
        public int AppsLimit { get; set; } = 10;
        public int Projects { get; set; } = 0;
        public int ProjectsLimit { get; set; } = 20;
        public int Steps { get; set; } = 0;
        public int StepsLimit { get; set; } = 100;
        public int Triggers { get; set; } = 0;
        public int TriggersLimit { get; set; } = 10;
        public int Services { get; set; } = 0;
        public int ServicesLimit { get; set; } = 2;
    }
}
