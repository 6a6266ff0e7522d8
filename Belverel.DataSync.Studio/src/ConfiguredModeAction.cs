/// <summary>
/// Project node built from the given text, with its details set to ActionMode.Actions.
/// </summary>
internal sealed class ConfiguredModeAction : ProjectNode
{
    public ConfiguredModeAction(string text)
        : base(text)
    {
        this.SetDetails(ActionMode.Actions);
    }
}
