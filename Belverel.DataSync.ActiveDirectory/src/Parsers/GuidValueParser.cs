using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>
    /// objectGUID: the 16-byte directory value to and from a Guid. The directory sets it, so it is
    /// never written.
    /// </summary>
    internal class GuidValueParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; }
        public bool IsValidForUpdate { get; }

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            var guid = DataSchemaTypeConverter.ConvertTo<Guid?>(value);
            return guid?.ToByteArray();
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (value == null)
                return null;

            if (value is byte[] bytes && bytes.Length == 16)
                return new Guid(bytes);

            return DataSchemaTypeConverter.ConvertTo<Guid?>(value);
        }
    }
}
