/*
 * Lets the user pick one or more project files and opens each one through the UI context, then
 * refreshes the project view once after all of them are opened. OpenFile is public and can be
 * called on its own; it chooses what to do from the file's extension.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    class ActionFileImport : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.Filter = "Data Sync Project Files (*.dsprj)|*.dsprj";
                f.CheckFileExists = true;
                f.CheckPathExists = true;
                f.Title = "Import Project";
                f.Multiselect = true;

                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    // Files open in the dialog's order. An exception from OpenFile stops the loop
                    // and skips the view refresh.
                    foreach (String fileName in f.FileNames)
                    {                       
                        OpenFile(state, fileName); 
                    }
                    state.UpdateProjectView();
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }        

        public UIActionResult OpenFile(IUIContext state, String fileName)
        {   
            // Lowercased so .DSPRJ also matches. Any other extension throws ArgumentException
            // instead of returning Failure.
            String extension = Path.GetExtension(fileName).ToLower();

            switch (extension)
            {
                case ".dsprj":
                    state.OpenProject(fileName);
                    break;
                default:
                    throw new ArgumentException("Unknown FileType");
            } 
            return UIActionResult.Success;
        }       
    }
}
