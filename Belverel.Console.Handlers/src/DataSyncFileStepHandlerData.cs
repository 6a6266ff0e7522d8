/*
 * Describes the settings of a step that runs a Data Sync project file, and builds their designer
 * layout in code rather than from attributes. GetLayout puts the project file name and change-set
 * mode in one group and shows AppSettings as an editable Name/Value table. In edit mode it first
 * appends blank rows so the table has empty lines to fill.
 */
using System.Collections.Generic;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class DataSyncFileStepHandlerData : IStepDataLayout
    {
        [Designer]
        public string ProjectFileName { get; set; }

        [Designer]
        public string ChangeSetMode { get; set; }
        
        /// <summary>
        /// Name/value pairs passed to the project; the list starts empty, so it is never null on a
        /// new instance.
        /// </summary>
        public List<DataSyncFileAppSetting> AppSettings { get; set; } = new List<DataSyncFileAppSetting>();

        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // Each edit-mode call appends six blank entries to the list on this instance, so
            // calling it twice leaves twelve.
            if (options.EditMode)
            {
                AppSettings.Add(new DataSyncFileAppSetting());
                AppSettings.Add(new DataSyncFileAppSetting());
                AppSettings.Add(new DataSyncFileAppSetting());
                AppSettings.Add(new DataSyncFileAppSetting());
                AppSettings.Add(new DataSyncFileAppSetting());
                AppSettings.Add(new DataSyncFileAppSetting());
            }

            // First row: required project file name at Em12 width and an optional change-set
            // drop-down whose choices come from the data service.
            var data1Row = DynamicLayoutRow.FromControls(new[]
            {
                new DynamicLayoutControl("ProjectFileName", ProjectFileName)
                {
                    Description = "Data Sync Project Filename", RequiredField = true, Span = DesignerLayoutSpanEnum.Em12
                },
                new DynamicLayoutControl("ChangeSetMode", ChangeSetMode)
                {
                    ControlType = DesignerControlType.DropDownList, Description = "Record Change Set Data", RequiredField = false, ListValues = new DataSyncFileChangeSetConfigurationListItems(dataService), Span = DesignerLayoutSpanEnum.Em2
                }
            });

            // Column template for each AppSettings table row; the controls are bound by the
            // property names Name and Value of DataSyncFileAppSetting.
            var data2Row = DynamicLayoutRow.FromControls(new[]
            {
                new DynamicLayoutControl("Name")
                {
                    Description = "Name", Span = DesignerLayoutSpanEnum.Em2, ShowStringBuilder = false
                },

                new DynamicLayoutControl("Value")
                {
                    Description = "Value", Span = DesignerLayoutSpanEnum.Em12
                }
            });

            var layout = new DynamicLayoutGroupList(new[]
            {
                new DynamicLayoutGroup(new[]
                {
                    data1Row
                }){Title = "DataSync Configuration", Description = "DataSync Project to Execute" },
                new DynamicLayoutTableGroup("AppSettings", data2Row, AppSettings){Title = "Project Properties", Description = "Properties to pass to the Project"}
            });

            return layout;
        }
    }

    /// <summary>
    /// One row of the AppSettings table.
    /// </summary>
    public class DataSyncFileAppSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
