/*
 * Creates a CSV destination from the schema loaded on side A. It asks for a file path and writes a
 * header line of the schema's column display names to that file. It then creates the CSV reader by
 * reflection, sets its FileName and loads it as the data destination. Success is returned only
 * after that load; a cancelled dialog or any exception gives Failure, and exceptions are shown in
 * a message box.
 */
using Belverel.DataSync.Interfaces;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync.Providers;

namespace Belverel.DataSync.Studio.Actions
{
	internal class ActionCreateCSVFile : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (Project.Current.SourceData == null)
            {
                MessageBox.Show(state.MainForm, "To create a CSV Datasource you must first load your data source into Data Source (A).", Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return UIActionResult.Failure;
            }

            try
            {
                using (var sv = new SaveFileDialog())
                {
                    sv.CheckPathExists = true;
                    // Offers a name like Export.csv as the default.
                    sv.FileName = $"{"Export"}.csv";
                    sv.Filter = @"CSV Files (*.csv)|*.csv|TXT Files (*.txt)|*.txt|All Files (*.*)|*.*";

                    if (sv.ShowDialog() == DialogResult.OK)
                    {
                        // The table is only used for its column list. The write below replaces any
                        // file already at the chosen path.
                        using( var dataTable = state.GetDataSchema(true).GetDataTable() )
                        {
                            // Only a header line of display names is written, with no quoting, so
                            // a name holding a comma splits into two columns.
                            File.WriteAllText(sv.FileName, String.Join(",", dataTable.Columns.Select(p => p.DisplayName)));

                            // The reader comes from the main providers assembly. A null readerType
                            // makes the next line throw into the catch.
                            var readerType = Type.GetType("Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers");
                            var instance = readerType.InvokeMember(readerType.Name, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, null, null, CultureInfo.CurrentCulture);
                            // The file name is set by reflection because the CSV reader type is
                            // only found by name at run time.
                            readerType.InvokeMember("FileName", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public, null, instance, new object[] { sv.FileName });
                            
                            // If the instance does not implement IDataSourceReader, this is null.
                            var reader = instance as IDataSourceReader;

                            state.LoadDataDestination( reader );

                            // Returning here still disposes the table and the dialog through the
                            // using blocks.
                            return UIActionResult.Success;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Studio.Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // Reached when the save dialog is cancelled or an exception was shown.
            return UIActionResult.Failure;
        }

    }
}
