/*
 * Base for a provider's database object. It holds catalog properties, declares the query and
 * scripting operations a provider implements, and relays server messages through OnMessage.
 * Version is filled lazily from GetDatabaseVersion. SqlDatabaseCollection keeps databases in
 * insertion order, finds them by name ignoring case, and writes them to XML. Writing XML reads
 * Version on each database and so may trigger that lookup.
 */
using System;
using System.Collections;
using System.Data;

namespace Belverel.SQLTools.Common
{
	/// <summary>
	/// Summary description for SqlDatabase.
	/// </summary>
	public abstract class SqlDatabase : SqlBaseObject
	{
		/// <summary>
		/// These are the callback shapes for ExecuteSql: a result table together with the command
		/// that produced it, and a server message with its severity.
		/// </summary>
		public delegate void OnDataResultEventHandler( string commandText, DataTable result, bool readOnly );
		public delegate void OnMessageEventHandler( string messageText, int severity );
		public event OnMessageEventHandler OnMessage;
		public event OnDataResultEventHandler OnDataResult;

		public enum DatabaseVersion
		{
			UNKNOWN = 0,
			SQL2000 = 1,
			SQL2005 = 2
		}

		/// <summary>
		/// UNKNOWN also means "not yet determined" to the lazy Version getter.
		/// </summary>
		protected DatabaseVersion _DatabaseVersion = DatabaseVersion.UNKNOWN;
		protected string _name = string.Empty;
		protected string _size = string.Empty;
		protected string _owner = string.Empty;
		protected int _id = -1;
		protected DateTime _created;
		protected string _status = string.Empty;
		protected int _compatibilityLevel = -1;
		protected bool _systemObject = false;
		/// <summary>
		/// This is storage that subclasses can use behind the abstract collection properties below.
		/// </summary>
		protected SqlObjectCollection _objects;
		protected SqlObjectCollection _users;
		protected SqlObjectCollection _roles;
		protected SqlObjectCollection _files;
		protected SqlObjectCollection _types;
		protected SqlObjectCollection _usertypes;
		protected SqlObjectCollection _functions;
		protected SqlObjectCollection _synonyms;
		
		public abstract SqlObjectCollection Objects { get; set; }
		public abstract SqlObjectCollection UserTables { get; }
		public abstract SqlObjectCollection SystemTables { get; }
		public abstract SqlObjectCollection Functions { get; }
		public abstract SqlObjectCollection Users { get; set; }
		public abstract SqlObjectCollection Roles { get; set; }
		public abstract SqlObjectCollection Files { get; set; }
		public abstract SqlObjectCollection Types { get; set;}
		public abstract SqlObjectCollection UserTypes { get; set;}
		public abstract SqlObjectCollection Synonyms { get; set;}

		public DatabaseVersion Version
		{
			get
			{
				// The base GetDatabaseVersion returns UNKNOWN, so the lookup repeats on every read
				// until an override returns a known version. Assigning UNKNOWN through the setter
				// forces a fresh lookup on the next read.
				if ( _DatabaseVersion == DatabaseVersion.UNKNOWN )
				{
					_DatabaseVersion = GetDatabaseVersion();
				}

				return _DatabaseVersion;
			}
			set { _DatabaseVersion = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		public string Size
		{
			get { return _size; }
			set { _size = value; }
		}
		public string Owner
		{
			get { return _owner; }
			set { _owner = value; }
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}
		public DateTime Created
		{
			get { return _created; }
			set { _created = value; }
		}
		public string Status
		{
			get { return _status; }
			set { _status = value; }
		}
		public int CompatibilityLevel
		{
			get { return _compatibilityLevel; }
			set { _compatibilityLevel = value; }
		}

		public bool SystemObject
		{
			get { return _systemObject; }
			set { _systemObject = value; }
		}

		/// <summary>
		/// Base constructor
		/// </summary>
		/// <param name="connection"></param>
		public SqlDatabase( SqlServerConnection connection ) : base( connection )
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection"></param>
		/// <param name="id"></param>
		/// <param name="name"></param>
		public SqlDatabase( SqlServerConnection connection, int id, string name ) : base( connection )
		{
			Name = name;
			Id = id;
		}

		/// <summary>
		/// Internal method for sending messages
		/// </summary>
		/// <param name="message"></param>
		/// <param name="severity"></param>
		protected virtual void SendMessage( string message, int severity )
		{
			// OnMessage is raised only when a handler is attached; with none, the message is
			// dropped.
			if ( OnMessage != null )
			{
				OnMessage( message, severity );
			}
		}

		/// <summary>
		/// Called by the view to return the select top n query.
		/// </summary>
		/// <returns>formatting parameters are: 0 = Top N value, 1 = Table Name</returns>
		public virtual string GetSelectTopNQuery()
		{
			// Example: string.Format(GetSelectTopNQuery(), 100, "[dbo].[Orders]") gives "select
			// top 100 * from [dbo].[Orders]". The table name is inserted exactly as given.
			return "select top {0} * from {1}";
		}

		public virtual DatabaseVersion GetDatabaseVersion()
		{
			return DatabaseVersion.UNKNOWN;
		}

		/// <summary>
		/// Called to convert a table with the .Text = 'select * from table X' to a proper table instance.
		/// </summary>
		/// <param name="table">table with .Text = a select query</param>
		/// <returns>SqlTable</returns>
		public virtual SqlTable ConvertSqlTable( SqlTable table )
		{
			// The default does no conversion and hands back the same instance.
			return table;
		}

		public abstract SqlTable CreateNewTable( SqlDatabase database, int id, string owner, string name ); 
		public abstract bool Drop();
		/// <summary>
		/// Execute a SQL Query.
		/// </summary>
		/// <param name="commandText"></param>
		/// <param name="resultCallback"></param>
		/// <param name="messageCallback"></param>
		/// <returns></returns>
		public abstract int ExecuteSql( int queryTimeout, string commandText, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback );
		/// <summary>
		/// Execute a SQL Query in a Transaction. should return -1 on error
		/// </summary>
		/// <param name="queryTimeout"></param>
		/// <param name="commandText"></param>
		/// <param name="throwOnError"></param>
		/// <param name="resultCallback"></param>
		/// <param name="messageCallback"></param>
		/// <returns></returns>
		public abstract int ExecuteSqlInTransaction( int queryTimeout, string commandText, bool throwOnError, OnDataResultEventHandler resultCallback, OnMessageEventHandler messageCallback );
		
		public abstract SqlDatabase Copy();

	}

    public class SqlDatabaseCollection : CollectionBase
    {
        public SqlDatabase this[ string databaseName ]
        {
            get
            {
                // This is a linear search with a case-insensitive comparison. The first match in
                // list order wins, and null means no database has that name.
                foreach ( SqlDatabase database in List )
                {
                    if ( string.Compare( database.Name, databaseName, true ) == 0 )
                    {
                        return database;
                    }
                }
                return null;
            }
        }

        public SqlDatabase this[ int index ]
        {
            // An index outside 0 to Count-1 throws from the underlying list.
            get { return ( SqlDatabase ) List[index]; }
        }

        /// <summary>
        /// Blank Constructor
        /// </summary>
        public SqlDatabaseCollection()
        {
        }

        /// <summary>
        /// Add a database to the collection
        /// </summary>
        /// <param name="database"></param>
        public void Add( SqlDatabase database )
        {
            List.Add( database );
        }

        /// <summary>
        /// Remove a database instance from the collection
        /// </summary>
        /// <param name="database"></param>
        public void Remove( SqlDatabase database )
        {
            List.Remove( database );
        }

        public void Sort( IComparer sort )
        {
            // The inner list is sorted directly, so the CollectionBase change hooks are not
            // called.
            InnerList.Sort( sort );
        }

        public virtual void WriteXml( System.Xml.XmlWriter w )
        {
            w.WriteStartElement("SqlDatabases");
            
            if ( this.List.Count > 0 )
            {
                // AssemblyName is the part of Assembly.FullName before the first comma, which is
                // the simple assembly name. Both attributes come from the first database only, so
                // they describe every entry only when all entries share that class.
                w.WriteAttributeString("AssemblyName", List[0].GetType().Assembly.FullName.Substring(0,List[0].GetType().Assembly.FullName.IndexOf(",")));
                w.WriteAttributeString("ClassName", List[0].GetType().ToString() );
            }

            foreach ( SqlDatabase db in this.List )
            {
                w.WriteStartElement("SqlDatabase");
                w.WriteAttributeString("id", db.Id.ToString() );
                w.WriteAttributeString("name", db.Name );
                w.WriteAttributeString("system", db.SystemObject.ToString() );
                // Reading Version may call GetDatabaseVersion for a database whose version is
                // still UNKNOWN.
                w.WriteAttributeString("version", db.Version.ToString() );
                w.WriteEndElement();
            }

            w.WriteEndElement();
        }

        public string ToXmlString()
        {
            string xml = string.Empty;
            // Flush must come before rewinding the stream, or the reader misses output still
            // buffered in the writer. new UTF8Encoding() writes no byte order mark, so the
            // returned text has no leading mark.
            using ( System.IO.MemoryStream ms = new System.IO.MemoryStream() )
            {
                System.Xml.XmlTextWriter tw = new System.Xml.XmlTextWriter( ms, new System.Text.UTF8Encoding() );
                tw.Formatting = System.Xml.Formatting.Indented;
                WriteXml( tw );
                tw.Flush();
                ms.Position = 0;
                using ( System.IO.StreamReader sr = new System.IO.StreamReader( ms, new System.Text.UTF8Encoding() ) )
                {
                    xml = sr.ReadToEnd();
                    sr.Close();
                }
                tw.Close();
                ms.Close();
            }
            return xml;
        }
    }
}
