/// <summary>
/// A project node whose details are set to scheduled mode when it is constructed.
/// </summary>
internal sealed class ScheduledItem : ProjectNode
{
    public ScheduledItem(string text) : base(text)
    {
        this.SetDetails(ActionMode.Scheduled);
    }
}
