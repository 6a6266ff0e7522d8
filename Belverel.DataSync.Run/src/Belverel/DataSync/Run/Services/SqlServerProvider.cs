namespace SqlSchemaNavigator.Database.Providers.SqlClient
{
    /// <summary>
    /// The SQL Server provider of the schema navigator; ExecuteSQLStepHandler compares a step's
    /// provider invariant name with NAME and then uses Microsoft.Data.SqlClient's factory.
    /// </summary>
    internal static class SqlServerProvider
    {
        public const string NAME = "Microsoft.Data.SqlClient";
    }
}
