/*
 * Applies one mapping action to one of two data source readers and returns nothing. ApplyAction
 * chooses the reader from the action's target, then DoAction switches on the operation. It can set
 * a reader property by reflection from the action's text value, hand a name and value to the
 * caller's callback, set a filter, append a calculated column, or call Clear or Add on a
 * collection property found by name. The column collection and the callback belong to the caller
 * and are changed in place. Nothing here catches exceptions, so reflection and parsing errors
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Belverel.DataSync
{
    /// <summary>
    /// Keeps no state of its own; each call works only on the objects passed to it.
    /// </summary>
    public static class MappingRuleHelper
    {
        /// <summary>
        /// Only DataSourceA receives the calculated column collection; actions aimed at DataSourceB
        /// never add columns. Other targets do nothing.
        /// </summary>
        public static void ApplyAction(MappingAction action, Belverel.DataSync.Interfaces.IDataSourceReader datasourceA, Belverel.DataSync.Interfaces.IDataSourceReader datasourceB, ICollection<Belverel.DataSync.DataCalculatedColumn> caclulatedColumns, System.Action<string, string> projectProperty)
        {
            switch (action.Target)
            {
                case MappingTarget.DataSourceA:
                    DoAction(action, datasourceA, caclulatedColumns, projectProperty);
                    break;
                case MappingTarget.DataSourceB:
                    // Passing null for the column collection is what turns CreateCalculatedColumn
                    // into a no-op for DataSourceB, because DoAction checks for null before
                    // adding.
                    DoAction(action, datasourceB, null, projectProperty);
                    break;
            }
        }
        private static void DoAction(MappingAction action, Belverel.DataSync.Interfaces.IDataSourceReader datasource, ICollection<Belverel.DataSync.DataCalculatedColumn> caclulatedColumns, System.Action<string, string> projectProperty)
        {
            // The runtime type is used, so properties declared only on the concrete reader class
            // are found as well as those on the interface.
            System.Type type = datasource.GetType();

            // Operations without a case here fall through the switch and change nothing.
            switch (action.Operation)
            {
                case MappingActionOperator.SetProperty:
                    // The property must exist here; a wrong name throws. Types other than string,
                    // int, bool or an enum are left unchanged.
                    var property = type.GetProperty(action.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);

                    if (property.PropertyType == typeof (string))
                    {
                        property.SetValue(datasource, action.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof (int))
                    {
                        // Value "42" sets the property to 42, and a null Value sets 0. Non-numeric
                        // text throws FormatException before the setter runs, leaving the old
                        // value in place.
                        property.SetValue(datasource, Convert.ToInt32(action.Value), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof (bool))
                    {
                        // Convert.ToBoolean accepts "true" or "FALSE" in any case, and a null
                        // Value gives false. Text such as "1" or "yes" throws FormatException.
                        property.SetValue(datasource, Convert.ToBoolean(action.Value), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    }
                    else if (property.PropertyType == typeof (System.Enum) || property.PropertyType.BaseType == typeof (System.Enum))
                    {
                        // Enum names parse ignoring case, so "leftside" sets LeftSide.
                        property.SetValue(datasource, System.Enum.Parse(property.PropertyType, action.Value, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, null, System.Globalization.CultureInfo.CurrentUICulture);
                    }
                    break;
                case MappingActionOperator.SetProjectProperty:
                    // Skipped silently when no project property callback is given.
                    projectProperty?.Invoke(action.Property, action.Value);
                    break;
                case MappingActionOperator.SetFilter:
                    // Filters apply only to a reader on the left side.
                    if (datasource.Side == DataSchemaSide.Left)
                        datasource.FilterExpression = action.Value;
                    break;
                case MappingActionOperator.CreateCalculatedColumn:
                    // This is null for every DataSourceB action and whenever the caller supplies
                    // no collection; in both cases no column is added.
                    if (caclulatedColumns != null)
                    {
                        // A column is added only once per name and data type, so repeated actions
                        // do not duplicate it.
                        if (!caclulatedColumns.Any(x => x.DataType == action.DataType && x.Name == action.Property))
                        {
                            // The new column takes its name from Property and its expression from
                            // Value unchanged. For example, Property "Total" with Value "Price *
                            // Qty" adds a column named Total.
                            caclulatedColumns.Add(new DataCalculatedColumn()
                            {
                                DataType = action.DataType,
                                Name = action.Property,
                                Expression = action.Value,
                            });
                        }
                    }
                    break;
                case MappingActionOperator.ClearDataSourcePropertyCollection:
                    // Calls a public Clear on the named property's value; a missing property or
                    // method is skipped.
                    PropertyInfo dsClearProperty = type.GetProperty(action.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                    if (dsClearProperty != null)
                    {
                        MethodInfo dsClearMethodInfo = dsClearProperty.PropertyType.GetMethod("Clear",
                            BindingFlags.Instance | BindingFlags.Public);

                        if (dsClearMethodInfo != null)
                        {
                            dsClearMethodInfo.Invoke(dsClearProperty.GetValue(datasource, null), null);
                        }
                    }
                    break;
                case MappingActionOperator.AddDataSourceProperty:
                    // The property is looked up the same way as for the Clear case, and a name the
                    // reader lacks skips the action.
                    PropertyInfo dsAddProperty = type.GetProperty(action.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty);
                    if (dsAddProperty != null)
                    {
                        MethodInfo dsAddMethodInfo = dsAddProperty.PropertyType.GetMethod("Add",
                            BindingFlags.Instance | BindingFlags.Public);

                        if (dsAddMethodInfo != null)
                        {
                            object dsAddObject = dsAddProperty.GetValue(datasource, null);

                            // A property whose current value is null gets nothing added, and no
                            // exception is thrown.
                            if (dsAddObject == null) break;

                            var dsAddMethodInfoParams = dsAddMethodInfo.GetParameters();

                            // Only single-parameter Add methods are used; the item is built by
                            // calling that parameter type's constructor with Value as its one
                            // argument.
                            if (dsAddMethodInfoParams == null || dsAddMethodInfoParams.Length != 1) break;

                            // With Value "Id", a parameter type that has a public constructor
                            // taking one string is built as if by new T("Id"), and that object is
                            // passed to Add.
                            var dsAddParamType = dsAddMethodInfoParams[0].ParameterType;

                            // CreateInstance makes InvokeMember run a public constructor matched
                            // to the single string argument, instead of calling a method.
                            BindingFlags dsAddCreateInstance = BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public;

                            dsAddMethodInfo.Invoke(dsAddObject, new object[] {
                                dsAddParamType.InvokeMember(dsAddParamType.Name, dsAddCreateInstance, null, null, new object[] { action.Value })
                            });
                        }
                    }
                    break;
            }
        }
    }
}
