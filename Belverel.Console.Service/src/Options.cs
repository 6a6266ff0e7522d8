/*
 * Turns command-line arguments into an Options object. An argument matching a known "/" switch, in
 * any letter case, picks the field that the next values fill. Each following non-switch value is
 * stored in that field until another switch appears. For example, "/URL u /agent a /start" gives
 * Url u, Agent a and Start true.
 */
using System;
using System.Diagnostics;

namespace Belverel.Console.Service
{
    /// <summary>
    /// Settings parsed from the command line; a property stays null, or false for Start, when its
    /// switch is absent.
    /// </summary>
    public class Options
    {
        private const string INSTANCE = "instance";
        private const string URL = "url";
        private const string DEPENDENCY = "dependency";
        private const string AGENT = "agent";
        private const string CLIENTID = "clientid";
        private const string CLIENTSECRET = "clientsecret";

        public String Instance { get; set; }

        public String Url { get; set; }

        public String Agent { get; set; }

        public String Dependency { get; set; }

        public String ClientId { get; set; }

        public String ClientSecret { get; set; }

        public Boolean Start { get; set; }

        public static Options Parse(string[] args)
        {
            var options = new Options();

            // Starts empty, so values before the first switch match no case and are ignored.
            var currentParam = "";
            for (int i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                // Null and empty arguments are skipped and leave the current switch unchanged.
                if (!String.IsNullOrEmpty(arg)) 
                {
                    // A "/" argument that matches no switch falls through and is stored as a
                    // value, so "/url /x" sets Url to "/x".
                    if (arg.StartsWith("/"))
                    {
                        // Start a parameter
                        if (ParamEquals(arg, "/instance"))
                        {
                            currentParam = INSTANCE;
                            continue;
                        }

                        if (ParamEquals(arg, "/url"))
                        {
                            currentParam = URL;
                            continue;
                        }

                        if (ParamEquals(arg, "/agent"))
                        {
                            currentParam = AGENT;
                            continue;
                        }

                        // Each call accepts the long name or its short alias, for example "/dep"
                        // for "/dependency".
                        if (ParamEquals(arg, "/dependency","/dep"))
                        {
                            currentParam = DEPENDENCY;
                            continue;
                        }

                        if (ParamEquals(arg, "/clientid", "/id"))
                        {
                            currentParam = CLIENTID;
                            continue;
                        }

                        if (ParamEquals(arg, "/clientsecret", "/secret"))
                        {
                            currentParam = CLIENTSECRET;
                            continue;
                        }

                        if (ParamEquals(arg, "/start"))
                        {
                            // Clearing the current switch means a value after "/start" is not
                            // assigned to the previous field.
                            currentParam = "";
                            options.Start = true;
                            continue;
                        }
                    }

                    // Process the parameter
                    if (currentParam != null)
                    {
                        // The current switch is not cleared after a value, so in "/agent a b" the
                        // later value wins and Agent becomes "b".
                        switch (currentParam)
                        {
                            case INSTANCE:
                                options.Instance = arg;
                                break;
                            case URL:
                                options.Url = arg;
                                break;
                            case AGENT:
                                options.Agent = arg;
                                break;
                            case DEPENDENCY:
                                options.Dependency = arg;
                                break;
                            case CLIENTID:
                                options.ClientId = arg;
                                break;
                            case CLIENTSECRET:
                                options.ClientSecret = arg;
                                break;
                        }
                    }
                }
            }
            return options;
        }

        /// <summary>
        /// Case-insensitive ordinal match against each alias; it returns true on the first match
        /// and false when none match.
        /// </summary>
        private static bool ParamEquals(string value, params string[] args)
        {
            foreach (var arg in args)
            {
                if (String.Equals(value, arg, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
