/*
 * Describes one saved server connection: display name, server name, credentials, login kind, proxy
 * and view flags. Subclasses supply the real connection objects, connection strings, XML reading
 * and writing, and the matching SqlServer. Passwords go through Encrypt and Decrypt, which share
 * one static Encryption instance. SqlServerConnectionCollection loads connections from an XML file
 * by creating each one from an assembly and class name stored in its element and then letting that
 * instance read itself. Save writes at most 50 connections whose SaveConnection is true back to
 * the same file, in list order.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Net;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Belverel.SQLTools.Common
{
    public abstract class SqlServerConnection
	{
        /// <summary>
        /// A single user-store Encryption object serves every connection instance, through Encrypt
        /// and Decrypt.
        /// </summary>
        private static Encryption encryption = new Encryption(Encryption.Store.USE_USER_STORE);

		#region Variables
		protected string _name = String.Empty;
		protected string _serverName = String.Empty;
		protected string _userName = String.Empty;
		protected string _password = String.Empty;
		protected bool _saveConnection = true;		
		/// <summary>
		/// New connections start out marked as connected.
		/// </summary>
		protected bool _connected = true;
		protected WebProxy _webProxy = null;
		protected bool _hideSystemObjects = false;
        /// <summary>
        /// Left unset, this is Trusted, the member with value 0.
        /// </summary>
        protected SqlServerConnectionType _connectionType;
		#endregion

		#region Enums
		/// <summary>
		/// Connection Type
		/// </summary>
        public enum SqlServerConnectionType
		{
			/// <summary>
			/// Each alias below shares its value with Trusted or Sql, so comparing against
			/// Integrated or Standard behaves exactly like comparing against Trusted or Sql.
			/// </summary>
			Trusted,
			Sql,
			// Names the newer callers use for the same two kinds of login.
			Default = Trusted,
			Integrated = Trusted,
			IntegratedSecurity = Trusted,
			WindowsLogon = Trusted,
			Login = Sql,
			SqlLogon = Sql,
			SqlPassword = Sql,
			Standard = Sql,
			UserName = Sql,
			DatabaseServer = Sql,
			UserLoginDialog = Sql,
		}
		#endregion

		/// <summary>
		/// Constructor
		/// </summary>
        public SqlServerConnection()
		{

		}

		public abstract object GetConnection();
		public abstract object GetConnection(string databaseName);
	    public abstract string GetConnectionString();
	    public abstract string GetConnectionString(string databaseName);
		public abstract bool TestConnection();
		/// <summary>
		/// By default this runs TestConnection and returns its result; a subclass may override it.
		/// </summary>
		public virtual bool CheckIfServerIsOffline()
		{
			return this.TestConnection();
		}

        public System.Net.WebProxy WebProxy
        {
            // With no proxy stored, each read returns a fresh WebProxy that is never kept, so
            // changes made to that object are lost.
            get { return _webProxy == null ? new WebProxy() : _webProxy; }
            set { _webProxy = value; }
        }

        public string Name
        {
            // Falls back to ServerName when no name is set: with _name "" and server "db01\\SQL",
            // Name is "db01\\SQL".
            get { return _name == null || _name.Length == 0 ? ServerName : _name; }
            set { _name = value; }
        }

        public string ServerName
        {
            get { return _serverName != null ? _serverName : string.Empty; }
            set { _serverName = value; }
        }

        public string SafeServerName
        {
            // Turns each backslash into a dash for use in names: "db01\\SQL" becomes "db01-SQL"; a
            // null server name gives "".
            get { return _serverName != null ? _serverName.Replace("\\","-") : string.Empty; }
        }

        public string SafeConnectionName
        {
            // Replaces characters that file names cannot hold: "a:b" becomes "a_b". A null _name
            // gives "" even when ServerName is set, but an empty _name runs the regex on the
            // fallback ServerName.
            get { return _name != null ? Regex.Replace(this.Name, @"[\\/:*?""<>|]", @"_") : string.Empty; }
        }

        public string UserName
        {
            get { return ConnectionType == SqlServerConnectionType.Sql ? _userName : System.Environment.UserDomainName +"\\"+ System.Environment.UserName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public SqlServerConnectionType ConnectionType
        {
            get { return _connectionType; }
            set { _connectionType = value;}
        }

        public bool SaveConnection
        {
            get { return _saveConnection; }
            set { _saveConnection = value; }
        }

		public bool Connected
		{
			get { return _connected;}
			set { _connected = value;}
		}

		public bool HideSystemObjects
		{
			get { return _hideSystemObjects;}
			set { _hideSystemObjects = value;}
		}

        public abstract void WriteXml(XmlWriter writer);
        public abstract void ReadXml(XmlReader reader);

		public abstract SqlServer GetServer();
        public abstract SqlServerType ServerType { get; set; }

        public abstract IDataAdapter CreateDataAdapter(IDbConnection connection, String cmdText);

        /// <summary>
        /// Turns the text into UTF-8 bytes, encrypts them with the shared store and returns Base64
        /// text; a null value throws in GetBytes.
        /// </summary>
        protected virtual String Encrypt(String value)
        {
            return Convert.ToBase64String(encryption.Encrypt(Encoding.UTF8.GetBytes(value), null));
        }

        protected virtual String Decrypt(String value)
        {
            try
            {
                // Any failure, such as text that is not Base64 or cannot be decrypted, yields an
                // empty string instead of an exception.
                return Encoding.UTF8.GetString(encryption.Decrypt(Convert.FromBase64String(value), null));
            }
            catch
            {
                return string.Empty;
            }
        }
	}

	/// <summary>
	/// A collection of SqlServerConnection Objects
	/// </summary>
	public class SqlServerConnectionCollection : CollectionBase
	{
		public SqlServerConnectionCollection()
		{
		}

        /// <summary>
        /// Only GetSqlServerConnectionCollection sets this; Save writes to it, so a collection
        /// built with the plain constructor has an empty path.
        /// </summary>
        protected string _fileName = string.Empty;

		public SqlServerConnection this[int index]
		{
			get { return (SqlServerConnection) List[index]; }
		}

		/// <summary>
		/// Returns the first case-insensitive match on Name, which may be the ServerName fallback,
		/// or null when none matches.
		/// </summary>
		public SqlServerConnection GetByConnectionName(string connectionName)
		{
			foreach(SqlServerConnection connection in this.List)
				if(String.Compare(connection.Name,connectionName,true) == 0)
					return connection;
			return null;
		}

		/// <summary>
		/// Replaces a same-named connection, matched case-insensitively, and puts the new one
		/// first. Only the first match is removed. Because Save keeps list order, connections added
		/// this way are the first to be written.
		/// </summary>
		public void AddNew(SqlServerConnection connection)
		{
			SqlServerConnection connectionRemove = null;

			foreach(SqlServerConnection conn in this)
			{
				if(String.Compare(conn.Name,connection.Name,true) == 0)
				{
					connectionRemove = conn;
					break;
				}
			}

			if(connectionRemove != null)
				this.Remove(connectionRemove);		

			this.List.Insert(0,connection);
		}

		public void Add(SqlServerConnection connection)
		{
			this.List.Add(connection);
		}

		public void Remove(SqlServerConnection connection)
		{
			this.List.Remove(connection);
		}

		/// <summary>
		/// Sorts the inner list in place, for example with SqlServerConnectionSorter to order by
		/// server name.
		/// </summary>
		public void Sort(IComparer sort)
		{
			this.InnerList.Sort(sort);
		}

        public static SqlServerConnectionCollection GetSqlServerConnectionCollection(string fileName)
        {
            SqlServerConnectionCollection connectioncollection = new SqlServerConnectionCollection();
            connectioncollection._fileName = fileName;

            // A missing file yields an empty collection that still remembers fileName, so a later
            // Save creates the file.
            if (File.Exists(fileName))
            {
                XmlTextReader xml = new XmlTextReader(fileName);
                // DTDs are refused and no resolver is set, so the reader loads no external
                // entities or schemas.
                xml.DtdProcessing = DtdProcessing.Prohibit;
                xml.XmlResolver = null;
                try
                {

                    while (xml.Read())
                    {
						// A failure on one element, such as an unknown assembly, a failed cast or
						// a ReadXml error, is swallowed and reading moves on to the next node.
						try
						{
							if (xml.NodeType == XmlNodeType.Element && xml.Name.CompareTo("Connection") == 0)
							{
								string assLocation = xml.GetAttribute("AssemblyName");
								string className = xml.GetAttribute("ClassName");

								// CreateInstance with an assembly name and a type name returns a
								// handle; Unwrap yields the object, which reads its own settings
								// from the reader positioned on this element.
								SqlServerConnection sql = (SqlServerConnection)Activator.CreateInstance(assLocation, className).Unwrap();
								if (sql != null)
								{
									sql.ReadXml(xml);
									connectioncollection.Add(sql);
								}
							}
						}
						catch { }
                    }
                    xml.Close();
                }
                catch (XmlException)
                {
                    // Malformed XML stops the loading and returns the connections read up to that
                    // point.
                    return connectioncollection;
                }
            }
            return connectioncollection;
        }

        /// <summary>
        /// Overwrites the file with a Connections root element. Each connection whose
        /// SaveConnection is true writes its own element, and the loop stops after 50 of them: with
        /// 60 savable entries, only the first 50 in list order are kept.
        /// </summary>
        public void Save()
        {
            // new UTF8Encoding() writes no byte-order mark.
            XmlTextWriter w = new XmlTextWriter(_fileName, new UTF8Encoding());
            w.Formatting = Formatting.Indented;
            w.WriteStartElement("Connections");
            int count = 0;
			foreach(SqlServerConnection server in this)
			{
                if (server.SaveConnection)
                {
                    count++;
                    server.WriteXml(w);
                    if (count >= 50)
                        break;
                }
			}
            w.WriteEndElement();
            w.Close();

        }

	}
}
