/*
 * Adds project files (.syncproj) to the open solution, either from a list given at construction
 * or, when that list is empty, from a multi-select file dialog. Each file goes through AddFile,
 * which opens it in place if it already sits in the solution folder. Otherwise AddFile copies it
 * there, asking before it overwrites an existing copy, and then opens it by name. Any other
 * extension raises ArgumentException, which ends the loop in Execute.
 */
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

// ReSharper disable StringLiteralTypo

internal sealed class AddFilesAction : UiAction
{
    /// <summary>
    /// Files supplied up front. When the list is non-empty, Execute processes them without showing
    /// any dialog, and GetError returns this same list.
    /// </summary>
    private readonly IList<string> _files = new List<string>();

    public AddFilesAction()
    {
    }

    public AddFilesAction(IEnumerable<string> sources)
    {
        // Copies the sequence, so later changes to the caller's collection do not affect this
        // action.
        _files = new List<string>(sources);
    }

    public IList<string> GetError()
    {
        return _files;
    }

    public override ActionResult Execute(IUIContext context)
    {
        // A non-empty list selects the headless path, which does not call UpdateProjectView as the
        // dialog path does.
        if (GetError().Any())
        {
            // Headless Mode.
            foreach (var source in GetError())
            {
                AddFile(context, source);
            }

            return ActionResult.Continue;
        }

        using (var dialog = new OpenFileDialog())
        {
            dialog.Filter = @"Project files (*.syncproj)|*.syncproj";
            dialog.CheckFileExists = true;
            dialog.CheckPathExists = true;
            dialog.Title = @"Open Project";
            dialog.Multiselect = true;

            // Closing or cancelling the dialog falls through to ActionResult.Cancel.
            if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                foreach (var filename in dialog.FileNames)
                {
                    AddFile(context, filename);
                }

                context.UpdateProjectView();

                return ActionResult.Continue;
            }
        }

        return ActionResult.Cancel;
    }

    public ActionResult AddFile(IUIContext context, string source)
    {
        var project = new FileInfo(source);

        // ToLower makes the check case-insensitive, so "A.SYNCPROJ" is accepted.
        if (project.Extension.ToLower() == ".syncproj")
        {
            // Compares full paths, so a file already inside the solution folder is opened directly
            // and is not copied onto itself.
            if (project.Directory.FullName == new DirectoryInfo(context.Solution.SolutionPath).FullName)
            {
                context.OpenProject(project.Name);

                return ActionResult.Continue;
            }

            var destFileName = Path.Combine(context.Solution.SolutionPath, project.Name);

            if (File.Exists(destFileName))
            {
                var overwrite = @"The project " + project.Name + @" already exists in this solution at " + context.Solution.SolutionPath + @" - Do you want to overwrite?";

                // Answering No keeps the existing file, but either answer opens the project of
                // that name.
                if (MessageBox.Show(context.MainForm, overwrite, @"Overwrite File", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                {
                    File.Copy(source, destFileName, true);
                }

                context.OpenProject(project.Name);

                return ActionResult.Continue;
            }

            File.Copy(source, destFileName);
            context.OpenProject(project.Name);

            return ActionResult.Continue;
        }

        // Reached for any other extension; in Execute this stops the remaining files from being
        // added.
        throw new ArgumentException(@"Invalid Solution File Type");
    }
}
