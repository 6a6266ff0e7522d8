/// <summary>
/// Command Line Helper
/// </summary>
internal static class ArgumentParser
{
    /// <summary>
    /// A switch must start with one of the two dash characters given by code point. Plain '-' or
    /// '/' is not recognised.
    /// </summary>
    private static bool IsArg(string value)
    {
        if (value.StartsWith(char.ConvertFromUtf32(8212)))
        {
            return true;
        }
        if (value.StartsWith(char.ConvertFromUtf32(8211)))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Strips repeated leading dash characters and trailing colons. For example, a dash prefix
    /// before "out:" gives "out".
    /// </summary>
    private static string GetParameterName(string value)
    {
        if (value.StartsWith(char.ConvertFromUtf32(8212)))
        {
            return GetParameterName(value.Substring(1));
        }
        if (value.StartsWith(char.ConvertFromUtf32(8211)))
        {
            return GetParameterName(value.Substring(1));
        }
        if (value.EndsWith(":"))
        {
            return GetParameterName(value.Substring(0, value.Length - 1));
        }
        return value;
    }

    /// <summary>
    /// Finds the parameter value by the parameter name.
    /// </summary>
    /// <param name="args">The command line arguments.</param>
    /// <param name="parameterName">The parameter name.</param>
    /// <param name="parameterNameShort">The parameter Name short hand (for use case when the longer name is not specified)</param>
    /// <param name="parameterDefault">The parameter Default value</param>
    /// <param name="defaultValue">The Default value when the vale can not be found</param>
    /// <returns>Returns the parameter value or the default value if not found</returns>
    public static string FindArgumentValue(string[] args, string parameterName, string parameterNameShort, string parameterDefault, string defaultValue)
    {
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];

            if (IsArg(arg))
            {
                // The name is matched without regard to case against either the long or the short
                // form.
                if (GetParameterName(arg).Equals(parameterName, System.StringComparison.OrdinalIgnoreCase) || GetParameterName(arg).Equals(parameterNameShort, System.StringComparison.OrdinalIgnoreCase))
                {
                    // The value is the next argument. When the switch comes last, parameterDefault
                    // is used instead.
                    var val = args.Length > i + 1 ? args[i + 1] : parameterDefault;
                    // If that value is itself a switch, scanning goes on, so a later occurrence
                    // can still match. When nothing matches, defaultValue is returned.
                    if (!IsArg(val))
                    {
                        return val;
                    }
                }
            }
        }
        return defaultValue;
    }

}
