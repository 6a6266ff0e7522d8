/*
 * Creates an Azure table destination from the schema loaded on side A. After checking that a
 * source exists, it copies the schema and lets the user pick a connection, a table name and the
 * partition and row key columns in a dialog. It then builds a provider parameter list from the
 * remaining columns with narrowed types, creates the reader by reflection, initializes it and
 * loads it as the destination. Last, it renames the copy's B columns and loads that copy as the
 * map. Any exception is shown in a message box.
 */
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionCreateAzureTable : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, "To create an Azure Table Datasource you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
            }

            try
            {
                var registrys = Project.Current.ConnectionRegistry;
                // Column renames for side B are made on this copy, so the live schema is untouched
                // until LoadMap at the end.
                var cols = state.GetDataSchema(true).Copy();

                using (var fad = new FCreateAzureTable(registrys.Items.Values, cols))
                {
                    if (fad.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        // The list starts with the registry key and table name; each other column
                        // is then added as a "name;type" entry.
                        var provider = new List<ProviderParameter>
                                       {
                                           new ProviderParameter("RegistryKey", fad.Connection),
                                           new ProviderParameter("TableName", fad.TableName)
                                       };

                        // The column list is read from the live schema here, while the renames
                        // below go to cols.
                        foreach (var item in state.GetDataSchema(true).Map)
                        {
                            // Partition and row keys are mapped to the Azure system properties
                            // below, so they are not listed as ordinary columns.
                            if (!item.ColumnDisplayNameA.Equals(fad.PartitionKey) && !item.ColumnDisplayNameA.Equals(fad.RowKey))
                            {
                                // For example, a Decimal column shown as Price becomes the entry
                                // "Price;System.Double".
                                provider.Add(new ProviderParameter("Column", $"{item.ColumnDisplayNameA};{DSType(item.DataType).FullName}"));
                            }
                        }

                        // Use reflection to load Azure provider code.
                        var readerType = Type.GetType("Belverel.DataSync.Providers.Azure.AzureTableDataSourceReader, Belverel.DataSync.Providers.Azure");
                        // If the assembly is not found, readerType is null; if the object is not
                        // an IDataSourceReader, input is null. Either way the next call throws,
                        // and the catch shows the message.
                        var input = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;
                        
                        // Required Initialization
                        input.Initialize(state.GetSecurityService());
                        // Provider parameters, including RegistryKey, are passed after the
                        // security service.
                        input.Initialize(provider);

                        var regInput = input as IDataSourceRegistry;

                        // Use the Registry to Initialize
                        if (regInput != null && !String.IsNullOrEmpty(regInput.RegistryKey))
                        {
                            // Only a reader that takes a registry and has a non-empty key is
                            // initialized from the connection registry.
                            regInput.InitializeFromRegistry(registrys);
                        }

                        // The destination is loaded before the map that names its columns.
                        state.LoadDataDestination(input);

                        foreach (var item in cols.Map)
                        {
                            if (item.ColumnDisplayNameA.Equals(fad.PartitionKey))
                            {
                                // Azure table rows always carry PartitionKey and RowKey, so the
                                // chosen columns are renamed to those.
                                item.ColumnNameB = "PartitionKey";
                                continue;
                            }
                            if (item.ColumnDisplayNameA.Equals(fad.RowKey))
                            {
                                item.ColumnNameB = "RowKey";
                                continue;
                            }
                            
                            // Every column other than the two keys keeps A's column name on side
                            // B.
                            item.ColumnNameB = item.ColumnNameA;
                        }

                        state.LoadMap(cols);
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the check at the top, this box is shown without the main form as its
                // owner.
                MessageBox.Show(e.Message, Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Failure is returned even after a successful load, as in the SimpleDB action.
            return UIActionResult.Failure;
        }

        /// <summary>
        /// Same type narrowing as the SimpleDB action: decimal and single become Double, byte and
        /// short become int, unknown types become String.
        /// </summary>
        private Type DSType(Type t)
        {
            // The switch matches FullName exactly, so a nullable type such as int? has a different
            // name and falls to String, as do SByte and the unsigned integer types.
            switch (t.FullName)
            {
                case "System.Byte[]":
                    return typeof(Byte[]);
                case "System.Boolean":
                    return typeof(bool);
                case "System.DateTime":
                    return typeof(DateTime);
                case "System.Single":
                case "System.Double":
                case "System.Decimal":
                    return typeof(Double);
                case "System.Guid":
                    return typeof(Guid);
                case "System.Byte":
                case "System.Int16":
                case "System.Int32":
                    return typeof(int);
                case "System.Int64":
                    return typeof(long);
                default:
                    return typeof(String);
            }
        }
    }
}
