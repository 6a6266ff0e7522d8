/*
 * Describes a connection to one Access database file and opens OleDb connections to it through the
 * ACE OLEDB 12.0 provider. FileName is the data source, and setting it also renames ServerName
 * after the file. GetConnection checks for Windows, opens the connection and records the outcome
 * in Connected, rethrowing any failure. TestConnection, the view and table classes and the data
 * set reach the file through it. WriteXml and ReadXml save and restore the settings as attributes
 * of a Connection element.
 */
#region Using Directives

using System;
using System.Xml;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;

using Belverel.SQLTools.Common;

#endregion

namespace Belverel.SQLTools.MsAccess
{
    public class MsAccessServerConnection : SqlServerConnection
    {
        /// <summary>
        /// Path of the database file. It stays empty until FileName is set or read from XML, and
        /// until then the connection string has an empty Data Source.
        /// </summary>
        protected string _fileName = string.Empty;
        public string FileName 
        {
            get { return _fileName; }
            set 
            { 
                _fileName = value;
                // ServerName follows the file: for example "Sales.accdb" gives "Sales". Whatever
                // ServerName held before is replaced.
                ServerName = Path.GetFileNameWithoutExtension(_fileName);
            }
        }

        /// <summary>
        /// Cached by GetServer and null until its first call.
        /// </summary>
        protected SqlServer _sqlServer;

        public override SqlServerType ServerType
        {
            get { return SqlServerType.MsAccess; }
            // Assignments are discarded, so ServerType always reads MsAccess.
            set { ; }
        }

        public MsAccessServerConnection()
        {
            // Defaults for a new connection. ServerName is replaced as soon as FileName is set.
            ServerName = "MsAccess";
            UserName = "Admin";
            ConnectionType = SqlServerConnection.SqlServerConnectionType.Login;
            HideSystemObjects = false;
        }

        public override string GetConnectionString()
        {
           // Only FileName, UserName and Password vary. FileName is quoted, while UserName and
           // Password are inserted as they are.
           return string.Format("Provider=\"Microsoft.ACE.OLEDB.12.0\";Data Source=\"{0}\";User ID={1};Password={2};", FileName, UserName, Password);
        }

        public override object GetConnection()
        {
            try
            {
                // On other platforms PlatformNotSupportedException is raised before any OleDb
                // object is created.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    throw new PlatformNotSupportedException();
                OleDbConnection connection = new OleDbConnection(GetConnectionString());
                connection.Open();
                // Connected becomes true only after Open succeeds. The catch below clears it and
                // rethrows, so callers see the original exception.
                Connected = true;
                return connection;
            }
            catch
            {
                Connected = false;
                throw;
            }
        }

        public override object GetConnection(string databaseName)
        {
            try
            {
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    throw new PlatformNotSupportedException();
                OleDbConnection connection = new OleDbConnection(GetConnectionString(databaseName));
                connection.Open();
                Connected = true;
                return connection;
            }
            catch
            {
                Connected = false;
                throw;
            }
        }

        public override string GetConnectionString(string databaseName)
        {
            // Builds the same string as GetConnectionString(), because databaseName does not
            // appear in it. GetConnection(databaseName) therefore opens the same file as
            // GetConnection().
            return string.Format("Provider=\"Microsoft.ACE.OLEDB.12.0\";Data Source=\"{0}\";User ID={1};Password={2};", FileName, UserName, Password);
        }

        public override bool TestConnection()
        {
            // Returns true once the connection opens and then disposes it. A failed open throws
            // out of this method instead of returning false.
            using (OleDbConnection connection = (OleDbConnection)GetConnection())
            {
                return true;
            }
        }

        public override SqlServer GetServer()
        {
            if (_sqlServer == null)
            {
                // Created once and reused, so every caller shares one MsAccessServer for this
                // connection.
                _sqlServer = new MsAccessServer(this);
            }

            return _sqlServer;
        }

        public override IDataAdapter CreateDataAdapter(IDbConnection connection, string cmdText)
        {
            // connection must be an OleDbConnection, such as one from GetConnection; any other
            // type fails the cast.
            return new OleDbDataAdapter(cmdText, (OleDbConnection)connection);
        }

        public override void ReadXml(XmlReader reader)
        {
            // Acts only when the reader sits on a Connection element; otherwise nothing changes.
            // Attributes are applied in document order, and unknown ones such as AssemblyName and
            // ClassName are skipped.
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
                        case "filename":
                            // WriteXml writes filename after server, so the FileName setter here
                            // overwrites the ServerName just read with the file name minus its
                            // extension.
                            FileName = reader.Value;
                            break;
                        case "username":
                            UserName = reader.Value;
                            break;
                        case "password":
                            // The attribute holds what WriteXml produced with Encrypt. Decrypt is
                            // applied before the value is stored in Password.
                            Password = Decrypt(reader.Value);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connection");
            // The simple assembly name is the text before the first comma of FullName, e.g.
            // "Belverel.SQLTools.MsAccess". This attribute and ClassName are not read back by
            // ReadXml.
            writer.WriteAttributeString("AssemblyName", GetType().Assembly.FullName.Substring(0, GetType().Assembly.FullName.IndexOf(",")));
            writer.WriteAttributeString("ClassName", GetType().ToString());
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("server", ServerName);
            writer.WriteAttributeString("filename", FileName);
            writer.WriteAttributeString("username", UserName);
            // Only the password passes through Encrypt; the other values are written as they are.
            writer.WriteAttributeString("password", Encrypt(Password));
            writer.WriteEndElement();
        }
    }
}
