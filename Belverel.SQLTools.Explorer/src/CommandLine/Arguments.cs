using System;
using System.Collections.Specialized;
using System.IO;

namespace Belverel.SQLTools.CommandLine
{
    /// <summary>
    /// Command-line parameters by name. A parameter starts with - or -- (or / on Windows), and its
    /// value follows after a space, = or :, e.g. "-s local", "--out=a.sql", "-d:Sales". A
    /// parameter with no value reads as "true"; a value may be quoted with " or '. The first
    /// occurrence of a name wins.
    /// </summary>
    public class Arguments
    {
        private readonly StringDictionary _parameters = new StringDictionary();

        public Arguments(string[] args)
        {
            string parameter = null;

            foreach (string arg in args)
            {
                string name = ParameterName(arg);

                if (name == null)
                {
                    // A plain value belongs to the parameter before it; values with no parameter
                    // are ignored.
                    if (parameter != null)
                    {
                        Add(parameter, Unquote(arg));
                        parameter = null;
                    }
                    continue;
                }

                if (parameter != null)
                    Add(parameter, "true");
                parameter = null;

                int split = name.IndexOfAny(new char[] { '=', ':' });
                if (split > 0)
                    Add(name.Substring(0, split), Unquote(name.Substring(split + 1)));
                else
                    parameter = name;
            }

            if (parameter != null)
                Add(parameter, "true");
        }

        /// <summary>
        /// The text after the parameter prefix, or null when the argument is a value.
        /// </summary>
        private static string ParameterName(string arg)
        {
            if (arg.StartsWith("--"))
                return arg.Length > 2 ? arg.Substring(2) : null;
            if (arg.StartsWith("-"))
                return arg.Length > 1 ? arg.Substring(1) : null;
            if (arg.StartsWith("/") && Path.DirectorySeparatorChar == '\\')
                return arg.Length > 1 ? arg.Substring(1) : null;
            return null;
        }

        private static string Unquote(string value)
        {
            if (value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2);
            return value;
        }

        private void Add(string name, string value)
        {
            if (!_parameters.ContainsKey(name))
                _parameters.Add(name, value);
        }

        /// <summary>
        /// The value of the named parameter (case-insensitive), or null when it was not given.
        /// </summary>
        public string this[string param]
        {
            get { return _parameters[param]; }
        }
    }
}
