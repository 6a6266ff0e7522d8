using System.ComponentModel;

namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint.TypeConverters
{
    /// <summary>
    /// Lets the SharePoint settings expand in the property grid under the site URL.
    /// </summary>
    class SharePointConfigurationPropertyTypeConverter : ExpandableObjectConverter
    {
    }
}
