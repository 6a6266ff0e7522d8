/*
 * Holds a DataSchema, a label and a name through get and set pairs, with no checks on any of them.
 */
using Belverel.DataSync;

internal sealed class SchemaContext
{
    private DataSchema _schema;
    private string _label;
    private string _name;

    /// <summary>
    /// The name starts as "Default", while the schema and label stay null until they are set.
    /// </summary>
    public SchemaContext()
    {
        this.SetName("Default");
    }

    public DataSchema GetSchema()
    {
        return _schema;
    }

    public void SetSchema(DataSchema value)
    {
        _schema = value;
    }

    public string GetLabel()
    {
        return _label;
    }

    public void SetLabel(string value)
    {
        _label = value;
    }

    public string GetName()
    {
        return _name;
    }

    public void SetName(string value)
    {
        _name = value;
    }
}
