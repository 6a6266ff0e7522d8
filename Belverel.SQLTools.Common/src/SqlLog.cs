/*
 * A log object typed Log. SqlObjectTypeName has no Log case, so its TypeName reads "Unknown".
 */
namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlLog.
	/// </summary>
	public class SqlLog : SqlObject
	{
		public SqlLog( SqlDatabase database, int id, string name ) : base( database, id, name, SqlObject.SqlObjectType.Log )
		{
		}

		public virtual string  GetLogFile()
		{
			return string.Empty;
		}
	}
}
