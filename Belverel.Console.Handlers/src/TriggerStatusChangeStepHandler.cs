/*
 * Enables or disables a selected trigger. TriggerListItems fills the picker from the data
 * service's trigger list and EnabledListItems offers "0" and "1". Execute parses the chosen ID,
 * loads the trigger, sets its status and saves it through TriggerUpdateMetaData.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System.Collections.Generic;

namespace Belverel.Console.Handlers
{
    public class TriggerStatusChangeData
    {
        public TriggerStatusChangeData()
        {
            // New steps default to "1" (Enabled). TriggerID has no default, so a step saved
            // without a selection fails the ID parse in Execute.
            TriggerStatus = "1";
        }

        [Designer(ControlType = DesignerControlType.List, Description = "Trigger", ListValuesDataSource = typeof(TriggerListItems))]
        public string TriggerID { get; set; }

        [Designer(ControlType = DesignerControlType.List, Description = "Trigger Status", ListValuesDataSource = typeof(EnabledListItems))]
        public string TriggerStatus { get; set; }
    }

    public class TriggerListItems : DesignerListCollection
    {
        public TriggerListItems(IDataService dataService)
        {
            var list = dataService.TriggerGetList();

            foreach (var item in list)
            {
                // The trigger ID is stored as text and parsed back with int.TryParse in Execute.
                Add(new DesignerListItem() { Value = item.ID.ToString(), Text = item.Name });
            }
        }
    }

    public class EnabledListItems : DesignerListCollection
    {
        public EnabledListItems(IDataService dataService)
        {
            Add(new DesignerListItem() { Value = "0", Text = "Disabled" });
            Add(new DesignerListItem() { Value = "1", Text = "Enabled" });
        }
    }

    [Designer(DisplayName = "Trigger Status Change", Description = "Enables/Disables an Ouvvi Trigger.")]
    public class TriggerStatusChangeStepHandler : StepHandler<TriggerStatusChangeData>
    {
        public override StepExecuteResult Execute(TriggerStatusChangeData data)
        {
            var triggerId = 0;
            // TryParse returns false for null, empty or non-numeric text, which leads to the "not
            // valid" error result carrying the raw value.
            if (int.TryParse(data.TriggerID, out triggerId))
            {
                var trigger = DataService.TriggerGet(triggerId);
                if (trigger != null)
                {
                    // The "0" or "1" from EnabledListItems is read through
                    // BooleanHelper.GetBoolValue to pick the entity status. Only the metadata
                    // update is called, so the status change is saved through that path.
                    trigger.Status = BooleanHelper.GetBoolValue(data.TriggerStatus) ? Library.Entities.TriggerStatus.Enabled : Library.Entities.TriggerStatus.Disabled;
                    DataService.TriggerUpdateMetaData(trigger);
                }
                else
                {
                    // An ID that parses but matches no trigger gives an error result instead of an
                    // exception.
                    return StepExecuteResult.ErrorResult("Unable to locate a trigger for trigger ID", data.TriggerID);
                }
            }
            else
            {
                return StepExecuteResult.ErrorResult("The trigger ID provided was not valid", data.TriggerID);
            }

            return StepExecuteResult.Success;
        }
    }
}
