/*
 * Supplies NumberStyles flag sets for parsing numeric text. Integer equals NumberStyles.Number
 * without a trailing sign, Float is NumberStyles.Float plus thousands separators, and Number is
 * the framework's Number style unchanged.
 */
using System.Globalization;

namespace Belverel.DataSync
{
    public static class ConversionNumberStyles
    {
        public static NumberStyles Integer
        {
            get
            {
                // Allowing a decimal point lets integer parsing accept "1,200.00". Parsing into an
                // integral type still rejects a non-zero fraction such as "1.5".
                return NumberStyles.AllowDecimalPoint
                       | NumberStyles.AllowLeadingSign
                       | NumberStyles.AllowLeadingWhite
                       | NumberStyles.AllowThousands
                       | NumberStyles.AllowTrailingWhite;
            }
        }

        public static NumberStyles Number
        {
            get
            {
                return NumberStyles.Number;
            }
        }

        public static NumberStyles Float
        {
            get
            {
                return NumberStyles.AllowDecimalPoint
                       | NumberStyles.AllowExponent
                       | NumberStyles.AllowLeadingSign
                       | NumberStyles.AllowLeadingWhite
                       | NumberStyles.AllowThousands
                       | NumberStyles.AllowTrailingWhite;
            }
        }
    }
}
