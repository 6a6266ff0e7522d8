using System;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Common;
using DatabaseSchema.SqlSchemaNavigator;
using LobConnectionType = Belverel.BDC.Common.LobConnection.LobConnectionType;
using DbAccessProviderType = Belverel.BDC.Common.LobConnection.DbAccessProviderType;

namespace Belverel.BDC.Studio.Connection
{
    /// <summary>
    /// Connection page for the providers that take a connection string (SQL Server through
    /// SqlClient, ODBC): connection string and optional schema, read through the matching schema
    /// provider. A user name or password in the string makes the LOB system use database
    /// credentials, otherwise pass-through.
    /// </summary>
    internal class ConnectionStringView : AnyConnection
    {
        private readonly DbAccessProviderType accessProvider;
        private readonly TextBox textConnectionString;
        private readonly TextBox textSchema;

        public ConnectionStringView(DbAccessProviderType accessProvider, string example)
        {
            this.accessProvider = accessProvider;

            Label label1 = new Label();
            label1.Text = "Connection string (for example " + example + "):";
            label1.Location = new Point(12, 12);
            label1.Size = new Size(420, 30);

            textConnectionString = new TextBox();
            textConnectionString.Multiline = true;
            textConnectionString.Location = new Point(12, 44);
            textConnectionString.Size = new Size(420, 90);
            textConnectionString.ScrollBars = ScrollBars.Vertical;

            Label label2 = new Label();
            label2.Text = "Schema (optional):";
            label2.Location = new Point(12, 146);
            label2.Size = new Size(420, 16);

            textSchema = new TextBox();
            textSchema.Location = new Point(12, 164);
            textSchema.Size = new Size(200, 20);

            Controls.AddRange(new Control[] { label1, textConnectionString, label2, textSchema });
            Size = new Size(444, 200);
        }

        public string ConnectionString
        {
            get { return textConnectionString.Text; }
            set { textConnectionString.Text = value; }
        }

        private ISqlSchemaProvider CreateProvider()
        {
            string schema = string.IsNullOrEmpty(textSchema.Text) ? null : textSchema.Text;
            switch (accessProvider)
            {
                case DbAccessProviderType.Odbc:
                    return new SqlSchemaOdbcProvider(textConnectionString.Text, schema);
                default:
                    return new SqlSchemaSqlClientProvider(textConnectionString.Text, schema);
            }
        }

        public override ConnectionObject GetConnection()
        {
            SqlSchema s = new SqlSchema(CreateProvider());

            ConnectionObject c = new ConnectionObject();
            c.TheConnectionType = ConnectionObject.ConnectionType.Database;
            c.TheSqlServerConnection = s.Databases[0];

            return c;
        }

        public override LobConnection GetLobConnection()
        {
            LobConnection dblogin = new LobConnection();
            dblogin.DbAccessProvider = accessProvider;
            dblogin.ConnectionType = LobConnectionType.PassThrough;

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(accessProvider == DbAccessProviderType.Odbc);
            builder.ConnectionString = textConnectionString.Text;

            foreach (string s in builder.Keys)
            {
                switch (s.ToLower())
                {
                    case "uid":
                    case "user":
                    case "username":
                    case "user id":
                        dblogin.DbUserName = builder[s].ToString();
                        dblogin.ConnectionType = LobConnectionType.DatabaseCredentials;
                        break;

                    case "pwd":
                    case "password":
                        dblogin.DbPassword = builder[s].ToString();
                        dblogin.ConnectionType = LobConnectionType.DatabaseCredentials;
                        break;
                }
            }

            return dblogin;
        }
    }
}
