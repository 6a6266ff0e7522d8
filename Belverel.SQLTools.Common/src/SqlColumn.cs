/*
 * Models a table column as a bag of settings and turns it into T-SQL fragments for ALTER TABLE.
 * Key columns and parameters build on it. ScriptCreate and ScriptAlter look the data type up in
 * Database.Types to decide whether to append a length, so Database must be set and must hold that
 * type before either runs. SqlKeyColumn adds a sort direction and is filled from a column by
 * CopyTo.
 */
using System;
using System.Text;
using System.Data.SqlTypes;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlColumn.
	/// </summary>
	public abstract class SqlColumn : SqlObject
	{
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <returns></returns>
		public abstract SqlColumn Clone();

		/// <summary>
		/// SqlObject has read-only getters for several of these settings that cast back to
		/// SqlColumn and read the values set here.
		/// </summary>
		protected string _dataTypeName = string.Empty;
		protected bool _nullable = false;
		protected int _length = 0;
		protected bool _primaryKey = false;
		protected bool _identity = false;
		/// <summary>
		/// Seed and increment start at 1, so an identity column scripts as IDENTITY(1, 1) unless
		/// they are changed.
		/// </summary>
		protected long _seed = 1;
		protected long _increment = 1;
		protected SqlDefault _default = null;
		protected bool _isGuidColumn = false;
		protected int _scale = 0;
		protected int _precision = 0;

		/// <summary>
		/// DataType of the column
		/// </summary>
		public string DataTypeName
		{
			get { return _dataTypeName; }
			set { _dataTypeName = value; }
		}
		/// <summary>
		/// Is Nullable ?
		/// </summary>
		public bool Nullable
		{
			get { return _nullable; }
			set { _nullable = value; }
		}
		/// <summary>
		/// Column length
		/// </summary>
		public int Length
		{
			get { return _length; }
			set { _length = value; }
		}
		/// <summary>
		/// Is this a primary key
		/// </summary>
		public bool PrimaryKey
		{
			get { return _primaryKey; }
			set { _primaryKey = value; }
		}
		/// <summary>
		/// Is the column an IDENTITY
		/// </summary>
		public bool Identity
		{
			get { return _identity; }
			set { _identity = value; }
		}
		/// <summary>
		/// The seed of the IDENTITY
		/// </summary>
		public long Seed
		{
			get { return _seed; }
			set { _seed = value; }
		}
		/// <summary>
		/// The increment value of the IDENTITY if the column is an IDENTITY
		/// </summary>
		public long Increment
		{
			get { return _increment; }
			set { _increment = value; }
		}
		/// <summary>
		/// Default value of the column or NULL if there is no default
		/// </summary>
		public SqlDefault Default
		{
			get { return _default; }
			set { _default = value; }
		}
		/// <summary>
		/// Is this column a GUID column (DataProvider Specific)
		/// </summary>
		public bool IsGuidColumn
		{
			get { return _isGuidColumn; }
			set { _isGuidColumn = value; }
		}
		/// <summary>
		/// DataType Scale, for float,numeric, decimal etc
		/// </summary>
		public int Scale
		{
			get { return _scale; }
			set { _scale = value; }
		}
		/// <summary>
		///  DataType Precision, for float, numeric, decimal etc
		/// </summary>
		public int Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}

		/// <summary>
		/// Database stays null on this path, so scripting cannot run until it is assigned.
		/// </summary>
		protected SqlColumn()
		{
			Type = SqlObject.SqlObjectType.Column;
		}

		public SqlColumn( SqlDatabase database ) : base( database )
		{
			Type = SqlObject.SqlObjectType.Column;
		}

		/// <summary>
		/// The int flag maps any nonzero value to nullable and 0 to NOT NULL.
		/// </summary>
		public SqlColumn( SqlDatabase database, int id, string name, string datatypename, int nullable, int length, bool identity ) : base( database, id, name )
		{
			DataTypeName = datatypename;
			Nullable = ( nullable != 0 );
			Length = length;
			Identity = identity;
			Type = SqlObject.SqlObjectType.Column;
		}

		/// <summary>
		/// The base call sets TypeName from type, and then Type is reset to Column, so TypeName
		/// keeps the passed type's name.
		/// </summary>
		public SqlColumn( SqlDatabase database, int id, string name, SqlObjectType type, string datatypename, bool nullable, int length, bool identity ) : base( database, id, name, type )
		{
			DataTypeName = datatypename;
			Nullable = nullable;
			Length = length;
			Identity = identity;
			Type = SqlObject.SqlObjectType.Column;
		}

		/// <summary>
		/// Example: Name "Id", DataTypeName "int", Length 4, Identity true, Nullable false and
		/// PrimaryKey true give "Id [PK, int, 4, IDENTITY, NOT NULL]".
		/// </summary>
		public override string ToString()
		{
			if ( PrimaryKey )
			{
				return string.Format("{0} [PK, {1}, {2}, {3}{4}]", Name, DataTypeName,Length, Identity? "IDENTITY, " : "", Nullable ? "NULL" : "NOT NULL");
			}
			
			return string.Format("{0} [{1}, {2}, {3}{4}]", Name, DataTypeName,Length, Identity ? "IDENTITY, " : "", Nullable ? "NULL" : "NOT NULL");
		}

		/// <summary>
		/// A default is copied as a new SqlDefault, so the two columns never share one instance.
		/// </summary>
		public void CopyTo(SqlKeyColumn c)
		{
			c.Database = Database;
			c.Id = Id;
			c.Name = Name;
			c.Type = Type;
			c.TypeName = TypeName;
			c.Nullable = Nullable;
			c.Length = Length;
			c.PrimaryKey = PrimaryKey;
			if ( Default != null )
			{
				c.Default = new SqlDefault( Default.Database, Default.Id, Default.Name, Default.Default );
			}
		}

		public override string ScriptDrop()
		{
			return string.Format( "DROP COLUMN [{0}]", Name );
		}

		public override string ScriptCreate()
		{
			StringBuilder sb = new StringBuilder();

			// Example: Name "Code", a variable type varchar, Length 20, Nullable true and no
			// default give "ADD [Code] varchar(20) NULL".
			if( ((SqlType)Database.Types[DataTypeName]).Variable )
			{
				sb.AppendFormat( "ADD [{0}] {1}({2})", Name, DataTypeName, Length );
			}
			else
			{
				sb.AppendFormat( "ADD [{0}] {1}", Name, DataTypeName );
			}

			if ( PrimaryKey )
			{
				sb.Append(" PRIMARY KEY");
			}
			
			if ( Identity )
			{
				sb.AppendFormat( " IDENTITY({0}, {1})", Seed, Increment );
			}

			// SqlDefault strips one outer pair of parentheses when its value is set, and
			// DEFAULT({0}) puts one pair back. A stored "((0))" is held as "(0)" and scripts as
			// DEFAULT((0)). A null or empty value writes no clause.
			if ( Default != null && Default.Default != null && Default.Default.Length > 0 )
			{
				sb.AppendFormat( " DEFAULT({0})", Default.Default );
			}

			if ( Nullable )
			{
				sb.Append( " NULL" );
			}
			else
			{
				sb.Append(" NOT NULL");
			}

			return sb.ToString();
		}

		/// <summary>
		/// Only type, length and nullability are scripted here; key, identity and default are not
		/// part of this statement.
		/// </summary>
		public override string ScriptAlter()
		{
			StringBuilder sb = new StringBuilder();

			if( ((SqlType)Database.Types[DataTypeName]).Variable )
			{
				sb.AppendFormat( "ALTER COLUMN [{0}] {1}({2})", Name, DataTypeName, Length );
			}
			else
			{
				sb.AppendFormat( "ALTER COLUMN [{0}] {1}", Name, DataTypeName );
			}

			if ( Nullable )
			{
				sb.Append(" NULL");
			}
			else
			{
				sb.Append(" NOT NULL");
			}

			return sb.ToString();
		}
	}

	public class SqlKeyColumn : SqlColumn
	{
		public enum SortOrder
		{
			Ascending = 0,
			Descending = 1,
			// Names the newer callers use for the same two orders.
			ASC = Ascending,
			Asending = Ascending,
			DESC = Descending,
			Desc = Descending
		}

		protected SortOrder _sortOrder = SortOrder.Ascending;
		
		public SortOrder Sort
		{
			get { return _sortOrder; }
			set { _sortOrder = value; }
		}

		public SqlKeyColumn()
		{
		}

		/// <summary>
		/// Both constructors pass false for identity.
		/// </summary>
		public SqlKeyColumn( SqlDatabase database, int id, string name, string datatypename, int nullable, int length ) : base( database, id, name, datatypename, nullable, length, false )
		{
		}

		public SqlKeyColumn( SqlDatabase database, int id, string name, SqlObject.SqlObjectType type, string datatypename, bool nullable, int length ) : base( database, id, name, type, datatypename, nullable, length, false )
		{
		}

		public override SqlColumn Clone()
		{
			throw new NotSupportedException( "Clone" );
		}

		/// <summary>
		/// Several enum members share each value, and Enum.ToString does not fix which of those
		/// names it returns. Treat this text as a label, not as something to parse.
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}, {1}", Name, Sort.ToString() );
		}
	}
}
