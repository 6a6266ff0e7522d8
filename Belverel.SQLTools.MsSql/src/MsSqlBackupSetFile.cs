using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    /// <summary>
    /// A file held in a backup set: Name is the logical name, FileName the path it is restored to.
    /// </summary>
    public class MsSqlBackupSetFile : SqlDatabaseFile
    {
        public MsSqlBackupSetFile(SqlDatabase database, int id, string name) : base(database, id, name) { }
    }
}
