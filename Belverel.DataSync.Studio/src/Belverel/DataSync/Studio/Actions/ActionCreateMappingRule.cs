/*
 * Saves the current pair of data sources and their column mapping as a user mapping rule. It
 * collects each reader's browsable property values as name:value strings, each reader's default
 * column names and the mapped column names, and offers them all in a dialog. From the user's
 * choices it builds conditions (reader type names, properties and schema columns) and actions
 * (property values), and copies the current map into the rule. The rule is then added to the
 * in-memory user rules, and the whole rules file is rewritten.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateMappingRule : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            IDataSourceReader source = Project.Current.SourceData;
            IDataSourceReader destination = Project.Current.DestData;

            // Both sides must be loaded; otherwise the action ends with Failure without showing
            // anything.
            if (source == null || destination == null) return UIActionResult.Failure;

            var dataschema = state.GetDataSchema(false);

            List<string> datasourceAProperties = GetProperties(source);
            List<string> datasourceBProperties = GetProperties(destination);

            List<string> datasourceASchema = GetColumns(source);
            List<string> datasourceBSchema = GetColumns(destination);

            // Separate GetProperties calls give the dialog distinct list instances that hold the
            // same current values.
            List<string> datasourceALastProperties = GetProperties(source);
            List<string> datasourceBLastProperties = GetProperties(destination);

            List<string> datasourceSchemaA = dataschema.Map.Select(p => p.ColumnNameA).ToList();
            List<string> datasourceSchemaB = dataschema.Map.Select(p => p.ColumnNameB).ToList();

            using (FMappingRule frm = new FMappingRule(datasourceAProperties, datasourceBProperties, datasourceASchema, datasourceBSchema, datasourceALastProperties, datasourceBLastProperties, datasourceSchemaA, datasourceSchemaB))
            {
                if (frm.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    MappingRule mapping = new MappingRule
                    {
                        Name = frm.RuleName,
                        Description = frm.RuleDescription
                    };

                    // Conditions
                    mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceA, Operation = MappingOperator.Equal, Value = source.GetType().FullName});
                    // With the line above, every rule starts with two Equal conditions on the full
                    // type names of the source and destination readers.
                    mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceB, Operation = MappingOperator.Equal, Value = destination.GetType().FullName});

                    // Datasource Properties
                    foreach (string item in frm.SelectedDatasourceAPropertyConditions)
                    {
                        // Items have the form name:value produced by GetProperties, e.g.
                        // Server:db01 gives Property Server and Value db01.
                        var p = new StringSplit(item, ':');
                        mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceA, Operation = MappingOperator.DatasourceProperty, Property = p.Value1, Value = p.Value2});
                    }

                    foreach (var item in frm.SelectedDatasourceBPropertyConditions)
                    {
                        var p = new StringSplit(item, ':');
                        mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceB, Operation = MappingOperator.DatasourceProperty, Property = p.Value1, Value = p.Value2});
                    }

                    // Datasource Schemas
                    foreach (string item in frm.SelectedDatasourceASchemaConditions)
                    {
                        // Each selected column name becomes a Schema condition on its side.
                        mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceA, Operation = MappingOperator.Schema, Value = item});
                    }

                    foreach (var item in frm.SelectedDatasourceBSchemaConditions)
                    {
                        mapping.Conditions.Add(new MappingCondition {Target = MappingTarget.DataSourceB, Operation = MappingOperator.Schema, Value = item});
                    }

                    // Actions

                    // Datasource Properties

                    foreach (var item in frm.SelectedDatasourceAPropertyActions)
                    {
                        var p = new StringSplit(item, ':');
                        mapping.Actions.Add(new MappingAction {Target = MappingTarget.DataSourceA, Operation = MappingActionOperator.DatasourceProperty, Property = p.Value1, Value = p.Value2});
                    }

                    foreach (var item in frm.SelectedDatasourceBPropertyActions)
                    {
                        var p = new StringSplit(item, ':');
                        mapping.Actions.Add(new MappingAction {Target = MappingTarget.DataSourceB, Operation = MappingActionOperator.DatasourceProperty, Property = p.Value1, Value = p.Value2});
                    }

                    // The map is read again from the current schema, and each entry is added to
                    // the rule's own map.
                    foreach (var item in state.GetDataSchema(false).Map)
                    {
                        mapping.DataSourceMap.Map.Add(item);
                    }

                    // The rule joins the in-memory list before saving, so it stays there even if
                    // writing the file fails.
                    MappingRulesDatabase.Current.UserRules.Add(mapping);

                    // Save it to Disk
                    XmlTextWriter xmlWriter = new XmlTextWriter(Global.Instance.UserMappingRulesFileName, new UTF8Encoding());
                    // The writer above replaces the user rules file and every user rule is
                    // written, not just the new one; new UTF8Encoding() writes no byte order mark.
                    try
                    {
                        xmlWriter.Formatting = Formatting.Indented;

                        MappingRuleSerializer.ToXml(MappingRulesDatabase.Current.UserRules, xmlWriter);
                    }
                    finally
                    {
                        // Closing in finally releases the file even when serialization throws; the
                        // exception still reaches the caller.
                        xmlWriter.Close();
                    }
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }

        /// <summary>
        /// Returns public instance properties as name:value strings, skipping properties marked
        /// Browsable(false), null values and values that are IEnumerable&lt;object&gt;. Because of
        /// covariance, collections of reference types are skipped, while a string
        /// (IEnumerable&lt;char&gt;) or a List&lt;int&gt; is kept and formatted with ToString. A
        /// null reader gives an empty list.
        /// </summary>
        private List<string> GetProperties(IDataSourceReader datasource)
        {
            var values = new List<string>();

            if (datasource != null)
            {
                BindingFlags bf = BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty;

                foreach (var item in datasource.GetType().GetProperties(bf))
                {
                    object[] attr = item.GetCustomAttributes(typeof(BrowsableAttribute), true);

                    if (attr.Length == 0 || ((BrowsableAttribute)attr[0]).Browsable)
                    {
                        object value = item.GetValue(datasource, bf, null, null, System.Globalization.CultureInfo.CurrentUICulture);

                        if (value != null && !(value is IEnumerable<object>))
                        {
                            values.Add(String.Format("{0}:{1}", item.Name, value));
                        }
                    }
                }
            }
            return values;
        }

        private List<string> GetColumns(IDataSourceReader datasource)
        {
            // Returns the column names of the reader's default schema; the reader must not be
            // null.
            return datasource.GetDefaultDataSchema(true).Map.Select(p => p.ColumnName).ToList();
        }
    }
}
