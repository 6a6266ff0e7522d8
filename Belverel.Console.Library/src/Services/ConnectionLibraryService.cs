using System.Collections.Generic;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// The connection library as handlers see it: every call goes to the data service, which holds the
    /// library store.
    /// </summary>
    public class ConnectionLibraryService : IConnectionLibraryService
    {
        private readonly IDataService DataService;

        public ConnectionLibraryService(IDataService dataService)
        {
            DataService = dataService;
        }

        public IEnumerable<RegistryItem> RegistryListGet() => DataService.RegistryListGet();

        public RegistryItem RegistryGet(string registryItemName) => DataService.RegistryGet(registryItemName);

        public void RegistryAdd(RegistryItem registryItem) => DataService.RegistryAdd(registryItem);

        public void RegistryUpdate(RegistryItem registryItem) => DataService.RegistryUpdate(registryItem);

        public void RegistryDelete(string registryKey) => DataService.RegistryDelete(registryKey);

        public ConnectionRegistryItem ConnectionRegistryItemGet(string registryItemName) => DataService.ConnectionRegistryItemGet(registryItemName);
    }
}
