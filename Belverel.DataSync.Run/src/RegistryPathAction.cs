/*
 * Lets the user pick a folder, starting from the current ProductInfo.ConnectionRegistryPath, and
 * hands the choice to the UI context. OK returns DataUpdated, and cancel returns NoAction.
 */
using System;
using System.Windows.Forms;
using Belverel.DataSync.Run.Actions;

// ReSharper disable once CheckNamespace
internal sealed class RegistryPathAction : UiAction
{
    public RegistryPathAction()
    {
    }

    public override ActionResult Execute(IUIContext context)
    {
        using (var dlg = new FolderBrowserDialog())
        {
            dlg.Description = "Select the new registry location";
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.SelectedPath = Belverel.DataSync.ProductInfo.ConnectionRegistryPath;

            if (dlg.ShowDialog(context.MainForm) == DialogResult.OK)
            {
                // The context applies the new location. This action doesn't set ProductInfo
                // itself.
                context.UpdateRegistryPath( dlg.SelectedPath );
                return ActionResult.DataUpdated;
            }
            return ActionResult.NoAction;
        }
    }
}
