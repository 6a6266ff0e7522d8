/// <summary>
/// ProjectNode that only passes its text to the base constructor.
/// </summary>
internal sealed class NamedTypeHolder : ProjectNode
{
    public NamedTypeHolder(string text) : base(text)
    {
    }
}
