using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    public class SharePointOnlineTriggerData
    {
        [Designer(Description = "Connection Library",
                        CssClass = "connectionLibrary",
                        ControlType = DesignerControlType.ListSelect,
                        ListValuesDataSourceAutoPostBack = true,
                        ListValuesDataSource = typeof(SharePointOnlineTriggerConnectionLibraryTypeListItems)
                        )]
        public string ConnectionLibrary { get; set; }

        [Designer(ControlType = DesignerControlType.TextBox, Description = "List Name", RequiredField = true)]
        public string ListName { get; set; }
    }

    /// <summary>
    /// Display a list of the SharePoint Online connection library entries.
    /// </summary>
    public class SharePointOnlineTriggerConnectionLibraryTypeListItems : DesignerListCollection
    {
        public SharePointOnlineTriggerConnectionLibraryTypeListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "", Text = "[NotSet]" });

            foreach (RegistryItem item in dataService.RegistryListGet())
            {
                if (item.DataType == "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline")
                {
                    Add(new DesignerListItem() { Value = item.Key, Text = item.Key });
                }
            }
        }
    }
}
