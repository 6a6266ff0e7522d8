/*
 * Describes a data type defined in a database: length, whether it is variable-length, nullability,
 * scale, precision and base type. Subclasses override IsGuidType and IsPrecisionScale, which are
 * false here, and GetTSqlParameter uses Variable and IsPrecisionScale to pick how a column type is
 * written. WriteXml saves only the database id, id, name, length, variable and allownull values.
 */
using System;
using System.Xml;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Base class for a Sql Server Type class
	/// </summary>
	public abstract class SqlType : SqlObject
	{
		/// <summary>
		/// Stays -1 when the type is built with the database-only constructor; the longer
		/// constructor sets it.
		/// </summary>
		protected int _length = -1;
		protected bool _variable;
		protected bool _allowNull;
		protected int _scale;
		protected int _precision;
		protected string _baseType;

		public SqlType(SqlDatabase database) : base(database)
		{
		}

		public SqlType(SqlDatabase database, int id, string name, int length, bool variable, bool allowNull)
			: base(database, id, name)
		{
			this.Length = length;
			this.Variable = variable;
			this.AllowNull = allowNull;
		}

		public int Length
		{
			get { return _length; }
			set { _length = value; }
		}
		
		public bool Variable
		{
			get { return _variable; }
			set { _variable = value; }
		}

		public bool AllowNull
		{
			get { return _allowNull; }
			set { _allowNull = value; }
		}

		public int Scale
		{
			get { return _scale; }
			set { _scale = value; }
		}

		public int Precision
		{
			get { return _precision; }
			set { _precision = value; }
		}

		public virtual string BaseType
		{
			get { return _baseType; }
			set { _baseType = value; }
		}

		public virtual bool IsGuidType
		{
			get { return false; }
		}

		/// <summary>
		/// GetTSqlParameter writes "name(precision,scale)" only when an override returns true here.
		/// </summary>
		public virtual bool IsPrecisionScale
		{
			get { return false; }
		}


		/// <summary>
		/// Database must be set, since its Id is read. Booleans are written as "True" or "False",
		/// and scale, precision and base type are not saved.
		/// </summary>
		public override void WriteXml(XmlWriter w)
		{
			w.WriteStartElement("SqlType");
			w.WriteAttributeString("db", this.Database.Id.ToString());
			w.WriteAttributeString("id", this.Id.ToString());
			w.WriteAttributeString("name", this.Name);
			w.WriteAttributeString("length", this.Length.ToString());
			w.WriteAttributeString("variable", this.Variable.ToString());
			w.WriteAttributeString("allownull", this.AllowNull.ToString());
			w.WriteEndElement();
		}

	}
}
