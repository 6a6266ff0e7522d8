/*
 * Holds the settings for a Run Tool step and builds its designer form. In edit mode GetLayout
 * appends blank app-setting rows for the table group; the handler later skips rows with no name.
 * The Runtime and Timeout defaults match what the handler treats as the 64-bit program and as no
 * timeout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class DataSyncRunToolStepHandlerData : IStepDataLayout
    {
        [Designer]
        public string RunToolProject { get; set; }
               
        [Designer]
        public string ConnectionLibraryPath { get; set; }

        [Designer]
        public string Configuration { get; set; }

        /// <summary>
        /// Must equal a value from DataSyncRunToolRuntimeListItems; the handler only checks for
        /// "32Bit".
        /// </summary>
        [Designer]
        public string Runtime { get; set; } = "64Bit";
        
        /// <summary>
        /// Zero is read by the handler as no deadline.
        /// </summary>
        [Designer]
        public string Timeout { get; set; } = "00:00:00";

        public List<DataSyncRunToolAppSetting> AppSettings { get; set; } = new List<DataSyncRunToolAppSetting>();

        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // Each edit-mode call appends six empty rows to the existing list, giving the table
            // spare lines to fill.
            if (options.EditMode)
            {
                AppSettings.Add(new DataSyncRunToolAppSetting());
                AppSettings.Add(new DataSyncRunToolAppSetting());
                AppSettings.Add(new DataSyncRunToolAppSetting());
                AppSettings.Add(new DataSyncRunToolAppSetting());
                AppSettings.Add(new DataSyncRunToolAppSetting());
                AppSettings.Add(new DataSyncRunToolAppSetting());
            }

            var r0 = DynamicLayoutRow.FromControls(new DynamicLayoutControl("RunToolProject", RunToolProject) { Description = "Run Tool Project Filename", RequiredField = true });
            var r00 = DynamicLayoutRow.FromControls(new DynamicLayoutControl("ConnectionLibraryPath", ConnectionLibraryPath) { Description = "Connection Library Path (optional)", RequiredField = false });
            var r2 = DynamicLayoutRow.FromControls(new DynamicLayoutControl("Timeout", Timeout) { Description = "Timeout", Span = DesignerLayoutSpanEnum.Five }, new DynamicLayoutControl("Runtime", Runtime) { ControlType = DesignerControlType.ListBoxSingle , Description = "Runtime", RequiredField = true, Span = DesignerLayoutSpanEnum.Five, ListValues = new DataSyncRunToolRuntimeListItems() });
            // Template row for the app-settings table: its Name and Value columns carry no value
            // of their own and take their rows from AppSettings.
            var r3 = DynamicLayoutRow.FromControls(new DynamicLayoutControl("Name", null) { Description = "Name", Span = DesignerLayoutSpanEnum.Two, ShowStringBuilder = false }, new DynamicLayoutControl("Value", null) { Description = "Value", Span = DesignerLayoutSpanEnum.Eight });

            var r5 = DynamicLayoutRow.FromControls(new DynamicLayoutControl("Configuration", Configuration) { Description = "Configuration", RequiredField = false });

            return new DynamicLayoutGroupList(new DynamicLayoutGroup[]
            {
                new DynamicLayoutGroup(r0, r00, r2) { Title = "RunTool Configuration", Description = "RunTool Project to Execute"},
                new DynamicLayoutTableGroup("AppSettings", r3, AppSettings.Cast<object>()) { Title = "App Settings", Description = "Settings to pass to RunTool"},
                new DynamicLayoutGroup(r5) { Title = "RunTool Configuration", Description = "Override configuration with config file"}});
        }
    }

    /// <summary>
    /// The Value strings are what get stored in Runtime and compared by the handler; Text is only
    /// shown in the editor.
    /// </summary>
    public class DataSyncRunToolRuntimeListItems : DesignerListCollection
    {
        public DataSyncRunToolRuntimeListItems()
        {
            Add(new DesignerListItem() { Value = "64Bit", Text = "64-Bit" });
            Add(new DesignerListItem() { Value = "32Bit", Text = "32-Bit" });
        }
    }

    public class DataSyncRunToolAppSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
