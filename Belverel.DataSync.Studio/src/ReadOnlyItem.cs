/// <summary>
/// A project node whose details are set to read-only mode when it is constructed.
/// </summary>
internal sealed class ReadOnlyItem : ProjectNode
{
    public ReadOnlyItem(string text) : base(text)
    {
        this.SetDetails(ActionMode.ReadOnly);
    }
}
