/*
 * Two designer dropdown lists for data sync steps. The change-set list always holds the same three
 * options, including the "Default" value that DataSyncStepData starts with. The connection library
 * list starts with a blank entry. Next comes a bracketed entry for the current key if the registry
 * no longer has it. Last come only those registry entries whose provider type groups with the
 * connection's type.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using System;
using System.Linq;

namespace Belverel.Console.Handlers
{
    public class DataSyncChangeSetConfigurationListItems : DesignerListCollection
    {
        public DataSyncChangeSetConfigurationListItems(IDataService dataService)
        {
            Add(new DesignerListItem()
            {
                Value = "Default",
                Text = "Default"
            });

            Add(new DesignerListItem()
            {
                Value = "Yes",
                Text = "Yes"
            });

            Add(new DesignerListItem()
            {
                Value = "No",
                Text = "No"
            });
        }
    }

    public class DataSyncConnectionLibraryListItems : DesignerListCollection
    {
        public DataSyncConnectionLibraryListItems(IDataService dataService, DataSyncDataSourceInfo connection)
        {
            // The empty value lets a user clear the selected connection library.
            Add(new DesignerListItem() { Value = "", Text = "[NotSet]" });

            var registrys = dataService.RegistryListGet();

            // If the saved key, for example "crm-old", is not among the registry keys, it is still
            // listed as "[crm-old]" so the current selection can be shown.
            if(!string.IsNullOrEmpty(connection.RegistryKey) && registrys.FirstOrDefault(k => k.Key == connection.RegistryKey) == null)
                Add(new DesignerListItem() { Text = string.Format("[{0}]", connection.RegistryKey), Value = connection.RegistryKey });
            
            foreach (var registryItem in registrys)
            {
                // Both sides go through GroupProviderType, so a connection using one reader type
                // also lists entries stored under any reader type in the same group.
                if (DataSyncDataSourceInfo.GroupProviderType(registryItem.DataType) == DataSyncDataSourceInfo.GroupProviderType(connection.ProviderType))
                    Add(new DesignerListItem() { Text = registryItem.Name, Value = registryItem.Key });
            }
        }
    }
}
