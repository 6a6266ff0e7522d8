/*
 * Represents one connection's databases. It copies the connection string and schema from the
 * provider and loads the database list once, in the constructor.
 */
using System;
using System.Collections.Generic;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlSchema
    {
        private string _connectionString;
        private string _schema;
        private List<SqlDatabase> _databases;
        private ISqlSchemaProvider _provider;

        internal ISqlSchemaProvider Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        public List<SqlDatabase> Databases
        {
            get { return _databases; }
            set { _databases = value; }
        }

        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public string Schema
        {
            get { return _schema; }
            set { _schema = value; }
        }

        public SqlSchema(ISqlSchemaProvider provider)
        {
            ConnectionString = provider.ConnectionString;
            Provider = provider;
            Schema = provider.Schema;

            LoadSchema();
        }

        private void LoadSchema()
        {
            Databases = Provider.LoadDatabases();
        }

        /// <summary>
        /// Matches names by case-insensitive ordinal comparison. It returns null when no database
        /// matches, and the first in load order when several do.
        /// </summary>
        public SqlDatabase GetDatabase(string name)
        {
            return Databases.Find(delegate(SqlDatabase d){ return d.Name.Equals(name, StringComparison.OrdinalIgnoreCase);});
        }
    }
}
