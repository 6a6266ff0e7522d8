using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>  
    /// This Parser converts a Manager attribute value to a Fully Qualified DistinguishedName and back again
    /// </summary>
    internal class ManagerCustomParser : IActiveDirectoryValueParser
    {
        public string AttributeName { get; }
        public bool IsValidForCreate { get; protected set; }
        public bool IsValidForUpdate { get; protected set; } = true;

        // Cache for positive lookups (value -> DN)
        private readonly Dictionary<string, string> LookupCache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Cache for negative lookups — avoids re-querying AD for managers that don't exist
        private readonly HashSet<string> NotFoundCache = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public ManagerCustomParser(string name)
        {
            AttributeName = name;
        }

        /// <summary> Parses a Friendly Name into an Active Directory Value</summary>
        /// <param name="context">Parser Context</param>
        /// <param name="value">Input Value from the Connector</param>
        /// <returns>The Resulting Value</returns>
        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            // The value is converted to a string first, so any input type that becomes null or
            // empty yields null with no directory query.
            var managerValue = DataSchemaTypeConverter.ConvertTo<string>(value);

            if (string.IsNullOrEmpty(managerValue))
                return null;

            // Check positive cache first
            if (LookupCache.TryGetValue(managerValue, out var distinguishedName))
                return distinguishedName;

            // Check negative cache — this manager was already not found, skip the LDAP query
            if (NotFoundCache.Contains(managerValue))
                return null;

            // Query the directory from the root
            var filterQuery = $"(&(objectCategory=person)(objectclass=user)({AttributeName}={ActiveDirectoryHelper.EscapeLdapFilter(managerValue)}))";

            // Only COM failures are logged here; they are rethrown so a directory outage is never
            // recorded in the not-found cache.
            try
            {
                // The search starts at the root of the reader's LDAP path, so a manager in any
                // container below it can be found.
                using (var directoryEntry = context.Reader.GetDirectoryEntry(ActiveDirectoryHelper.GetRootLdapPath(context.Reader.LDAPPath)))
                using (var searcher = new DirectorySearcher(directoryEntry) { Filter = filterQuery, PageSize = 1 })
                {
                    searcher.PropertiesToLoad.Clear();
                    // Only the key attribute and the distinguished name are loaded, which keeps
                    // each result small.
                    searcher.PropertiesToLoad.AddRange(new[] { AttributeName, "distinguishedName" });

                    var result = searcher.FindOne();
                    if (result != null)
                    {
                        // The cache keeps the value as the caller sent it, compared without regard
                        // to case, so "A@x" and "a@x" share one entry.
                        var dn = (string)result.Properties["distinguishedName"][0];
                        LookupCache[managerValue] = dn;
                        return dn;
                    }
                }
            }
            catch (DirectoryServicesCOMException ex)
            {
                Trace.TraceError($"ManagerCustomParser.ConvertValue:{filterQuery} {nameof(DirectoryServicesCOMException)}, ({ex.ExtendedError}){ex.ExtendedErrorMessage}");
                throw;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Trace.TraceError($"ManagerCustomParser.ConvertValue:{filterQuery} {nameof(System.Runtime.InteropServices.COMException)}, ({ex.ErrorCode}){ex.Message}");
                throw;
            }

            // Record negative result so repeated lookups skip the LDAP query
            NotFoundCache.Add(managerValue);
            // Both caches live as long as the parser instance, so a manager added to the directory
            // later stays unresolved until a new instance is made.
            return null;
        }

        /// <summary> Parses an Active Directory Value into a Friendly Name</summary>
        /// <param name="context">Parser Context</param>
        /// <param name="value">Input Value from Active Directory</param>
        /// <returns>The Resulting Value</returns>
        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            // The reverse lookup reads only the reader's cache and never queries the directory; a
            // DN missing from that cache yields null.
            var distingishedName = DataSchemaTypeConverter.ConvertTo<string>(value);

            // Lookup against Cache
            var cachedItem = context.Reader.GetDirectoryCacheEntry(distingishedName);
            if (cachedItem != null && cachedItem.TryGetValue(AttributeName, out var cachedValue))
                return cachedValue;

            return null;
        }
    }
}
