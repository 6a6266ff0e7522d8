/*
 * Connection page for an Oracle database, driven by the connection string typed into the editor
 * and an optional schema name. GetConnection builds a schema navigator from both and keeps its
 * first database. GetLobConnection reads the same string again to fill a LobConnection with a user
 * name and password.
 */
using System;
using System.Windows.Forms;
using Belverel.BDC.Studio.Connection;
using Belverel.BDC.Common;
using LobConnectionType = Belverel.BDC.Common.LobConnection.LobConnectionType;
using DbAccessProviderType = Belverel.BDC.Common.LobConnection.DbAccessProviderType;
using DatabaseSchema.SqlSchemaNavigator;
using System.Data.OleDb;

namespace Belverel.BDC.Studio.Connection
{
    internal partial class OracleServerConnectionView : AnyConnection
    {    
        public OracleServerConnectionView()
        {
            InitializeComponent();
        }

        public OracleServerConnectionView(ISqlSchemaProvider connectionDetails)
            : this()
        {

        }

        /// <summary>
        /// Create a new Schema Navigation Connection Object for the
        /// Oracle Server Database.
        /// </summary>
        /// <returns></returns>
        public override ConnectionObject GetConnection()
        {
            string connectionString = this.textConnectionString.Document.Text;
            // Stays null when the schema box is empty, so the provider gets null rather than an
            // empty string.
            string databaseSchema = null;

            if (!string.IsNullOrEmpty(this.textSchema.Text))
            {
                databaseSchema = this.textSchema.Text;
            }
            
            SqlSchemaOracleDbProvider cd = new SqlSchemaOracleDbProvider(connectionString, databaseSchema);
            SqlSchema s = new SqlSchema(cd);

            ConnectionObject c = new ConnectionObject();
            c.TheConnectionType = ConnectionObject.ConnectionType.Database;
            // Only the first entry of Databases is kept.
            c.TheSqlServerConnection = s.Databases[0];

            return c;
        }

        /// <summary>
        /// Get the Current Login Details.
        /// </summary>
        /// <returns></returns>
        public override LobConnection GetLobConnection()
        {
            LobConnection dblogin = new LobConnection();

            // The type and provider are fixed to database credentials over OLE DB, whatever the
            // string contains.
            dblogin.ConnectionType = LobConnectionType.DatabaseCredentials;
            dblogin.DbAccessProvider = DbAccessProviderType.OleDb;

            // The text is parsed as OLE DB key/value pairs. For "Data Source=MyServer;User
            // ID=u1;Password=p1" the loop sets DbUserName to u1 and DbPassword to p1, and skips
            // Data Source.
            OleDbConnectionStringBuilder oleDbBuilder = new OleDbConnectionStringBuilder(this.textConnectionString.Document.Text);
            
            // Loop through additional properties.
            foreach (string s in oleDbBuilder.Keys)
            {
                // Keys are compared in lower case, so "USER ID" and "User Id" both match. If two
                // aliases for the same value are present, the one enumerated last wins.
                switch (s.ToLower())
                {
                    case "uid":
                    case "user":
                    case "username":
                    case "user id":
                        dblogin.DbUserName = oleDbBuilder[s].ToString();
                        break;

                    case "pwd":
                    case "password":
                        dblogin.DbPassword = oleDbBuilder[s].ToString();
                        break;
                }
            }

            return dblogin;
        }
    }
}
