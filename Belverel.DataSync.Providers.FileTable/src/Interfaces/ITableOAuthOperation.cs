/*
 * Contract for a table provider's OAuth steps: reading the configuration through a security
 * service, building an authorise URL for a redirect, and storing an updated configuration.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.OAuth;

namespace Belverel.DataSync.Providers.FileTable.Interfaces
{
    public interface ITableOAuthOperation
    {
        OAuthConfiguration GetOAuthConfiguration(IDataSourceSecurityService securityService);
        string GetOAuthAuthoriseUrl(OAuthConfiguration configuration, string redirectUrl);
        void UpdateOAuthConfiguration(OAuthConfiguration configuration);
    }
}
