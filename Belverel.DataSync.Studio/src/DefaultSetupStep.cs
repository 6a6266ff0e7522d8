/// <summary>
/// A text value whose text is set once, at construction, from StringLookup.
/// </summary>
internal sealed class DefaultSetupStep : TextValueBase
{
    public DefaultSetupStep()
    {
        this.SetText(StringLookup.o(-85493205));
    }
}
