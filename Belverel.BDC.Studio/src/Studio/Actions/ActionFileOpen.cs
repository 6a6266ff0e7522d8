/*
 * Lets the user pick a project file and loads it as the current project, then rebuilds the design
 * canvas and, if the project has a connection, the schema view. ExecuteAppAction only runs the
 * file dialog, while OpenProject does the loading and can also be called directly with a path. On
 * any exception the message is shown and the environment is reset again.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

using Belverel.BDC.Common;
using Belverel.BDC.Studio.Properties;

namespace Belverel.BDC.Studio.Actions
{
    internal class ActionFileOpen : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.CheckPathExists = true;
                f.CheckFileExists = true;
                f.Filter = Resources.ProjectFileFilter;
                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    OpenProject(state, f.FileName);
                }
            }
            return UIActionResult.Success;
        }


        public void OpenProject(IUIContext state, string fileName)
        {
            state.MainForm.Cursor = Cursors.WaitCursor;

            try
            {
                // The reset runs before Load, so a failed Load ends in the catch with the same
                // cleared environment.
                state.ResetEnvironment();

                Project.Current = Project.Load(fileName);

                // Matches each saved design-view location to an entity by Name. A location with no
                // matching entity is skipped, and if names repeat, only the first matching entity
                // is placed.
                foreach (EntityLocation loc in Project.Current.DesignView)
                {
                    foreach (Entity e in Project.Current.Entities)
                    {
                        if (e.Name == loc.Name)
                        {
                            state.Canvas.AddToCanvas(e, loc.X, loc.Y, loc.Width, loc.Height);
                            break;
                        }
                    }
                }
                Project.Current.Connection = Project.Current.Connection; // Reset the Connection
                state.CurrentFileName = fileName;

                // Only a project with a non-null connection gets its schema refreshed and moves
                // the app to Connected.
                if (Project.Current.Connection != null)
                {
                    state.RefreshSchemaView();
                    state.CurrentState = APP_STATE.Connected;
                }
                state.UpdateApplicationStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show (state.MainForm, "Error: \n\n" + ex.Message, Resources.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                state.ResetEnvironment();
            }
            finally
            {
                state.MainForm.Cursor = Cursors.Default;
            }
        }
    }
}
