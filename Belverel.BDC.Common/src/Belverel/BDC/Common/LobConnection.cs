/*
 * Holds a connection mode, a database provider type and optional database credentials, and uses
 * them to turn a semicolon-separated connection string into a dictionary of settings.
 * GetConnectionValues first lets FixupConnectionString append a default security section for some
 * provider and mode pairs. It then splits each section at '=' and rewrites security and credential
 * keys according to ConnectionType, while ValidateKeyword restores the canonical spelling of known
 * keywords. The properties are read at call time, so they must be set before GetConnectionValues
 * is called; DefaultLobConnection returns an instance in PassThrough mode.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{
    public class LobConnection
    {
        /// <summary>
        /// PassThrough, RevertToSelf and WindowsCredentials are the modes for which
        /// GetConnectionValues writes SSPI integrated security. Only DatabaseCredentials injects
        /// DbUserName and DbPassword.
        /// </summary>
        public enum LobConnectionType
        {
            PassThrough = 0,
            RevertToSelf = 1,
            DatabaseCredentials = 2,
            Credentials = 3,
            WindowsCredentials = 4,
            RdbCredentials = 5
        }

        /// <summary>
        /// Only Oracle, OleDb and Odbc change what FixupConnectionString returns. SqlServer, value
        /// 0 and so the default of an unset field, adds nothing.
        /// </summary>
        public enum DbAccessProviderType
        {
            SqlServer = 0,
            Oracle = 1,
            OleDb = 2,
            Odbc = 3,
        }

        private LobConnectionType _lobConnectionType;

        private DbAccessProviderType _dbAccessProvider;
        private string _ssoApplicationName;
        /// <summary>
        /// Used only in DatabaseCredentials mode, where they replace whatever user and password
        /// values the connection string carried.
        /// </summary>
        private string _dbUserName;
        private string _dbPassword;

        public DbAccessProviderType DbAccessProvider
        {
            get { return _dbAccessProvider; }
            set { _dbAccessProvider = value; }
        }

        public string SsoApplicationName
        {
            get { return _ssoApplicationName; }
            set { _ssoApplicationName = value; }
        }

        public string DbUserName
        {
            get { return _dbUserName; }
            set { _dbUserName = value; }
        }

        public string DbPassword
        {
            get { return _dbPassword; }
            set { _dbPassword = value; }
        }

        /// <summary>
        /// The connection type.
        /// </summary>
        /// <value>The connection type.</value>
        public LobConnectionType ConnectionType
        {
            get { return _lobConnectionType; }
            set { _lobConnectionType = value; }
        }

        /// <summary>
        /// GetConnectionValues
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>Returns the parts of the connecion string sspi/username/password</returns>
        public Dictionary<string, string> GetConnectionValues(string connectionString)
        {
            Dictionary<string, string> results = new Dictionary<string, string>();
            // Sections come from splitting on ';'. A trailing ';' yields an empty section, which
            // has no '=' and is skipped below.
            string[] parts = FixupConnectionString(connectionString);

            foreach (string part in parts)
            {
                // Only the first two pieces are used, so text after a second '=' in a section is
                // not kept. Keys are not trimmed, so ' User ID' with a leading space falls to the
                // default case.
                string[] input = part.Split('='); 
                string key = string.Empty;
                string value = string.Empty;

                // A section without '=' leaves key empty, and the whole section is ignored.
                if (input.Length > 1)
                {
                    key = input[0];
                    if (key.EndsWith("="))
                        key = key.Substring(0, key.Length - 1);
                }

                if (input.Length > 1)
                {
                    value = input[1];
                    if (value.EndsWith(";"))
                        value = value.Substring(0, value.Length - 1);
                }

                if (!string.IsNullOrEmpty(key))
                {
                    // Matching is case-insensitive through ToLower. A 'Persist Security Info'
                    // section is dropped from the result.
                    switch (key.ToLower())
                    {
                        case "persist security info":
                            break;
                        // These spellings are matched literally. Under a Windows-based mode the
                        // value becomes "SSPI"; under any other mode it becomes "False".
                        // A repeated key, such as the section FixupConnectionString appends,
                        // replaces the earlier value.
                        case "intergrated security":
                        case "intergrated_security":
                        case "integrated security":
                            switch (ConnectionType)
                            {
                                case LobConnectionType.PassThrough:
                                case LobConnectionType.RevertToSelf:
                                case LobConnectionType.WindowsCredentials:
                                    results[ValidateKeyword(key)] = "SSPI";
                                    break;

                                default:
                                    results[ValidateKeyword(key)] = "False";
                                    break;
                            }
                            break;
                        // Under DatabaseCredentials any user key maps to DbUserName under the
                        // spelling ValidateKeyword gives it: 'uid' stays 'uid', while 'user id'
                        // becomes 'User ID'. In other modes the user entry is left out.
                        // Dictionary.Add throws ArgumentException if the same key occurs twice.
                        case "user name":
                        case "username":
                        case "uid":
                        case "user":
                        case "user id":
                            switch (ConnectionType)
                            {
                                case LobConnectionType.DatabaseCredentials:
                                    results.Add(ValidateKeyword(key), DbUserName);
                                    break;
                            }
                            break;
                        // Same rule for the password keys, with DbPassword as the value.
                        case "password":
                        case "pwd":
                            switch (ConnectionType)
                            {
                                case LobConnectionType.DatabaseCredentials:
                                    results.Add(ValidateKeyword(key), DbPassword);
                                    break;
                            }
                            break;
                        default:
                            // Other keys and their values are both normalized by ValidateKeyword,
                            // and a later duplicate overwrites an earlier one. For example 'data
                            // source=X' gives 'Data Source' mapped to 'X', and
                            // 'trusted_connection=true' gives 'Trusted_Connection' mapped to
                            // 'True'.
                            if (results.ContainsKey(ValidateKeyword(key)))
                            {
                                results[ValidateKeyword(key)] = ValidateKeyword(value);
                            }
                            else
                            {
                                results.Add(ValidateKeyword(key), ValidateKeyword(value));
                            }
                            break;
                    }
                }
            }

            // Example: in DatabaseCredentials mode with SqlServer, 'Data Source=S;uid=a;pwd=b'
            // gives Data Source=S, uid=DbUserName and pwd=DbPassword. In PassThrough mode, 'Data
            // Source=S;Integrated Security=True' gives Data Source=S and Integrated Security=SSPI.
            return results;
        }

        /// <summary>
        /// Canonical spellings returned by ValidateKeyword for case-insensitive matches. The list
        /// holds both key names and values such as True, False and SSPI.
        /// </summary>
        private string[] keywords = new string[] { "Data Source", 
                                                   "Persist Security Info", 
                                                   "Initial Catalog", 
                                                   "Integrated Security", 
                                                   "User ID", 
                                                   "Password", 
                                                   "True", 
                                                   "False", 
                                                   "SSPI",
                                                   "Trusted_Connection"};


        /// <summary>
        /// Only DatabaseCredentials mode is changed. For Oracle and OleDb an 'Integrated
        /// Security=False' section is appended, and for Odbc a 'Trusted_Connection=False' section,
        /// so GetConnectionValues later reports integrated security as False.
        /// </summary>
        private string[] FixupConnectionString(string connectionString)
        {
            List<string> parts = new List<string>( connectionString.Split(';'));

            switch (ConnectionType)
            {
                case LobConnectionType.DatabaseCredentials:
                    switch (DbAccessProvider)
                    {
                        case DbAccessProviderType.Oracle:
                        case DbAccessProviderType.OleDb:
                            // SectionExists compares each whole section with name. The check
                            // succeeds only for a section that is exactly 'Integrated Security='
                            // apart from case; a section with a value, such as 'Integrated
                            // Security=True', does not count.
                            if (!SectionExists(parts, "Integrated Security="))
                            {
                                parts.Add("Integrated Security=False");
                            }
                            break;
                        case DbAccessProviderType.Odbc:
                            if (!SectionExists(parts, "Trusted_Connection="))
                            {
                                parts.Add("Trusted_Connection=False");
                            }
                            break;
                    }
                    break;
            }

            return parts.ToArray();
        }

        private bool SectionExists(List<string> parts, string name)
        {
            foreach (string part in parts)
            {
                if (string.Compare(part, name, true) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the keywords entry equal to section ignoring case, else section unchanged. For
        /// example 'sspi' gives 'SSPI' and 'Server' stays 'Server'.
        /// </summary>
        private string ValidateKeyword(string section)
        {
            foreach (string keyword in keywords)
            {
                if (string.Compare(section, keyword, true) == 0)
                {
                    return keyword;
                }
            }
            return section;
        }

        public static LobConnection DefaultLobConnection()
        {
            // Other properties keep their defaults: null credentials and the SqlServer provider.
            LobConnection connection = new LobConnection();
            connection.ConnectionType = LobConnectionType.PassThrough;
            return connection;
        }
    }
}
