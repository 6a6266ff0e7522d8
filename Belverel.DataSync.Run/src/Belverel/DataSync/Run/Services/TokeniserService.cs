/*
 * Substitutes named values into text. A marker #{name}# is replaced by the value stored under
 * name, names are matched ignoring case, and markers with no stored value are dropped. Expand
 * rescans the whole string after each change, so values may themselves contain markers.
 * GetDefaultTokeniser builds an instance prefilled with date, machine, user, folder and solution
 * tokens, then adds the given user settings, turning encrypted ones back into plain text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Interfaces;

namespace Belverel.DataSync.Run.Services
{
    public class TokeniserService : ITokeniser
    {
        /// <summary>
        /// Case-insensitive, so #{user}# and #{User}# look up the same entry.
        /// </summary>
        public IDictionary<string, string> Tokens { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public TokeniserService() { }

        public void AddToken(string name, string value)
        {
            // Overwrites any value already stored under name.
            Tokens[name] = value;
        }

        public string GetToken(string name)
        {
            if (Tokens.TryGetValue(name, out var value))
            {
                return value;
            }
            // A missing name gives null rather than throwing.
            return null;
        }

        public string Expand(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // The loop runs again on the result, so a token value that itself contains "#{...}#"
            // is expanded too. Each expanded name is kept with the length of the text after its
            // value, which expanding inside the value does not change; a token met again inside
            // its own value is removed like an unknown one, so a value naming itself ends.
            var expanded = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            while (GetNextPosition(input, out var start, out var length))
            {
                // For "a#{User}#b" the opening is at 1 and the closing "}#" is at 7, so length is
                // 6 and the name is User. The marker ends at start + 2 + length = 9, leaving "b"
                // after it.
                var token = input.Substring(start + 2, length - 2);

                // Example: with A set to "x#{A}#", input "#{A}#" becomes "x#{A}#" and 0 is
                // recorded for A. The inner marker starts at 1, which is before 6 - 0, so it is
                // dropped and the result is "x".
                if (Tokens.TryGetValue(token, out var value) && !(expanded.TryGetValue(token, out var after) && start < input.Length - after))
                {
                    expanded[token] = input.Length - (start + 2 + length);
                    input = input.Substring(0, start) + value + input.Substring(start + 2 + length);
                }
                else
                {
                    // Unknown names, the empty name from "#{}#", and guarded self-references are
                    // removed together with their markers.
                    input = input.Substring(0, start) + input.Substring(start + 2 + length);
                }
            }

            return input;
        }

        private bool GetNextPosition(string input, out int start, out int length)
        {  
            if (input != null)
            {
                start = input.IndexOf("#{");
                if (start > -1)
                {
                    // The first "}#" at or after the opening is taken, so markers do not nest. An
                    // opening with no closing after it ends the loop and stays in the text.
                    var end = input.IndexOf("}#", start);
                    if (end > 0)
                    {
                        length = (end - start);
                        return true;
                    }
                }
            }

            start = 0;
            length = 0;
            return false;
        }

        /// <summary>
        /// Gets the default Tokeniser.
        /// </summary>
        /// <param name="solution"></param>
        /// <param name="settings"></param>
        /// <param name="securityService"></param>
        /// <returns>ITokeniser</returns>
        public static TokeniserService GetDefaultTokeniser(
            Solution solution,
            IList<UserSetting> settings,
            IDataSourceSecurityService securityService)
        {
            if (solution == null) { throw new ArgumentNullException(nameof(solution)); }
            if (settings == null) { throw new ArgumentNullException(nameof(settings)); }
            if (securityService == null ) { throw new ArgumentNullException(nameof(securityService)); }

            var tokeniser = new TokeniserService();
            // Date and time values are fixed when the tokeniser is built, not when Expand runs,
            // and the Guid token likewise holds one value per tokeniser.
            tokeniser.Tokens.Add("Date_Day", DateTime.Now.Day.ToString("00"));
            tokeniser.Tokens.Add("Date_Month", DateTime.Now.Month.ToString("00"));
            tokeniser.Tokens.Add("Date_Year", DateTime.Now.Year.ToString("0000"));
            tokeniser.Tokens.Add("Date_Default", DateTime.Now.ToString("dd/MM/yyyy"));
            tokeniser.Tokens.Add("Date_Time", DateTime.Now.ToString("HH:mm:ss"));
            tokeniser.Tokens.Add("DateTime_Default", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
            tokeniser.Tokens.Add("DateTime_ISO", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            tokeniser.Tokens.Add("DateTime_File", DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));
            tokeniser.Tokens.Add("DateTime_RFC1123", DateTime.Now.ToString("R"));
            tokeniser.Tokens.Add("DateTime_SortableDateTimePattern", DateTime.Now.ToString("s"));
            tokeniser.Tokens.Add("Machine", Environment.MachineName);
            tokeniser.Tokens.Add("User", Environment.UserName);
            tokeniser.Tokens.Add("UserDomain", Environment.UserDomainName);
            tokeniser.Tokens.Add("ApplicationPath", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            tokeniser.Tokens.Add("SpecialFolder.Personal", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            tokeniser.Tokens.Add("SpecialFolder.LocalApplicationData", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            tokeniser.Tokens.Add("SpecialFolder.CommonApplicationData", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            tokeniser.Tokens.Add("SpecialFolder.CommonProgramFiles", Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles));
            tokeniser.Tokens.Add("SpecialFolder.ProgramFiles", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
            tokeniser.Tokens.Add("SpecialFolder.ProgramFilesX86", Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86));
            tokeniser.Tokens.Add("SpecialFolder.System", Environment.GetFolderPath(Environment.SpecialFolder.System));
            tokeniser.Tokens.Add("SpecialFolder.SystemX86", Environment.GetFolderPath(Environment.SpecialFolder.SystemX86));
            tokeniser.Tokens.Add("SpecialFolder.Windows", Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            tokeniser.Tokens.Add("SpecialFolder.Temp", Path.GetTempPath());
            tokeniser.Tokens.Add("Guid", Guid.NewGuid().ToString("N"));
            // Solution tokens and the settings below are written through the indexer, so a user
            // setting whose name matches a built-in token, ignoring case, replaces it.
            tokeniser.Tokens["SolutionName"] = solution.SolutionName;
            tokeniser.Tokens["SolutionPath"] = solution.SolutionPath;
            tokeniser.Tokens["SolutionDataPath"] = solution.SolutionDataPath;
            tokeniser.Tokens["SMTPUsername"] = solution.SMTPUsername;

            foreach (var setting in settings)
            {
                if (setting.Type == UserSettingType.UserEncrypted)
                {
                    // Encrypted settings are stored in the token table as plain text.
                    tokeniser.Tokens[setting.Name] = securityService.DecyptValue(setting.Value);
                }
                else if (setting.Type == UserSettingType.UserConnectionString)
                {
                    // The value goes through Setup, which encrypts Password and User ID, and then
                    // through GetConnectionString, which decrypts them. It comes out in
                    // DbConnectionStringBuilder's formatting.
                    tokeniser.Tokens[setting.Name] = new SecureSqlConnectionString(securityService, setting.Value).GetConnectionString();
                }
                else
                {
                    tokeniser.Tokens[setting.Name] = setting.Value;
                }
            }

            return tokeniser;
        }
        
    }

}
