/*
 * Treats a routine parameter as a column, reusing the column settings and scripting. Its
 * constructors leave Identity false.
 */
namespace Belverel.SQLTools.Common
{
    public abstract class SqlParameter : SqlColumn
    {
        public SqlParameter(SqlDatabase database) : base(database)
        {
        }

        /// <summary>
        /// The int flag follows the column rule: nonzero means nullable.
        /// </summary>
        public SqlParameter(SqlDatabase database, int id, string name, string datatypename, int nullable, int length)
            : base(database, id, name, datatypename, nullable, length, false)
        {
        }

        public SqlParameter(SqlDatabase database, int id, string name, SqlObject.SqlObjectType type, string datatypename, bool nullable, int length)
            : base(database, id, name, type, datatypename, nullable, length, false)
        {
        }

        public override SqlColumn Clone()
        {
            return null;
        }
    }
}
