/*
 * Asks the user where to save, then writes the given store there as a workbook through
 * ExcelExporter. Any exception, whether from the dialog or the export, is shown in an error box
 * instead of leaving this method.
 */
using System;
using System.Windows.Forms;

internal sealed class DataTableExporter
{
    public DataTableExporter()
    {
    }

    public void Export(Belverel.DataSync.DataTableStore store)
    {
        try
        {
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.CheckPathExists = true;
                saveFileDialog.FileName = string.Format(StringLookup.o(-85462207), StringLookup.o(-85460820));
                saveFileDialog.Filter = StringLookup.o(-85462186);
                // Any result other than OK, such as Cancel, returns without writing anything.
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    new ExcelExporter().WriteWorkbook(saveFileDialog.FileName, store);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
