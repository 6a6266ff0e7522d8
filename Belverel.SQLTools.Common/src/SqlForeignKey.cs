/*
 * Describes one foreign key by names only. It holds the owner and table on the referenced (primary
 * key) side and on the referencing side, one column name on each side, and flags for checking
 * existing rows, replication, insert/update enforcement and cascades. The table passed to the
 * constructor only supplies the database; no reference to it is kept.
 */
namespace Belverel.SQLTools.Common
{
    /// <summary>
    /// Summary description for SqlForeignKey.
    /// </summary>
    public class SqlForeignKey : SqlObject
    {
        protected string _primaryKeyTableOwner = string.Empty;
        protected string _primaryKeyTable = string.Empty;
        protected string _foreignKeyTableOwner = string.Empty;
        protected string _foreignKeyTable = string.Empty;
        protected string _primaryKeyColumn = string.Empty;
        protected string _foreignKeyColumn = string.Empty;
        /// <summary>
        /// Only CheckExisting starts true; every enforcement and cascade flag starts off.
        /// </summary>
        protected bool _checkExisting = true;
        protected bool _replication = false;
        protected bool _insertupdate = false;
        protected bool _cascadeUpdate = false;
        protected bool _cascadeDelete = false;

        public string PrimaryKeyTableOwner
        {
            get { return _primaryKeyTableOwner; }
            set { _primaryKeyTableOwner = value; }
        }
        public string PrimaryKeyTable
        {
            get { return _primaryKeyTable; }
            set { _primaryKeyTable = value; }
        }
        public string ForeignKeyTableOwner
        {
            get { return _foreignKeyTableOwner; }
            set { _foreignKeyTableOwner = value; }
        }
        public string ForeignKeyTable
        {
            get { return _foreignKeyTable; }
            set { _foreignKeyTable = value; }
        }
        public string PrimaryKeyColumn
        {
            get { return _primaryKeyColumn; }
            set { _primaryKeyColumn = value; }
        }
        public string ForeignKeyColumn
        {
            get { return _foreignKeyColumn; }
            set { _foreignKeyColumn = value; }
        }
        public bool CheckExisting
        {
            get { return _checkExisting; }
            set { _checkExisting = value; }
        }
        public bool EnforceForReplication
        {
            get { return _replication; }
            set { _replication = value; }
        }
        public bool EnforceForInsertUpdate
        {
            get { return _insertupdate; }
            set { _insertupdate = value; }
        }
        public bool CascadeUpdate
        {
            get { return _cascadeUpdate; }
            set { _cascadeUpdate = value; }
        }
        public bool CascadeDelete
        {
            get { return _cascadeDelete; }
            set { _cascadeDelete = value; }
        }

        /// <summary>
        /// table must be non-null, because its Database is read for the base call. Type is left
        /// Undefined.
        /// </summary>
        public SqlForeignKey( SqlTable table, int id, string name ) : base( table.Database, id, name )
        {
        }

        /// <summary>
        /// Script a Enable foreign key command.
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptEnable()
        {
            // The base returns null instead of a script, so callers must treat null as nothing to
            // run.
            return null;
        }

        /// <summary>
        /// Script a Disable foriegn key command.
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptDisable()
        {
            // Same null default as ScriptEnable.
            return null;
        }
    }
}
