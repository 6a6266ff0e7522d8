/// <summary>
/// Step that asks the settings writer to refresh and always reports Success.
/// </summary>
internal sealed class RefreshAction : ExecutionStep
{
    public RefreshAction()
    {
    }

    public override ActionResult Execute(ISettingsWriter writer)
    {
        writer.Refresh();
        return ActionResult.Success;
    }
}
