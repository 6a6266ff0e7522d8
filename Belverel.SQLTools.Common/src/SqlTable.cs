/*
 * Forms the base for a table in a database. It holds six cached collections: columns, indexes,
 * primary keys, triggers, check constraints and relationships. Subclasses expose them through
 * abstract properties and create columns through CreateNewColumn. CreateDefaultCollections fills
 * the caches with empty collections, and Refresh sets all six back to null. The parameterless
 * GetPrimaryKeyIndex invents a name and hands it to the overload, which returns null unless a
 * subclass overrides it.
 */
using System;

namespace Belverel.SQLTools.Common
{
    /// <summary>
    /// Base class for a Sql Table class
    /// </summary>

    public abstract class SqlTable : SqlOwnerObject
    {
        protected SqlObjectCollection _Columns;
        public abstract SqlObjectCollection Columns { get; set; }

        protected SqlObjectCollection _Indexes;
        public abstract SqlObjectCollection Indexes { get; }

        protected SqlObjectCollection _PrimaryKeys;
        public abstract SqlObjectCollection PrimaryKeys { get; }

        protected SqlObjectCollection _Triggers;
        public abstract SqlObjectCollection Triggers { get; }

        protected SqlObjectCollection _CheckConstraints;
        public abstract SqlObjectCollection CheckConstraints { get; }

        protected SqlObjectCollection _Relationships;
        public abstract SqlObjectCollection Relationships { get; }

        public SqlTable(SqlDatabase database)
            : base(database)
        {
        }

        public SqlTable(SqlDatabase database, int id, string owner, string name)
            : base(database, id, owner, name)
        {
        }

        public SqlTable(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
            : base(database, id, owner, name, type)
        {
        }

        /// <summary>
        /// Adds a new SqlColumn Object to the SqlColumnCollection
        /// </summary>
        public abstract SqlColumn CreateNewColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity);


        /// <summary>
        /// Gives each of the six caches a new empty collection, replacing any earlier contents.
        /// </summary>
        public virtual void CreateDefaultCollections()
        {
            _Columns = new SqlObjectCollection();
            _Indexes = new SqlObjectCollection();
            _PrimaryKeys = new SqlObjectCollection();
            _Triggers = new SqlObjectCollection();
            _CheckConstraints = new SqlObjectCollection();
            _Relationships = new SqlObjectCollection();
        }

        public virtual SqlIndex GetPrimaryKeyIndex()
        {
            // The suffix is the hash of a new Guid as eight hex digits, so table Orders might get
            // "PK_Orders_1A2B3C4D"; a negative hash such as -1 prints as FFFFFFFF.
            return this.GetPrimaryKeyIndex(string.Format("PK_{0}_{1:X8}", this.Name, Guid.NewGuid().GetHashCode()));
        }

        /// <summary>
        /// The base version returns null whatever the name; only an override produces an index.
        /// </summary>
        public virtual SqlIndex GetPrimaryKeyIndex(string pkName)
        {
            return null;
        }

        /// <summary>
        /// Sets all six caches to null, unlike CreateDefaultCollections, which leaves empty
        /// collections behind.
        /// </summary>
        public override void Refresh()
        {
            _Columns = null;
            _Indexes = null;
            _PrimaryKeys = null;
            _Triggers = null;
            _CheckConstraints = null;
            _Relationships = null;
        }

    }
}
