/*
 * Builds a selectable list from the data service's registry entries whose type is one of two Azure
 * readers, after a leading unset choice.
 */
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Azure Blob Configuration Identities
    /// </summary>
    public class AzureBlobLibraryTypeListItems : DesignerListCollection
    {
        public AzureBlobLibraryTypeListItems(IDataService dataService)
        {
            // The empty-value entry is added first, so it is always at the top.
            Add(new DesignerListItem { Value = "", Text = "[NotSet]" });
            
            foreach (var dataSource in dataService.RegistryListGet())
            {
                // String equality is exact and case-sensitive, so other spellings are skipped.
                if (dataSource.DataType == "Belverel.DataSync.Providers.Azure.AzureBlobDataSourceReader, Belverel.DataSync.Providers.Azure" ||
                    dataSource.DataType == "Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure")
                {
                    // The registry key serves as both the stored value and the shown text.
                    Add(new DesignerListItem { Value = dataSource.Key, Text = dataSource.Key });
                }
            }
        }
    }
}
