/*
 * A view whose column list is fetched from its provider on the first read of Columns and then
 * cached.
 */
using System.Collections.Generic;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlView : SqlObject
    {
        private List<SqlColumn> _columns;

        public SqlView(ISqlSchemaProvider provider, string databaseName, string schema, string name)
            : base(provider, databaseName, schema, name)
        {
        }

        public List<SqlColumn> Columns
        {
            get
            {
                LoadColumns();

                return _columns;
            }
        }

        private void LoadColumns()
        {
            // A null result from the provider leaves the cache empty, so the next read of Columns
            // asks the provider again.
            if (_columns == null)
            {
                _columns = this.Provider.LoadColumns(this);
            }
        }
    }
}
