/*
 * Opens a project from a stored path: if the current project is dirty it runs the close action
 * first, then loads the file, clears the dirty flag and records the path as recent.
 */
using Belverel.DataSync.Studio.Interfaces;

namespace Belverel.DataSync.Studio.Actions
{
    internal class ActionFileOpenRecent : UIAction
    {
        public string FileName { get; private set; }

        public ActionFileOpenRecent(string fileName)
        {
            this.FileName = fileName;
        }

        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            if (state.IsDirty())
            {
                // Any result other than success from closing stops the open and reports failure.
                if (ActionFactory.GetAction("File.Close").ExecuteAppAction(state) != UIActionResult.Success)
                    return UIActionResult.Failure;
            }

            // The cast requires the main form to implement IProjectLoading, or it throws.
            var loader = new ProjectLoader((IProjectLoading)state.MainForm, state.MainForm);
            loader.Load(this.FileName);

            // Cleared after loading, since the newly loaded project has no unsaved edits yet.
            state.Dirty(false);
            state.RecentManager.AddProjectFile(this.FileName);

            return UIActionResult.Success;
        }
    }
}
