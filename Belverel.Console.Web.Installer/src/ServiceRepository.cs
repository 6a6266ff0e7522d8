/*
 * Keeps tenant settings in one XML file inside a repository folder and converts between that file
 * and TenantConfiguration objects. The constructor picks the file name from
 * EnvironmentConfiguration.NET48 and copies an earlier file forward when the chosen one does not
 * exist yet. GetConfigurations and SaveConfigurations then both work on RepositoryFileName. Each
 * Tenant element carries its own attributes plus optional Web, Service and Database child
 * elements. Passwords go through Encrypt on save, which protects them with Windows DPAPI for the
 * local machine, and through Decrypt on load. Every other text attribute is read through GetValue.
 */
using Belverel.Console.Web.Installer.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Belverel.Console.Web.Installer
{
    /// <summary>
    /// Its only state is RepositoryFileName. Nothing is cached between calls, so each load reads
    /// the file again and each save rewrites it.
    /// </summary>
    internal class ServiceRepository
    {
        /// <summary>
        /// Creates the folder if needed, then copies at most one file. The old unversioned file or
        /// the v6 file is copied to the name this environment uses, but only when that target is
        /// missing, so an existing target is never replaced despite the overwrite flag. Source
        /// files stay in place. RepositoryFileName is set even when no file exists; in that case
        /// GetConfigurations returns an empty list until the first save.
        /// </summary>
        public ServiceRepository(string repositoryPath)
        {
            if (!Directory.Exists(repositoryPath))
                Directory.CreateDirectory(repositoryPath);

            var oldRepositoryFile = Path.Combine(repositoryPath, "ouvvi-tenant-configuration.xml");
            var repositoryFileV6 = Path.Combine(repositoryPath, "ouvvi-tenant-configuration-v6.xml");
            var repositoryFileV8 = Path.Combine(repositoryPath, "ouvvi-tenant-configuration-v8.xml");

            // With NET48 set, only the old file can seed the v6 file. Otherwise the v8 file takes
            // the v6 file as its source first and falls back to the old file.
            if (EnvironmentConfiguration.NET48)
            {
                if (!File.Exists(repositoryFileV6))
                {
                    if (File.Exists(oldRepositoryFile))
                    {
                        File.Copy(oldRepositoryFile, repositoryFileV6, true);
                    }
                }

                RepositoryFileName = repositoryFileV6;
            }
            else
            {
                if (!File.Exists(repositoryFileV8))
                {
                    if (File.Exists(repositoryFileV6))
                    {
                        File.Copy(repositoryFileV6, repositoryFileV8, true);
                    }
                    else if (File.Exists(oldRepositoryFile))
                    {
                        File.Copy(oldRepositoryFile, repositoryFileV8, true);
                    }

                }

                RepositoryFileName = repositoryFileV8;
            }
        }

        /// <summary>
        /// Can be reassigned after construction to point loads and saves at another file; no
        /// copying runs for a name set this way.
        /// </summary>
        public string RepositoryFileName { get; set; }

        /// <summary>
        /// Reads the file with a forward-only reader and builds one TenantConfiguration per Tenant
        /// element, at any depth and in document order. A missing file yields an empty list rather
        /// than an error. Malformed XML makes Read throw, and the reader is still closed by the
        /// finally block.
        /// </summary>
        public ICollection<TenantConfiguration> GetConfigurations()
        {
            var tenantConfigurations = new List<TenantConfiguration>();

            if (File.Exists(RepositoryFileName))
            {
                // FileShare.None makes other opens of the file fail while it is being read, and
                // makes this open fail if the file is already open elsewhere.
                using (var stream = new FileStream(RepositoryFileName, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    // Prohibit makes a document that contains a DTD fail with an exception instead
                    // of having its declarations processed.
                    var textReader = new XmlTextReader(stream) { DtdProcessing = DtdProcessing.Prohibit };

                    try
                    {
                        while (textReader.Read())
                        {
                            if (textReader.NodeType == XmlNodeType.Element
                                && textReader.Name.Equals("Tenant"))
                            {
                                var tenant = new TenantConfiguration
                                {
                                    Name = GetValue(textReader.GetAttribute("Name")),
                                    Path = GetValue(textReader.GetAttribute("Path")),
                                    MessageSignatureKey = GetValue(textReader.GetAttribute("MessageSignatureKey"))
                                };

                                // Parsing ignores case. A missing or unrecognised value keeps
                                // whatever AuthMode the new TenantConfiguration already had.
                                if (Enum.TryParse(textReader.GetAttribute("AuthMode"), true, out AuthMode authMode))
                                {
                                    tenant.AuthMode = authMode;
                                }

                                // bool.TryParse accepts True or False in any letter case, which
                                // matches what SaveConfigurations writes. Anything else leaves
                                // EncryptWebConfig unchanged.
                                if (bool.TryParse(textReader.GetAttribute("EncryptWebConfig"), out bool encryptWebConfig))
                                {
                                    tenant.EncryptWebConfig = encryptWebConfig;
                                }

                                // ReadSubtree limits the inner loop to this Tenant element and its
                                // descendants, starting with the Tenant element itself. Children
                                // are matched by name at any depth below the tenant, and a
                                // repeated Web, Service or Database element replaces the one read
                                // before it.
                                var tenantReader = textReader.ReadSubtree();
                            
                                while (tenantReader.Read())
                                {
                                    if (tenantReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (tenantReader.Name.Equals("Web"))
                                        {
                                            tenant.WebConfiguration = new WebConfiguration
                                            {
                                                Name = GetValue(tenantReader.GetAttribute("Name")),
                                                HostHeader = GetValue(tenantReader.GetAttribute("HostHeader")),
                                                Username = GetValue(tenantReader.GetAttribute("Username")),
                                                Password = Decrypt(GetValue(tenantReader.GetAttribute("Password"))),
                                            };

                                            // A missing or non-numeric Port falls back to 8080;
                                            // for example Port="abc" gives 8080. So a tenant with
                                            // a Web element always loads with a port.
                                            if (int.TryParse(tenantReader.GetAttribute("Port"), out int port))
                                            {
                                                tenant.WebConfiguration.Port = port;
                                            }
                                            else
                                            {
                                                tenant.WebConfiguration.Port = 8080;
                                            }
                                            
                                        }

                                        if (tenantReader.Name.Equals("Service"))
                                        {
                                            tenant.ServiceConfiguration = new ServiceConfiguration
                                            {
                                                ServiceUrl = GetValue(tenantReader.GetAttribute("ServiceUrl")),
                                                ServiceName = GetValue(tenantReader.GetAttribute("ServiceName")),
                                                AgentName = GetValue(tenantReader.GetAttribute("AgentName")),
                                                Username = GetValue(tenantReader.GetAttribute("Username")),
                                                Password = Decrypt(GetValue(tenantReader.GetAttribute("Password")))
                                            };
                                        }

                                        if (tenantReader.Name.Equals("Database"))
                                        {
                                            tenant.DatabaseConfiguration = new DatabaseConfiguration
                                            {
                                                ServerName = GetValue(tenantReader.GetAttribute("ServerName")),
                                                DatabaseName = GetValue(tenantReader.GetAttribute("DatabaseName")),
                                                Username = GetValue(tenantReader.GetAttribute("Username")),
                                                Password = Decrypt(GetValue(tenantReader.GetAttribute("Password")))
                                            };

                                            // Encrypt and TrustServerCertificate are set only when
                                            // their attributes parse as booleans; otherwise
                                            // DatabaseConfiguration keeps its defaults.
                                            if (bool.TryParse(tenantReader.GetAttribute("Encrypt"), out bool encrypt))
                                            {
                                                tenant.DatabaseConfiguration.Encrypt = encrypt;
                                            }

                                            if (bool.TryParse(tenantReader.GetAttribute("TrustServerCertificate"), out bool trustServerCertificate))
                                            {
                                                tenant.DatabaseConfiguration.TrustServerCertificate = trustServerCertificate;
                                            }
                                        }
                                    }
                                }

                                // Every Tenant element produces one entry. A tenant with no
                                // children keeps its Web, Service and Database parts as its
                                // constructor left them.
                                tenantConfigurations.Add(tenant);
                            }

                        }

                    }
                    finally
                    {
                        // Runs even when parsing throws, so the reader is released before the
                        // exception leaves the method.
                        textReader.Close();
                    }

                }
            }

            return tenantConfigurations;
        }

        /// <summary>
        /// Rewrites the whole file from the given list: FileMode.Create truncates an existing file
        /// or creates a new one, so tenants not in the list are no longer stored. Any I/O or writer
        /// exception propagates; the method returns true whenever it completes.
        /// </summary>
        public bool SaveConfigurations(IEnumerable<TenantConfiguration> list)
        {
            using (var stream = new FileStream(RepositoryFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                // A UTF8Encoding built with no arguments emits no byte order mark.
                var textWriter = new XmlTextWriter(stream, new UTF8Encoding())
                {
                    Formatting = Formatting.Indented
                };

                try
                {
                    textWriter.WriteStartDocument();
                    textWriter.WriteStartElement("OuvviTenants");

                    foreach (var tenant in list)
                    {
                        textWriter.WriteStartElement("Tenant");

                        textWriter.WriteAttributeString("Name", tenant.Name);
                        textWriter.WriteAttributeString("Path", tenant.Path);
                        textWriter.WriteAttributeString("MessageSignatureKey", tenant.MessageSignatureKey);
                        // AuthMode is written as its member name, which the case-insensitive
                        // Enum.TryParse in GetConfigurations reads back. EncryptWebConfig is
                        // written as True or False using the invariant culture.
                        textWriter.WriteAttributeString("AuthMode", tenant.AuthMode.ToString());
                        textWriter.WriteAttributeString("EncryptWebConfig", tenant.EncryptWebConfig.ToString(CultureInfo.InvariantCulture));
                        
                        if (tenant.WebConfiguration != null)
                        {
                            textWriter.WriteStartElement("Web");

                            textWriter.WriteAttributeString("Name", tenant.WebConfiguration.Name);
                            textWriter.WriteAttributeString("HostHeader", tenant.WebConfiguration.HostHeader);
                            textWriter.WriteAttributeString("Port", tenant.WebConfiguration.Port.ToString(CultureInfo.InvariantCulture));
                            textWriter.WriteAttributeString("Username", tenant.WebConfiguration.Username);
                            // Passwords are stored only in protected base64 form. A null or empty
                            // password becomes null here and comes back as null on load, because
                            // GetValue maps a missing or empty attribute to null and Decrypt
                            // passes null through.
                            textWriter.WriteAttributeString("Password", Encrypt(tenant.WebConfiguration.Password));
                            textWriter.WriteEndElement();
                        }

                        if (tenant.ServiceConfiguration != null)
                        {
                            textWriter.WriteStartElement("Service");

                            textWriter.WriteAttributeString("ServiceUrl", tenant.ServiceConfiguration.ServiceUrl);
                            textWriter.WriteAttributeString("ServiceName", tenant.ServiceConfiguration.ServiceName);
                            textWriter.WriteAttributeString("AgentName", tenant.ServiceConfiguration.AgentName);
                            textWriter.WriteAttributeString("Username", tenant.ServiceConfiguration.Username);
                            textWriter.WriteAttributeString("Password", Encrypt(tenant.ServiceConfiguration.Password));
                            textWriter.WriteEndElement();
                        }

                        if (tenant.DatabaseConfiguration != null)
                        {
                            textWriter.WriteStartElement("Database");

                            textWriter.WriteAttributeString("ServerName", tenant.DatabaseConfiguration.ServerName);
                            textWriter.WriteAttributeString("DatabaseName", tenant.DatabaseConfiguration.DatabaseName);
                            textWriter.WriteAttributeString("Encrypt", tenant.DatabaseConfiguration.Encrypt.ToString());
                            textWriter.WriteAttributeString("TrustServerCertificate", tenant.DatabaseConfiguration.TrustServerCertificate.ToString(CultureInfo.InvariantCulture));
                            textWriter.WriteAttributeString("Username", tenant.DatabaseConfiguration.Username);
                            textWriter.WriteAttributeString("Password", Encrypt(tenant.DatabaseConfiguration.Password));
                            textWriter.WriteEndElement();
                        }

                        // Closing the Tenant element here makes the Web, Service and Database
                        // elements its children, which is where GetConfigurations looks for them.
                        textWriter.WriteEndElement();

                    }

                    textWriter.WriteEndElement();
                    textWriter.WriteEndDocument();
                }
                finally
                {
                    textWriter.Close();
                }

            }

            return true;
        }

        /// <summary>
        /// Normalises attribute text. Null and empty both become null, and anything else is
        /// trimmed, so "  site " loads as "site" and a whitespace-only value loads as an empty
        /// string.
        /// </summary>
        private static string GetValue(string value)
        {
            if (String.IsNullOrEmpty(value)) return null;
            return value.Trim();
        }

        /// <summary>
        /// Converts the text to UTF-16 bytes with Encoding.Unicode, protects them with DPAPI under
        /// LocalMachine scope, and returns base64 so the result fits in an XML attribute.
        /// LocalMachine scope ties the ciphertext to this computer: a copy of the file on another
        /// machine cannot be decrypted there.
        /// </summary>
        private static string Encrypt(string plainText)
        {
            if (String.IsNullOrEmpty(plainText)) return null;

            var plainTextAsBytes = Encoding.Unicode.GetBytes(plainText);
            var protectedAsBytes = ProtectedData.Protect(plainTextAsBytes, null, DataProtectionScope.LocalMachine);
            return Convert.ToBase64String(protectedAsBytes);
        }

        /// <summary>
        /// Reverses Encrypt using the same encoding and scope, which must match for the text to
        /// round-trip. If the value is not base64 or cannot be unprotected, for example a
        /// clear-text password or a value from another machine, the stored text is returned
        /// unchanged instead of throwing.
        /// </summary>
        private static string Decrypt(string cipher)
        {
            if (String.IsNullOrEmpty(cipher)) return null;

            try
            {
                var protectedAsBytes = Convert.FromBase64String(cipher);
                var plainTextAsBytes = ProtectedData.Unprotect(protectedAsBytes, null, DataProtectionScope.LocalMachine);
                return Encoding.Unicode.GetString(plainTextAsBytes);
            }
            catch (Exception)
            {

                return cipher;
            }
        }
    }

}
