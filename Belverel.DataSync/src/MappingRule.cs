/*
 * Decides whether a rule applies to a pair of data source readers. IsMatch walks the rule's
 * conditions, sends each one to reader A or B by its Target, and requires every one to pass
 * ValidateCondition. That helper checks the reader's runtime type name, a public property read by
 * reflection, or whether the reader's default schema has a named column. Name, Description,
 * Actions and DataSourceMap are carried along but are not read by the matching.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reflection;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    public class MappingRule
    {
        private string _name;

        private string _description;

        private ICollection<MappingCondition> _conditions;

        private ICollection<MappingAction> _actions;

        private DataSchema _schema;
        
        /// <summary>
        /// Starts with empty condition and action collections and an empty schema, so a new rule
        /// fails IsMatch until conditions are added.
        /// </summary>
        public MappingRule()
        {
            Conditions = new Collection<MappingCondition>();
            Actions = new Collection<MappingAction>();
            DataSourceMap = new DataSchema();
        }
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public ICollection<MappingCondition> Conditions
        {
            get
            {
                return _conditions;
            }
            
            set
            {
                _conditions = value;
            }
        }

        public ICollection<MappingAction> Actions
        {
            get
            {
                return _actions;
            }

            set
            {
                _actions = value;
            }
        }

        public DataSchema DataSourceMap
        {
            get
            {
                return _schema;
            }
            set
            {
                _schema = value;
            }
        }

        public bool IsMatch(IDataSourceReader datasourceA, IDataSourceReader datasourceB)
        {
            // A rule with no conditions is treated as not matching, rather than as matching
            // everything.
            if (Conditions.Count == 0)
                return false;

            foreach (var condition in Conditions)
            {
                // Conditions are checked in collection order, and the first failure stops the
                // loop, so later conditions are not evaluated.
                switch (condition.Target)
                {
                    case MappingTarget.DataSourceA:
                        if (!ValidateCondition(datasourceA, condition))
                            return false;
                        break;
                    case MappingTarget.DataSourceB:
                        if (!ValidateCondition(datasourceB, condition))
                            return false;
                        break;
                    // A Target outside the two sources fails the whole rule.
                    default:
                        return false;
                }
            }

            return true;
        }

        private static bool ValidateCondition(IDataSourceReader result, MappingCondition condition)
        {
            switch (condition.Operation)
            {
                case MappingOperator.TypeEquals:
                    // Compares the reader's runtime full type name against Value with exact,
                    // case-sensitive equality.
                    var left = result.GetType().FullName;
                    var right = condition.Value;

                    // These are the same type...
                    if ((right == "Belverel.DataSync.Providers.DatabaseDataReader" || right == "Belverel.DataSync.Providers.DatabaseTableDataReader") 
                        && (left == "Belverel.DataSync.Providers.DatabaseDataReader" || left == "Belverel.DataSync.Providers.DatabaseTableDataReader"))
                    {
                        return true;
                    }

                    if (left != condition.Value)
                        return false;
                    break;
                case MappingOperator.PropertyEquals:
                    // Looks up a public property by name on the reader's runtime type, so Property
                    // must match the member's exact casing.
                    var prop = result.GetType().GetProperty(condition.Property);
                    if (prop == null)
                        return false;
                    // No index arguments are passed, so this simply invokes the property's getter.
                    var propValue = prop.GetValue(result, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, CultureInfo.CurrentUICulture);

                    if (propValue == null)
                        return false;

                    // Strings and enums compare ordinally ignoring case; int and bool values parse Value
                    // with Convert, which throws on text that does not parse. Any other property
                    // type fails.
                    if (prop.PropertyType == typeof (string) || prop.PropertyType.IsEnum)
                    {
                        if (!propValue.ToString().Equals(condition.Value, StringComparison.OrdinalIgnoreCase))
                            return false;
                    }
                    else if (prop.PropertyType == typeof (int))
                    {
                        // For example, Value "5" against a property holding 5 passes, and a null
                        // Value converts to 0.
                        if ((int) propValue != Convert.ToInt32(condition.Value))
                            return false;
                    }
                    else if (prop.PropertyType == typeof (bool))
                    {
                        // Convert.ToBoolean accepts "true" or "False" in any case, and a null
                        // Value converts to false.
                        if ((bool) propValue != Convert.ToBoolean(condition.Value))
                            return false;
                    }
                    else
                    {
                        return false;
                    }

                    break;
                case MappingOperator.SchemaContains:
                    // Value is a column name, as Create Mapping Rule lists them.
                    var schema = result.GetDefaultDataSchema(true);
                    // The column name match is exact and case-sensitive, unlike the PropertyEquals
                    // string comparison.
                    if(!schema.Map.Exists(x => x.ColumnName == condition.Value))
                        return false;
                    break;
                default:
                    // An operator not listed here lets the condition pass instead of failing.
                    return true;
            }
            return true;
        }
    }
}
