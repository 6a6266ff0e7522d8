using System.Collections.Generic;
using System.Data;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// What a schema reader offers; SqlSchemaProvider implements it for the ADO.NET providers.
    /// </summary>
    public interface ISqlSchemaProvider
    {
        List<SqlDataType> DataTypes { get; set; }
        List<string> ProviderCollection { get; set; }
        string ConnectionString { get; set; }
        string Schema { get; set; }
        string ParameterMarker { get; set; }
        string StartQuoteChar { get; set; }
        string EndQuoteChar { get; set; }

        bool ProviderSupports(string collectionName);
        DataTable GetSchema(string collectionName);
        DataTable GetSchema(string collectionName, string[] restriction);
        string GetDatabaseName();
        string GetServerName();
        ISqlSchemaProvider Copy(string connectionString, string schema);
        List<SqlColumn> LoadColumns(SqlTable table);
        List<SqlColumn> LoadColumns(SqlView view);
        DataTable GetSchemaDataTable(string sqlCmd);
        SqlDataType GetSqlDataType(int id);
        SqlDataType GetSqlDataType(string name);
        SqlDataType GetSqlDataType(object id);
        void LoadDatabaseConfig();
        List<SqlDatabase> LoadDatabases();
        SqlList<SqlTable> LoadTables(SqlDatabase database);
        SqlList<SqlView> LoadViews(SqlDatabase database);
        SqlList<SqlProcedure> LoadProcedures(SqlDatabase database);
        List<SqlParameter> LoadParameters(SqlProcedure procedure);
    }
}
