using System;
using System.IO;
using System.Reflection;

namespace Belverel.DataSync.Execute
{
    internal class InternalResourceResolver
    {
        public static byte[] GetResourceBytes(string file)
        {
            try
            {
                Assembly hostAssembly = typeof (InternalAssemblyResolver).Assembly;

                using (Stream resourceStream = hostAssembly.GetManifestResourceStream(String.Format("{0}.{1}", hostAssembly.GetName().Name, file)))
                {
                    if (resourceStream != null)
                    {
                        return Read(resourceStream);
                    }
                }
            }
            catch (SystemException)
            {
            }

            return null;
        }

        private static byte[] Read(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);

            return buffer;
        }
    }
}
