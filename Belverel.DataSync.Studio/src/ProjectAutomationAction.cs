/*
 * Opens the project automation window through the UI context and always reports success.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class ProjectAutomationAction : ActionBase
{
 public ProjectAutomationAction()
 {
 }

 public override ActionResult2 Execute(IUIContext context)
 {
  context.ShowProjectAutomationWindow();
  return ActionResult2.Success;
 }
}
