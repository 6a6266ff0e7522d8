/*
 * Saves the current project, asking for a file name through a save dialog only when none is set
 * yet. Cancelling the dialog saves nothing but still returns Success.
 */
using System;
using System.Windows.Forms;


namespace Belverel.BDC.Studio.Actions
{
    class ActionFileSave : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (!String.IsNullOrEmpty(state.CurrentFileName) )
            {
                SaveProject(state, state.CurrentFileName);
            }
            else
            {
                using (SaveFileDialog sd = new SaveFileDialog())
                {
                    sd.CheckPathExists = true;
                    sd.Filter = Studio.Properties.Resources.ProjectFileFilter;

                    if (sd.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        state.CurrentFileName = sd.FileName;
                        // Storing the chosen name first means later saves go straight to
                        // SaveProject without prompting.
                        SaveProject(state, state.CurrentFileName);
                    }
                }
            }

            state.UpdateApplicationStatus();

            return UIActionResult.Success;
        }

        protected void SaveProject(IUIContext state, String fileName)
        {
            Project.Current.Connection = Project.Current.Connection;
            // Captures the canvas layout into the project before writing, so it is saved along
            // with the data.
            Project.Current.DesignView = state.Canvas.GetDesignView();
            Project.Current.Save(fileName);
            state.CurrentFileName = fileName;
        }
    }
}
