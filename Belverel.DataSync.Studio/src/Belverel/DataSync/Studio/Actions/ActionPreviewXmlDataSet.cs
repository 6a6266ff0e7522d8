/*
 * Asks the user for an .xml path and has the table store write its own XML there. A cancelled
 * dialog writes nothing, and any exception is shown in an error message box.
 */
using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionPreviewXmlDataSet
    {           
        public void WriteFile(DataTableStore dt)
        {
            try
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.CheckPathExists = true;                   
                    // The interpolation yields the default name "Data.xml".
                    dialog.FileName = $"{"Data"}.xml";
                    dialog.Filter = "Xml Documents (*.xml)|*.xml";

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        dt.WriteXml(dialog.FileName);
                    }
                }                                  
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
