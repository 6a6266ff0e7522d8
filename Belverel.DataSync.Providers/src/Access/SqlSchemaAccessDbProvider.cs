namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Schema provider for an Access database: the OLE DB provider over the ACE/Jet connection
    /// string of the Access reader.
    /// </summary>
    public class SqlSchemaAccessDbProvider : SqlSchemaOleDbProvider
    {
        public SqlSchemaAccessDbProvider(string connectionString, string schema = null) : base(connectionString, schema)
        {
        }

        public override ISqlSchemaProvider Copy(string connectionString, string schema)
        {
            return new SqlSchemaAccessDbProvider(connectionString);
        }
    }
}
