/*
 * Stores a connection string with its Password and PWD values encrypted by the injected security
 * service. GetConnectionString decrypts those values when the connection is needed, and ToString
 * masks them for display. All three methods parse with the same ODBC or non-ODBC rules, held in
 * UseOdbcRules. UseOdbcRules must therefore be set before parsing, and it should not change while
 * SafeConnectionString is stored.
 */
namespace Belverel.DataSync
{
    using Belverel.DataSync.Interfaces;
    using System.Data.Common;
    using System.Diagnostics;

    [DebuggerStepThrough]
    public class DataSyncSqlConnectionString
    {
        private string _SafeConnectionString;
        private readonly IDataSourceSecurityService _encryptionService;
        private bool _UseOdbcRules;

        /// <summary>
        /// Starts with an empty stored string, so GetConnectionString returns an empty string until
        /// SafeConnectionString is assigned.
        /// </summary>
        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey)
        {
            this._encryptionService = encryptionKey;
            this.SafeConnectionString = string.Empty;
        }

        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString, bool useOdbcRules)
        {
            // The rules must be set before parsing, because ParseConnectionString reads
            // UseOdbcRules.
            this.UseOdbcRules = useOdbcRules;
            this._encryptionService = encryptionKey;
            this.ParseConnectionString(connectionString);
        }

        public DataSyncSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString)
        {
            // Detects the rules from the text itself and then parses with them.
            this.UseOdbcRules = this.IsOdbcConnectionString(connectionString);
            this._encryptionService = encryptionKey;
            this.ParseConnectionString(connectionString);
        }

        private bool IsOdbcConnectionString(string connection)
        {
            // Always parses with ODBC rules here. A Driver key with a non-empty string value
            // selects ODBC.
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(true);
            builder.ConnectionString = connection;
            object driver;
            return (builder.TryGetValue("Driver", out driver) && !string.IsNullOrEmpty(driver as string));
        }

        private void ParseConnectionString(string connection)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(this.UseOdbcRules);
            builder.ConnectionString = connection;
            object password;
            // The builder's keys are case-insensitive, so "password" or "pwd" in any case is also
            // matched and encrypted. The service is only called when one of these keys is present.
            if (builder.TryGetValue("Password", out password))
            {
                builder["Password"] = this._encryptionService.EncryptValue(password as string);
            }
            object pwd;
            if (builder.TryGetValue("PWD", out pwd))
            {
                builder["PWD"] = this._encryptionService.EncryptValue(pwd as string);
            }
            this.SafeConnectionString = builder.ConnectionString;
        }

        public string GetConnectionString()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(this.UseOdbcRules);
            // SafeConnectionString must already hold encrypted values, because every Password and
            // PWD value found here is passed to the service to be decrypted.
            builder.ConnectionString = this.SafeConnectionString;
            object password;
            if (builder.TryGetValue("Password", out password))
            {
                builder["Password"] = this._encryptionService.DecyptValue(password as string);
            }
            object pwd;
            if (builder.TryGetValue("PWD", out pwd))
            {
                builder["PWD"] = this._encryptionService.DecyptValue(pwd as string);
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Replaces any password value with asterisks and never calls the security service.
        /// </summary>
        public override string ToString()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(this.UseOdbcRules) { ConnectionString = this.SafeConnectionString };
            object password;
            if (builder.TryGetValue("Password", out password))
            {
                builder["Password"] = "******";
            }
            object pwd;
            if (builder.TryGetValue("PWD", out pwd))
            {
                builder["PWD"] = "******";
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// Assigning this directly skips encryption, so the value must already be in its encrypted
        /// form.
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
