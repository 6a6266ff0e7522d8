/*
 * Ties a named, numbered log to a database and delegates locating its file to
 * MsSqlServer.GetSqlServerLogFile.
 */
namespace Belverel.SQLTools.MsSql {
    using System.Data.SqlClient;
    using Belverel.SQLTools.Common;

	public class MsSqlLog : SqlLog {
        public MsSqlLog(SqlDatabase database, int id, string name) : base(database, id, name) { }

        public override string GetLogFile()
        {
            return MsSqlServer.GetSqlServerLogFile(this);
        }
    }
}
