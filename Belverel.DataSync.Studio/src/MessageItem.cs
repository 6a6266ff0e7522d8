/// <summary>
/// A ProjectNode that adds nothing of its own and passes its text straight to the base constructor.
/// </summary>
internal sealed class MessageItem : ProjectNode
{
  public MessageItem(string snippet) : base(snippet)
  {
  }
}
