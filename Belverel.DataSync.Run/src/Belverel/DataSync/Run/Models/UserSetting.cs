/*
 * Plain holder for one named setting, its type and its value as a string.
 */
namespace Belverel.DataSync.Run.Models
{
    public class UserSetting
    {
        public UserSetting()
        {
        }

        public string Name { get; set; }

        public UserSettingType Type { get; set; }

        public string Value { get; set; }
    }
}
