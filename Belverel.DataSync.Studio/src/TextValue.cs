/// <summary>
/// A TextValueBase whose text starts as a fixed looked-up string.
/// </summary>
internal sealed class TextValue : TextValueBase
{
  public TextValue()
  {
    this.SetText(StringLookup.o(-85493223));
  }
}
