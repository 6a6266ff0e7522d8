/*
 * Provider kinds; SharePoint is the only member.
 */
namespace Belverel.DataSync.Providers.FileTable.Models
{
    public enum ProviderType
    {
        SharePoint
    }
}
