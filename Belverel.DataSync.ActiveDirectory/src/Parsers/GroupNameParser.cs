using Belverel.DataSync.ActiveDirectory.Interfaces;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary> 
    /// memberOf: an array of group DistinguishedNames to and from an array of group names (cn).
    /// </summary>
    internal class GroupNameParser : IActiveDirectoryValueParser
    {
        private readonly ActiveDirectoryCachedObjectLookup Lookup = new ActiveDirectoryCachedObjectLookup();

        public bool IsValidForCreate { get; protected set; }
        public bool IsValidForUpdate { get; protected set; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            var groups = DataSchemaTypeConverter.ConvertTo<string[]>(value);

            if (groups == null || groups.Length == 0)
                return null;

            var results = new List<string>(groups.Length);

            foreach (var group in groups)
            {
                var distinguishedName = Lookup.LookupValue(context.Reader, group);
                if (distinguishedName != null)
                    results.Add(distinguishedName);
                else
                    Trace.TraceInformation($"Lookup of Group DN for '{group}' failed.");
            }

            return results.ToArray();
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            var values = new List<string>();

            foreach (var group in DataSchemaTypeConverter.ConvertTo<string[]>(value))
            {
                var cachedItem = context.Reader.GetDirectoryCacheEntry(group);

                if (cachedItem != null && cachedItem.TryGetValue("cn", out var cn))
                    values.Add(DataSchemaTypeConverter.ConvertTo<string>(cn));
            }

            return values.OrderBy(p => p).ToArray();
        }
    }
}
