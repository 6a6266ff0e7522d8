using System;
using System.Data.SqlClient;

namespace Belverel.SQLTools.Common
{
    public class SqlCheckConstraint : SqlObject
    {
        #region Private Declarations

        protected bool _checkExisting;
        protected bool _replication;
        protected bool _insertupdate;
        protected SqlTable _sqlTable;
        protected string _expression;

        #endregion

        #region Public Properties
        public SqlTable Table
        {
            get { return _sqlTable; }
            set { _sqlTable = value; }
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

        public string Expression
        {
            get
            {
                if (null == _expression)
                {
                    _expression = this.GetObjectText();
                }
                return _expression;
            }
            set { _expression = value; }
        }

        #endregion

        #region Constructor
        public SqlCheckConstraint(SqlTable table, int id, String name)
            : base(table.Database, id, name)
        {
            Table = table;
        }
        #endregion
    }
}
