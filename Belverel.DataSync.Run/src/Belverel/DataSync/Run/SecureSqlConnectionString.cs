/*
 * Parses the text with DbConnectionStringBuilder, so only the Password and User ID keys, matched
 * without regard to case, are changed and every other pair keeps its text. SafeConnectionString
 * holds the encrypted form, and both GetConnectionString and ToString reparse it on every call.
 * Reading back relies on the same security service and the same UseOdbcRules as building, because
 * the text is reparsed with the current rules and decrypted with the current service.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Run
{
    // Encrypts the Username and the Password in the connection string
    // the ToString Method returns a string with the Username and Password masked,
    // to get the correct string with the de-crypted Password use GetConnectionString method.

    internal class SecureSqlConnectionString
    {
        private readonly IDataSourceSecurityService _SecurityService;

        public SecureSqlConnectionString(IDataSourceSecurityService encryptionKey)
        {
            _SecurityService = encryptionKey;
            // Built empty, so GetConnectionString and ToString both return an empty string until
            // SafeConnectionString is set.
            SafeConnectionString = string.Empty;
        }

        public SecureSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString, bool useOdbcRules)
        {
            _SecurityService = encryptionKey;
            // UseOdbcRules is set before Setup because it decides how the string is parsed.
            UseOdbcRules = useOdbcRules;
            Setup(connectionString);
        }

        public SecureSqlConnectionString(IDataSourceSecurityService encryptionKey, string connectionString)
        {
            _SecurityService = encryptionKey;
            Setup(connectionString);
        }

        public SecureSqlConnectionString(IDataSourceSecurityService encryptionKey, IDictionary<string, string> connectionString, bool useOdbcRules)
        {
            _SecurityService = encryptionKey;
            UseOdbcRules = useOdbcRules;
            Setup(connectionString);
        }

        public SecureSqlConnectionString(IDataSourceSecurityService encryptionKey, IDictionary<string, string> connectionString)
        {
            _SecurityService = encryptionKey;
            Setup(connectionString);
        }

        public string SafeConnectionString { get; set; }

        public bool UseOdbcRules { get; set; }

        private void Setup(string connectionString)
        {
            var sb = new DbConnectionStringBuilder(UseOdbcRules) {ConnectionString = connectionString};

            if (sb.TryGetValue("Password", out var pwd))
            {
                // Values read from a parsed string are strings, so the as cast passes them
                // straight to EncryptValue.
                sb["Password"] = _SecurityService.EncryptValue(pwd as string);
            }

            if (sb.TryGetValue("User ID", out var id))
            {
                sb["User ID"] = _SecurityService.EncryptValue(id as string);
            }

            // Only the encrypted form is kept, and the plain credentials are not stored in this
            // object.
            SafeConnectionString = sb.ConnectionString;
        }

        private void Setup(IDictionary<string, string> connectionString)
        {
            var sb = new DbConnectionStringBuilder(UseOdbcRules);

            foreach (var key in connectionString.Keys)
            {
                // Keys are matched ignoring case, as the builder does in the string overload, and
                // all other keys are copied unchanged.
                if (StringComparer.OrdinalIgnoreCase.Equals("Password", key))
                {
                    sb[key] = _SecurityService.EncryptValue(connectionString[key]);
                }
                else if (StringComparer.OrdinalIgnoreCase.Equals("User ID", key))
                {
                    sb[key] = _SecurityService.EncryptValue(connectionString[key]);
                }
                else
                {
                    sb[key] = connectionString[key];
                }
            }

            SafeConnectionString = sb.ConnectionString;
        }

        public string GetConnectionString()
        {
            var sb = new DbConnectionStringBuilder(UseOdbcRules) {ConnectionString = SafeConnectionString};

            if (sb.TryGetValue("Password", out var pwd))
            {
                sb["Password"] = _SecurityService.DecyptValue(pwd as string);
            }

            if (sb.TryGetValue("User ID", out var id))
            {
                sb["User ID"] = _SecurityService.DecyptValue(id as string);
            }

            return sb.ConnectionString;
        }

        public override string ToString()
        {
            var sb = new DbConnectionStringBuilder(UseOdbcRules) { ConnectionString = SafeConnectionString };

            if (sb.TryGetValue("Password", out var pwd))
            {
                // Any credential that is present becomes eight asterisks whatever its length, so
                // the output shows which keys exist but not their values.
                sb["Password"] = "********";
            }

            if (sb.TryGetValue("User ID", out var id))
            {
                sb["User ID"] = "********";
            }

            return sb.ConnectionString;
        }
    }
}
