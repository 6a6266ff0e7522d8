using System;
using System.Collections;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Sorts a SqlObject object to alphabetical order
	/// </summary>
	public class SqlObjectSorter : IComparer
	{
		public SqlObjectSorter()
		{
		}

		#region IComparer Members

		/// <summary>
		/// Orders objects by name ignoring case.
		/// </summary>
		int IComparer.Compare(object o1, object o2)
		{
			SqlObject sql1 = (SqlObject)o1;
			SqlObject sql2 = (SqlObject)o2;
			return String.Compare(sql1.Name,sql2.Name,true);
		}

		#endregion

	}


	/// <summary>
	/// Sorts a SqlObject object by its type
	/// </summary>
	public class SqlObjectTypeSorter : IComparer
	{
		public SqlObjectTypeSorter()
		{
		}

		#region IComparer Members

		/// <summary>
		/// Orders by the numeric value of the object type enum.
		/// </summary>
		int IComparer.Compare(object o1, object o2)
		{
			SqlObject sql1 = (SqlObject)o1;
			SqlObject sql2 = (SqlObject)o2;
			return ((int)sql1.Type).CompareTo((int)sql2.Type);
		}

		#endregion

	}


	/// <summary>
	/// Sorts a SqlServerConnection object to alphabetical order
	/// </summary>
	public class SqlServerConnectionSorter : IComparer
	{
		public SqlServerConnectionSorter()
		{
		}

		#region IComparer Members

		/// <summary>
		/// Orders by server name ignoring case, not by display name.
		/// </summary>
		int IComparer.Compare(object o1, object o2)
		{
			SqlServerConnection sql1 = (SqlServerConnection)o1;
			SqlServerConnection sql2 = (SqlServerConnection)o2;
			return String.Compare(sql1.ServerName,sql2.ServerName,true);
		}

		#endregion

	}

	/// <summary>
	/// Sorts a SqlObject object its Id object
	/// </summary>
	public class SqlObjectIdSorter : IComparer
	{
		public SqlObjectIdSorter()
		{
		}

		#region IComparer Members

		/// <summary>
		/// Orders by numeric object id.
		/// </summary>
		int IComparer.Compare(object o1, object o2)
		{
			SqlObject sql1 = (SqlObject)o1;
			SqlObject sql2 = (SqlObject)o2;
			return sql1.Id.CompareTo(sql2.Id);
		}

		#endregion

	}


	/// <summary>
	/// Sorts a SqlDatabase object to alphabetical order
	/// </summary>
	public class SqlDatabaseSorter : IComparer
	{
		public SqlDatabaseSorter()
		{
		}

		#region IComparer Members

		int IComparer.Compare(object o1, object o2)
		{
			SqlDatabase sql1 = (SqlDatabase)o1;
			SqlDatabase sql2 = (SqlDatabase)o2;
			return String.Compare(sql1.Name,sql2.Name,true);
		}

		#endregion

	}
}
