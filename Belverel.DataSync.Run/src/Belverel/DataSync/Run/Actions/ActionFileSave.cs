/*
 * Saves the current solution's steps to an XML project file. It shows a save dialog only when the
 * solution has no file name yet. ExecuteAppAction picks the path, and SaveProject writes a
 * Project/Steps document with one Step element per handler, then reports the saved name back to
 * the context.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Actions
{
    class ActionFileSave : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // A null or empty name means the solution was never saved. Cancelling the dialog skips
            // both returns inside and ends in Failure.
            if (string.IsNullOrEmpty(state.Solution.SolutionFileName))
            {
                using (var dialog = new SaveFileDialog())
                {
                    dialog.Filter = "Data Sync Run Files (*.dsrun)|*.dsrun";
                    dialog.CheckPathExists = true;
                    dialog.Title = "Save Project";

                    if (dialog.ShowDialog(state.MainForm) == DialogResult.OK)
                    {
                        SaveProject(state, dialog.FileName);
                        return UIActionResult.Success;
                    }
                }
            }
            else
            {
                SaveProject(state, state.Solution.SolutionFileName);
                return UIActionResult.Success;
            }

            return UIActionResult.Failure;
        }
        protected void SaveProject(IUIContext state, string fileName)
        {
            XmlTextWriter xw = null;
            try
            {
                // The parameterless UTF8Encoding constructor writes no byte order mark.
                xw = new XmlTextWriter(fileName, new UTF8Encoding());
                xw.Formatting = Formatting.Indented;
                // Passing true marks the XML declaration as standalone="yes".
                xw.WriteStartDocument(true);
                xw.WriteStartElement("Project");
                xw.WriteStartElement("Steps");

                foreach (IStepHandler handler in state.Solution.Steps)
                {
                    // A step not yet run has no context; its config encrypts secrets through the context's security service.
                    if (handler.ExecutionContext == null)
                        handler.ExecutionContext = new NullExecutionContext(state.Solution, state.ApplicationSettings, state.SecurityService);

                    xw.WriteStartElement("Step");
                    // Writes the full type name and the assembly's simple name, e.g.
                    // "Belverel.DataSync.Run.Handlers.EmailStepHandler, AssemblyName", so the step
                    // type can be resolved later.
                    xw.WriteAttributeString("Type", string.Format("{0}, {1}", handler.GetType().FullName, handler.GetType().Assembly.GetName().Name));
                    xw.WriteAttributeString("Key", handler.Key);
                    xw.WriteAttributeString("Name", handler.Name);
                    xw.WriteAttributeString("RunCondition", handler.RunCondition.ToString());
                    // WriteRaw inserts the handler's config without escaping, so GetConfig must
                    // return well-formed XML or the file becomes unreadable.
                    xw.WriteRaw(handler.GetConfig());
                    xw.WriteEndElement();
                }

                xw.WriteEndElement();
                xw.WriteEndElement();
                xw.WriteEndDocument();

                // Only reached when every element was written; an exception skips it, so the
                // solution is not marked as saved.
                state.SolutionSaved(fileName);
            }
            finally
            {
                // Closing in finally flushes and releases the file even after an exception, which
                // can leave a partly written file behind.
                if (xw != null)
                    xw.Close();

            }
        }
    }
}
