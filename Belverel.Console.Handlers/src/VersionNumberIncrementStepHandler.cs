/*
 * Adds designer-entered amounts to the major, minor and build parts of a version string kept in a
 * named setting, then writes the three-part result back. Execute reads the setting, adds each
 * parsed amount to its part, rebuilds the version and logs the new value.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class VersionNumberIncrementStepData
    {
        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Setting to Increment", RequiredField = true)]
        public string SettingName { get; set; }

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Increment Major", RequiredField = true)]
        public string Major { get; set; } = "0";

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Increment Minor", RequiredField = true)]
        public string Minor { get; set; } = "0";

        [DesignerAttribute(ControlType = DesignerControlType.TextBox, Description = "Increment Build", RequiredField = true)]
        public string Build { get; set; } = "0";
    }

    [DesignerAttribute(DisplayName = "Version Number Increment", Description = "Increments a Version Number String.")]
    public class VersionNumberIncrementStepHandler : StepHandler<VersionNumberIncrementStepData>
    {
        public override StepExecuteResult Execute(VersionNumberIncrementStepData data)
        {
            var setting = Settings.GetSetting<string>(data.SettingName);

            // A missing setting returns an error result before anything is changed.
            if(setting == null)
            {
                return StepExecuteResult.ErrorResult($"User Setting {data.SettingName} not found.", null);
            }

            // The constructor throws on a string that doesn't parse as a version; that case has no
            // error result.
            var currentSetting = new System.Version(setting);

            int major = currentSetting.Major;
            // Text that isn't an integer leaves its part unchanged, and a negative amount lowers
            // it. Example: "1.2.3" with Major "0", Minor "1", Build "x" gives 1.3.3.
            if (int.TryParse(data.Major, out var majorIncrement))
            {
                major += majorIncrement;
            }

            int minor = currentSetting.Minor;
            if (int.TryParse(data.Minor, out var minorIncrement))
            {
                minor += minorIncrement;
            }

            int build = currentSetting.Build < 0 ? 0 : currentSetting.Build;
            if (int.TryParse(data.Build, out var buildIncrement))
            {
                build += buildIncrement;
            }

            // Throws if any part is negative. A two-part setting's missing build counts as 0.
            var newValue = new System.Version(major, minor, build);

            setting = newValue.ToString(3);

            Settings.SetSetting(data.SettingName, setting);

            this.LogInformationMessage("VersionNumberIncrementStepHandler", "Version Number", setting);
            return StepExecuteResult.Success;
        }
    }
}
