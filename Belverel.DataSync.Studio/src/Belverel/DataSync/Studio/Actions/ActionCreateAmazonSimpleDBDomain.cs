/*
 * Creates an Amazon SimpleDB domain destination from the current schema. A dialog picks the
 * registered connection, the domain name and the row key column, and these choices, together with
 * one column entry for each remaining schema column, become provider parameters. The reader is
 * created by reflection and initialized with the context's services, the project properties and
 * those parameters; it is filled from the connection registry when it has a key, then loaded as
 * the destination. A copy of the schema, with each column's B name set to its A name, is then
 * loaded as the map, and any exception is shown in a message box.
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
    class ActionCreateAmazonSimpleDBDomain : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, "To create an Amazon SimpleDB Domain Data source you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
            }

            try
            {
                var registrys = Project.Current.ConnectionRegistry;
                // The dialog receives this copy, and it is later loaded as the map.
                var domain = state.GetDataSchema(true).Copy();

                using (var fad = new FCreateSimpleDBDomain(registrys.Items.Values,domain))
                {
                    if (fad.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        var provider = new List<ProviderParameter>
                                       {
                                           new ProviderParameter("RegistryKey", fad.Connection),
                                           new ProviderParameter("Domain", fad.TableName),
                                           new ProviderParameter("SimpleDBNameColumn", fad.RowKey)
                                       };

                        // The row key column is left out because it is passed as
                        // SimpleDBNameColumn; each other column becomes "name;type", so a Decimal
                        // column Price gives "Price;System.Double".
                        foreach (var item in state.GetDataSchema(true).Map)
                        {
                            if (!item.ColumnDisplayNameA.Equals(fad.RowKey))
                            {
                                provider.Add(new ProviderParameter("Column", $"{item.ColumnDisplayNameA};{DSType(item.DataType).FullName}"));
                            }
                        }

                        // Use reflection to load Amazon provider code.
                        var readerType = Type.GetType("Belverel.DataSync.Providers.AmazonS3.AmazonSimpleDbDataSourceReader, Belverel.DataSync.Providers.AmazonS3");
                        // Built by reflection from a name looked up at run time; a missing
                        // assembly makes readerType null and the NullReferenceException lands in the
                        // catch.
                        var input = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;

                        // Required Initialization
                        input.Initialize(state.GetTokenStoreService());
                        input.Initialize(state.GetSecurityService());
                        input.Initialize(state.GetValueStoreService());
                        input.Initialize(state.ProjectProperties);

                        // Provider parameters are set after the services and project properties,
                        // and their RegistryKey carries the chosen connection.
                        input.Initialize(provider);

                        var regInput = input as IDataSourceRegistry;

                        // Use the Registry to Initialize
                        if (regInput != null && !String.IsNullOrEmpty(regInput.RegistryKey))
                        {
                            // When a RegistryKey is set, the reader is initialized from the
                            // project's connection registry.
                            regInput.InitializeFromRegistry(registrys);
                        }

                        state.LoadDataDestination(input);

                        foreach (var item in domain.Map)
                        {
                            // Each column maps to the same name on side B as on side A.
                            item.ColumnNameB = item.ColumnNameA;
                        }

                        state.LoadMap(domain);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the dialog, the reflection call or any Initialize call end up here.
                MessageBox.Show(e.Message , Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return UIActionResult.Failure;
        }

        /// <summary>
        /// Narrows a CLR column type to the few types the domain column entries use, matching by
        /// full name: Single, Double and Decimal become Double; Byte, Int16 and Int32 become int;
        /// Int64 becomes long; byte[], bool, DateTime and Guid are kept; anything else, including
        /// String, UInt32 or a nullable type whose full name differs, becomes String.
        /// </summary>
        private Type DSType(Type t)
        {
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
