/*
 * Exposes the assembly version and a cache folder path. VersionString returns all four version
 * parts, and VersionStringShort drops the fourth. CachePath prefers the DATASYNCCACHEPATH
 * environment variable, falls back to Utility.GetTempPath, and creates the folder on any read
 * where it is missing.
 */
using System;
using System.Globalization;
using System.IO;
using Belverel.DataSync;

namespace Belverel.Console.Library
{
    public static class ProductInfo
    {
        public static string VersionString => typeof(ProductInfo).Assembly.GetName().Version.ToString(4);

        public static string VersionStringShort => typeof(ProductInfo).Assembly.GetName().Version.ToString(3);

        public static string CachePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("DATASYNCCACHEPATH");

                if (string.IsNullOrEmpty(path))
                    path = Utility.GetTempPath();

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        public static DateTime RELEASE_DAY = DateTime.ParseExact("2026-03-10", "yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
}
