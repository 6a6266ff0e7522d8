/// <summary>
/// A project node holding only the text passed to its base constructor.
/// </summary>
internal sealed class ValidationError : ProjectNode
{
    public ValidationError(string text) : base(text)
    {
    }
}
