using System;
using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MySql
{
    /// <summary>
    /// A column as it appears in a MySQL index.
    /// </summary>
    public class MySqlKeyColumn : SqlKeyColumn
    {
        public MySqlKeyColumn(SqlDatabase database, int id, string name, string datatypename, int nullable, int length)
            : base(database, id, name, datatypename, nullable, length)
        {
        }
    }
}
