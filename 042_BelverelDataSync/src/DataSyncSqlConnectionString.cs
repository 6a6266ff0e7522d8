namespace Belverel.DataSync
{
    using Belverel.DataSync.Interfaces;
    using System.Data.Common;
    using System.Diagnostics;

    /// <summary>
    /// Keeps the connection string with its password encrypted. Plain text comes only from
    /// GetConnectionString, and ToString masks it.
    /// </summary>
    [DebuggerStepThrough]
    public class DataSyncSqlConnectionString
    {
        private string _SafeConnectionString;
        private readonly IDataSourceSecurityService _encryptionService;
        private bool _UseOdbcRules;

        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey)
        {
            this._encryptionService = encryptionKey;
            // Starts empty rather than null, so the builders in the other methods can parse it.
            this.SafeConnectionString = string.Empty;
        }

        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString, bool useOdbcRules)
        {
            this.UseOdbcRules = useOdbcRules;
            this._encryptionService = encryptionKey;
            this.ParseConnectionString(connectionString);
        }

        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString)
        {
            // Checks ODBC rules first, because parsing depends on them. The security service is
            // set before parsing because parsing encrypts with it.
            this.UseOdbcRules = this.IsOdbcConnectionString(connectionString);
            this._encryptionService = encryptionKey;
            this.ParseConnectionString(connectionString);
        }

        private bool IsOdbcConnectionString(string connection)
        {
            DbConnectionStringBuilder builder1 = new DbConnectionStringBuilder(true);
            builder1.ConnectionString = connection;
            object obj2;
            // A connection string counts as ODBC only when it has a non-empty Driver key.
            return (builder1.TryGetValue("Driver", out obj2) && !string.IsNullOrEmpty(obj2 as string));
        }

        private void ParseConnectionString(string connection)
        {
            DbConnectionStringBuilder builder1 = new DbConnectionStringBuilder(this.UseOdbcRules);
            builder1.ConnectionString = connection;
            object obj2;
            if (builder1.TryGetValue("Password", out obj2))
            {
                // Both key spellings are handled, Password and PWD. A string that holds both has
                // each encrypted on its own.
                builder1["Password"] = this._encryptionService.EncryptValue(obj2 as string);
            }
            object obj3;
            if (builder1.TryGetValue("PWD", out obj3))
            {
                builder1["PWD"] = this._encryptionService.EncryptValue(obj3 as string);
            }
            this.SafeConnectionString = builder1.ConnectionString;
        }

        /// <summary>
        /// Decrypts with the same service and ODBC rules used to encrypt. Changing UseOdbcRules
        /// after parsing can make this string parse differently.
        /// </summary>
        public string GetConnectionString()
        {
            DbConnectionStringBuilder builder1 = new DbConnectionStringBuilder(this.UseOdbcRules);
            builder1.ConnectionString = this.SafeConnectionString;
            object obj2;
            if (builder1.TryGetValue("Password", out obj2))
            {
                builder1["Password"] = this._encryptionService.DecyptValue(obj2 as string);
            }
            object obj3;
            if (builder1.TryGetValue("PWD", out obj3))
            {
                builder1["PWD"] = this._encryptionService.DecyptValue(obj3 as string);
            }
            return builder1.ConnectionString;
        }

        public override string ToString()
        {
            // Replaces any password with a fixed mask, so the output is safe to show and does not
            // hint at the password length.
            DbConnectionStringBuilder builder1 = new DbConnectionStringBuilder(this.UseOdbcRules) { ConnectionString = this.SafeConnectionString };
            object obj2;
            if (builder1.TryGetValue("Password", out obj2))
            {
                builder1["Password"] = "******";
            }
            object obj3;
            if (builder1.TryGetValue("PWD", out obj3))
            {
                builder1["PWD"] = "******";
            }
            return builder1.ConnectionString;
        }

        /// <summary>
        /// Setting this directly expects a password that is already encrypted, because
        /// GetConnectionString will decrypt it.
        /// </summary>
        public string SafeConnectionString
        {
            get => 
                this._SafeConnectionString;
            set => 
                this._SafeConnectionString = value;
        }

        public bool UseOdbcRules
        {
            get => 
                this._UseOdbcRules;
            set => 
                this._UseOdbcRules = value;
        }
    }
}
