/*
 * Wraps LicenseManager for loading, activating and storing a license. The loaded license is cached
 * for one hour under a key built from the calling assembly's name, and a lock serialises the
 * lookups. When no license loads, the factory caches a ReminderRule placeholder with a prompt as
 * its licensee, so the factory never yields null. The class also derives a short machine
 * fingerprint from a SHA-1 hash.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Belverel.DataSync;

internal sealed class LicenseCache
{
    private readonly LicenseManager _licenseManager = new LicenseManager();

    private static object _lockLicenseRecord = new Object();

    public static LicenseInfo GetLicense()
    {
        lock (_lockLicenseRecord)
        {
            var key = GetCacheKey();
            var factory = new Func<LicenseInfo>(() =>
            {
                var inst = new LicenseCache();
                var record = inst.GetLicense(false);

                if (record == null)
                {
                    record = new ReminderRule(DateTime.MinValue);
                    record.SetLicensee("Looking for personal use license?");
                }

                return record;
            });

            return Cache.GetCacheItem(key, factory, DateTime.Now.AddHours(1));
        }
    }

    public static void ExpireLicenseCache()
    {
        Cache.ExpireCacheItem(GetCacheKey());
    }

    public static string GetCacheKey()
    {
        // Frame 1 is the method that called GetCacheKey, so the key depends on which assembly's
        // code asked for it.
        var callingAssembly = new StackTrace().GetFrame(1).GetMethod().Module.Assembly.GetName().Name;
        return "License_" + callingAssembly + "_";
    }

    public string ReadLicenseFile()
    {
        if (File.Exists(_licenseManager.GetLicensePath()))
        {
            return File.ReadAllText(_licenseManager.GetLicensePath());
        }

        return null;
    }

    public LicenseInfo GetLicense(bool force)
    {
        return _licenseManager.LoadLicense(force);
    }

    public bool ActivateLicense(string activationKey, bool force)
    {
        Cache.ExpireCacheItem("License_");
        return _licenseManager.TryRefreshLicense(activationKey, force);
    }

    public bool StoreLicense(string activationKey, bool force)
    {
        Cache.ExpireCacheItem("License_");
        return _licenseManager.TryInstallLicense(activationKey, force);
    }

    public string GetLicensePath()
    {
        return _licenseManager.GetLicenseKey();
    }

    public string GetLicenseKey()
    {
        return _licenseManager.ReadStoredKey();
    }

    /// <summary>
    /// Hashes "AUX-MACHINE" (both parts trimmed and uppercased) with SHA-1 and uses only the last 8
    /// of the 20 bytes, at indexes 12 to 19. A colon goes before indexes 14, 16 and 18, giving four
    /// groups of two bytes. Bytes are written as unpadded hex, so 0x0A gives "A" and a group can be
    /// 2 to 4 characters long. A null aux throws.
    /// </summary>
    public static string ComputeMachineHash(string aux)
    {
        int i;
        string machineRef = string.Empty;

        string hash = string.Format("{0}-{1}", aux.ToUpperInvariant().Trim(), Environment.MachineName.ToUpperInvariant().Trim());

        using (SHA1 sha1 = SHA1.Create())
        {
            var hashBytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(hash));

            for (i = hashBytes.Length - 8; i < hashBytes.Length; i++)
            {
                if (i != hashBytes.Length -8 && (i % 2) == 0)
                {
                    machineRef += ":";
                }

                machineRef += hashBytes[i].ToString("X");
            }
        }

        return machineRef;
    }
}
