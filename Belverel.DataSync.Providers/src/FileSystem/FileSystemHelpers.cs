using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belverel.DataSync.Providers.FileSystem
{
    /// <summary>
    /// Lists the sub folders and files of one folder; the recursive flag walks the whole tree.
    /// </summary>
    internal static class FolderSearch
    {
        public static IEnumerable<DirectoryInfo> GetDirectories(string path, string pattern, bool recursive)
        {
            return new DirectoryInfo(path).EnumerateDirectories(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }

        public static IEnumerable<FileInfo> GetFiles(string path, string pattern, bool recursive)
        {
            return new DirectoryInfo(path).EnumerateFiles(pattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        }
    }

    /// <summary>
    /// Hex string of a file's hash.
    /// </summary>
    internal static class FileHash
    {
        public static string HashValue(HashAlgorithm algorithm, string fileName)
        {
            using (algorithm)
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var hash = algorithm.ComputeHash(fs);
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }

    internal static class MD5Hash
    {
        public static string HashValue(string fileName) => FileHash.HashValue(MD5.Create(), fileName);
    }

    internal static class SHA1Hash
    {
        public static string HashValue(string fileName) => FileHash.HashValue(SHA1.Create(), fileName);
    }

    internal static class SHA256Hash
    {
        public static string HashValue(string fileName) => FileHash.HashValue(SHA256.Create(), fileName);
    }

    /// <summary>
    /// CRC-32 (IEEE 802.3 polynomial) of a file's bytes.
    /// </summary>
    internal static class Crc32Hash
    {
        private static readonly uint[] Table = CreateTable();

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var c = i;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        public static uint CrcFile(string fileName)
        {
            var crc = 0xFFFFFFFFu;
            var buffer = new byte[81920];
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                int read;
                while ((read = fs.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (var i = 0; i < read; i++)
                    {
                        crc = Table[(crc ^ buffer[i]) & 0xFF] ^ (crc >> 8);
                    }
                }
            }
            return crc ^ 0xFFFFFFFFu;
        }
    }
}
