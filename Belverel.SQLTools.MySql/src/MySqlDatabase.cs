using System.Data;
using Belverel.SQLTools.Common;
using MySqlConnector;

namespace Belverel.SQLTools.MySql
{
    /// <summary>
    /// A MySQL schema. Objects and types load lazily through MySqlServer on first read and are
    /// dropped by Refresh.
    /// </summary>
    public class MySqlDatabase : AdoNetSqlDatabase
    {
        protected override SqlObjectCollection LoadObjects()
        {
            return MySqlServer.GetSqlObjects(this);
        }

        protected override SqlObjectCollection LoadTypes()
        {
            return MySqlServer.GetSqlDatabaseTypes(this);
        }

        protected override SqlObject.SqlObjectType UserTableType => SqlObject.SqlObjectType.Table;

        protected override DynamicDataSet CreateDataSet()
        {
            return new MySqlClientDataSet(this);
        }

        public MySqlDatabase(SqlServerConnection connection)
            : base(connection)
        {
        }

        public MySqlDatabase(SqlServerConnection connection, string name)
            : base(connection, -1, name)
        {
        }

        public MySqlDatabase(SqlServerConnection connection, int id, string name)
            : base(connection, id, name)
        {
        }

        public override string GetSelectTopNQuery()
        {
            return "select * from {1} limit {0}";
        }

        public override SqlTable CreateNewTable(SqlDatabase database, int id, string owner, string name)
        {
            return new MySqlTable(database, id, owner, name);
        }

        public override bool Drop()
        {
            using (MySqlConnection conn = (MySqlConnection)Connection.GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand(string.Format("drop database `{0}`", (Name ?? string.Empty).Replace("`", "``")), conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();
                }
                conn.Close();
                return true;
            }
        }

        public override SqlDatabase Copy()
        {
            return new MySqlDatabase(Connection, Id, Name) { Owner = Owner };
        }
    }
}
