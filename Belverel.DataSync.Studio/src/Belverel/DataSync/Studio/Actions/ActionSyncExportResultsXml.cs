/*
 * Exports the current data-compare change set to an XML file at a path the user picks. After the
 * dialog returns OK, any existing file at that path is deleted, and
 * DataCompareChangeSetXmlSerializer writes the change set returned by GetSyncChanges.
 */
using Belverel.DataSync.Engine;
using Belverel.DataSync.Studio.Properties;

using System;

using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionSyncExportResultsXml : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            try
            {
                using (var saveFile = new SaveFileDialog())
                {
                    saveFile.CheckPathExists = true;
                    saveFile.FileName = string.Format("{0}.xml", "Results");
                    saveFile.Filter = "XML Documents (*.xml)|*.xml";

                    if (saveFile.ShowDialog() == DialogResult.OK)
                    {
                        state.MainForm.Cursor = Cursors.WaitCursor;

                        if (System.IO.File.Exists(saveFile.FileName))
                        {
                            System.IO.File.Delete(saveFile.FileName);
                        }

                        var changes = state.GetSyncChanges();

                        var serializer = new DataCompareChangeSetXmlSerializer(changes.DataCompare);

                        serializer.WriteXml(saveFile.FileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error is shown in a message box and not rethrown. The finally block restores
                // the cursor, and the method still returns Success.
                MessageBox.Show(ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }

            return UIActionResult.Success;
        }
    }
}
