using System;
using System.Collections.Generic;
using System.DirectoryServices;
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// Resolves a friendly name (sAMAccountName, or cn for objects without one) or a DN to the
    /// object's DistinguishedName, searching from the root of the reader's LDAP path. Results,
    /// found or not, are cached for the life of the instance.
    /// </summary>
    internal class ActiveDirectoryCachedObjectLookup
    {
        /// <summary>
        /// The domain of an LDAP path: the server with the DC= part of the path's DN
        /// ("LDAP://host/OU=Staff,DC=x,DC=y" gives "LDAP://host/DC=x,DC=y"); a path without DC= parts
        /// gives the server root.
        /// </summary>
        private static string GetDomainPath(string ldapPath)
        {
            var root = ActiveDirectoryHelper.GetRootLdapPath(ldapPath);
            var dn = ldapPath.Length > root.Length ? ldapPath.Substring(root.Length).TrimStart('/') : string.Empty;
            var dc = dn.IndexOf("DC=", StringComparison.OrdinalIgnoreCase);

            return dc < 0 ? root : ActiveDirectoryHelper.CombineLdapPath(root, dn.Substring(dc));
        }

        private readonly Dictionary<string, string> Cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The DN part of an LDAP path: what follows the server ("LDAP://host:389/CN=x,DC=y" gives "CN=x,DC=y").
        /// </summary>
        private static string DnOfPath(string path)
        {
            var server = path.IndexOf("://", StringComparison.Ordinal);
            var slash = path.IndexOf('/', server < 0 ? 0 : server + 3);
            return slash < 0 ? string.Empty : path.Substring(slash + 1);
        }

        public string LookupValue(IActiveDirectoryValueParserReader reader, string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            if (Cache.TryGetValue(value, out var distinguishedName))
                return distinguishedName;

            var escaped = ActiveDirectoryHelper.EscapeLdapFilter(value);
            var filterQuery = $"(|(sAMAccountName={escaped})(cn={escaped})(distinguishedName={escaped}))";

            using (var directoryEntry = reader.GetDirectoryEntry(GetDomainPath(reader.LDAPPath)))
            using (var searcher = new DirectorySearcher(directoryEntry) { Filter = filterQuery, PageSize = 1 })
            {
                searcher.PropertiesToLoad.Clear();
                searcher.PropertiesToLoad.Add("distinguishedName");

                var result = searcher.FindOne();
                if (result != null)
                {
                    // Directories without the distinguishedName attribute give the DN through the path.
                    var values = result.Properties["distinguishedName"];
                    distinguishedName = values != null && values.Count > 0
                        ? (string)values[0]
                        : DnOfPath(result.Path);
                }
            }

            Cache[value] = distinguishedName;
            return distinguishedName;
        }
    }
}
