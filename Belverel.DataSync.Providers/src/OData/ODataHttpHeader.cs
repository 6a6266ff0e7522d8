/*
 * Builds a named HTTP header from one "Name:Value" configuration string.
 */
using System;
using System.ComponentModel;

namespace Belverel.DataSync.Providers.OData
{
    public class ODataHttpHeader
    {
        [Category("Header")]
        public string Name { get; set; }

        [Category("Header")]
        public string Value { get; set; }

        public static ODataHttpHeader FromConfigValue(String value)
        {
            var result = new ODataHttpHeader();

            // Splitting into at most two parts keeps later colons in the value: "X-Id: a:b" gives
            // Name "X-Id" and Value " a:b", keeping the leading space because nothing is trimmed.
            // Without a colon, Value stays null, and a null input throws.
            var parts = value.Split(new[] { ':' }, 2);

            for( var i = 0; i < parts.Length; i++ )
            {
                switch( i )
                {
                    case 0:
                        result.Name = parts[0];
                        break;
                    case 1:
                        result.Value = parts[1];
                        break;
                }
            }

            return result;
        }
    }
}
