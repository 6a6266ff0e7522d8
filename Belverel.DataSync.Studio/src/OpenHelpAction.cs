/*
 * Shows the main form and an N8 dialog over it. Only when the dialog returns OK does it start,
 * through the shell, the path made from AppContext.o().amy() and a looked-up name.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenHelpAction : ActionBase
{
 public OpenHelpAction()
 {
 }

 public override ActionResult2 Execute(IUIContext context)
 {
  context.MainForm.Show();
  using (N8 dialog = new N8())
  {
   if (dialog.ShowDialog(context.MainForm) == DialogResult.OK)
   {
    Process.Start(new ProcessStartInfo(Path.Combine(AppContext.o().amy(), StringLookup.o(-85465621)))
    {
     // Shell execution opens the path with its associated program rather than as an executable.
     UseShellExecute = true,
     LoadUserProfile = true
    });
    return ActionResult2.Success;
   }
  }
  return ActionResult2.Cancel;
 }
}
