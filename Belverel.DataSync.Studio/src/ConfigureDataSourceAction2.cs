/*
 * Maps the current schema onto a new SQL destination. It refuses to run without a source reader.
 * It copies the schema and shows ColumnMappingDialog over the registry's items and that copy. On
 * OK it builds provider parameters, creates and initializes the destination reader by reflection,
 * and loads it. It then rewrites the copy's B-side column names around the chosen key and match
 * columns and loads the copy as the new map. Every path returns Cancelled; an exception is shown
 * in a message box instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Actions;

internal sealed class ConfigureDataSourceAction2 : ActionBase
{
	public ConfigureDataSourceAction2()
	{
	}

	public override ActionResult2 Execute(IUIContext ui)
	{
		if (SyncSettings.GetInstance().GetSourceReader() == null)
		{
			MessageBox.Show(ui.MainForm, "Please select a source provider first", Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return ActionResult2.Cancelled;
		}
		try
		{
			IDataSourceRegistryProvider registryProvider = SyncSettings.GetInstance().GetRegistryProvider();
			// Working on a copy keeps the live schema untouched until LoadMap replaces it at the
			// end.
			DataSchema copy = ui.GetDataSchema(true).Copy();
			using (ColumnMappingDialog dialog = new ColumnMappingDialog(registryProvider.Items.Values, copy))
			{
				if (dialog.ShowDialog(ui.MainForm) == DialogResult.OK)
				{
					List<ProviderParameter> list = new List<ProviderParameter>();
					list.Add(new ProviderParameter("QueryType", dialog.GetSelectedConnection()));
					list.Add(new ProviderParameter("DataSource", dialog.GetEnteredName()));
					// Parameters come from the live schema, not the copy. Columns are matched to
					// the dialog's key and match choices by A-side display name.
					foreach (DataSchemaItem dataSchemaItem in ui.GetDataSchema(true).Map)
					{
						if (!dataSchemaItem.ColumnDisplayNameA.Equals(dialog.GetKeyColumn()) && !dataSchemaItem.ColumnDisplayNameA.Equals(dialog.GetMatchColumn()))
						{
							// Example: a column "Price" of type Decimal becomes the parameter
							// value "Price|System.Double;".
							list.Add(new ProviderParameter("Column", string.Format("{0}|{1};", dataSchemaItem.ColumnDisplayNameA, this.ColumntypeSwitch(dataSchemaItem.DataType).FullName)));
						}
					}
					Type type = Type.GetType("Belverel.DataSync.Providers.Ado.SqlDataSourceReader");
					// CreateInstance with these flags runs the type's constructor, including a
					// non-public one; the member name is ignored. The "as" cast yields null if the
					// type does not implement IDataSourceReader.
					IDataSourceReader dataSourceReader = type.InvokeMember(type.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;
					// Services and project properties are passed before the parameter list, and
					// the registry load runs only after all of them.
					dataSourceReader.Initialize(ui.GetTokenStoreService());
					dataSourceReader.Initialize(ui.GetSecurityService());
					dataSourceReader.Initialize(ui.GetValueStoreService());
					dataSourceReader.Initialize(ui.ProjectProperties);
					dataSourceReader.Initialize(list);
					IDataSourceRegistry dataSourceRegistry = dataSourceReader as IDataSourceRegistry;
					// Registry settings apply only when the reader also implements
					// IDataSourceRegistry and exposes a non-empty key.
					if (dataSourceRegistry != null && !string.IsNullOrEmpty(dataSourceRegistry.RegistryKey))
					{
						dataSourceRegistry.InitializeFromRegistry(registryProvider);
					}
					ui.LoadDataDestination(dataSourceReader);
					// The key column is marked "AlwaysSkipThisColumn" and the match column
					// "SourceRowDependantColumn". Every other column maps to its own A-side name.
					foreach (DataSchemaItem dataSchemaItem2 in copy.Map)
					{
						if (dataSchemaItem2.ColumnDisplayNameA.Equals(dialog.GetKeyColumn()))
						{
							dataSchemaItem2.ColumnNameB = "AlwaysSkipThisColumn";
						}
						else if (dataSchemaItem2.ColumnDisplayNameA.Equals(dialog.GetMatchColumn()))
						{
							dataSchemaItem2.ColumnNameB = "SourceRowDependantColumn";
						}
						else
						{
							dataSchemaItem2.ColumnNameB = dataSchemaItem2.ColumnNameA;
						}
					}
					ui.LoadMap(copy);
				}
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
		// Reached after success too, so callers cannot tell an applied mapping from a cancelled
		// one by the result.
		return ActionResult2.Cancelled;
	}

	/// <summary>
	/// Narrows a column type to the few types the Column parameter uses. Single, Double and Decimal
	/// become Double; Byte, Int16 and Int32 become Int32. Any unlisted type, such as UInt32 or
	/// String, becomes String.
	/// </summary>
	private Type ColumntypeSwitch(Type columnType)
	{
		switch (columnType.FullName)
		{
		case "System.Boolean":
			return typeof(bool);
		case "System.Byte[]":
			return typeof(byte[]);
		case "System.DateTime":
			return typeof(DateTime);
		case "System.Double":
		case "System.Single":
		case "System.Decimal":
			return typeof(double);
		case "System.Guid":
			return typeof(Guid);
		case "System.Byte":
		case "System.Int16":
		case "System.Int32":
			return typeof(int);
		case "System.Int64":
			return typeof(long);
		default:
			return typeof(string);
		}
	}
}
