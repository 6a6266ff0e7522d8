using System;
using System.IO;
using System.Windows.Forms;

namespace Belverel.DataSync.Run.Actions
{
    /// <summary>
    /// File.Open: opens a solution (.dsrun) or adds a project (.dsprj) as a Data Sync step.
    /// </summary>
    class ActionFileOpen : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            using (OpenFileDialog f = new OpenFileDialog())
            {
                f.Filter = "Data Sync Run Files (*.dsrun)|*.dsrun|Data Sync Project Files (*.dsprj)|*.dsprj";
                f.CheckFileExists = true;
                f.CheckPathExists = true;
                f.Title = "Open Project";

                if (f.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    return OpenFile(state, f.FileName);
                }
            }
            return UIActionResult.Failure;
        }

        public UIActionResult OpenFile(IUIContext state, String fileName)
        {
            String extension = Path.GetExtension(fileName).ToLower();

            switch (extension)
            {
                case ".dsrun":
                    // Unsaved work goes through File.Close first, as in File.New.
                    if (state.Dirty && ActionFactory.GetAction("File.Close").ExecuteAppAction(state) != UIActionResult.Success)
                        return UIActionResult.Failure;
                    state.OpenSolution(fileName, null);
                    break;
                case ".dsprj":
                    state.OpenProject(fileName);
                    break;
                default:
                    throw new ArgumentException("Unknown FileType");
            }
            state.UpdateProjectView();
            return UIActionResult.Success;
        }
    }

    /// <summary>
    /// File.OpenProject: shows the selected step's configuration editor and keeps its changes.
    /// </summary>
    class ActionFileOpenProject : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var step = state.Step;
            if (step == null)
                return UIActionResult.Failure;

            using (var form = new Form())
            {
                var editor = step.GetConfigurationUI();
                editor.Dock = DockStyle.Fill;
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Text = step.Name;
                form.Size = new System.Drawing.Size(640, 480);
                form.StartPosition = FormStartPosition.CenterParent;
                form.Controls.Add(editor);
                form.Controls.Add(ok);
                form.AcceptButton = ok;

                if (form.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    editor.SaveChanges(step);
                    state.UpdateStep(step);
                    return UIActionResult.Success;
                }
            }
            return UIActionResult.Failure;
        }
    }

    /// <summary>
    /// File.Exit: closes the main window (File.Close then decides whether it closes).
    /// </summary>
    class ActionFileExit : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.Close();
            return UIActionResult.Success;
        }
    }

    /// <summary>
    /// Project.Delete: removes the selected steps.
    /// </summary>
    class ActionProjectDelete : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            var steps = state.SelectedSteps;
            if (steps.Count == 0)
                return UIActionResult.Failure;

            state.DeleteStep(steps);
            return UIActionResult.Success;
        }
    }

    /// <summary>
    /// Log.ClearLog: empties the log view.
    /// </summary>
    class ActionLogClear : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.LogClear();
            return UIActionResult.Success;
        }
    }

    /// <summary>
    /// A command name ActionFactory does not know.
    /// </summary>
    class ActionUnknown : UIAction
    {
        private readonly string _command;

        public ActionUnknown(string command)
        {
            _command = command;
        }

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            MessageBox.Show(state.MainForm, string.Format("Unknown command [{0}].", _command), Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return UIActionResult.Failure;
        }
    }

    internal class ActionInsertExecuteCmdStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.AddStep(new Handlers.CmdStepHandler() { Name = "Run Program" });
            return UIActionResult.Success;
        }
    }

    internal class ActionInsertFileCopyStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.AddStep(new Handlers.FileCopyStepHandler() { Name = "Copy File" });
            return UIActionResult.Success;
        }
    }

    internal class ActionInsertFileDeleteStep : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            state.AddStep(new Handlers.FileDeleteStepHandler() { Name = "Delete File" });
            return UIActionResult.Success;
        }
    }
}
