/// <summary>
/// Holds a project item's index, label and description, each read and written through a get and set
/// pair with no checks.
/// </summary>
internal sealed class ProjectItem
{
    private int index;
    private string label;
    private string description;

    public int GetIndex()
    {
        return index;
    }

    public void SetIndex(int value)
    {
        index = value;
    }

    public string GetLabel()
    {
        return label;
    }

    public void SetLabel(string value)
    {
        label = value;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }
}
