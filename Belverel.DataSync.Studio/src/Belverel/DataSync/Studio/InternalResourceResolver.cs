/*
 * Reads resources embedded in this assembly, prefixing each requested name with
 * "Belverel.DataSync.Studio.". The resource can come back as a stream, bytes, a string or a list
 * of lines.
 */
using System.IO;
using System.Reflection;

namespace Belverel.DataSync.Studio
{
    internal class InternalResourceResolver
    {
        /// <summary>
        /// Every lookup prefixes the file with "Belverel.DataSync.Studio.", e.g. "X.resource"
        /// becomes "Belverel.DataSync.Studio.X.resource". A missing resource or an error gives null.
        /// </summary>
        public static Stream GetResource(string file)
        {
            try
            {
                return typeof(InternalResourceResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.{0}", file));
            }
            catch (System.SystemException)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null when the resource is missing or a SystemException occurs. The stream is
        /// disposed after the bytes are read.
        /// </summary>
        public static byte[] GetResourceBytes(string file)
        {
            try
            {
                using (var stream = typeof(InternalResourceResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.{0}", file)))
                {
                    if (stream != null)
                    {
                        return Read(stream);
                    }
                }
            }
            catch (System.SystemException)
            {
            }

            return null;
        }

        /// <summary>
        /// StreamReader detects a byte-order mark and otherwise decodes as UTF-8. The result is
        /// null, not an empty string, when the resource is missing.
        /// </summary>
        public static string GetResourceAsString(string file)
        {
            try
            {
                using (var stream = typeof(InternalResourceResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.{0}", file)))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (System.SystemException)
            {
            }

            return null;
        }

        /// <summary>
        /// Never returns null. A missing resource gives an empty list, and an error partway through
        /// keeps the lines read before it.
        /// </summary>
        public static System.Collections.Generic.List<string> GetResourceFileAsLines(string file)
        {
            var results = new System.Collections.Generic.List<string>();

            try
            {
                using (var stream = typeof(InternalResourceResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.{0}", file)))
                {
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Skips only truly empty lines; lines holding just spaces or tabs
                                // are still added.
                                if(!string.IsNullOrEmpty(line))
                                    results.Add(line);
                            }
                        }
                    }
                }
            }
            catch (System.SystemException)
            {
            }

            // Unlike GetResource, which hands back an open stream the caller must dispose, the
            // other three methods dispose their stream themselves.
            return results;
        }

        private static byte[] Read(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }
    }
}
