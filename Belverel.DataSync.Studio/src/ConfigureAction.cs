/*
 * Sets up a destination that mirrors the current source. It shows a dialog over the registered
 * connections and a copy of the schema. From the user's choices it builds provider parameters and
 * creates a reader by reflection, then initialises it with the UI context's services. It loads
 * that reader as the destination and loads the copied map with each B column name set to its A
 * name. Any failure is shown in a message box, and the action always reports Handled.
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

internal sealed class ConfigureAction : ActionBase
{
  public ConfigureAction()
  {
  }

  public override ActionResult2 Execute(IUIContext context)
  {
    if (SyncSettings.GetInstance().GetSourceReader() == null)
    {
      MessageBox.Show((IWin32Window) context.MainForm, StringLookup.o(-85459654), Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
      return ActionResult2.Handled;
    }
    try
    {
      IDataSourceRegistryProvider sourceRegistryProvider = SyncSettings.GetInstance().GetRegistryProvider();
      // The dialog works on a copy, so cancelling leaves the live schema untouched. Only the copy
      // is loaded later.
      DataSchema copy = context.GetDataSchema(true).Copy();
      using (ConnectionColumnDialog dialog = new ConnectionColumnDialog((IEnumerable<ConnectionRegistryItem>) sourceRegistryProvider.Items.Values, copy))
      {
        if (dialog.ShowDialog((IWin32Window) context.MainForm) == DialogResult.OK)
        {
          List<ProviderParameter> providerParameterList = new List<ProviderParameter>();
          providerParameterList.Add(new ProviderParameter(StringLookup.o(-85459547), dialog.GetSelectedConnectionKey()));
          providerParameterList.Add(new ProviderParameter(StringLookup.o(-85459529), dialog.GetEnteredName()));
          providerParameterList.Add(new ProviderParameter(StringLookup.o(-85459574), dialog.GetSelectedColumn()));
          // This loop reads the live schema, not the copy. Every column except the one picked in
          // the dialog becomes a parameter that holds its name and its mapped type's full name.
          foreach (DataSchemaItem dataSchemaItem in context.GetDataSchema(true).Map)
          {
            if (!dataSchemaItem.ColumnDisplayNameA.Equals(dialog.GetSelectedColumn()))
              providerParameterList.Add(new ProviderParameter(StringLookup.o(-85460371), string.Format(StringLookup.o(-85460384), (object) dataSchemaItem.ColumnDisplayNameA, (object) this.GetMappedType(dataSchemaItem.DataType).FullName)));
          }
          // If Type.GetType finds no type, or the new object is not an IDataSourceReader, a
          // NullReferenceException follows. The catch below shows it as an error message.
          Type readerType = Type.GetType(StringLookup.o(-85460362));
          IDataSourceReader instance = readerType.InvokeMember(readerType.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, (Binder) null, (object) null, (object[]) null, CultureInfo.CurrentCulture) as IDataSourceReader;
          // The reader gets the token store, security service, value store, project properties and
          // then the parameters, in that order. The registry step comes after all of them.
          instance.Initialize(context.GetTokenStoreService());
          instance.Initialize(context.GetSecurityService());
          instance.Initialize(context.GetValueStoreService());
          instance.Initialize(context.ProjectProperties);
          instance.Initialize((IEnumerable<ProviderParameter>) providerParameterList);
          if (instance is IDataSourceRegistry dataSourceRegistry && !string.IsNullOrEmpty(dataSourceRegistry.RegistryKey))
            dataSourceRegistry.InitializeFromRegistry(sourceRegistryProvider);
          context.LoadDataDestination(instance);
          // Sets each B column name to its A name, so every column maps onto the same name in the
          // new destination.
          foreach (DataSchemaItem dataSchemaItem in copy.Map)
            dataSchemaItem.ColumnNameB = dataSchemaItem.ColumnNameA;
          context.LoadMap(copy);
        }
      }
    }
    catch (Exception ex)
    {
      MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
    }
    return ActionResult2.Handled;
  }

  /// <summary>
  /// Switches on the name length and one character to narrow the choices before doing the full
  /// comparison with looked-up names. For example, an 11-character name with 'B' at index 7 is
  /// checked against one name only. A mismatch, a null FullName or any unlisted length falls
  /// through to string.
  /// </summary>
  private Type GetMappedType(Type dataType)
  {
    string fullName = dataType.FullName;
    if (fullName != null)
    {
      switch (fullName.Length)
      {
        case 11:
          switch (fullName[7])
          {
            case 'B':
              if (fullName == StringLookup.o(-85460104))
                return typeof (int);
              break;
            case 'G':
              if (fullName == StringLookup.o(-85460114))
                return typeof (Guid);
              break;
          }
          break;
        case 12:
          switch (fullName[10])
          {
            case '1':
              if (fullName == StringLookup.o(-85460150))
                return typeof (int);
              break;
            case '3':
              if (fullName == StringLookup.o(-85460137))
                return typeof (int);
              break;
            case '6':
              if (fullName == StringLookup.o(-85460192))
                return typeof (long);
              break;
          }
          break;
        case 13:
          switch (fullName[7])
          {
            case 'B':
              if (fullName == StringLookup.o(-85460246))
                return typeof (byte[]);
              break;
            case 'D':
              if (fullName == StringLookup.o(-85460286))
                return typeof (double);
              break;
            case 'S':
              if (fullName == StringLookup.o(-85460234))
                return typeof (double);
              break;
          }
          break;
        case 14:
          switch (fullName[7])
          {
            case 'B':
              if (fullName == StringLookup.o(-85460306))
                return typeof (bool);
              break;
            case 'D':
              if (fullName == StringLookup.o(-85460299))
                return typeof (double);
              break;
          }
          break;
        case 15:
          if (fullName == StringLookup.o(-85460352))
            return typeof (DateTime);
          break;
      }
    }
    return typeof (string);
  }
}
