/*
 * A process-wide singleton that hands out fixed product identifiers and file paths built from
 * ProductInfo directories. It also lazily creates one ApplicationSettings2 object for mail
 * settings. Callers reach it through Current(). The public constructor can still create separate
 * instances, and each of those keeps its own settings cache.
 */
using System;
using System.IO;
using Belverel.DataSync;

// ReSharper disable once CheckNamespace
public sealed class AppEnvironment
{
    private ApplicationSettings2 _settings;
    /// <summary>
    /// Created eagerly during type initialisation, so Current() never returns null.
    /// </summary>
    private static readonly AppEnvironment _instance = new AppEnvironment();

    

    public AppEnvironment()
    {
    }

    public static AppEnvironment Current()
    {
        return _instance;
    }

    public Guid GetProductId()
    {
        return new Guid("0E028A44-D481-4153-8DC2-D7B39FF6A0EA");
    }

    public string GetProductCode()
    {
        return "dssln";
    }

    public string GetUserSettingsPath()
    {
        string data = ProductInfo.UserApplicationDirectory;
        return Path.Combine(data, "RecentFileList.xml");
    }

    public string GetLicenseFilePath()
    {
        string data = ProductInfo.CommonApplicationDirectory;
        return Path.Combine(data, "Silverlight Live\\datasync.run.live.xap");
    }

    public string GetCommonDataFilePath()
    {
        // Resolves to the same path as LicenseManager.GetLicenseFilePath, which is the small file
        // that holds only the license key.
        return Path.Combine(ProductInfo.CommonApplicationDirectory, ProductInfo.LICENSE_FILENAME);
    }
    
    public string GetAssemblyDirectory()
    {
        return Path.GetDirectoryName(GetType().Assembly.Location);
    }

    public ApplicationSettings2 GetMailSettings()
    {
        // The first call creates the settings object. Later calls on the same instance return that
        // same object, so changes made through it are seen by every caller of Current().
        if (_settings == null)
        {
            _settings = new ApplicationSettings2();
        }
        
        return _settings;
    }
}
