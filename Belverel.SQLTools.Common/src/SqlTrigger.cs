/*
 * Forms the base for a trigger; its constructors only pass the database, id, owner, name and
 * optional type on to SqlOwnerObject.
 */
namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql Trigger class
	/// </summary>
	public abstract class SqlTrigger : SqlOwnerObject
	{

		public SqlTrigger(SqlDatabase database) : base(database)
		{
		}

		public SqlTrigger(SqlDatabase database, int id, string owner, string name)
			: base(database, id, owner, name)
		{
		}

		public SqlTrigger(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
			: base(database, id, owner, name, type)
		{
		}

	}
}
