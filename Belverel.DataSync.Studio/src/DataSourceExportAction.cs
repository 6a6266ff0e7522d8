/*
 * Exports the current data source into a new project built by a reader type loaded through
 * reflection. The schema comes from the context, or from the source reader's default schema when
 * the context has none. The user picks columns in a selection form. The current project is written
 * to a temporary XML file and handed to a reflectively created instance. Then plain columns and
 * three groups of typed columns are added to it through named methods. A new project is opened
 * with that instance as its data source, and the temporary file is deleted whether or not these
 * steps succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio.Actions;

internal sealed class DataSourceExportAction : ActionBase
{
    /// <summary>
    /// Shared by every reflective method call in the class: public instance methods only.
    /// </summary>
    private static BindingFlags invokeFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod;

    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader there is nothing to export, so the user gets an information box
        // and the action stops.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, "", Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
            return ActionResult2.None;
        }

        // The context schema is preferred; an empty or missing map falls back to the source
        // reader's default schema, and the same map feeds both the form and AddColumns.
        List<DataSchemaItem> schemaMap = context.GetDataSchema(true).Map;
        if (!CollectionHelpers.ListHasItems(schemaMap))
        {
            schemaMap = SyncSettings.GetInstance().GetSourceReader().GetDefaultDataSchema(true).Map;
        }

        using (var selectionForm = new ColumnSelectionForm(schemaMap))
        {
            if (selectionForm.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                // The project XML is written to this path only for the new instance to read, and
                // the finally block below removes it.
                string projectFile = Path.Combine(Utility.GetTempPath(), string.Format("", Guid.NewGuid()));
                try
                {
                    var saveAction = new ProjectSaveAction();
                    saveAction.WriteProjectXml(context, projectFile);

                    Type type = Type.GetType("");
                    // Created through its parameterless constructor, which may be non-public, and
                    // then given the project file before any columns are added.
                    object instance = type.InvokeMember(type.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null);
                    type.InvokeMember("", invokeFlags, null, instance, new object[] { projectFile });

                    foreach (string column in selectionForm.FirstSelectedColumns())
                    {
                        type.InvokeMember("", invokeFlags, null, instance, new object[] { column });
                    }

                    // Each selected column group goes with its own type choice; a group whose
                    // choice is null or empty is skipped inside AddColumns.
                    AddColumns(type, instance, selectionForm.SecondSelectedColumns(), selectionForm.FirstTypeChoice(), schemaMap);
                    AddColumns(type, instance, selectionForm.ThirdSelectedColumns(), selectionForm.SecondTypeChoice(), schemaMap);
                    AddColumns(type, instance, selectionForm.FourthSelectedColumns(), selectionForm.ThirdTypeChoice(), schemaMap);

                    // Opens the new project before loading the data source, and marks it as not
                    // dirty so the export itself does not count as an unsaved change.
                    context.NewProject(string.Empty, string.Empty, string.Empty, true, true, false, string.Empty, true, false, null, null, null);
                    context.Dirty(false);
                    context.LoadDataSource(instance as IDataSourceReader);

                    return ActionResult2.Success;
                }
                finally
                {
                    // Runs on success and on failure, so the temporary project file never outlives
                    // the action.
                    if (File.Exists(projectFile))
                    {
                        File.Delete(projectFile);
                    }
                }
            }
        }

        return ActionResult2.None;
    }

    /// <summary>
    /// Adds each column to the instance with an expression chosen from the type choice; some
    /// choices also pass the column's data type name taken from the schema map.
    /// </summary>
    private void AddColumns(Type type, object instance, List<string> columns, string typeChoice, List<DataSchemaItem> schemaMap)
    {
        if (string.IsNullOrEmpty(typeChoice))
        {
            return;
        }

        // Keyed by ColumnName; duplicate column names in the map make ToDictionary throw before
        // any column is added.
        Dictionary<string, DataSchemaItem> itemsByName = schemaMap.ToDictionary(item => item.ColumnName);

        foreach (string column in columns)
        {
            string expression = column;
            // Only the comparison is done on the lower-case form; the original typeChoice is still
            // what gets passed to the instance.
            string choice = typeChoice.ToLower();
            bool includeDataType = false;

            if (choice == "")
            {
                expression = string.Format("", column);
            }
            else if (choice == "")
            {
                expression = string.Format("", column);
            }
            else if (choice == "")
            {
                expression = string.Format("", column);
                includeDataType = true;
            }
            else if (choice == "")
            {
                expression = string.Format("", column);
                includeDataType = true;
            }
            else if (choice == "")
            {
                expression = string.Format("", column);
                includeDataType = true;
            }
            else if (choice == "")
            {
                expression = string.Format("", column);
                includeDataType = true;
            }

            DataSchemaItem item;
            // The data type is sent only when the matched choice asks for it and the column is in
            // the schema map; otherwise the three-argument call is used.
            if (includeDataType && itemsByName.TryGetValue(column, out item))
            {
                type.InvokeMember("", invokeFlags, null, instance, new object[] { expression, typeChoice, column, item.DataType.Name });
            }
            else
            {
                type.InvokeMember("", invokeFlags, null, instance, new object[] { expression, typeChoice, column });
            }
        }
    }
}
