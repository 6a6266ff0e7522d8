using System;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;


namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlObject.
	/// </summary>
    public abstract class SqlObject
    {
        public enum SqlObjectType
        {
            Undefined = 0,
            Server = 1,
            Database = 2,
            Table = 3,
            UserTable = 4,
            SystemTable = 5,
            Column = 6,
            Index = 7,
            View = 8,
            SystemView = 9,
            UserView = 10,
            Function = 11,
            SystemFunction = 12,
            UserFunction = 13,
            UserStoredProcedure = 14,
            SystemStoredProcedure = 15,
            Trigger = 16,
            User = 17,
            Role = 18,
            Synonym = 19,
            Log = 20,
            ExtendedProcedure,
            InlineTableFunction,
            Procedure,
            ScalarFunction,
            StoredProcedure,
            TableFunction,
            TemporayTable,
            UserTablesInDirectory,
            ViewText,
        }

        /// <summary>
        /// Set only for the length of CompareTo so that ScriptCompareScript can change its output;
        /// it is reset in finally.
        /// </summary>
        public bool Creating_Compare_Script = false;
        public bool Ignore_Key_Names = false;

		protected int _id = 0;
		protected SqlObjectType _type = SqlObjectType.Undefined;
		protected SqlDatabase _database = null;
		protected bool _AnsiNullsOn = false;
		protected bool _QuotedIdentOn = false;
		/// <summary>
		/// Shared across all instances and built on first use; the lazy creation is unsynchronised,
		/// so two threads may each build one, which is harmless.
		/// </summary>
		private static Regex _regexCompare = null;

		protected string PREFIX = "[";
		protected string POSTFIX = "]";

		/// <summary>
		/// _AnsiNullsOn
		/// </summary>
		public bool AnsiNullsOn
		{
			get { return _AnsiNullsOn; }
			set { _AnsiNullsOn = value; }
		}

		/// <summary>
		/// _QuotedIdentOn
		/// </summary>
		public bool QuotedIdentOn
		{
			get { return _QuotedIdentOn; }
			set { _QuotedIdentOn = value; }
		}

		/// <summary>
		/// Regular Expression object to clean up scripts before comparing
		/// </summary>
		protected Regex CompareRegEx
		{
			get 
			{
				if ( _regexCompare == null )
				{
					// Any run of whitespace, including line breaks, counts as one separator, so
					// layout differences do not affect comparison.
					_regexCompare = new Regex( @"\s+", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.Compiled );
				}

				return _regexCompare;
			}
		}

		/// <summary>
		/// Database of the object
		/// </summary>
		public SqlDatabase Database
		{
			get { return _database; }
			set { _database = value; }
		}
		/// <summary>
		/// Object Id
		/// </summary>
		/// <remarks>Should hold the real OBJECT_ID function value from the T-SQL language</remarks>
		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		protected string _name = string.Empty;
		/// <summary>
		/// Object Name
		/// </summary>
		public virtual string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Object Type
		/// </summary>
		public SqlObjectType Type
		{
			get { return _type; }
			set { _type = value; }
		}

		protected string _typeName = string.Empty;
		/// <summary>
		/// Object Type Name
		/// </summary>
		public string TypeName
		{
			get { return _typeName; }
			set { _typeName = value; }
		}


		/// <summary>
		/// For a type object (an entry of SqlDatabase.Types): true when the type takes a length.
		/// </summary>
		public bool Variable
		{
			get
			{
				SqlType type = this as SqlType;
				return type != null && type.Variable;
			}
		}

		/// <summary>
		/// For a column (an entry of a table's Columns): its data type name; empty otherwise.
		/// </summary>
		public string DataTypeName
		{
			get
			{
				SqlColumn column = this as SqlColumn;
				return column != null ? column.DataTypeName : string.Empty;
			}
		}

		/// <summary>
		/// For an owned object: its owner (schema); empty otherwise.
		/// </summary>
		public string Owner
		{
			get
			{
				SqlOwnerObject owned = this as SqlOwnerObject;
				return owned != null ? owned.Owner : string.Empty;
			}
		}

		/// <summary>
		/// The escaped name as the provider writes it in SQL: qualified with the owner for owned
		/// objects, else just quoted.
		/// </summary>
		public string GetQualifiedName(string name)
		{
			SqlOwnerObject owned = this as SqlOwnerObject;
			return owned != null ? owned.GetQualifiedName(name) : string.Format("{0}{1}{2}", PREFIX, name, POSTFIX);
		}

		// For a column (an entry of a table's Columns) these give the column's settings; for other
		// objects they read as unset.
		public bool Identity { get { SqlColumn c = this as SqlColumn; return c != null && c.Identity; } }
		public long Seed { get { SqlColumn c = this as SqlColumn; return c != null ? c.Seed : 0; } }
		public long Increment { get { SqlColumn c = this as SqlColumn; return c != null ? c.Increment : 0; } }
		public SqlDefault Default { get { SqlColumn c = this as SqlColumn; return c != null ? c.Default : null; } }
		public bool IsGuidColumn { get { SqlColumn c = this as SqlColumn; return c != null && c.IsGuidColumn; } }
		public bool Nullable { get { SqlColumn c = this as SqlColumn; return c != null && c.Nullable; } }

		internal SqlObject()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="database"></param>
		public SqlObject( SqlDatabase database )
		{
			Database = database;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="database"></param>
		/// <param name="id">ID of this Object</param>
		/// <param name="name"></param>
		public SqlObject( SqlDatabase database, int id, string name ) : this (database)
		{
			Id = id;
			Name = name;
		}
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="database"></param>
		/// <param name="id">ID of this Object</param>
		/// <param name="name"></param>
		public SqlObject( SqlDatabase database, int id, string name, SqlObjectType type ) : this (database, id, name)
		{
			Type = type;
			TypeName = SqlObject.SqlObjectTypeName( type );
		}

		/// <summary>
		/// Gets the SQL Object Type Name
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string SqlObjectTypeName( SqlObjectType type )
		{
			// Types without a case here, such as Column, Index, Database or Log, get "Unknown".
			switch ( type )
			{
				case SqlObjectType.Table :
					return "Table";
				case SqlObjectType.UserTable :
					return "User Table";
				case SqlObjectType.SystemTable :
					return "System Table";
				case SqlObjectType.View:
					return "View";
				case SqlObjectType.UserView:
					return "User View";
				case SqlObjectType.SystemView:
					return "System View";
				case SqlObjectType.UserStoredProcedure:
					return "User Stored Procedure";
				case SqlObjectType.SystemStoredProcedure:
					return "System Stored Procedure";
				case SqlObjectType.User:
					return "User";
				case SqlObjectType.Role:
					return "Role";
				case SqlObjectType.Function:
					return "Function";
				case SqlObjectType.UserFunction:
					return "User Function";
				case SqlObjectType.SystemFunction:
					return "System Function";
				case SqlObjectType.Trigger:
					return "Trigger";
				case SqlObjectType.Synonym:
					return "Synonym";
			}
			return "Unknown";
		}

		/// <summary>
		/// Get the Object Text
		/// </summary>
		/// <returns></returns>
		public virtual string GetObjectText()
		{
			throw new NotSupportedException( "GetObjectText" );
		}

		/// <summary>
		/// Refresh all properties of a Object
		/// </summary>
		public virtual void Refresh()
		{
			throw new NotSupportedException("Refresh");
		}
		/// <summary>
		/// Drop an Object
		/// </summary>
		/// <returns>returns true on Success</returns>
		public virtual bool Drop()
		{
			throw new NotSupportedException("Drop");
		}


        /// <summary>
        /// Script the object
        /// </summary>
        /// <returns></returns>
        public virtual string Script()
        {
            throw new NotSupportedException( "Script" );
        }
        
        /// <summary>
        /// Script the Drop script for the object
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptDrop()
        {
            throw new NotSupportedException( "ScriptDrop" );
        }

        /// <summary>
        /// Script the Create script for the Object
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptCreate()
        {
            throw new NotSupportedException( "ScriptCreate" );
        }

        /// <summary>
        /// Script the Alter script for the Object
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptAlter()
        {
            throw new NotSupportedException( "ScriptAlter" );
        }

        /// <summary>
        /// Script the object using the Key Name and Owner for comparisons.
        /// </summary>
        /// <returns></returns>
        public virtual string ScriptCompareScript()
        {
            // By default the compare script is the create script; override to drop names that
            // should not count as differences.
            return ScriptCreate();
        }

        /// <summary>
        /// Compare this object to another object of the same DataProvider
        /// </summary>
        /// <param name="ignoreKeyNames">True to ignore the key names when comparing</param>
        /// <param name="objectToCompare">Object to Compare to</param>
        /// <returns></returns>
        public virtual bool CompareTo(bool ignoreKeyNames, SqlObject objectToCompare)
        {
            Ignore_Key_Names = ignoreKeyNames;
            Creating_Compare_Script = true;

            try
            {
                objectToCompare.Ignore_Key_Names = Ignore_Key_Names;
                objectToCompare.Creating_Compare_Script = Creating_Compare_Script;
                // Whitespace runs become "|" so "a  b" and "a\r\nb" both give "a|b"; the
                // ordinal-style comparison below is case-sensitive.
                string script1 = CompareRegEx.Replace(ScriptCompareScript(), "|");
                string script2 = CompareRegEx.Replace(objectToCompare.ScriptCompareScript(), "|");
                return String.Compare(script1, script2) == 0;
            }
            catch
            {
                throw;
            }
            finally
            {
                this.Ignore_Key_Names = false;
                this.Creating_Compare_Script = false;
                objectToCompare.Ignore_Key_Names = false;
                objectToCompare.Creating_Compare_Script = false;
            }
        }

        public virtual bool CompareTo(string script1, string script2)
        {
            try
            {
                script1 = CompareRegEx.Replace(script1, "|");
                script2 = CompareRegEx.Replace(script2, "|");
                return String.Compare(script1, script2) == 0;
            }
            catch
            {
                throw;
            }
        }
        
		/// <summary>
		/// Write the object to XML
		/// </summary>
		/// <param name="w"></param>
		public virtual void WriteXml( XmlWriter w )
		{
			w.WriteStartElement( "SqlObject" );
			// Database must not be null or this throws.
			w.WriteAttributeString("db", Database.Id.ToString() );
			w.WriteAttributeString("id", this.Id.ToString());
			w.WriteAttributeString("name", Name);
			w.WriteAttributeString("type", Type.ToString());
			w.WriteEndElement();
		}

		public virtual void ReadXml( string Name, XmlReader r )
		{
		}

		public string ToXmlString()
		{
			string xml = string.Empty;
			using ( MemoryStream ms = new MemoryStream() )
			{
				XmlTextWriter tw = new XmlTextWriter(ms, new System.Text.UTF8Encoding());
				tw.Formatting = Formatting.Indented;
				this.WriteXml( tw );
				tw.Flush();
				ms.Position = 0;
				using ( StreamReader sr = new StreamReader( ms, new System.Text.UTF8Encoding() )  ) 
				{
					xml = sr.ReadToEnd();
					sr.Close();
				}
				tw.Close();
				ms.Close();
			}
			return xml;
		}

		public virtual string GetName()
		{
			// Uses Database.ToString(), not Database.Name, unless the database type overrides
			// ToString.
			return string.Format( "{0}.{1}", Database, Name );
		}

		/// <summary>
		/// Trailing line breaks are removed and a GO batch separator follows on its own line; empty
		/// input gets no GO. A null command throws on the Length test.
		/// </summary>
		protected virtual string AppendGo( string command )
		{
			string cleanCommand = CleanUp( command );

			if ( command.Length > 0 )
			{
				return cleanCommand + "\r\nGO\r\n";
			}
			else
			{
				return cleanCommand;
			}
		}

		/// <summary>
		/// Strips any mix of trailing "\r" and "\n" one character at a time; other whitespace is
		/// kept.
		/// </summary>
		private string CleanUp(string message)
		{
			if(message != null)
			{
				if(message.EndsWith("\r"))
				{
					return CleanUp(message.Substring(0, message.Length-1));
				}
				else if(message.EndsWith("\n"))
				{
					return CleanUp(message.Substring(0, message.Length-1));
				}
			}
			return message;
		}

		/// <summary>
		/// Key combines type name and name, e.g. "Table-Orders", for matching objects across
		/// databases.
		/// </summary>
		public virtual string Key()
		{
			return String.Format("{0}-{1}", this.TypeName, this.Name);
		}

	}
}
