namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql User class
	/// </summary>
	public abstract class SqlUser : SqlObject
	{
		/// <summary>
		/// Backing field for derived classes to fill and return from Roles.
		/// </summary>
		protected SqlObjectCollection _roles;
		public abstract SqlObjectCollection Roles { get; set; }
		public abstract bool IsReserved { get; }


		/// <summary>
		/// Base for a database user; derived classes supply its roles and whether it is reserved.
		/// </summary>
		public SqlUser(SqlDatabase database) : base(database)
		{
		}

		public SqlUser(SqlDatabase database, int id, string name) : base(database, id, name)
		{
		}


	}
}
