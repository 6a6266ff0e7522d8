using System.Collections.Generic;

namespace DatabaseSchema.SqlSchemaNavigator
{
    /// <summary>
    /// Columns are loaded on first access and then cached for the life of this object.
    /// </summary>
    public class SqlTable : SqlObject
    {
        private List<SqlColumn> _columns ;
        
        public SqlTable(ISqlSchemaProvider provider, string databaseName, string schema, string name)
            : base(provider, databaseName, schema, name)
        {
        }

        /// <summary>
        /// Returns a list of Columns associated with this Table. List is loaded from the underlying database provider and saved for future use. 
        /// </summary>
        /// <value>The columns.</value>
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
            // If the provider returns null, the next access loads again.
            if (_columns == null)
            {
                _columns = Provider.LoadColumns(this);
            }
        }
    }
}
