/*
 * Contract for setting up a table source from provider parameter lists and reading those lists
 * back, with one pair for plain parameters and one for registry parameters; both getters take a
 * security service.
 */
using System.Collections.Generic;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Interfaces
{
    public interface ITableConfiguration
    {
        void Initialize(List<ProviderParameter> parameters);
        List<ProviderParameter> GetInitializationParameters(IDataSourceSecurityService securityService);

        void InitializeFromRegistry(List<ProviderParameter> parameters);
        List<ProviderParameter> GetRegistryInitializationParameters(IDataSourceSecurityService securityService);
    }
}
