/*
 * Converts security identifiers between their string form and the binary form the directory
 * stores.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System.Security.Principal;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class SidValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; } = true;
        public bool IsValidForUpdate { get; } = true;

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            // The string must be in the S-1-... form, or the SecurityIdentifier constructor throws
            // ArgumentException.
            var objSid = new SecurityIdentifier(DataSchemaTypeConverter.ConvertTo<string>(value));

            var bytes = new byte[objSid.BinaryLength];
            objSid.GetBinaryForm(bytes, 0);

            return bytes;
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            // Reads the SID from offset 0 of the byte array and returns its string form; null
            // input returns null.
            return new SecurityIdentifier(DataSchemaTypeConverter.ConvertTo<byte[]>(value), 0).ToString();
        }
    }
}
