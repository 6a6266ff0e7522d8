using System;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Reads a switch of the form -name, /name, -n or /n from the command line.
    /// </summary>
    internal static class CommandLineParser
    {
        /// <summary>
        /// Returns the argument that follows the switch; valueIfBare when the switch is given with
        /// no value after it; defaultValue when the switch is not given.
        /// </summary>
        public static string GetCommandLineValue(string[] args, string longName, string shortName, string valueIfBare, string defaultValue)
        {
            if (args == null)
                return defaultValue;

            for (int i = 0; i < args.Length; i++)
            {
                if (IsSwitch(args[i], longName) || IsSwitch(args[i], shortName))
                {
                    if (i + 1 < args.Length && !args[i + 1].StartsWith("-") && !args[i + 1].StartsWith("/"))
                        return args[i + 1];
                    // A value that is itself a rooted Unix path is still a value.
                    if (i + 1 < args.Length && args[i + 1].StartsWith("/") && System.IO.Path.IsPathRooted(args[i + 1]) && args[i + 1].IndexOf('/', 1) > 0)
                        return args[i + 1];
                    return valueIfBare;
                }
            }
            return defaultValue;
        }

        private static bool IsSwitch(string arg, string name)
        {
            if (string.IsNullOrEmpty(arg) || string.IsNullOrEmpty(name) || arg.Length < 2)
                return false;
            return (arg[0] == '-' || arg[0] == '/') && string.Equals(arg.Substring(1), name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
