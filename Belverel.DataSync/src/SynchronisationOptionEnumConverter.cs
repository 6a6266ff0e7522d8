/*
 * Converts between SynchronisationOption and ProjectAutomationBase.SyncModeEnum by member name.
 * Each value is turned into its name and parsed case-insensitively into the other enum, and the
 * supplied default is returned when that enum has no member of that name.
 */
using System;

namespace Belverel.DataSync
{ 
    /// <summary>
    /// Converts between SyncronisationOption and ProjectAutomationBase.SyncModeEnum
    /// </summary>
    public static class SynchronisationOptionEnumConverter
    {
        public static SynchronisationOption SynchronisationOptionFromSyncMode(ProjectAutomationBase.SyncModeEnum value, SynchronisationOption defaultValue)
        {
            return SynchronisationOptionFromString(value.ToString(), defaultValue);
        }

        public static SynchronisationOption SynchronisationOptionFromString(string value, SynchronisationOption defaultValue)
        {
            // Enum.TryParse also accepts a numeric string and succeeds even when the number
            // matches no defined member, so such input is returned as that number rather than as
            // the default.
            return !Enum.TryParse(value, true, out SynchronisationOption result) ? defaultValue : result;
        }

        public static ProjectAutomationBase.SyncModeEnum SyncModeFromSynchronisationOption(SynchronisationOption value, ProjectAutomationBase.SyncModeEnum defaultValue)
        {
            return SyncModeFromString(value.ToString(), defaultValue);
        }

        public static ProjectAutomationBase.SyncModeEnum SyncModeFromString(string value, ProjectAutomationBase.SyncModeEnum defaultValue)
        {
            return !Enum.TryParse(value, true, out ProjectAutomationBase.SyncModeEnum result) ? defaultValue : result;
        }
    }
}
