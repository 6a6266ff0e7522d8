/*
 * Splits a string on one separator into up to six trimmed parts, held in properties Value1 to
 * Value6 that only the constructors set.
 */
using System;

namespace Belverel.Console.Library
{
    public class StringSplit
    {
        public String Value1 { get; private set; }

        public String Value2 { get; private set; }

        public String Value3 { get; private set; }

        public String Value4 { get; private set; }

        public String Value5 { get; private set; }

        public String Value6 { get; private set; }

        /// <summary>
        /// Defaults the separator to a comma.
        /// </summary>
        public StringSplit(string value)
            : this(value, ',')
        {
        }

        /// <summary>
        /// Null or whitespace input leaves every value null. Otherwise parts are trimmed into
        /// Value1 onward, parts past the sixth are dropped, and missing ones stay null, so " a, b
        /// ,c" gives "a", "b", "c" with Value4 null.
        /// </summary>
        public StringSplit(string value, char splitChar)
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                string[] values = value.Split(splitChar);

                for (int i = 0; i < values.Length; ++i)
                {
                    if (i == 0)
                    {
                        this.Value1 = values[i].Trim();
                    }

                    if (i == 1)
                    {
                        this.Value2 = values[i].Trim();
                    }

                    if (i == 2)
                    {
                        this.Value3 = values[i].Trim();
                    }

                    if (i == 3)
                    {
                        this.Value4 = values[i].Trim();
                    }

                    if (i == 4)
                    {
                        this.Value5 = values[i].Trim();
                    }

                    if (i == 5)
                    {
                        this.Value6 = values[i].Trim();
                    }
                }
            }
        }
    }
}
