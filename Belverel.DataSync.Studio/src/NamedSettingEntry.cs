/// <summary>
/// A project node that takes its label through the base constructor and has its text set right
/// after.
/// </summary>
sealed class NamedSettingEntry : ProjectNode
{
    public NamedSettingEntry(string label, string text)
        : base(label)
    {
        SetText(text);
    }
}
