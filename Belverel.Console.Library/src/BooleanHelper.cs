/*
 * Maps text flag values to booleans, and booleans back to Yes/No text.
 */
#region

using System;

#endregion

namespace Belverel.Console.Library
{
    public static class BooleanHelper
    {
        public static bool GetBoolValue(string value)
        {
            // Null or empty input is false, and any other text is false unless it matches a listed
            // value ignoring case, so "TRUE" and "On" are true but "y" and "2" are false.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Equals("Yes", StringComparison.OrdinalIgnoreCase)) return true;
                if (value.Equals("True", StringComparison.OrdinalIgnoreCase)) return true;
                if (value.Equals("True,False", StringComparison.OrdinalIgnoreCase)) return true;
                if (value.Equals("1", StringComparison.OrdinalIgnoreCase)) return true;
                if (value.Equals("-1", StringComparison.OrdinalIgnoreCase)) return true;
                if (value.Equals("on", StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        public static string GetBoolString(bool value)
        {
            // GetBoolValue reads this output back to the same boolean.
            return value ? "Yes" : "No";
        }
    }
}
