using System;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsAccess
{
    /// <summary>
    /// An Access database file. Objects and types load lazily through MsAccessServer on first read and are
    /// dropped by Refresh.
    /// </summary>
    public class MsAccessDatabase : AdoNetSqlDatabase
    {
        protected override SqlObjectCollection LoadObjects()
        {
            return MsAccessServer.GetSqlObjects(this);
        }

        protected override SqlObjectCollection LoadTypes()
        {
            return MsAccessServer.GetSqlDatabaseTypes(this);
        }

        protected override SqlObject.SqlObjectType UserTableType => SqlObject.SqlObjectType.UserTable;

        protected override DynamicDataSet CreateDataSet()
        {
            return new OleDbClientDataSet(this);
        }

        public MsAccessDatabase(SqlServerConnection connection)
            : base(connection)
        {
        }

        public MsAccessDatabase(SqlServerConnection connection, string name)
            : base(connection, -1, name)
        {
        }

        public MsAccessDatabase(SqlServerConnection connection, int id, string name)
            : base(connection, id, name)
        {
        }

        public override SqlTable CreateNewTable(SqlDatabase database, int id, string owner, string name)
        {
            return new MsAccessTable(database, id, owner, name);
        }

        /// <summary>
        /// An Access database is a file; it is not dropped through SQL.
        /// </summary>
        public override bool Drop()
        {
            throw new NotSupportedException("Drop");
        }

        public override SqlDatabase Copy()
        {
            return new MsAccessDatabase(Connection, Id, Name) { Owner = Owner };
        }
    }
}
