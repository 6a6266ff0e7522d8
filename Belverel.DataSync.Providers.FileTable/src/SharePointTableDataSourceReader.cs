/*
 * Registers the SharePoint-backed file reader as a provider and fills in the registry hooks that
 * the base class leaves null. The registry view shows one folder for the configured SharePoint
 * URL.
 */
using Belverel.DataSync.Core;
using Belverel.DataSync.Providers.FileTable.Interfaces;
using Belverel.DataSync.Providers.FileTable.Providers.SharePoint;

namespace Belverel.DataSync.Providers.FileTable
{
    [ProviderInfo(Name = "SharePoint File Data Source (Preview)", Description = "Loads a File (CSV, Excel, Xml) from SharePoint Document Library and writes back to Document Library.", Group = "SharePoint")]
    public class SharePointTableDataSourceReader : FileTableDataSourceReader
    {
        public override RegistryConnectionInfo GetRegistryConnectionInfo()
        {
            return new RegistryConnectionInfo()
            {
                CanShowRegistryView = true,
                ConnectionGroupImage = RegistryImageEnum.CloudIconBlue,
                ConnectionImage = RegistryImageEnum.CloudIconBlue,
                GroupName = "SharePoint Connections"
            };
        }

        /// <summary>
        /// The folder holds just the configured SharePoint URL. ParameterName names the nested
        /// property that a selected folder value maps to.
        /// </summary>
        public override RegistryViewContainer GetRegistryViewContainer(string parent, string id, object state)
        {
            var item = new RegistryFolderType()
            {
                DataType = InstanceHelper.GetTypeNameString(typeof(SharePointTableDataSourceReader)),
                Image = RegistryImageEnum.Database,
                ParameterName = "SharePointConfiguration.SharePointUrl"
            };

            item.AddFolderItems(new[] { SharePointConfiguration.SharePointUrl });

            return new RegistryViewContainer(item, null);
        }
    }
}
