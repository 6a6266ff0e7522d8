using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    /// <summary>
    /// Tools > Mapping > Apply Mapping Rule (from the other version's ApplyMappingRuleAction):
    /// offers the user and system rules that match the loaded source and target, applies the
    /// chosen rule's actions and then loads its map.
    /// </summary>
    internal class ActionMappingRule : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Both readers must be set, because rule matching and every action use the pair.
            if (Project.Current.SourceData == null || Project.Current.DestData == null)
            {
                return UIActionResult.Failure;
            }

            var rules = new List<MappingRule>();
            rules.AddRange(MappingRulesDatabase.Current.UserRules.Where(r => r.IsMatch(Project.Current.SourceData, Project.Current.DestData)));
            rules.AddRange(MappingRulesDatabase.Current.SystemRules.Where(r => r.IsMatch(Project.Current.SourceData, Project.Current.DestData)));

            if (rules.Count == 0)
            {
                MessageBox.Show(state.MainForm, "No mapping rule matches Data Source (A) and Data Target (B).", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
            }

            using (var picker = new FMappingRuleSelect())
            {
                foreach (var rule in rules)
                {
                    // Names are added in list order, so the picker index maps directly onto rules.
                    picker.RulesList.Items.Add(rule.Name);
                }

                picker.RulesList.SelectedIndex = 0;

                if (picker.ShowDialog(state.MainForm) != DialogResult.OK)
                {
                    return UIActionResult.Failure;
                }

                var selected = rules[picker.RulesList.SelectedIndex];

                foreach (MappingAction action in selected.Actions)
                {
                    MappingRuleHelper.ApplyAction(action, Project.Current.SourceData, Project.Current.DestData, Project.Current.CalculatedColumns, SetMappingOption);
                }

                // Both readers are reloaded so the actions' changes show, then the rule's map is loaded.
                state.LoadDataSource(Project.Current.SourceData);
                state.LoadDataDestination(Project.Current.DestData);
                state.LoadMap(selected.DataSourceMap);
                state.Dirty(true);
            }

            return UIActionResult.Success;
        }

        /// <summary>
        /// Applies one named project setting a rule carries; names not listed are ignored (as FMain
        /// does when it offers rules).
        /// </summary>
        private static void SetMappingOption(string name, string value)
        {
            switch (name)
            {
                case "EmptyStringAndNullAreEqual":
                    Project.Current.EmptyStringAndNullAreEqual = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "DuplicateKeyMode":
                    Project.Current.DuplicateKeyMode = (DuplicateKeyMode)Enum.Parse(typeof(DuplicateKeyMode), value, true);
                    break;
                case "IgnoreCase":
                    Project.Current.IgnoreCase = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "IgnoreWhiteSpace":
                    Project.Current.IgnoreWhiteSpace = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "IgnoreInvalidXmlChars":
                    Project.Current.IgnoreInvalidXmlChars = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "OverrideSSLCheck":
                    Project.Current.OverrideSSLCheck = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "SyncFailOnError":
                    Project.Current.SyncFailOnError = DataSchemaTypeConverter.ConvertTo<bool>(value);
                    break;
                case "SyncOption":
                    Project.Current.SyncOption = (SynchronisationOption)Enum.Parse(typeof(SynchronisationOption), value, true);
                    break;
                case "ExecutionMode":
                    Project.Current.ExecutionMode = (SynchronisationProjectExecutionMode)Enum.Parse(typeof(SynchronisationProjectExecutionMode), value, true);
                    break;
            }
        }
    }
}
