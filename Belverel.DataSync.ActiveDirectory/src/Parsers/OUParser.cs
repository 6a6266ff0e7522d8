/*
 * Reduces a distinguished name to its container path by dropping the leading component. Values
 * going to the directory pass through untouched, and both the create and update flags stay false.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;
using System.DirectoryServices;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary> 
    /// Take a Disinguished Name and extract an OU from the String
    /// </summary>
    internal class OUParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; }
        public bool IsValidForUpdate { get; }

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            // Do Nothing
            return value;
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            // Input that is not a string becomes null through the as-cast.
            return DNParser(value as string);
        }

        public string DNParser( string DN )
        {
            if (String.IsNullOrEmpty(DN))
                return null;

            string OU = String.Empty;

            // Splitting on every comma also splits escaped commas. For CN=Smith\,
            // John,OU=Staff,DC=corp the pieces after the first are " John", "OU=Staff" and
            // "DC=corp". The loop skips "John" because it lacks a CN=, OU= or DC= prefix, so the
            // result is OU=Staff,DC=corp. A name with one component, or with no later component
            // carrying such a prefix, gives an empty string rather than null.
            string[] splityDN = DN.Split(new char[] { ',' });
            if (splityDN.Length > 1)
            {
                for (var loop = 1; loop < splityDN.Length; loop++)
                {
                    var item = splityDN[loop].Trim();
                    if (item.StartsWith("CN=", StringComparison.OrdinalIgnoreCase) ||
                        item.StartsWith("OU=", StringComparison.OrdinalIgnoreCase) ||
                        item.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                    {
                        for (int a = loop; a < splityDN.Length; a++)
                        {
                            if (a > loop)
                                OU += ",";

                            OU += splityDN[a].Trim();
                        }
                        break;
                    }
                }
            }

            return OU;
        }
    }
}
