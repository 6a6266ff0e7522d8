/*
 * Builds a mapping rule for the current source and destination readers. It gathers each reader's
 * browsable property values as "Name:value" strings, the column names of each reader's default
 * schema, and the current schema map's column pairs, then offers them all in a selection dialog.
 * On OK the chosen items become conditions and actions, the schema map is copied into the rule,
 * and the rule is added to the registry. The whole rule list is then rewritten to the mapping-rule
 * XML file. A missing reader or a cancelled dialog returns Cancelled.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;

internal sealed class CreateMappingRuleAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        var source = SyncSettings.GetInstance().GetSourceReader();
        var destination = SyncSettings.GetInstance().GetDestinationReader();

        // Both readers are required, because the first two conditions below are keyed on their
        // concrete type names.
        if (source == null || destination == null)
            return ActionResult2.Cancelled;

        var dataSchema = context.GetDataSchema(false);

        var sourceConditions = this.DataSourceAsConditions(source);
        var destinationConditions = this.DataSourceAsConditions(destination);

        var sourceConditionsForPropertyStrings = DataSourceConditionProperties(source);
        var destinationDestinationForPropertyStrings = DataSourceConditionProperties(destination);

        // The action lists reuse the same "Name:value" property strings as the condition lists, so
        // one property can be offered both as a condition and as an action.
        var sourceActions = this.DataSourceAsConditions(source);
        var destinationActions = this.DataSourceAsConditions(destination);

        var sourceMapColumnConditions = dataSchema.Map.Select(o => o.ColumnNameA).ToList();
        var destinationMapColumnConditions = dataSchema.Map.Select(o => o.ColumnNameB).ToList();

        using (var dialog = new SelectionDialog(
            sourceConditions,
            destinationConditions,
            sourceConditionsForPropertyStrings,
            destinationDestinationForPropertyStrings,
            sourceActions,
            destinationActions,
            sourceMapColumnConditions,
            destinationMapColumnConditions))
        {
            if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                var rule = new MappingRule
                    {
                        Name = dialog.NameText,
                        Description = dialog.DescriptionText
                    };

                // These two conditions tie the rule to the readers' full .NET type names, and they
                // are added before any user-chosen condition.
                rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Source, Operation = MappingOperator.Equals, Value = source.GetType().FullName });
                rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Destination, Operation = MappingOperator.Equals, Value = destination.GetType().FullName });

                // Items in this list and in the other DelimitedSettings loops are split at ':'
                // into a property part and a value part, so "Timeout:30" gives property Timeout
                // and value 30.
                foreach (var condition in dialog.GetSeventhItems())
                {
                    var strArry = new DelimitedSettings(condition, ':');
                    rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Source, Operation = MappingOperator.PropertyEquals, Property = strArry.GetFirstPart(), Value = strArry.GetSecondPart() });
                }

                foreach (var condition in dialog.GetEighthItems())
                {
                    var strArry = new DelimitedSettings(condition, ':');
                    rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Destination, Operation = MappingOperator.PropertyEquals, Property = strArry.GetFirstPart(), Value = strArry.GetSecondPart() });
                }

                // These selections are used whole as the value of an EqualsFromField condition,
                // with no splitting.
                foreach (var condition in dialog.GetNinthItems())
                {
                    rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Source, Operation = MappingOperator.EqualsFromField, Value = condition });
                }

                foreach (var condition in dialog.GetTenthItems())
                {
                    rule.Conditions.Add(new MappingCondition { Target = MappingTarget.Destination, Operation = MappingOperator.EqualsFromField, Value = condition });
                }

                foreach (var action in dialog.GetEleventhItems())
                {
                    var strArry = new DelimitedSettings(action, ':');
                    rule.Actions.Add(new MappingAction { Target = MappingTarget.Source, Operation = MappingActionOperator.SetFieldValue, Property = strArry.GetFirstPart(), Value = strArry.GetSecondPart() });
                }

                foreach (var action in dialog.GetTwelfthItems())
                {
                    var strArry = new DelimitedSettings(action, ':');
                    rule.Actions.Add(new MappingAction { Target = MappingTarget.Destination, Operation = MappingActionOperator.SetFieldValue, Property = strArry.GetFirstPart(), Value = strArry.GetSecondPart() });
                }

                // The map is fetched again from the context here, and each of its entries is added
                // to the rule's own map.
                foreach (var item in context.GetDataSchema(false).Map)
                {
                    rule.DataSourceMap.Map.Add(item);
                }

                // The registry list is changed in place, and the next step serialises that entire
                // list, so every existing rule is written out again along with the new one.
                MappingRuleRegistry.GetInstance().GetMappingRules().Add(rule);

                // The file is overwritten as indented UTF-8 XML. If writing throws, the exception
                // leaves Execute after the rule has already been added to the in-memory registry.
                using (var xw = new System.Xml.XmlTextWriter(AppContext.GetInstance().GetMappingRuleFilename(), new System.Text.UTF8Encoding())) //Create the Xml file.
                {
                    xw.Formatting = System.Xml.Formatting.Indented;
                    MappingRuleSerializer.ToXml(MappingRuleRegistry.GetInstance().GetMappingRules(), xw);
                    xw.Close();
                }

                return ActionResult2.Success;
            }
        }

        return ActionResult2.Cancelled;
    }

    /// <summary>
    /// Reads every public instance property through reflection. It skips properties marked
    /// Browsable(false), null values and values that are IEnumerable&lt;object&gt;. A string is
    /// IEnumerable&lt;char&gt;, not IEnumerable&lt;object&gt;, so string values are kept. Each
    /// remaining property becomes "Name:value" using the value's ToString. A null reader gives an
    /// empty list.
    /// </summary>
    private List<string> DataSourceAsConditions(IDataSourceReader dataReader)
    {
        List<string> list = new List<string>();

        if (dataReader != null)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty;

            foreach (var p in dataReader.GetType().GetProperties(flags))
            {
                var attribs = p.GetCustomAttributes(typeof(BrowsableAttribute), true);

                if (attribs.Length == 0 || ((BrowsableAttribute)attribs[0]).Browsable)
                {
                    var value = p.GetValue(dataReader, flags, null, null, System.Globalization.CultureInfo.CurrentUICulture);

                    if (value != null && !(value is IEnumerable<object>))
                        list.Add($"{p.Name}:{value}");
                }
            }
        }

        return list;
    }

    /// <summary>
    /// Returns the ColumnName of each entry in the reader's default data schema map, in map order.
    /// </summary>
    private List<string> DataSourceConditionProperties(IDataSourceReader dataReader)
    {
        var defaultSchema = dataReader.GetDefaultDataSchema(true);

        return defaultSchema.Map.Select(o => o.ColumnName).ToList();
    }
}
