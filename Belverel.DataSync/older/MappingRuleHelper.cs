/*
 * Applies one mapping action to one of two data source readers. Most operations use reflection to
 * set a named reader property or to call Clear or Add on a collection property. The public
 * overload picks the reader from the action's target and passes the calculated-column collection
 * only for data source A, so column creation has effect only there. Other operations pass a name
 * and value to a caller-supplied callback, set a filter on an A-side reader, or add a calculated
 * column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    /// <summary>
    /// Helper Class to Apply Rules to DataSource Readers
    /// </summary>
    public static class MappingRuleHelper
    {
        /// <summary>
        /// Apply a Rule to a Pair of DataSource Readers
        /// </summary>
        public static void ApplyAction(MappingAction action, IDataSourceReader datasourceA, IDataSourceReader datasourceB, ICollection<DataCalculatedColumn> caclulatedColumns, Action<string, string> projectProperty)
        {
            // A target that is neither A nor B leaves both readers untouched.
            if (action.Target == MappingTarget.DataSourceA)
            {
                ApplyAction(action, datasourceA, caclulatedColumns, projectProperty);
            }

            if (action.Target == MappingTarget.DataSourceB)
            {
                // Passing null for calculated columns makes a CreateCalculatedColumn action aimed
                // at B do nothing.
                ApplyAction(action, datasourceB, null, projectProperty);
            }
        }

        /// <summary>
        /// Reflection works on the reader's runtime type, so properties declared only on the
        /// concrete class can be reached through the interface parameter.
        /// </summary>
        private static void ApplyAction(MappingAction action, IDataSourceReader reader, ICollection<DataCalculatedColumn> caclulatedColumns, Action<string, string> projectProperty)
        {
            Type readerType = reader.GetType();

            switch (action.Operation)
            {
                /* Set a Property from a String Value, Set a Property to a specific Value. */
                case MappingActionOperator.SetProperty:

                    // The name lookup is case-sensitive and finds only public instance properties.
                    PropertyInfo property = readerType.GetProperty(action.Property, (BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty));

                    // Only string, int, bool and enum properties are written, and a property of
                    // any other type is left unchanged.
                    if (property.PropertyType == typeof(string))
                    {
                        property.SetValue(reader, action.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof(int))
                    {
                        // Convert.ToInt32 parses with the current culture, so "42" becomes 42 and
                        // a null value becomes 0.
                        property.SetValue(reader, Convert.ToInt32(action.Value), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof(bool))
                    {
                        // Convert.ToBoolean accepts "true" or "False" in any casing, and a null
                        // value gives false.
                        property.SetValue(reader, Convert.ToBoolean(action.Value), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof(Enum) || property.PropertyType.BaseType == typeof(Enum))
                    {
                        // Concrete enum types have System.Enum as their base type; Enum.Parse
                        // ignores case, so "none" matches a member named None.
                        property.SetValue(reader, Enum.Parse(property.PropertyType, action.Value, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, CultureInfo.CurrentUICulture);
                    }
                    break;

                /* Set a Project Property */
                case MappingActionOperator.SetProjectProperty:
                    // When no callback is supplied, the action is skipped without any error.
                    if (projectProperty != null)
                    {
                        projectProperty(action.Property, action.Value);
                    }
                    break;

                /* Set the DataReader Filter Expression */
                case MappingActionOperator.SetFilter:

                    // The filter is set only on a reader whose Side is A, and a B-side reader
                    // ignores it.
                    if (reader.Side == Side.A)
                    {
                        reader.FilterExpression = action.Value;
                    }

                    break;

                /* Create a Calculated Column from the Specified Property name and Expression */
                case MappingActionOperator.CreateCalculatedColumn:

                    if (caclulatedColumns != null)
                    {
                        // The case-insensitive name check keeps one column per name, so a later
                        // action for "Total" after "total" is ignored and the first expression
                        // stays.
                        if (caclulatedColumns.FirstOrDefault(p => p.Name.Equals(action.Property, StringComparison.OrdinalIgnoreCase)) == null)
                        {
                            caclulatedColumns.Add(new DataCalculatedColumn
                            {
                                DataType = action.DataType,
                                Name = action.Property,
                                Expression = action.Value
                            });
                        }
                    }
                    break;

                /* Clear a DataSources Collection (Used to Clear Columns or Lookups) */
                case MappingActionOperator.ClearDataSourcePropertyCollection:

                    PropertyInfo dataSourceProperty = readerType.GetProperty(action.Property,
                        (BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty));

                    if (dataSourceProperty != null)
                    {
                        MethodInfo dataSourceMethod = dataSourceProperty.PropertyType.GetMethod("Clear",
                            (BindingFlags.Instance | BindingFlags.Public));

                        if (dataSourceMethod != null)
                        {
                            // Passing null arguments invokes a parameterless Clear on the
                            // collection the property currently holds.
                            dataSourceMethod.Invoke(dataSourceProperty.GetValue(reader, null), null);
                        }
                    }

                    break;

                /* Add a Property to a DataSources Collection (Used to add Matching Fields) */
                case MappingActionOperator.AddDataSourceProperty:

                    PropertyInfo pinfo = readerType.GetProperty(action.Property,
                        (BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty));

                    if (pinfo != null)
                    {
                        // The method is found by name alone, and it is used below only when it
                        // takes exactly one parameter.
                        MethodInfo minfo = pinfo.PropertyType.GetMethod("Add", (BindingFlags.Instance | BindingFlags.Public));

                        if (minfo != null)
                        {
                            object dscol = pinfo.GetValue(reader, null);

                            if (dscol != null)
                            {
                                ParameterInfo[] prminfo = minfo.GetParameters();

                                if (prminfo != null)
                                {
                                    if (prminfo.Length == 1)
                                    {
                                        Type pType = prminfo[0].ParameterType;

                                        // The item passed to Add is built by calling a public
                                        // constructor of the parameter type with the action's
                                        // value as its only argument.
                                        object value =
                                            pType.InvokeMember(pType.Name,
                                                BindingFlags.CreateInstance |
                                                BindingFlags.Instance |
                                                BindingFlags.Public,
                                                null, null, new object[] { action.Value });

                                        minfo.Invoke(dscol, new[] { value });
                                    }
                                }
                            }
                        }
                    }
                    break;

                default:
                    // Operations not listed above leave the reader unchanged.
                    return;
            }
        }
    }
}
