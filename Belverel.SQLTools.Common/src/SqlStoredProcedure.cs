/*
 * Forms the base for a stored procedure in a database: subclasses expose its parameter collection,
 * and the three constructors pass the database, id, owner, name and optional object type on to
 * SqlOwnerObject.
 */
namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql StoredProcedure class
	/// </summary>
	public abstract class SqlStoredProcedure : SqlOwnerObject
	{
		/// <summary>
		/// Backing field for Parameters, left to subclasses to fill.
		/// </summary>
		protected SqlObjectCollection _Parameters;
		public abstract SqlObjectCollection Parameters { get;}
		
		public SqlStoredProcedure(SqlDatabase database) : base(database)
		{
		}

		public SqlStoredProcedure(SqlDatabase database, int id, string owner, string name)
			: base(database, id, owner, name)
		{
		}

		public SqlStoredProcedure(SqlDatabase database, int id, string owner, string name, SqlObject.SqlObjectType type)
			: base(database, id, owner, name, type)
		{
		}
	}
}
