/*
 * Pairs a data schema with a name. Both start null from the empty constructor and are set and read
 * through plain accessors.
 */
using Belverel.DataSync;

sealed class SchemaSelection
{
    DataSchema m_schema;
    string m_name;

    public SchemaSelection()
    {
    }

    public DataSchema GetSchema()
    {
        return m_schema;
    }

    public void SetSchema(DataSchema value)
    {
        m_schema = value;
    }

    public string GetName()
    {
        return m_name;
    }

    public void SetName(string value)
    {
        m_name = value;
    }
}
