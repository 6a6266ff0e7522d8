/*
 * Declares the settings for a Podio app trigger and the list that fills its connection library
 * drop-down. The list is built from registry entries of a single reader type when the list is
 * constructed.
 */
using System;

using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Triggers
{
    public class PodioAppTriggerData
    {
        [Designer(Description = "Connection Library",
                        CssClass = "connectionLibrary",
                        ControlType = DesignerControlType.ListSelect,
                        ListValuesDataSourceAutoPostBack = true,
                        ListValuesDataSource = typeof(PodioAppTriggerConnectionLibraryTypeListItems)
                        )]

        public string ConnectionLibrary { get; set; }

        /// <summary>
        /// The App Id must be filled in; it is free text.
        /// </summary>
        [Designer(ControlType = DesignerControlType.TextBox, Description = "App Id", RequiredField = true)]
        public string AppId { get; set; }
    }

    /// <summary>
    /// Display a list of the Podio connection library entries.
    /// </summary>
    public class PodioAppTriggerConnectionLibraryTypeListItems : DesignerListCollection
    {
        public PodioAppTriggerConnectionLibraryTypeListItems(IDataService dataService)
        {
            // The empty value comes first, so the selection can be left unset.
            Add(new DesignerListItem() { Value = "", Text = "[NotSet]" });

            foreach (RegistryItem item in dataService.RegistryListGet())
            {
                // Only registry items whose data type string matches exactly, including its
                // assembly part, are offered. Each item's key serves as both its value and its
                // label.
                if (item.DataType == "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio")
                {
                    Add(new DesignerListItem() { Value = item.Key, Text = item.Key });
                }
            }
        }
    }
}
