using System.Collections.Generic;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Parameters are loaded from the provider on first access and then cached.
    /// </summary>
    public class SqlProcedure : SqlObject
    {
        private List<SqlParameter> _parameters;

        public SqlProcedure(ISqlSchemaProvider provider, string databaseName, string schema, string name)
            : base(provider, databaseName, schema, name)
        {
        }

        public List<SqlParameter> Parameters
        {
            get
            {
                LoadParameters();
                return _parameters;
            }
        }

        private void LoadParameters()
        {
            if (_parameters == null)
            {
                _parameters = Provider.LoadParameters(this);
            }
        }
    }
}
