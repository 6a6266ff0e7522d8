/*
 * Three SharePoint check-in kinds: minor, major and overwrite.
 */
namespace Belverel.DataSync.Providers.FileTable.Providers.SharePoint
{
    public enum SharePointVersionCheckInType
    {
        MinorCheckIn,
        MajorCheckIn,
        OverwriteCheckIn
    }
}
