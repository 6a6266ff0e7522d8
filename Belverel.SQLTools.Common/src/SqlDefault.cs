/*
 * Holds a column default as text and normalizes it on every assignment. One outer pair of
 * parentheses is removed, and a bare lowercase null becomes NULL.
 */
using System;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlDefault.
	/// </summary>
	public class SqlDefault : SqlObject
	{
		private string _Default;

		/// <summary>
		/// Default
		/// </summary>
		public string Default
		{
			get { return _Default; }
			set { _Default = DefaultString( value ); }
		}

		/// <summary>
		/// Parameterless Constructor
		/// </summary>
		public SqlDefault()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="database"></param>
		/// <param name="id"></param>
		/// <param name="name"></param>
		public SqlDefault( SqlDatabase database, int id, string name ) : base( database, id, name )
		{
		}
		
		public SqlDefault( SqlDatabase database, int id, string name, string value ) : base( database, id, name )
		{
			this.Default = value;
		}

		/// <summary>
		/// Example: "((0))" loses its first "(" and last ")" and becomes "(0)". "(null)" becomes
		/// "null" and then "NULL". A null value is returned as is.
		/// </summary>
		private string DefaultString( string value )
		{
			string query = value;

			if ( query != null)
			{
				if ( query.StartsWith( "(" ) )
				{
					query = query.Substring( 1 ); 

					if ( query.EndsWith( ")" ) )
					{
						query = query.Substring( 0, query.Length-1 );
					}
				}

				if ( query == "null" )
				{
					query = query.ToUpper();
				}
			}

			return query;
		}
		
		public override string ToString()
		{
			return this.Default;
		}

	}
}
