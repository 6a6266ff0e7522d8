/*
 * Opens a fixed web page through the shell's default handler. A Win32Exception from the launch
 * returns Failed instead of propagating, and other exceptions are not caught.
 */
using Belverel.DataSync.Studio.Actions;
using System.ComponentModel;
using System.Diagnostics;

sealed class OpenUrlAction : ActionBase
{
    public OpenUrlAction() : base()
    {

    }

    public override ActionResult2 Execute(IUIContext context)
    {
        try
        {
            Process.Start(new ProcessStartInfo() { FileName = "http://docs.bridelor.io/visual-studio-project-template", UseShellExecute = true });
        }
        catch (Win32Exception)
        {
            return ActionResult2.Failed;
        }

        return ActionResult2.Success;
    }
}
