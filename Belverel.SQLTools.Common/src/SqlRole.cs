/*
 * A database role with only the shared object fields: database, id and name.
 */
namespace Belverel.SQLTools.Common
{
    public abstract class SqlRole : SqlObject
    {
        public SqlRole(SqlDatabase database) : base(database)
        {
        }
        public SqlRole(SqlDatabase database, int id, string name) : base(database, id, name)
        {
        }
    }
}
