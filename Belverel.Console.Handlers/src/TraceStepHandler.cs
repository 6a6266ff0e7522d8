/*
 * Writes one log entry with a chosen severity, a category, a message and optional trace text.
 * Severity is stored as the numeric string of a TraceStepListItems entry and is turned into
 * LogSeverity by Enum.Parse.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Handlers
{
    public class TraceStepData
    {
        public TraceStepData()
        {
            // "2" is the Information entry in TraceStepListItems.
            Severity = "2";
        }

        [Designer(ControlType = DesignerControlType.List, Description = "Severity", ListValuesDataSource = typeof(TraceStepListItems))]
        public string Severity { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "Message Category", RequiredField = true)]
        public string Category { get; set; }

        [Designer(ControlType = DesignerControlType.String, Description = "Message", RequiredField = true)]
        public string Message { get; set; }

        [Designer(ControlType = DesignerControlType.Text, Description = "Trace Message", RequiredField = false)]
        public string Trace { get; set; }
    }

    /// <summary>
    /// The values are the numeric strings that Execute passes to Enum.Parse, so they must equal
    /// LogSeverity's underlying values for the entry to get the intended severity.
    /// </summary>
    public class TraceStepListItems : DesignerListCollection
    {
        public TraceStepListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "1", Text = "Trace" });
            Add(new DesignerListItem() { Value = "2", Text = "Information" });
            Add(new DesignerListItem() { Value = "4", Text = "Warning" });
            Add(new DesignerListItem() { Value = "8", Text = "Error" });
            Add(new DesignerListItem() { Value = "16", Text = "Audit" });
        }
    }

    [Designer(DisplayName = "Log Entry", Description = "Add a Message to the Log.")]
    public class TraceStepHandlerHandler : StepHandler<TraceStepData>
    {
        public override StepExecuteResult Execute(TraceStepData data)
        {
            // Enum.Parse accepts a numeric string, so "4" becomes the LogSeverity with value 4. A
            // null or unrecognised string throws instead of returning an error result.
            LogService.LogEvent(InstanceID, ProjectID, StepID, (LogSeverity) (System.Enum.Parse(typeof(LogSeverity), data.Severity)), data.Category, data.Message, data.Trace);
            
            return StepExecuteResult.Success;
        }
    }
}
