using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Xml;
using System.Threading;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.MsSql
{
    public class MsSqlServerConnection : SqlServerConnection
    {
        public bool ConnectionPooling { get; set; }

        /// <summary>
        /// Client network library named in OLE DB connection strings (e.g. DBNMPNTW); empty for the default.
        /// </summary>
        public string NetworkLibrary
        {
            get { return _networkLibrary ?? string.Empty; }
            set { _networkLibrary = value; }
        }
        private string _networkLibrary = string.Empty;

        /// <summary>
        /// The OLE DB connection-string part that turns session pooling off when ConnectionPooling is false.
        /// </summary>
        protected string GetPoolingStatus()
        {
            return ConnectionPooling ? string.Empty : ";OLE DB Services=-2";
        }

        private SqlServerType _sqlServerType;
        private MsSqlServer _sqlServer;
        AutoResetEvent signal_event;
        private bool _detectingServerType;

        public override SqlServerType ServerType
        {
            get { return (_sqlServerType == SqlServerType.Unknown ? _sqlServerType = GetServerType() : _sqlServerType); }
            set { _sqlServerType = value; }
        }

        /// <summary>
        /// Returns Connection String
        /// </summary>
        /// <returns>ConnectionString</returns>
        public override String GetConnectionString()
        {
            // Builds a server-level connection string with no initial database; the caller picks
            // the database after connecting, and the overload taking a database name differs only
            // in setting InitialCatalog.
            SqlConnectionStringBuilder sqlConn = new SqlConnectionStringBuilder();
            sqlConn.DataSource = ServerName;
            sqlConn.InitialCatalog = "";
            // Encryption is required and TrustServerCertificate is false, so the server's
            // certificate must validate or Open fails.
            sqlConn.Encrypt = true;
            sqlConn.TrustServerCertificate = false;
            sqlConn.Pooling = ConnectionPooling;

            // Integrated security leaves UserID and Password unset; every other connection type
            // sends the stored credentials.
            if (ConnectionType == SqlServerConnectionType.IntegratedSecurity)
                sqlConn.IntegratedSecurity = true;
            else
            {
                sqlConn.UserID = UserName;
                sqlConn.Password = Password;
            }

            return sqlConn.ToString();
        }

        /// <summary>
        /// Opens a new connection on each call; the caller owns the returned SqlConnection and must
        /// dispose it. Any failure clears Connected and is rethrown.
        /// </summary>
        public override Object GetConnection()
        {
            try
            {
                var connection = new SqlConnection(GetConnectionString());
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

        public override Object GetConnection(string databaseName)
        {
            // The loop decrements before testing, so it runs at most four times (tryCount 4, 3, 2,
            // 1). On Azure that allows three 500 ms retries before the fourth failure is rethrown.
            var tryCount = 5;
            var conn = new SqlConnection(GetConnectionString(databaseName));

            while ((tryCount = (tryCount - 1)) > 0)
            {
                try
                {
                    if (conn.State != ConnectionState.Open)
                        conn.Open();
                    Connected = true;
                    return conn;
                }
                catch (SqlException ex)
                {
                    Connected = false;

                    // This error code is rethrown at once and never retried.
                    if (ex.ErrorCode == -2147467259)
                        throw;

                    // The _detectingServerType check must come before reading ServerType.
                    // GetServerType calls this method, and reading ServerType while it is still
                    // Unknown would start detection again and recurse.
                    if (ex.ErrorCode != -2147467259 && !_detectingServerType && this.ServerType == SqlServerType.SQLAzure)
                    {
                        if (tryCount <= 1)
                            throw;

                        Thread.Sleep(500);
                        continue;
                    }

                    throw;
                }
            }
            return null;
        }

        public override string GetConnectionString(string databaseName)
        {
            SqlConnectionStringBuilder sqlConn = new SqlConnectionStringBuilder();
            sqlConn.DataSource = ServerName;
            sqlConn.InitialCatalog = databaseName;
            sqlConn.Encrypt = true;
            sqlConn.TrustServerCertificate = false;
            sqlConn.Pooling = ConnectionPooling;

            if (ConnectionType == SqlServerConnectionType.IntegratedSecurity)
                sqlConn.IntegratedSecurity = true;
            else
            {
                sqlConn.UserID = UserName;
                sqlConn.Password = Password;
            }

            return sqlConn.ToString();
        }

        /// <summary>
        /// Returns true only when a background connection attempt succeeds within 15 seconds. A
        /// timeout leaves Connected at false, because it is cleared before the thread starts.
        /// </summary>
        public override bool CheckIfServerIsOffline()
        {
            try
            {
                signal_event = new AutoResetEvent(false);
                Connected = false;

                // The attempt runs on its own thread, so a slow server costs at most the 15-second
                // wait here. The thread may still finish and set Connected after this method has
                // returned.
                var t = new Thread(InternalTestConnection);
                t.Start();

                // Wait for the server to signal, or timeout after 15 seconds
                signal_event.WaitOne(15000, true);
                return Connected;
            }
            catch
            {
                Connected = false;
                throw;
            }
        }

        /// <summary>
        /// Opens a connection to verify the settings and returns the result
        /// </summary>
        public override bool TestConnection()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    Connected = true;
                    conn.Close();
                    return Connected;
                }
            }
            catch
            {
                Connected = false;
                throw;
            }
        }

        /// <summary>
        /// Worker for CheckIfServerIsOffline. It swallows errors so that the finally block always
        /// sets the event, which wakes the waiting caller early.
        /// </summary>
        private void InternalTestConnection()
        {
            try
            {
                using (var conn = new SqlConnection(GetConnectionString()))
                {
                    conn.Open();
                    Connected = true;
                }
            }
            catch
            {
                Connected = false;
            }
            finally
            {
                if (signal_event != null)
                    signal_event.Set();
            }
        }

        /// <summary>
        /// Creates one MsSqlServer bound to this connection on first use and returns the same
        /// instance afterwards.
        /// </summary>
        public override SqlServer GetServer()
        {
            return _sqlServer ?? (_sqlServer = new MsSqlServer(this));
        }

        private SqlServerType GetServerType()
        {
            // Tells GetConnection not to consult ServerType while detection is running; the
            // finally block clears the flag even when the query fails.
            _detectingServerType = true;
            try
            {
                using (var conn = (SqlConnection)GetConnection("master"))
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT @@VERSION", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        var result = Convert.ToString(cmd.ExecuteScalar());
                        if (result.StartsWith("Microsoft SQL Azure", StringComparison.OrdinalIgnoreCase))
                            return SqlServerType.SQLAzure;
                    }
                }
                return SqlServerType.Standard;
            }
            finally
            {
                _detectingServerType = false;
            }
        }

        public override IDataAdapter CreateDataAdapter(IDbConnection connection, string cmdText)
        {
            // The cast requires a SqlConnection; any other IDbConnection throws
            // InvalidCastException.
            return new SqlDataAdapter(cmdText, (SqlConnection)connection);
        }

        public override void ReadXml(XmlReader reader)
        {
            // Acts only when the reader is on a Connection element; attributes not listed below,
            // such as AssemblyName and ClassName, are ignored.
            if ((reader.NodeType == XmlNodeType.Element) && reader.Name.CompareTo("Connection") == 0)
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
                        // Enum.Parse ignores case here and throws ArgumentException for a name the
                        // enum does not contain.
                        case "type":
                            ConnectionType =
                                (SqlServerConnectionType)Enum.Parse(typeof(SqlServerConnectionType), reader.Value, true);
                            break;
                        // A stored known type is kept as is, so the ServerType getter skips
                        // detection; a stored Unknown still triggers it later.
                        case "servertype":
                            ServerType =
                                (SqlServerType)Enum.Parse(typeof(SqlServerType), reader.Value, true);
                            break;
                        case "username":
                            UserName = reader.Value;
                            break;
                        case "password":
                            // Attributes are read in document order, so "type" must come before
                            // "password" or the password is dropped. WriteXml writes them in that
                            // order.
                            if (ConnectionType == SqlServerConnectionType.UserLoginDialog)
                                Password = Decrypt(reader.Value);
                            break;
                        case "HideSysObjects":
                            // Convert.ToBoolean accepts the "True"/"False" text that WriteXml
                            // produces from bool.ToString.
                            HideSystemObjects = Convert.ToBoolean(reader.Value);
                            break;
                        case "Pooling" :
                            ConnectionPooling = Convert.ToBoolean(reader.Value);
                            break;
                    }
                }
            }
        }

        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Connection");

            // Keeps the assembly's full name up to the first comma, which is its simple name, for
            // example "Belverel.SQLTools.MsSql" from "Belverel.SQLTools.MsSql, Version=...".
            writer.WriteAttributeString("AssemblyName", base.GetType().Assembly.FullName.Substring(0, base.GetType().Assembly.FullName.IndexOf(",")));
            writer.WriteAttributeString("ClassName", base.GetType().ToString());
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("server", this._serverName);
            writer.WriteAttributeString("type", this.ConnectionType.ToString());
            writer.WriteAttributeString("HideSysObjects", this.HideSystemObjects.ToString());
            writer.WriteAttributeString("Pooling", this.ConnectionPooling.ToString());
            // Writes the field rather than the property, so saving never starts server-type
            // detection; a type that was never detected is saved as Unknown.
            writer.WriteAttributeString("servertype", this._sqlServerType.ToString());
            // Credentials are saved only for UserLoginDialog connections, and the password is
            // saved encrypted; ReadXml decrypts it under the same condition.
            if (ConnectionType == SqlServerConnectionType.UserLoginDialog)
            {
                writer.WriteAttributeString("username", UserName);
                writer.WriteAttributeString("password", Encrypt(Password));
            }

            writer.WriteEndElement();
        }
    }
}
