/// <summary>
/// Base class holding one mutable text string, which is null until SetText is called.
/// </summary>
internal abstract class TextValueBase
{
 private string text;

 protected TextValueBase()
 {
 }

 public string GetText()
 {
  return text;
 }

 public void SetText(string value)
 {
  text = value;
 }
}
