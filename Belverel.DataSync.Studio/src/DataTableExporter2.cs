/*
 * Asks the user for a target path with a save dialog and writes the given table there as XML;
 * cancelling the dialog writes nothing.
 */
using Belverel.DataSync;
using System.Windows.Forms;
using System;

internal sealed class DataTableExporter2 {
    public void ExportToXml(DataTableStore table) {
        try {
            var dialog = new SaveFileDialog();
            try {
                dialog.CheckPathExists = true;
                dialog.FileName = string.Format(StringLookup.o(-85468917), StringLookup.o(-85468903));
                dialog.Filter = StringLookup.o(-85468910);
                if (dialog.ShowDialog() == DialogResult.OK) table.WriteXml(dialog.FileName);
            }
            finally {
                ((IDisposable)dialog).Dispose();
            }
        }
        catch (Exception ex) {
            // Any failure, whether from the dialog or from WriteXml, is shown in an error box
            // instead of reaching the caller.
            MessageBox.Show(ex.Message, Resources2.ErrorTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
