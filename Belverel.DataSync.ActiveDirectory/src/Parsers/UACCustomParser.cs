/*
 * Exposes one userAccountControl bit as a boolean. ParseValue tests that bit in the stored flags,
 * and ConvertValue sets or clears it in the current flags taken from the object's properties.
 */
using Belverel.DataSync.ActiveDirectory.Interfaces;
using System;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    internal class UACCustomParser : IActiveDirectoryValueParser
    {
        public bool IsValidForCreate { get; protected set; }
        public bool IsValidForUpdate { get; protected set; } = true;
        public int UACValue { get; }

        public UACCustomParser(int uacValue)
        {
            UACValue = uacValue;
        }

        public object ConvertValue(IActiveDirectoryValueParserContext context, object value)
        {
            if (!context.Properties.ContainsKey("userAccountControl"))
               throw new ArgumentException("AD UACCustomParser attribute:userAccountControl not found in properties collection.");

            var current = DataSchemaTypeConverter.ConvertTo<int>(context.Properties["userAccountControl"] );
            // With current flags 512 and UACValue 2, true yields 514 and false yields 512; all
            // other bits are kept.
            return DataSchemaTypeConverter.ConvertTo<bool>(value) ? (current | UACValue) : (current & ~UACValue);
        }

        public object ParseValue(IActiveDirectoryValueParserContext context, object value)
        {
            // True only when every bit of UACValue is set; null converts to 0 and gives false.
            return ((Convert.ToInt32(value) & UACValue) == UACValue);
        }
    }
}
