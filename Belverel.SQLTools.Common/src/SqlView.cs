/*
 * Forms the base for a view: subclasses expose its column collection, and the constructors pass
 * the database, id, owner, name and optional type on to SqlOwnerObject.
 */
namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql View class
	/// </summary>
	public abstract class SqlView : SqlOwnerObject
	{
		
		protected SqlObjectCollection _Columns;
		public abstract SqlObjectCollection Columns { get; set; }

		public SqlView(SqlDatabase database) : base(database)
		{
		}

		public SqlView(SqlDatabase database, int id, string owner, string name)
			: base(database, id, owner, name)
		{
		}

		public SqlView(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
			: base(database, id, owner, name, type)
		{
		}
	}
}
