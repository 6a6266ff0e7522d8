/*
 * Exports the current data schema's table to a new .xlsx file chosen by the user and loads that
 * file as the destination through an OpenXML reader. ExcelHelper writes the file; the reader is
 * then created by reflection from its own assembly and given the path through its FileName
 * property. The data table is disposed when its using block ends, including on the return inside
 * it, after the reader has been loaded. Errors are shown in a message box and give Failure.
 */
using System;
using System.Reflection;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionCreateOpenXmlExcelSheet : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {

                System.Windows.Forms.MessageBox.Show(state.MainForm, @"To create an Open Xml Excel Datasource you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);

                return UIActionResult.Failure;
            }

            try
            {
                using (System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
                {
                    dlg.CheckPathExists = true;
                    dlg.FileName = String.Format("{0}.xlsx", "Export");
                    dlg.Filter = "Excel Documents (*.xlsx)|*.xlsx";

                    if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ExcelHelper excelHelper = new ExcelHelper();

                        using (var dt = state.GetDataSchema(true).GetDataTable())
                        {
                            excelHelper.CreateExcelFile(dlg.FileName, dt);

                            // The type is resolved by its assembly-qualified name; if the assembly
                            // can't be found the type is null and the next call throws, ending in
                            // the message box below.
                            Type commandRunner = System.Type.GetType("Belverel.DataSync.Providers.OpenXML.OpenXMLDataSourceReader, Belverel.DataSync.Providers.OpenXML");

                            object command = commandRunner.InvokeMember(commandRunner.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, System.Globalization.CultureInfo.CurrentCulture);

                            commandRunner.InvokeMember("FileName", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public, null, command, new object[] { dlg.FileName });

                            var datasource = command as IDataSourceReader;

                            state.LoadDataDestination(datasource);

                            return UIActionResult.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message, Properties.Resources.ApplicationName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }

            return UIActionResult.Failure;
        }
    }
}
