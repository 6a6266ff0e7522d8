/*
 * Represents one database whose tables, views and procedures are fetched from its schema provider
 * on first read and then cached in fields. Each collection getter calls its private Load method,
 * which asks the provider only while the cached list is null. Refresh clears all three caches, so
 * the next read goes back to the provider. Assigning a collection replaces the cache, and
 * assigning null makes the next read load again. Databases sort by name through CompareTo.
 */
using System;

namespace DatabaseSchema.SqlSchemaNavigator
{
    public class SqlDatabase : IComparable
    {
        string _name;
        ISqlSchemaProvider _provider;
        SqlList<SqlTable> _tables;
        SqlList<SqlView> _views;
        SqlList<SqlProcedure> _procedures;

        public SqlList<SqlTable> Tables
        {
            get
            {
                this.LoadTables();

                return _tables;
            }
            set { _tables = value; }
        }

        public SqlList<SqlView> Views
        {
            get
            {
                this.LoadViews();

                return _views;
            }
            set { _views = value; }
        }

        public SqlList<SqlProcedure> Procedures
        {
            get
            {
                this.LoadProcedures();

                return _procedures;
            }
            set { _procedures = value; }
        }

        public ISqlSchemaProvider Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public SqlDatabase(string name, ISqlSchemaProvider provider)
        {
            Name = name;
            Provider = provider;
        }

        /// <summary>
        /// Casts obj to SqlDatabase, so comparing with any other type throws InvalidCastException;
        /// the SqlClient provider's LoadDatabases relies on this through List.Sort.
        /// </summary>
        public int CompareTo(object obj)
        {
            // Sort databases in alphabetical order
            return this.Name.CompareTo(((SqlDatabase)obj).Name);
        }

        private void LoadTables()
        {
            if (_tables == null)
            {
                _tables = Provider.LoadTables(this);
            }
        }

        private void LoadViews()
        {
            if (_views == null)
            {
                _views = Provider.LoadViews(this);
            }
        }

        private void LoadProcedures()
        {
            if (_procedures == null)
            {
                _procedures = Provider.LoadProcedures(this);
            }
        }

        /// <summary>
        /// Only drops the cached lists; the provider isn't contacted until a collection property is
        /// read again.
        /// </summary>
        public void Refresh()
        {
            _tables = null;
            _views = null;
            _procedures = null;
        }
    }
}
