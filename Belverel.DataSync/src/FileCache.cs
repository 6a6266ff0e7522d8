/*
 * Static helpers for files under the product's cache folders: a random temporary name in
 * CachePath, plus existence checks, reads and overwriting saves of named files in SchemaCachePath.
 * UrlToFilePath turns a URL into a name built only from ASCII letters, digits, hyphens and
 * underscores, suitable for those saves.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Belverel.DataSync
{
    public static class FileCache
    {
        public static string GetTempFileName()
        {
            // The name is the hexadecimal form of a fresh GUID's 32-bit hash code, at most eight
            // digits, followed by .tmp. The file itself is not created.
            return Path.Combine(ProductInfo.CachePath, Guid.NewGuid().GetHashCode().ToString("X") + ".tmp");
        }

        public static bool Exists(string fileName)
        {
            return File.Exists(Path.Combine(ProductInfo.SchemaCachePath, fileName));
        }

        public static FileStream Open(string fileName)
        {
            return new FileStream(Path.Combine(ProductInfo.SchemaCachePath, fileName), FileMode.Open, FileAccess.Read);
        }

        public static void Save(string fileName, string data)
        {
            File.WriteAllText(Path.Combine(ProductInfo.SchemaCachePath, fileName), data);
        }

        public static void Save(string fileName, IEnumerable<string> lines)
        {
            File.WriteAllLines(Path.Combine(ProductInfo.SchemaCachePath, fileName), lines);
        }

        public static void Save(string fileName, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(ProductInfo.SchemaCachePath, fileName), data);
        }

        /// <summary>
        /// Replaces any existing file and disposes the passed stream after copying, so the caller
        /// gives up ownership of that stream.
        /// </summary>
        public static void Save(string fileName, Stream stream)
        {
            using (var fs = new FileStream(Path.Combine(ProductInfo.SchemaCachePath, fileName), FileMode.Create))
            {
                stream.CopyTo(fs);
                stream.Dispose();
            }
        }

        public static string UrlToFilePath(string value)
        {
            string validFSChars = "-ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_01234567890";

            if (value.StartsWith("http://"))
            {
                return UrlToFilePath(value.Substring(5));
            }
            if (value.StartsWith("https://"))
            {
                return UrlToFilePath(value.Substring(4));
            }

            string file_name = string.Empty;

            foreach (char cs in value)
            {
                if (validFSChars.IndexOf(cs.ToString(), StringComparison.OrdinalIgnoreCase) != -1)
                {
                    file_name += cs.ToString();
                }
                else
                {
                    file_name += "_";
                }
            }

            while (file_name.StartsWith("_"))
            {
                file_name = file_name.Substring(1);
            }

            while (file_name.EndsWith("_"))
            {
                file_name = file_name.Substring(0, file_name.Length - 1);
            }

            return file_name;
        }
    }
}
