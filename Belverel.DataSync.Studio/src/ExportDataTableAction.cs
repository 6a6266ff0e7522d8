/*
 * Exports the current schema's data table to a workbook file the user picks, then loads that file
 * back as the sync destination through a reader type created by reflection. It stops early with a
 * message when no source reader is set, and a cancelled dialog or any error returns Cancel.
 */
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Studio;
using Belverel.DataSync.Studio.Actions;
using System;
using System.Reflection;
using System.Windows.Forms;

internal sealed class ExportDataTableAction : ActionBase
{
    public ExportDataTableAction()
    {
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        // Without a source reader there is nothing to export, so the user is told and no dialog
        // opens.
        if (SyncSettings.GetInstance().GetSourceReader() == null)
        {
            MessageBox.Show(context.MainForm, TX.Source7003, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ActionResult2.Cancel;
        }

        try
        {
            using (SaveFileDialog sd = new SaveFileDialog())
            {
                sd.CheckPathExists = true;
                sd.FileName = string.Format(TX.Source7004, DemoData.CustomerTable);
                sd.Filter = TX.Source7005;

                if (sd.ShowDialog() == DialogResult.OK)
                {
                    ExcelExporter exporter = new ExcelExporter();

                    using (DataTableStore dataTable = context.GetDataSchema(true).GetDataTable())
                    {
                        exporter.WriteWorkbook(sd.FileName, dataTable);

                        // If the type name can't be resolved, t is null and the exception from the
                        // next call is caught below and shown.
                        Type t = Type.GetType(TX.Source7006);

                        // Creates the reader through a constructor that may be non-public; the
                        // next call then sets the property named by TX.Source7007 to the saved
                        // path.
                        object o = t.InvokeMember(t.Name,
                            BindingFlags.CreateInstance |
                            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                            null, null, null,
                            System.Globalization.CultureInfo.CurrentCulture);

                        t.InvokeMember(TX.Source7007,
                            BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public,
                            null,
                            o,
                            new object[] { sd.FileName });

                        IDataSourceReader reader = o as IDataSourceReader;
                        context.LoadDataDestination(reader);

                        return ActionResult2.Success;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        return ActionResult2.Cancel;
    }
}
