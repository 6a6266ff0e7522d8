/// <summary>
/// Project node that tags itself with the Sort action mode when it is created.
/// </summary>
internal sealed class SortOrderElement : ProjectNode
{
    public SortOrderElement(string name) : base(name)
    {
        SetDetails(ActionMode.Sort);
    }
}
