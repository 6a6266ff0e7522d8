/*
 * Lets the user pick one mapping rule that fits the current source and destination readers, then
 * applies it. Execute needs both readers in SyncSettings and loads them into the UI context. It
 * gathers the matching rules from the registry's two lists into one list and shows their names in
 * a picker. Each action of the chosen rule goes through MappingRuleHelper.ApplyAction, which gets
 * SetMappingOption as a callback for writing named options back into SyncSettings. The rule's map
 * is loaded last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Studio.Actions;

internal sealed class ApplyMappingRuleAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        // Without both readers there is nothing to match rules against, so the action stops before
        // touching the context.
        if (SyncSettings.GetInstance().GetSourceReader() == null || SyncSettings.GetInstance().GetDestinationReader() == null)
        {
            return ActionResult2.Cancelled;
        }

        context.LoadDataSource(SyncSettings.GetInstance().GetSourceReader());
        context.LoadDataDestination(SyncSettings.GetInstance().GetDestinationReader());

        // Rules from GetMappingRules come first and rules from GetExtraRules follow them. The
        // picker lists names in this same order, so a picker index is also an index into rules.
        var rules = new List<MappingRule>();
        rules.AddRange(MappingRuleRegistry.GetInstance().GetMappingRules().Where(MatchesSourceRule).ToList());
        rules.AddRange(MappingRuleRegistry.GetInstance().GetExtraRules().Where(MatchesDestinationRule).ToList());

        using (var picker = new ItemPickerForm())
        {
            foreach (var rule in rules)
            {
                picker.GetItemList().Items.Add(rule.Name);
            }

            if (picker.GetItemList().Items.Count > 0)
            {
                // Preselects the first rule so OK works without a click. With no rules the index
                // stays -1, and the check below skips applying anything.
                picker.GetItemList().SelectedIndex = 0;
            }

            if (picker.ShowDialog(context.MainForm) == DialogResult.OK && picker.GetItemList().SelectedIndex >= 0)
            {
                var selected = rules[picker.GetItemList().SelectedIndex];

                foreach (MappingAction action in selected.Actions)
                {
                    MappingRuleHelper.ApplyAction(
                        action,
                        SyncSettings.GetInstance().GetSourceReader(),
                        SyncSettings.GetInstance().GetDestinationReader(),
                        SyncSettings.GetInstance().GetCalculatedColumns(),
                        SetMappingOption);
                }

                // The map is loaded only after every action has run, so any options those actions
                // set are already in SyncSettings.
                context.LoadMap(selected.DataSourceMap);
            }
        }

        // Handled is returned even when the picker is cancelled; only missing readers give
        // Cancelled.
        return ActionResult2.Handled;
    }

    /// <summary>
    /// This predicate and MatchesDestinationRule both pass the same source and destination readers
    /// to IsMatch.
    /// </summary>
    private static bool MatchesSourceRule(MappingRule rule)
    {
        return rule.IsMatch(SyncSettings.GetInstance().GetSourceReader(), SyncSettings.GetInstance().GetDestinationReader());
    }

    private static bool MatchesDestinationRule(MappingRule rule)
    {
        return rule.IsMatch(SyncSettings.GetInstance().GetSourceReader(), SyncSettings.GetInstance().GetDestinationReader());
    }

    /// <summary>
    /// Callback for ApplyAction. It compares name with looked-up option names and sets the matching
    /// SyncSettings value; a null or unmatched name changes nothing.
    /// </summary>
    private static void SetMappingOption(string name, string value)
    {
        if (name == null)
        {
            return;
        }

        if (name == StringLookup.Get(-85467253))
        {
            // Boolean options are converted through DataSchemaTypeConverter.ConvertTo<bool>.
            SyncSettings.GetInstance().SetDryRun(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85468054))
        {
            // Enum options use Enum.Parse with ignoreCase true, so the case of value does not
            // matter, but an unknown member name makes Enum.Parse throw.
            SyncSettings.GetInstance().SetDuplicateKeyMode((DuplicateKeyMode)Enum.Parse(typeof(DuplicateKeyMode), value, true));
        }
        else if (name == StringLookup.Get(-85467151))
        {
            SyncSettings.GetInstance().SetValidateOnSave(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85467230))
        {
            SyncSettings.GetInstance().SetIncludeDeleted(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85467162))
        {
            SyncSettings.GetInstance().SetAutoStart(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85467383))
        {
            SyncSettings.GetInstance().SetSynchronisationOption((SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), value, true));
        }
        else if (name == StringLookup.Get(-85467170))
        {
            SyncSettings.GetInstance().SetIsEnabled(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85467368))
        {
            SyncSettings.GetInstance().SetShowPreview(DataSchemaTypeConverter.ConvertTo<bool>(value));
        }
        else if (name == StringLookup.Get(-85468045))
        {
            SyncSettings.GetInstance().SetExecutionMode((SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), value, true));
        }
    }
}
