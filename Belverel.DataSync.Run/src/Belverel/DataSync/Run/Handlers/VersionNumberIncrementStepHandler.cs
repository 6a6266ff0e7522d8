/*
 * Adds configured offsets to a version held in a named solution setting and writes the result back
 * as three parts. It also registers the new value with the context tokeniser under the setting
 * name and logs it.
 */
namespace Belverel.DataSync.Run.Handlers
{
    using Interfaces;
    using Models;
    using System;
    using System.Linq;

    public class VersionNumberIncrementStepHandler : Handler
    {
        [HandlerProperty]
        public string SettingName { get; set; }

        /// <summary>
        /// Each offset is read with int.TryParse; text that is not an integer leaves that part
        /// unchanged, and a negative number subtracts.
        /// </summary>
        [HandlerProperty]
        public string Major { get; set; } = "0";

        [HandlerProperty]
        public string Minor { get; set; } = "0";

        [HandlerProperty]
        public string Build { get; set; } = "0";

        public VersionNumberIncrementStepHandler()
        {
        }

        public override StepHandlerControl GetConfigurationUI()
        {
            return new VersionNumberIncrementControl(this);
        }

        public override StepExecuteResult Execute()
        {
            // Names are compared with case-sensitive ordinal equality, so a setting whose name
            // differs only in case is reported as missing.
            var setting = ExecutionContext.Solution.Settings.FirstOrDefault(p => string.Equals(p.Name, SettingName));
            if (setting == null)
            {
                return StepExecuteResult.ErrorResult("Version Number Increment", "Setting " + SettingName + " does not exist.", null);
            }

            // The Version constructor throws if the stored value does not have two to four numeric
            // parts.
            var version = new Version(setting.Value);
            var major = version.Major;
            var minor = version.Minor;
            // A two-part value gives Build -1, which counts as 0.
            var build = version.Build < 0 ? 0 : version.Build; 

            if (int.TryParse(Major, out int m ) ){
                major = major + m;
            }

            if(int.TryParse(Minor, out int d) ) {
                minor = minor + d;
            }

            if (int.TryParse(Build, out int b))
            {
                build = build + b;
            }

            setting.Value = new Version(major, minor, build).ToString(3);
            ExecutionContext.Tokeniser.AddToken(this.SettingName, setting.Value);
            ExecutionContext.LogEvent(LogSeverity.Information, "Version Number Increment", "Successfully incremented Version to: ", setting.Value);
            return StepExecuteResult.Success;
        }
    }
}
