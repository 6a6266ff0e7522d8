/*
 * Asks the user for a .cs path, saves the project there, hands the path to app.RecentManager.y,
 * then reopens the saved file. It returns Ok only after all of that; otherwise it returns Cancel.
 */
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

internal sealed class SaveAsCommand : ProjectSaveAction
{
    public SaveAsCommand() : base()
    {

    }

    public override ActionResult2 Execute(IUIContext app)
    {
        using (SaveFileDialog dialog = new SaveFileDialog())
        {
            dialog.Filter = "Code Files|*.cs";
            dialog.CheckPathExists = true;
            dialog.Title = "Save Code File";

            // Show the Dialog.
            if (dialog.ShowDialog(app.MainForm) == DialogResult.OK)
            {
                // The save has to come before the reopen below, which loads from this same path.
                this.SaveProject(app, dialog.FileName);
                app.RecentManager.y(dialog.FileName);

                var action = new OpenRegistryFileCommand();
                action.OpenRegistryFile(app, dialog.FileName);

                return ActionResult2.Ok;
            }

        }

        // This is reached when the dialog closes with anything other than OK, and nothing has been
        // written.
        return ActionResult2.Cancel;
    }
}
