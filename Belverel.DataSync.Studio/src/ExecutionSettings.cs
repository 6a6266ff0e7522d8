/// <summary>
/// Mutable holder for a source name, a destination name, a key name and two flags. Setters store
/// values without checks; until they are set, the names are null and the flags false.
/// </summary>
internal sealed class ExecutionSettings
{
    private string _sourceName;
    private string _destinationName;
    private string _keyName;
    private bool _firstOption;
    private bool _secondOption;

    public string GetSourceName()
    {
        return _sourceName;
    }

    public void SetSourceName(string value)
    {
        _sourceName = value;
    }

    public string GetDestinationName()
    {
        return _destinationName;
    }

    public void SetDestinationName(string value)
    {
        _destinationName = value;
    }

    public string GetKeyName()
    {
        return _keyName;
    }

    public void SetKeyName(string value)
    {
        _keyName = value;
    }

    public bool GetFirstOption()
    {
        return _firstOption;
    }

    public void SetFirstOption(bool value)
    {
        _firstOption = value;
    }

    public bool GetSecondOption()
    {
        return _secondOption;
    }

    public void SetSecondOption(bool value)
    {
        _secondOption = value;
    }
}
