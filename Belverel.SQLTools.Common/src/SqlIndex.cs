/*
 * Describes an index or key on a table: its storage and uniqueness options, its key type and its
 * key columns. ToString builds a short label from the name and the primary key, clustered and
 * unique flags.
 */
namespace Belverel.SQLTools.Common
{ 
	/// <summary>
	/// Summary description for SqlIndex.
	/// </summary>
    public abstract class SqlIndex : SqlObject
    {
        /// <summary>
        /// The aliases collapse to two values, so KeyType cannot tell a primary key from any other
        /// constraint. The PrimaryKey flag carries that difference.
        /// </summary>
        public enum SqlKeyType
        {
            Constraint = 0,
            Index = 1,
            // Names the newer callers use: a key (primary or not) is added as a constraint, a
            // plain index with CREATE INDEX.
            Key = Constraint,
            Primary = Constraint,
            PrimaryKey = Constraint,
            IndexKey = Index
        }

        /// <summary>
        /// A new instance is a plain index with every flag off and a fill factor of 0.
        /// </summary>
        protected SqlKeyType _keyType = SqlKeyType.Index;

        /// <summary>
        /// The collection starts empty, so KeyColumns is non-null unless a caller assigns null.
        /// </summary>
        private SqlObjectCollection _columns = new SqlObjectCollection();

        protected bool _clustered = false;
        protected bool _unique = false;
        protected bool _primaryKey = false;
        protected bool _padindex = false;
        protected bool _ignoredupkey = false;
        protected bool _autostats = false;
        protected int _fillfactor = 0;

        public bool Clustered
        {
            get { return _clustered; }
            set { _clustered = value; }
        }
        public bool Unique
        {
            get { return _unique; }
            set { _unique = value; }
        }
        public bool PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }
        public bool PadIndex
        {
            get { return _padindex; }
            set { _padindex = value; }
        }
        public bool IgnoreDuplicateKey
        {
            get { return _ignoredupkey; }
            set { _ignoredupkey = value; }
        }
        public bool AutoComputeStats
        {
            get { return _autostats; }
            set { _autostats = value; }
        }
        public int FillFactor
        {
            get { return _fillfactor; }
            set { _fillfactor = value; }
        }
        public SqlKeyType KeyType
        {
            get { return _keyType; }
            set { _keyType = value; }
        }
        public SqlObjectCollection KeyColumns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        public SqlIndex( SqlDatabase database, SqlObjectCollection columns ) : base( database )
        {
            this.Type = SqlObjectType.Index;
        }

        /// <summary>
        /// table must be non-null, because its Database is read for the base call. Id is fixed at
        /// -1.
        /// </summary>
        public SqlIndex( SqlTable table, SqlObjectCollection columns, string name, string description, string keys ) : base( table.Database, -1, name )
        {
            this.Type = SqlObjectType.Index;
        }

        public override string ToString()
        {
            // Flags are appended in a fixed order. Example: Name "PK_Orders" with PrimaryKey and
            // Clustered set gives "PK_Orders, Primary Key, Clustered".
            string description = Name;
            if ( PrimaryKey )
            {
                description += ", Primary Key";
            }
            if ( Clustered )
            {
                description += ", Clustered";
            }
            if ( Unique )
            {
                description += ", Unique";
            }
            return description;
        }
    }
}
