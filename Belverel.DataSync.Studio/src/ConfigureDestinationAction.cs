/*
 * Lets the user pick a data destination, but only after a source reader is loaded. A reader type
 * is created by reflection from the picker's choice and set up either from a registry key or from
 * a connection string. The configured reader is then passed to LoadDataDestination. Success comes
 * only from that path; every other exit, including any exception, returns Cancelled.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;

internal sealed class ConfigureDestinationAction : ActionBase
{
	public override ActionResult2 Execute(Belverel.DataSync.Studio.Actions.IUIContext context)
	{
		// Without a source reader in SyncSettings, the user gets an informational message and
		// nothing else runs.
		if (SyncSettings.GetInstance().GetSourceReader() == null)
		{
			MessageBox.Show(context.MainForm, StringLookup.o(-85464038), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			return ActionResult2.Cancelled;
		}
		try
		{
			IDataSourceRegistryProvider registryProvider = SyncSettings.GetInstance().GetRegistryProvider();
			DataSchema dataSchema = context.GetDataSchema(true).Copy();
			ConnectionPickerForm3 connectionPicker = new ConnectionPickerForm3(registryProvider.Items.Values, dataSchema);
			try
			{
				if (connectionPicker.ShowDialog(context.MainForm) == DialogResult.OK)
				{
					Type type = Type.GetType(StringLookup.o(-85463925));
					// NonPublic in the flags also lets a non-public constructor be used. If the
					// new object is not an IDataSourceReader, the as cast gives null and the
					// method returns Cancelled.
					IDataSourceReader dataSourceReader = type.InvokeMember(type.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture) as IDataSourceReader;
					if (dataSourceReader != null)
					{
						IDataSourceRegistry registry = dataSourceReader as IDataSourceRegistry;
						// A non-empty registry key from the picker is preferred. Only when it is
						// null or empty is a connection string formatted and assigned through a
						// property.
						if (!string.IsNullOrEmpty(connectionPicker.GetSelectedKey()))
						{
							registry.RegistryKey = connectionPicker.GetSelectedKey();
							registry.InitializeFromRegistry(SyncSettings.GetInstance().GetRegistryProvider());
						}
						else
						{
							string text = string.Format(StringLookup.o(-85463765), connectionPicker.GetConnectionString());
							type.InvokeMember(StringLookup.o(-85463757), BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, dataSourceReader, new object[1] { text });
						}
						// This call returns a string that the next call consumes, so these three
						// reflective steps must run in this order before the reader reaches the
						// context.
						string text2 = type.InvokeMember(StringLookup.o(-85463108), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, dataSourceReader, new object[2]
						{
							context.GetDataSchema(true),
							connectionPicker.GetConnectionName()
						}) as string;
						type.InvokeMember(StringLookup.o(-85463157), BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, dataSourceReader, new object[1] { text2 });
						type.InvokeMember(StringLookup.o(-85463151), BindingFlags.SetProperty | BindingFlags.Public | BindingFlags.Instance, null, dataSourceReader, new object[1] { connectionPicker.GetConnectionName() });
						context.LoadDataDestination(dataSourceReader);
						return ActionResult2.Success;
					}
				}
				return ActionResult2.Cancelled;
			}
			finally
			{
				((IDisposable)connectionPicker)?.Dispose();
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			return ActionResult2.Cancelled;
		}
	}
}
