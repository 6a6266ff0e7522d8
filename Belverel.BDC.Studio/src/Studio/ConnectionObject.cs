/*
 * Holds the settings for a project's data source, either a database reached through a schema
 * provider or a web service compiled from a WSDL, and rebuilds the live connection from them. The
 * string properties are what gets serialized, while the live objects carry XmlIgnore. For a
 * database, the getters read from the live SqlDatabase when one is set, so saving captures current
 * values. After loading, Initialize turns the strings back into a provider and database, or
 * compiles the WSDL into an assembly. InitializeOld instead reads an older project file and the
 * Base64 connection data held in ServerData.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Reflection;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.SQLTools.Compiler;
using Belverel.BDC.Core;
using Encryption = Belverel.SQLTools.Common.Encryption;

namespace Belverel.BDC.Studio
{
    public class ConnectionObject
    {
        #region Members

        private string _defaultNamespace;
        private string _wsdlUrl;
        private Assembly _theAssembly;
        private SqlDatabase _theSqlServerConnection;
        /// <summary>
        /// Defaults to Database, so an object whose type is never set is treated as a database
        /// connection.
        /// </summary>
        private ConnectionType _theConnectionType = ConnectionType.Database;
        private string _serverAssembly;
        private string _serverClass;
        private string _serverData;
        private string _serverSchema;
        private string _serverDatabase;

        #endregion

        #region Properties
        
        public string DefaultNamespace
        {
            get { return this._defaultNamespace; }
            set { this._defaultNamespace = value; }
        }

        public string WsdlUrl
        {
            get { return this._wsdlUrl; }
            set { this._wsdlUrl = value; }
        }

        public string ServerAssembly
        {
            get
            {
                if (_theSqlServerConnection != null)
                    return _theSqlServerConnection.Provider.GetType().Assembly.FullName.Substring(0, _theSqlServerConnection.Provider.GetType().Assembly.FullName.IndexOf(","));
                return this._serverAssembly;
            }
            set { this._serverAssembly = value; }
        }

        public string ServerClass
        {
            get
            {
                if (_theSqlServerConnection != null)
                    return _theSqlServerConnection.Provider.GetType().ToString();
                return this._serverClass;
            }
            set { this._serverClass = value; }
        }

        public string ServerData
        {
            get
            {
                if ((TheConnectionType == ConnectionType.Database) && (TheSqlServerConnection != null))
                    this._serverData = WriteSQLServerXml();
                return this._serverData;
            }
            set { this._serverData = value; }
        }

        public string ServerSchema
        {
            get
            {
                if ((TheConnectionType == ConnectionType.Database) && (TheSqlServerConnection != null))
                    this._serverSchema = TheSqlServerConnection.Provider.Schema;
                return this._serverSchema;
            }
            set { this._serverSchema = value; }
        }

        public string ServerDatabase
        {
            get
            {
                if ((TheConnectionType == ConnectionType.Database) && (TheSqlServerConnection != null))
                    this._serverDatabase = TheSqlServerConnection.Name;
                return this._serverDatabase;
            }
            set { this._serverDatabase = value; }
        }

        [XmlIgnore]
        public Assembly TheAssembly
        {
            get { return this._theAssembly; }
            set 
            { 
                this._theAssembly = value;
                // Setting the assembly marks the connection as a web service, and setting
                // TheSqlServerConnection switches it back, so whichever live object was set last
                // decides the type.
                TheConnectionType = ConnectionType.WebService;
            }
        }

        [XmlIgnore]
        public SqlDatabase TheSqlServerConnection
        {
            get { return this._theSqlServerConnection; }
            set 
            { 
                this._theSqlServerConnection = value;
                TheConnectionType = ConnectionType.Database;
            }
        }

        public ConnectionType TheConnectionType
        {
            get { return this._theConnectionType; }
            set { this._theConnectionType = value; }
        }
        #endregion

        #region Public Methods

        

        /// <summary>
        /// Build the connections objects, this will create the schema and assemblies
        /// </summary>
        public void Initialize()
        {
            try 
            { 
                //Intialize the SqlSchemaProvider from the ServerClass/Assembly/Data
                if (TheConnectionType == ConnectionType.Database)
                {
                    // Builds an assembly-qualified name such as "Ns.Provider, Provider.Lib". If
                    // the name cannot be resolved, CreateInstance throws and the handlers below
                    // wrap the error.
                    Type connType = Type.GetType(String.Format("{0}, {1}", this.ServerClass, this.ServerAssembly));
                    // The provider type must have a constructor that takes the connection string
                    // and the schema name, in that order.
                    ISqlSchemaProvider provider = (ISqlSchemaProvider)Activator.CreateInstance(connType, this.ServerData, this.ServerSchema);

                    SqlSchema schema = new SqlSchema(provider);
                    // Assigns the field directly, so the connection type stays Database.
                    _theSqlServerConnection = schema.GetDatabase(this.ServerDatabase);
                } 
                else
                {
                    StringBuilder sb = new StringBuilder();
                    WebServiceCompiler2 compiler = new WebServiceCompiler2();
                    // Goes through the property setter, which also sets the type to WebService.
                    TheAssembly = compiler.CompileService(this.WsdlUrl, this.DefaultNamespace, sb);
                }
            }
            catch (TargetInvocationException invExp) {
                // Reflection wraps constructor failures in TargetInvocationException, so the inner
                // exception's message is the one raised.
                throw new ApplicationException(invExp.InnerException.Message, invExp.InnerException);
            }
            catch (Exception exp)
            {
                throw new ApplicationException(exp.Message, exp);
            }
        }

        /// <summary>
        /// Initialize the connections from an older version of the application (Pre 2008)
        /// </summary>
        public void InitializeOld(string projectFileName)
        {
            XmlDocument project = new XmlDocument();
            project.Load(projectFileName);

            XmlDocument rtbXml = new XmlDocument();
            // Here ServerData holds Base64 UTF-8 XML whose Connection element has server and type
            // attributes, plus username and password attributes for logins that are not trusted.
            rtbXml.LoadXml(new System.Text.UTF8Encoding().GetString(Convert.FromBase64String(this.ServerData)));

            string connServer = rtbXml.SelectSingleNode("//Connection/@server").InnerText;
            string connType = rtbXml.SelectSingleNode("//Connection/@type").InnerText;
            // The database name comes from the project file's first Entity/DatasourceName, not
            // from the connection data.
            string connDatabse = project.SelectSingleNode("//Entity/DatasourceName").InnerText;
            string connUserName = "";
            string connPassword = "";

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Data Source={0};", connServer);
            sb.AppendFormat("Initial Catalog={0};", connDatabse);

            // The comparison ignores case, so "Trusted" selects Windows authentication and skips
            // reading the user name and password.
            if (string.Compare(connType, "trusted", true) == 0) 
                sb.Append("Integrated Security=SSPI;");
            else
            {
                connUserName = rtbXml.SelectSingleNode("//Connection/@username").InnerText;
                connPassword = rtbXml.SelectSingleNode("//Connection/@password").InnerText;

                sb.Append("Integrated Security=false;");
                sb.Append("Persist Security Info=true;");
                sb.AppendFormat("User ID={0};", connUserName);
                // If decryption fails, Decrypt returns an empty string, so the connection string
                // gets an empty password instead of throwing here.
                sb.AppendFormat("Password={0};", Decrypt(connPassword));
            }

            // Always uses the SqlClient provider, unlike Initialize, which resolves the provider
            // class by name.
            ISqlSchemaProvider provider = new DatabaseSchema.SqlSchemaNavigator.SqlSchemaSqlClientProvider(sb.ToString(), null);
            SqlSchema schema = new SqlSchema(provider);
            _theSqlServerConnection = schema.GetDatabase(connDatabse);
        }

        //Opt to use the user store.
        private String Decrypt(String value)
        {
            try
            {
                Encryption encrypt = new Encryption(Encryption.Store.USE_USER_STORE);
                // The stored value is Base64, and the decrypted bytes are read as UTF-8. Any
                // failure, including bad Base64, falls through to String.Empty.
                return Encoding.UTF8.GetString(encrypt.Decrypt(Convert.FromBase64String(value), null));
            }
            catch {; }
            return String.Empty;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Return the connection string
        /// </summary>
        private string WriteSQLServerXml()
        {
            // Returns the provider's connection string as is, which is what ServerData stores for
            // database connections.
            return TheSqlServerConnection.Provider.ConnectionString;   
        }

        private string EncodeBase64(string s)
        {
            // Inverse of DecodeBase64 through UTF-8, e.g. "abc" becomes "YWJj".
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
        }

        private string DecodeBase64(string s)
        {
            // Throws FormatException if the input is not valid Base64.
            return Encoding.UTF8.GetString(Convert.FromBase64String(s));
        }

        #endregion

        #region Enum

        /// <summary>
        /// Initialize treats any value other than Database as a web service.
        /// </summary>
        public enum ConnectionType
        {
            Database,
            WebService
        }

        #endregion
    }
}
