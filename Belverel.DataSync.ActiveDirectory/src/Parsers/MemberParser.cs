using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;
using System.Linq;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary> 
    /// This Parser converts a Security Principal from an Array of Friendly Names DistinguishedNames to an Array of DistinguishedNames and back again
    /// </summary>
    internal class MemberParser : IActiveDirectoryValueParser
    {
        /// <summary>
        /// One lookup instance per parser, so its cached results are reused across every member of
        /// every call.
        /// </summary>
        private readonly ActiveDirectoryCachedObjectLookup Lookup = new ActiveDirectoryCachedObjectLookup();

        public bool IsValidForCreate { get; protected set; }
        public bool IsValidForUpdate { get; protected set; } = true;

        /// <summary> Parses a Friendly Name into an Active Directory Value</summary>
        /// <param name="context">Parser Context</param>
        /// <param name="value">Input Value from the Connector</param>
        /// <returns>The Resulting Value</returns>
        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            var membersValue = DataSchemaTypeConverter.ConvertTo<string[]>(value);

            // A null or empty list yields null rather than an empty array.
            if (membersValue == null || membersValue.Length == 0)
                return null;

            var results = new List<string>(membersValue.Length);

            // Members that cannot be resolved are logged and dropped, so the result can be shorter
            // than the input.
            foreach (var member in membersValue)
            {
                var distinguishedName = Lookup.LookupValue(context.Reader, member);
                if (distinguishedName != null)
                {
                    results.Add(distinguishedName);
                }
                else
                {
                    // Lookup ended up being NULL which is unexpected.
                    Trace.TraceInformation($"Lookup of Member DN for '{member}' failed.");
                }
            }
            
            return results.ToArray();
        }

        /// <summary> Parses an Active Directory Value into a Friendly Name</summary>
        /// <param name="context">Parser Context</param>
        /// <param name="value">Input Value from Active Directory</param>
        /// <returns>The Resulting Value</returns>
        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            // A null value yields null, while a value whose members are all uncached yields an
            // empty array.
            if (value == null)
                return null;

            var values = new List<string>();

            var membersValue = DataSchemaTypeConverter.ConvertTo<string[]>(value);

            foreach (var member in membersValue)
            {
                try
                {
                    // Lookup the object in the Cache
                    var cachedItem = context.Reader.GetDirectoryCacheEntry(member);

                    // A member missing from the reader's cache is skipped without a message.
                    if (cachedItem != null)
                    {
                        // A cached sAMAccountName is preferred; the cn is used only when it is
                        // absent, and an entry with neither is dropped.
                        if (cachedItem.TryGetValue("sAMAccountName", out var samAccountName))
                        {
                            // If the object has a SAMAccountName, use that in the array
                            values.Add(DataSchemaTypeConverter.ConvertTo<string>(cachedItem["sAMAccountName"]));
                        }
                        else
                        {
                            // A Group doesn't have a SAMAccountName so add the CN instead
                            if (cachedItem.TryGetValue("cn", out var cn))
                                values.Add(DataSchemaTypeConverter.ConvertTo<string>(cachedItem["cn"]));
                        }
                    }
                }
                catch (DirectoryServicesCOMException ex)
                {
                    Trace.TraceError($"MemberParser.ParseValue:{member} {nameof(DirectoryServicesCOMException)}, ({ex.ExtendedError}){ex.ExtendedErrorMessage}");
                    throw;
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    Trace.TraceError($"MemberParser.ParseValue:{member} {nameof(System.Runtime.InteropServices.COMException)}, ({ex.ErrorCode}){ex.Message}");
                    throw;
                }
            }

            // Sorting gives a stable order, so two reads of the same membership compare equal
            // whatever order the directory returns.
            return values.OrderBy((p)=>p).ToArray();
        }
    }
}
