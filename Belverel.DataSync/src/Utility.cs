using System;
using System.IO;
using System.Linq;

namespace Belverel.DataSync
{
    /// <summary>
    /// Path and string helpers shared by the providers.
    /// </summary>
    public static class Utility
    {
        public static string StripEndSlash(this string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.TrimEnd('/', '\\');
        }

        public static string StripStartSlash(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.TrimStart('/', '\\');
        }

        public static string EnsureWebPath(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace('\\', '/');
        }

        public static string CombineWebPath(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1)) return path2;
            if (string.IsNullOrEmpty(path2)) return path1;
            return StripEndSlash(path1) + "/" + StripStartSlash(EnsureWebPath(path2));
        }

        public static string EscapeUriString(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        public static string CombineString(string separator, params string[] values)
        {
            return string.Join(separator ?? " ", values.Where(v => !string.IsNullOrEmpty(v)));
        }

        public static string GetCleanServerPath(string url)
        {
            return StripEndSlash(url?.Trim());
        }

        public static string GetTempPath()
        {
            var path = Path.Combine(Path.GetTempPath(), "Belverel.DataSync");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string GetTempFileName()
        {
            return Path.Combine(GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp");
        }

        /// <summary>
        /// Returns the name the column has in the data source on the given side, or the name itself when it is not mapped.
        /// </summary>
        public static string GetMappedSourceColumn(DataSchema map, DataSchemaSide side, string name)
        {
            if (map == null) return name;
            return new DataSchemaMapping(map, side).MapColumnToDestination(map.GetDataSchemaItem(name)) ?? name;
        }
    
        /// <summary>The file cache helpers, reachable as Utility.FileCache too.</summary>
        public static class FileCache
        {
            public static string UrlToFilePath(string value) => Belverel.DataSync.FileCache.UrlToFilePath(value);
        }
    }
}
