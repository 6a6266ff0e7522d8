namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql Synonym class
	/// </summary>
	public class SqlSynonym : SqlOwnerObject
	{
		/// <summary>
		/// Always created with the Synonym object type.
		/// </summary>
		public SqlSynonym(SqlDatabase database, int id, string owner, string name): base(database, id, owner, name, SqlObject.SqlObjectType.Synonym)
		{
		}
	}
}
