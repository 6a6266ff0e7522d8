/*
 * Asks the user for an .xlsx path in a save dialog and passes the table to
 * ExcelHelper.CreateExcelFile. Cancelling writes nothing, and any exception is shown in a message
 * box instead of being passed on.
 */
using Belverel.DataSync.Studio.Properties;
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionPreviewExcel
    {
        public void WriteFile(DataTableStore dt)
        {
            try
            {
                using var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    FileName = string.Format("{0}.xlsx", "Export"),
                    Filter = "Excel Documents (*.xlsx)|*.xlsx"
                };

                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return;
               
                // CreateExcelFile deletes any existing file at the chosen path before writing.
                var excel = new ExcelHelper();
                excel.CreateExcelFile(saveFileDialog.FileName, dt);
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
