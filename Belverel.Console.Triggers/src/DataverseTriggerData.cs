/*
 * Holds the Dataverse trigger's settings. ConnectionLibrary is a drop-down filled by
 * DataverseTriggerConnectionLibraryTypeListItems that posts back when changed, and EntityName is
 * required.
 */
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Triggers
{
    public class DataverseTriggerData
    {
        [Designer(ControlType = DesignerControlType.T_DropDown, Description = "Connection Library", ListValuesDataSource = typeof(DataverseTriggerConnectionLibraryTypeListItems), ListValuesDataSourceAutoPostBack = true, CssClass = "connectionLibrary")]
        public string ConnectionLibrary { get; set; }

        [Designer(ControlType = DesignerControlType.T_Text, Description = "Entity Name", RequiredField = true)]
        public string EntityName { get; set; }

        /// <summary>
        /// This is stored as the Trigger element's text content and passed to the reader unchanged
        /// after token expansion.
        /// </summary>
        [Designer(ControlType = DesignerControlType.T_TextArea, Description = "Entity FetchXml Filter", RequiredField = false)]
        public string EntityFilter { get; set; }
    }
}
