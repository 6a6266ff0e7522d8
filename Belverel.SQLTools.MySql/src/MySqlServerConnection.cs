/*
 * Holds the settings for a MySQL server (host, port, user name and password) and turns them into
 * MySqlConnector connection strings and open connections, with or without a default database. Each
 * GetConnection call returns a new open connection that the caller disposes and records success or
 * failure in Connected. GetServer caches one MySqlServer for each settings object. ReadXml and
 * WriteXml store the settings as attributes of a Connection element, passing the password through
 * Decrypt and Encrypt.
 */
using System;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using Belverel.SQLTools.Common;
using MySqlConnector;

namespace Belverel.SQLTools.MySql
{
    public class MySqlServerConnection : SqlServerConnection
    {
        #region Class Variables

        /// <summary>
        /// Standard MySQL port, used until Port is set or read from XML.
        /// </summary>
        protected int _port = 3306;
        /// <summary>
        /// Cached by GetServer so that every caller of the same settings shares one MySqlServer and
        /// its cached lists.
        /// </summary>
        protected SqlServer _sqlServer = null;

        #endregion Class Variables

        #region Constructor

        public MySqlServerConnection()
        {
            this.ServerName = "localhost";
            this.ConnectionType = SqlServerConnection.SqlServerConnectionType.SqlPassword;
        }
        #endregion Constructor

        #region Properties

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// The server type is fixed, and the setter ignores any value.
        /// </summary>
        public override SqlServerType ServerType
        {
            get
            {
                return SqlServerType.MySql;
            }
            set
            {

            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Database is left empty so the connection opens with no default schema. oldguids=True
        /// makes MySqlConnector read BINARY(16) columns as Guid values.
        /// </summary>
        public override string GetConnectionString()
        {
            return string.Format("Server={0};Port={1};Database={2};user={3};password={4};oldguids=True",
                    ServerName, Port, string.Empty, UserName, Password);
        }

        /// <summary>
        /// On any failure Connected is set false and the original exception is rethrown; on success
        /// the caller owns the open connection.
        /// </summary>
        public override object GetConnection()
        {
            try
            {
                MySqlConnection conn = new MySqlConnection(GetConnectionString());
                conn.Open();
                this.Connected = true;
                return conn;
            }
            catch
            {
                this.Connected = false;
                throw;
            }
        }

        public override object GetConnection(string databaseName)
        {
            try
            {
                MySqlConnection conn = new MySqlConnection(GetConnectionString(databaseName));
                conn.Open();
                this.Connected = true;
                return conn;
            }
            catch
            {
                this.Connected = false;
                throw;
            }
        }

        public override string GetConnectionString(string databaseName)
        {
            // Uid and Pwd are accepted aliases of the user and password keys used by the other
            // overload.
            return string.Format("Server={0};Port={1};Database={2};Uid={3};Pwd={4};oldguids=True",
                    ServerName, Port, databaseName, UserName, Password);
        }

        /// <summary>
        /// Returns true only when a connection opens; a failure reaches the caller as the exception
        /// from GetConnection, not as false.
        /// </summary>
        public override bool TestConnection()
        {
            using (MySqlConnection conn = (MySqlConnection)GetConnection())
            {
                return true;
            }
        }

        public override SqlServer GetServer()
        {
            if (this._sqlServer == null)
            {
                this._sqlServer = new MySqlServer(this);
            }
            return this._sqlServer;
        }

        public override IDataAdapter CreateDataAdapter(IDbConnection connection, string cmdText)
        {
            // The connection must be a MySqlConnection, or the cast throws InvalidCastException.
            return new MySqlDataAdapter(cmdText, (MySqlConnection)connection);
        }

        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // Reads only when positioned on a Connection element, and attributes not listed, such
            // as AssemblyName and ClassName, are skipped. A non-numeric port makes Convert.ToInt32
            // throw FormatException.
            if ((reader.NodeType == XmlNodeType.Element) && (reader.Name.CompareTo("Connection") == 0))
            {
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.Name)
                    {
                        case "name":
                            Name = reader.Value;
                            break;

                        case "server":
                            ServerName = reader.Value;
                            break;

                        case "port":
                            Port = Convert.ToInt32(reader.Value);
                            break;

                        case "username":
                            UserName = reader.Value;
                            break;

                        case "password":
                            Password = Decrypt(reader.Value);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("Connection");
            // Keeps the part of the assembly's full name before the first comma, its simple name;
            // for example, Belverel.SQLTools.MySql followed by its version and culture parts gives
            // Belverel.SQLTools.MySql.
            writer.WriteAttributeString("AssemblyName", this.GetType().Assembly.FullName.Substring(0, this.GetType().Assembly.FullName.IndexOf(",")));
            writer.WriteAttributeString("ClassName", this.GetType().ToString());

            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("server", this._serverName);
            writer.WriteAttributeString("port", Port.ToString());
            writer.WriteAttributeString("username", UserName);
            writer.WriteAttributeString("password", Encrypt(Password));
            writer.WriteEndElement();
        }
        #endregion Methods
    }
}
