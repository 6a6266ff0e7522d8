/*
 * Opens the file path given at construction. If the project is dirty, another action runs first,
 * and this one cancels unless that action succeeds. After ImportedFileHandler.q gets the path, the
 * project is marked clean and the path is passed to RecentManager.y.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class OpenRecentAction : ActionBase
{
 private string filePath;

 public OpenRecentAction(string filePath)
 {
  this.SetFilePath(filePath);
 }

 public string GetCapturedException()
 {
  return this.filePath;
 }

 private void SetFilePath(string value)
 {
  this.filePath = value;
 }

 public override ActionResult2 Execute(IUIContext context)
 {
  if (context.IsDirty() && ProviderFactory.Create(StringLookup.o(-85466100)).Execute(context) != ActionResult2.Success)
   return ActionResult2.Cancel;
  ImportedFileHandler handler = new ImportedFileHandler((IProjectEventListener)context.MainForm, context.MainForm);
  handler.q(this.GetCapturedException());
  context.Dirty(false);
  context.RecentManager.y(this.GetCapturedException());
  return ActionResult2.Success;
 }
}
