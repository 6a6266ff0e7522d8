/*
 * Shows a save dialog filled in with the current output file name. On OK it stores the chosen name
 * in the context, raises the project version and then writes the editor's document to that path
 * with native line endings. Cancelling changes nothing. Success is returned either way.
 */
using System;
using ActiproSoftware.UIStudio.Actions;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;

namespace Belverel.BDC.Studio.Actions
{
    class ActionFileSaveXml : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // Show Save to File Dialog
            using (SaveFileDialog fileDialog = new SaveFileDialog())
            {
                fileDialog.Filter = "Xml Files (*.xml)|*.xml";
                fileDialog.DefaultExt = "xml";
                fileDialog.CheckPathExists = true;
                fileDialog.FileName = state.CurrentOutputFileName;

                // The dialog is owned by the main form, so it stays modal over it.
                if (fileDialog.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    state.CurrentOutputFileName = fileDialog.FileName;

                    // Increment Project Version when saving to file from the Dev Environment
                    Project.Current.SystemProperties.IncrementVersion();

                    state.Editor.Document.SaveFile(fileDialog.FileName, LineEndStyle.Native);
                }
            }
            return UIActionResult.Success;
        }
    }
}
