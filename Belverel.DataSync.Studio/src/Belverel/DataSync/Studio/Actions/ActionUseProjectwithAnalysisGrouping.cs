/*
 * Turns the current project into a new project whose data source groups and aggregates the old
 * source. The user picks group-by columns and up to three aggregate functions. The current project
 * is saved to a temp file, which the analysis reader imports. The reader is loaded by name through
 * reflection and then given one call per group-by column and value column. Then a fresh project is
 * started with that reader as Data Source (A). The temp file is removed in every case once the
 * attempt ends.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    using Belverel.DataSync.Interfaces;

    using Properties;

    /// <summary>
    /// Project Action To Apply an Analysis Provider Grouping to the currently loaded Data Source.
    /// </summary>
    class ActionUseProjectwithAnalysisGrouping : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // A data source is needed because its schema supplies the columns offered in the
            // options dialog.
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, "To create an Analysis Grouping Project you must first load your data source into Data Source (A).", Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return UIActionResult.Failure;
            }

            // Uses the mapped columns first. An empty map falls back to the source's default
            // schema so the dialog still has columns.
            var schema = state.GetDataSchema(true).Map;

            if (!schema.Any())
                schema = Project.Current.SourceData.GetDefaultDataSchema(true).Map;

            using (var fAnalysisOptions = new FAnalysisOptions(schema))
            {
                if (fAnalysisOptions.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // A new GUID name each time keeps two runs from sharing a temp file.
                    var tempFileName = Path.Combine(Utility.GetTempPath(), $"{Guid.NewGuid()}.dsprj");

                    try
                    {
                        var fas = new ActionFileSave();

                        // The analysis reader imports from a file, so the current project must be
                        // written out before ImportProjectFile is called.
                        fas.SaveProject(state, tempFileName);

                        // Bound by name at run time. Type.GetType without throwOnError returns
                        // null if that assembly cannot be loaded.
                        var analysisProvider = Type.GetType("Belverel.DataSync.Providers.Analysis.AnalysisGroupByDataSourceReader, Belverel.DataSync.Providers.Analysis");

                        // Creates the reader with its parameterless constructor, which may be
                        // non-public.
                        var instance = analysisProvider.InvokeMember(analysisProvider.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture);

                        // Must run before the column calls below, which set up the grouping on top
                        // of the imported project.
                        analysisProvider.InvokeMember("ImportProjectFile", DefaultMethodBinding, null, instance, new object[] { tempFileName });

                        foreach (var groupByColumn in fAnalysisOptions.GroupByList)
                        {
                            analysisProvider.InvokeMember("AddGroupByColumn", DefaultMethodBinding, null, instance, new object[] { groupByColumn });
                        }

                        // Each of the three aggregate slots is skipped when its function name is
                        // empty.
                        AddValueColumn(analysisProvider, instance, fAnalysisOptions.AggregateFunction1List, fAnalysisOptions.AggregateFunctionName1, schema);
                        AddValueColumn(analysisProvider, instance, fAnalysisOptions.AggregateFunction2List, fAnalysisOptions.AggregateFunctionName2, schema);
                        AddValueColumn(analysisProvider, instance, fAnalysisOptions.AggregateFunction3List, fAnalysisOptions.AggregateFunctionName3, schema);

                        state.NewProject(string.Empty, string.Empty, string.Empty, true, true, false, string.Empty, true, false, null, null, null);
                        // Marks the new project as unchanged before its data source is set.
                        state.Dirty(false);
                        // If the instance does not implement IDataSourceReader, the cast yields
                        // null and null is loaded.
                        state.LoadDataSource(instance as IDataSourceReader);
                    }
                    finally
                    {
                        // Runs whether or not import or loading threw, so temp project files do
                        // not pile up.
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                    }
                    

                    // Failure is returned when the dialog is cancelled.
                    return UIActionResult.Success;
                }
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// Adds one value column per selected source column. The output name is prefixed by the
        /// function, matched without regard to case. The function itself is passed on exactly as
        /// given. Min, Max, First and Last also pass the source column's data type name when the
        /// schema knows the column. For example, Max on a decimal column Price calls
        /// AddValueColumn("MaxOfPrice", "Max", "Price", "Decimal"). Sum and Count never pass a
        /// type. Any other function keeps the plain column name.
        /// </summary>
        private void AddValueColumn(Type analysisProvider, object instance, List<string> columns, string function, List<DataSchemaItem> schema)
        {
            if (!string.IsNullOrEmpty(function))
            {
                // ReSharper disable PossibleNullReferenceException
                // ReSharper disable MaximumChainedReferences

                var schemaLookup = schema.ToDictionary(k => k.ColumnName);

                foreach (var valueColumn in columns)
                {
                    var valueColumnName = valueColumn;

                    // Sum,Count,Min,Max,First,Last,Mean
                    switch (function.ToLower())
                    {
                        // Sum and Count get no type argument, so the reader receives only name,
                        // function and source column.
                        case "sum":
                            valueColumnName = $"SumOf{valueColumn}";
                            analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        case "count":
                            valueColumnName = $"CountOf{valueColumn}";
                            analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        // Min through Last pass the data type when it is known, since their result
                        // has the source column's type.
                        case "min":
                            valueColumnName = $"MinOf{valueColumn}";
                            if (schemaLookup.TryGetValue(valueColumn, out var dataSchemaItemMin))
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn, dataSchemaItemMin.DataType.Name });
                            else
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        case "max":
                            valueColumnName = $"MaxOf{valueColumn}";
                            if (schemaLookup.TryGetValue(valueColumn, out var dataSchemaItemMax))
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn, dataSchemaItemMax.DataType.Name });
                            else
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        case "first":
                            valueColumnName = $"FirstOf{valueColumn}";
                            if (schemaLookup.TryGetValue(valueColumn, out var dataSchemaItemFirst))
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn, dataSchemaItemFirst.DataType.Name });
                            else
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        case "last":
                            valueColumnName = $"LastOf{valueColumn}";
                            if (schemaLookup.TryGetValue(valueColumn, out var dataSchemaItemLast))
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn, dataSchemaItemLast.DataType.Name});
                            else
                                analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                        // For an unrecognised function the result column keeps the source column's
                        // name.
                        default:
                            analysisProvider.InvokeMember("AddValueColumn", DefaultMethodBinding, null, instance, new object[] { valueColumnName, function, valueColumn });
                            break;
                    }
                    
                }
                // ReSharper restore MaximumChainedReferences
                // ReSharper restore PossibleNullReferenceException
            }
        }

        /// <summary>
        /// Public instance methods only. Unlike the constructor call, this binding does not reach
        /// non-public methods.
        /// </summary>
        private static BindingFlags DefaultMethodBinding = BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod;
    }
}
