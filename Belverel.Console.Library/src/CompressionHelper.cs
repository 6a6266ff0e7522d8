/*
 * Compresses and decompresses byte arrays in the GZip format using in-memory streams.
 */
#region

using System;
using System.IO;
using System.IO.Compression;

#endregion

namespace Belverel.Console.Library
{
    public class CompressionHelper
    {
        public static byte[] Compress(byte[] data)
        {
            using (var outputStream = new MemoryStream())
            {
                var zipStream = new GZipStream(outputStream, CompressionMode.Compress);
                zipStream.Write(data, 0, data.Length);
                // Closing the GZip stream writes its final block and footer; ToArray still works
                // on the MemoryStream that this also closes.
                zipStream.Close();
                return outputStream.ToArray();
            }
        }

        public static byte[] DeCompress(byte[] data)
        {
            int bytesRead;
            using (var tmp = new MemoryStream())
            {
                // Copies the input into a fresh stream and rewinds it so the GZip reader starts at
                // the first byte.
                tmp.Write(data, 0, data.Length);
                tmp.Flush();
                tmp.Seek(0, SeekOrigin.Begin);

                var zipStream = new GZipStream(tmp, CompressionMode.Decompress);

                using (var outputStream = new MemoryStream())
                {
                    var buffer = new byte[4096];

                    // Reads 4096-byte chunks until Read returns zero; input that is not GZip data
                    // makes Read throw InvalidDataException.
                    while ((bytesRead = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                        outputStream.Write(buffer, 0, bytesRead);

                    return outputStream.ToArray();
                }
            }
        }
    }
}
