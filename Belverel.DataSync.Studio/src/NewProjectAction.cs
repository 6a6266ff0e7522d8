/*
 * Starts a new project. When there are unsaved changes, it first runs an action picked by lookup
 * and gives up unless that action succeeds. The new project then starts with its dirty flag
 * cleared.
 */
using Belverel.DataSync.Studio.Actions;

internal sealed class NewProjectAction : ActionBase
{
    public override ActionResult2 Execute(IUIContext context)
    {
        if (context.IsDirty() && ProviderFactory.Create(StringLookup.o(-85466100)).Execute(context) != ActionResult2.Success)
        {
            return ActionResult2.Failure;
        }

        context.NewProject(string.Empty, string.Empty, string.Empty, true, true, false, string.Empty, true, false, null, null, null);
        context.Dirty(false);

        return ActionResult2.Success;
    }
}
