/*
 * Contract for checking, reading, installing, refreshing and removing a license, and for getting a
 * client ID from a license key.
 */
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Library.Interfaces
{
    public interface ILicenseService
    {
        bool LicenseRefreshRequired();
        bool IsLicenseActivated();
        License GetLicense();
        string GetClientID(string licenseKey);
        bool InstallLicense(string licenseKey);
        bool RefreshLicense(string licenseKey);
        bool RemoveLicense();
    }
}
