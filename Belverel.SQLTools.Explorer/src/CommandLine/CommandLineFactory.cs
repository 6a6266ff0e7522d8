/*
 * Turns a raw command line into an action. It parses the arguments, reads the action name from the
 * "a" or "action" key, and returns the matching action carrying those same arguments.
 */
using System;

namespace Belverel.SQLTools.CommandLine
{
    class CommandLineFactory
    {
        /// <summary>
        /// Gets a CommandLineAction instance, or null for an unknown action
        /// </summary>
        public static CommandLineAction GetAction(string[] commandline)
        {
            Arguments arguments = new Arguments(commandline);
            string actionstring = GetArgument(arguments, new string[] { "a", "action" });

            switch (actionstring)
            {
                case "scriptdatabase":
                    return new Actions.ScriptDatabase() { Arguments = arguments };
                case "comparedatabase":
                    return new Actions.CompareDatabase() { Arguments = arguments };
                case "runtemplate":
                    return new Actions.ExecuteTemplate() { Arguments = arguments };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Lowercases the match so action names match case-insensitively. Returns empty rather than
        /// null when no key is set, so the switch falls to its default.
        /// </summary>
        private static string GetArgument(Arguments args, params string[] s)
        {
            foreach (string g in s)
                if (args[g] != null)
                    return args[g].ToLower();
            return string.Empty;
        }
    }
}
