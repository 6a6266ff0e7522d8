/*
 * Fills the connection-library drop-down. The first entry has an empty value and shows "[NotSet]".
 * Then one entry is added for each registry item whose data type matches the reader type that
 * DataverseTrigger loads.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{    
    public class DataverseTriggerConnectionLibraryTypeListItems : DesignerListCollection
    {
        public DataverseTriggerConnectionLibraryTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem { Value = "", Text = "[NotSet]" });

            foreach (var item in dataService.RegistryListGet())
            {
                // This string must match the type name used in DataverseTrigger.Pulse exactly.
                // Otherwise the drop-down would offer connections that use a different reader.
                if (item.DataType == "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011")
                {
                    Add(new DesignerListItem { Value = item.Key, Text = item.Key });
                }
            }
        }
    }
}
