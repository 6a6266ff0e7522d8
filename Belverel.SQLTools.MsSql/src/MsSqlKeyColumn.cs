using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// A column of a SQL Server index or key.
    /// </summary>
    public class MsSqlKeyColumn : SqlKeyColumn
    {
        public MsSqlKeyColumn() { }

        public MsSqlKeyColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length)
            : base(database, id, name, datatypename, nullable, length)
        {
        }
    }
}
