using Belverel.Console.Library.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Library to handle the SQL connection string safely, works hand in hand with the SecurityService.
    /// </summary>
    public class SecureSqlConnectionString
    {
        /// <summary>
        /// The security service used to encrypt and decrypt the password
        /// </summary>
        private readonly ISecurityService _SecurityService;

        /// <summary>
        /// Safe connection string, no secure values are revealed here.
        /// </summary>
        public string SafeConnectionString { get; set; }

        /// <summary>
        /// Use Odbc Rules to handle connection string
        /// </summary>
        public bool UseOdbcRules { get; set; }

        /// <summary>
        /// Construct an empty secure connection string
        /// </summary>
        public SecureSqlConnectionString(ISecurityService encryptionKey)
        {
            _SecurityService = encryptionKey;
            SafeConnectionString = string.Empty;
        }

        /// <summary>
        /// Construct the secure connection string from a connection string
        /// </summary>
        public SecureSqlConnectionString(ISecurityService encryptionKey, string connectionString, bool useOdbcRules)
        {
            _SecurityService = encryptionKey;
            UseOdbcRules = useOdbcRules;
            Setup(connectionString);
        }

        /// <summary>
        /// Construct the secure connection string from a connection string
        /// </summary>
        public SecureSqlConnectionString(ISecurityService encryptionKey, string connectionString)
        {
            _SecurityService = encryptionKey;
            Setup(connectionString);
        }

        /// <summary>
        /// Construct the secure connection string from connection string values
        /// </summary>
        public SecureSqlConnectionString(ISecurityService encryptionKey, IDictionary<string, string> connectionString, bool useOdbcRules)
        {
            _SecurityService = encryptionKey;
            UseOdbcRules = useOdbcRules;
            Setup(connectionString);
        }

        /// <summary>
        /// Construct the secure connection string from connection string values
        /// </summary>
        public SecureSqlConnectionString(ISecurityService encryptionKey, IDictionary<string, string> connectionString)
        {
            _SecurityService = encryptionKey;
            Setup(connectionString);
        }

        /// <summary>
        /// Setup the secure connection string, taking the unsafe connection string and safegarding the password.
        /// </summary>
        private void Setup(string connectionString)
        {
            // The builder matches keys case-insensitively, so "Password" and "PASSWORD" are both
            // found under "password".
            var builder = new DbConnectionStringBuilder(UseOdbcRules) { ConnectionString = connectionString };

            if (builder.TryGetValue("password", out var lSecret))
                builder["password"] = _SecurityService.EncryptString(lSecret as string);

            if (builder.TryGetValue("pwd", out var rSecret))
                builder["pwd"] = _SecurityService.EncryptString(rSecret as string);

            SafeConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Setup the secure connection string, taking the unsafe connection string and safegarding the password.
        /// </summary>
        private void Setup(IDictionary<string, string> connectionString)
        {
            // Password keys are encrypted under their original spelling; all other keys are copied
            // unchanged.
            var builder = new DbConnectionStringBuilder(UseOdbcRules);

            foreach (var key in connectionString.Keys)
            {
                if (string.Equals("password", key, StringComparison.OrdinalIgnoreCase))
                {
                    builder[key] = _SecurityService.EncryptString(connectionString[key]);
                    continue;
                }

                if (string.Equals("pwd", key, StringComparison.OrdinalIgnoreCase))
                {
                    builder[key] = _SecurityService.EncryptString(connectionString[key]);
                    continue;
                }

                builder[key] = connectionString[key];
            }

            SafeConnectionString = builder.ConnectionString;
        }

        /// <summary>
        /// Get the connection string with the password decrypted
        /// </summary>
        public string GetConnectionString()
        {
            // Reverses Setup: the stored encrypted passwords are decrypted through the security
            // service.
            var builder = new DbConnectionStringBuilder(UseOdbcRules) { ConnectionString = SafeConnectionString };

            if (builder.TryGetValue("password", out var lSecret))
                builder["password"] = _SecurityService.GetEncryptedString(lSecret as string);

            if (builder.TryGetValue("pwd", out var rSecret))
                builder["pwd"] = _SecurityService.GetEncryptedString(rSecret as string);

            return builder.ConnectionString;
        }

        /// <summary>
        /// Returns the safe connection string, does not expose secure information
        /// </summary>
        public override string ToString()
        {
            var builder = new DbConnectionStringBuilder(UseOdbcRules) { ConnectionString = SafeConnectionString };

            // Masking replaces any password value, so the output never contains the encrypted form
            // either.
            if (builder.TryGetValue("password", out _))
                builder["password"] = "********";

            if (builder.TryGetValue("pwd", out _))
                builder["pwd"] = "********";

            return builder.ConnectionString;
        }
    }
}
