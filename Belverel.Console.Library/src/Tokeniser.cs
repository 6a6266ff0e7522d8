/*
 * Replaces {{name}} placeholders in text with values taken from caller-supplied tokens, then from
 * stored settings, and offers a built-in list of date, time, environment and folder tokens. Expand
 * works in repeated passes, so a value that itself holds placeholders is resolved too, and it
 * deletes placeholders it cannot resolve. HtmlEncodeExpand instead makes one pass over the
 * supplied tokens and then over all settings, HTML-encoding every value and leaving unknown
 * placeholders in place. In both paths the security service turns connection-string and encrypted
 * settings into usable text before they are inserted. The constructor requires the settings and
 * security services, and the time zone it reads fixes the clock used by the instance
 * GetDefaultTokenList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using System.IO;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Holds no state beyond the three fields set once in the constructor, so one instance can
    /// serve many expansions.
    /// </summary>
    public class Tokeniser
    {
        /// <summary>
        /// After String.Format unescapes the braces this yields "{{name}}".
        /// </summary>
        private static readonly string TOKEN_EXPRESSION = "{{{{{0}}}}}";

        /// <summary>
        /// The name may not contain braces or line breaks.
        /// </summary>
        private static readonly Regex TOKEN_REGEX = new Regex(@"{{([^{{}}\r\n]+)}}", RegexOptions.Compiled);

        /// <summary>
        /// Source of setting values for placeholder lookups and of the time zone setting read in
        /// the constructor.
        /// </summary>
        private readonly ISettings SettingsDataService;

        /// <summary>
        /// Turns stored connection-string and encrypted setting values into plain text before they
        /// are inserted.
        /// </summary>
        private readonly ISecurityService SecurityService;

        /// <summary>
        /// Supplies the current time for the instance GetDefaultTokenList overload.
        /// </summary>
        private readonly TimeZoneManager TimeZoneManager;

        public Tokeniser(ISettings settings, ISecurityService securityService)
        {
            // Both services must be non-null, and a null argument stops construction before the
            // time zone setting is read.
            this.SettingsDataService = settings ?? throw new ArgumentNullException("settings");

            this.SecurityService = securityService ?? throw new ArgumentNullException("securityService");

            // The zone defaults to UTC when the setting is absent. An unknown zone id makes the
            // constructor throw.
            this.TimeZoneManager = new TimeZoneManager(SettingsDataService.GetSetting<string>(SettingKey.Timezone, "UTC"));
        }

        public string Expand(string value)
        {
            // With no supplied tokens, placeholders resolve only from settings, and any name
            // without a setting is removed.
            return Expand(value, new List<Token>(0));
        }

        public string Expand(string value, IEnumerable<Token> tokens)
        {
            // A null or empty value is returned unchanged before tokens is touched, so a null
            // tokens argument throws only for non-empty text.
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            
            // Duplicate keys throw, including keys that differ only in case.
            return Expand(value, tokens.ToDictionary(k => k.Key, v => v.Value, StringComparer.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Lookups use the dictionary's own comparer. Dictionaries built by the overload above
        /// match names in any case, but a dictionary built by the caller may not.
        /// </summary>
        public string Expand(string value, IDictionary<string, string> tokens)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }

            string text = value ?? String.Empty;

            // At most 10 passes, so values that expand into further tokens resolve up to ten
            // levels deep. A self-referencing token stops instead of looping forever.
            int recursiveLoopProtection = 10;

            // For example, "{{A}}" with A = "{{B}}" and B = "x" becomes "{{B}}" after the first
            // pass and "x" after the second, when the regex no longer matches and the loop exits.
            // If all ten passes are used, any placeholders still left are returned as they are.
            while (TOKEN_REGEX.IsMatch(text) && recursiveLoopProtection > 0)
            {
                --recursiveLoopProtection;

                // The matches come from the text as it was at the start of this pass, so
                // placeholders introduced by replacements here are only seen on the next pass. A
                // name that appears twice in one pass finds nothing left to replace the second
                // time.
                foreach (Match match in TOKEN_REGEX.Matches(text))
                {
                    // Group 1 holds the name between the braces exactly as written, with no
                    // trimming.
                    string tokenName = match.Result("$1");

                    // Supplied tokens take priority over settings. Names found in neither are
                    // removed.
                    if (tokens.ContainsKey(tokenName))
                    {
                        // Replacement ignores case, so every spelling of the token is replaced at
                        // once.
                        text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, tokenName), tokens[tokenName], StringComparison.OrdinalIgnoreCase);
                    }
                    else if (SettingsDataService != null && SettingsDataService.IsConfigured)
                    {
                        // Only names missing from the supplied tokens reach this lookup, so a
                        // supplied token hides a setting with the same name.
                        Setting setting = SettingsDataService.GetSettingObject(tokenName);

                        if (setting != null)
                        {
                            // The pattern is built from the setting's own Name, not the matched
                            // spelling. Because replacement ignores case, the placeholder is still
                            // replaced when the two differ only in case.
                            if (setting.Type == SettingType.UserConnectionString)
                            {
                                // Connection-string settings are resolved through
                                // SecureSqlConnectionString, and encrypted settings through
                                // GetEncryptedString.
                                text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), new SecureSqlConnectionString(this.SecurityService, setting.Value).GetConnectionString(), StringComparison.OrdinalIgnoreCase);
                            }
                            else if (setting.Type == SettingType.UserEncrypted || setting.Type == SettingType.InternalEncrypted)
                            {
                                text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), this.SecurityService.GetEncryptedString(setting.Value), StringComparison.OrdinalIgnoreCase);
                            }
                            else
                            {
                                text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), setting.Value, StringComparison.OrdinalIgnoreCase);
                            }
                        }
                        else
                        {
                            // Unknown names become empty so they cannot match again on the next
                            // pass.
                            text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, tokenName), string.Empty, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    else
                    {
                        // When settings are not configured, every name not among the supplied
                        // tokens is removed and no setting lookup happens.
                        text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, tokenName), string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return text;
        }

        /// <summary>
        /// A single pass: supplied tokens first, then every setting. Values are HTML-encoded and
        /// nulls become empty. Unknown placeholders stay in place, and values are not expanded
        /// again.
        /// </summary>
        public string HtmlEncodeExpand(string value, IEnumerable<Token> tokens)
        {
            // Unlike Expand, a null value comes back as an empty string rather than null.
            string text = value ?? String.Empty;

            // A null token list is allowed and skips straight to the settings.
            if (tokens != null)
            {
                foreach (Token token in tokens)
                {
                    // Tokens are replaced in list order, so a later token with the same key finds
                    // nothing to replace and the first one wins. For example, a value of "a<b" is
                    // inserted as "a&lt;b".
                    text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, token.Key), token.Value != null ? System.Web.HttpUtility.HtmlEncode(token.Value) : string.Empty, StringComparison.OrdinalIgnoreCase);
                }
            }

            if (SettingsDataService != null && SettingsDataService.IsConfigured)
            {
                // Every setting is resolved and replaced whether or not its placeholder appears in
                // the text, so each connection-string and encrypted setting goes through the
                // security service on every call.
                foreach (Setting setting in SettingsDataService.GetSettings())
                {
                    if (setting.Type == SettingType.UserConnectionString)
                    {
                        // The null check is on the stored value, so a null setting value gives an
                        // empty string without calling SecureSqlConnectionString.
                        text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), setting.Value != null ? System.Web.HttpUtility.HtmlEncode(new SecureSqlConnectionString(this.SecurityService, setting.Value).GetConnectionString()) : string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                    else if (setting.Type == SettingType.UserEncrypted || setting.Type == SettingType.InternalEncrypted)
                    {
                        text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), setting.Value != null ? System.Web.HttpUtility.HtmlEncode(this.SecurityService.GetEncryptedString(setting.Value)) : string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                    else
                    {
                        text = StringHelper.Replace(text, String.Format(System.Globalization.CultureInfo.CurrentCulture, TOKEN_EXPRESSION, setting.Name), setting.Value != null ? System.Web.HttpUtility.HtmlEncode(setting.Value) : string.Empty, StringComparison.OrdinalIgnoreCase);
                    }
                }
            }

            return text;
        }

        public List<Token> GetDefaultTokenList()
        {
            // Uses the zone fixed in the constructor, which is UTC when no time zone setting
            // exists.
            return GetDefaultTokenList(TimeZoneManager);
        }

        /// <summary>
        /// Date and time tokens use the current time in the given zone. NEWGUID is in braces format
        /// and new on every call.
        /// </summary>
        public static List<Token> GetDefaultTokenList(TimeZoneManager timezoneManager)
        {
            // Padding keeps widths fixed: day 7 becomes "07" and the year is padded to four
            // digits. The time formats use the 24-hour clock, so 3 pm gives HOUR "15". Keys are
            // upper case except MinOfDay and MaxOfDay, which the IEnumerable overload of Expand
            // still matches in any case because it compares names ignoring case.
            return new List<Token>()
			{
				new Token() { Key = "DAY", Value = timezoneManager.Now.Day.ToString("D2") },
				new Token() { Key = "MONTH", Value = timezoneManager.Now.Month.ToString("D2") },
				new Token() { Key = "YEAR", Value = timezoneManager.Now.Year.ToString("D4") },
				new Token() { Key = "FILEDATE", Value = timezoneManager.Now.ToString("yyyyMMdd") },
				new Token() { Key = "DATE", Value = timezoneManager.Now.ToString("yyyy-MM-dd") },
				new Token() { Key = "FILETIME", Value = timezoneManager.Now.ToString("HHmmss") },
				new Token() { Key = "TIME", Value = timezoneManager.Now.ToString("HH:mm:ss") },
				new Token() { Key = "HOUR", Value = timezoneManager.Now.ToString("HH") },
				new Token() { Key = "MIN", Value = timezoneManager.Now.ToString("mm") },
				new Token() { Key = "SEC", Value = timezoneManager.Now.ToString("ss") },
				new Token() { Key = "MACHINE", Value = Environment.MachineName },
				new Token() { Key = "USERNAME", Value = Environment.UserName },
				new Token() { Key = "DOMAIN", Value = Environment.UserDomainName },
                new Token() { Key = "APPPATH", Value = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) },
				new Token() { Key = "PERSONAL", Value = Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
				new Token() { Key = "LOCALAPPLICATIONDATA", Value = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) },
				new Token() { Key = "APPLICATIONDATA", Value = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) },
				new Token() { Key = "COMMONAPPLICATIONDATA", Value = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) },
				new Token() { Key = "PROGRAMFILES", Value = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) },
				new Token() { Key = "PROGRAMFILESX86", Value = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) },
				new Token() { Key = "SYSTEM", Value = Environment.GetFolderPath(Environment.SpecialFolder.System) },
				new Token() { Key = "SYSTEMX86", Value = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86) },
				new Token() { Key = "WINDOWS", Value = Environment.GetFolderPath(Environment.SpecialFolder.Windows) },
				new Token() { Key = "TEMP", Value = Path.GetTempPath() },
				new Token() { Key = "OUVVITEMP", Value = OuvviPath.GetTempPath() },
				new Token() { Key = "NEWGUID", Value = Guid.NewGuid().ToString("B") },
				new Token() { Key = "MinOfDay", Value = "00:00:00" },
				new Token() { Key = "MaxOfDay", Value = "23:59:59" },
			};
        }

        /// <summary>
        /// Only the fixed day-boundary tokens, with no clock or environment values.
        /// </summary>
        public static List<Token> GetDefaultTriggerTokenList()
        {
            // Holds the same two fixed entries that end GetDefaultTokenList, so both lists resolve
            // MinOfDay and MaxOfDay to the same values.
            return new List<Token>()
            {
                new Token() { Key = "MinOfDay", Value = "00:00:00" },
                new Token() { Key = "MaxOfDay", Value = "23:59:59" },
            };
        }
    }
}
