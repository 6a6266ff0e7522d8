using System;
using System.IO;

namespace Belverel.DataSync.Studio.Classes
{
    /// <summary>
    /// Reads text files embedded in the Studio assembly under the Resources namespace.
    /// </summary>
    internal class ResourceHelper
    {
        public static string GetResourceFile(string file)
        {
            try
            {
                // The file name is appended to the namespace prefix, so a name such as "Help.txt"
                // is looked up as "Belverel.DataSync.Studio.Resources.Help.txt".
                using (Stream stream = typeof (AssemblyResolver).Assembly.GetManifestResourceStream(string.Format("Belverel.DataSync.Studio.Resources.{0}", file)))
                {
                    // A missing resource yields null rather than an exception.
                    if (stream == null)
                        return null;

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (SystemException)
            {
            }

            // Null is returned both for a missing resource and for a read failure.
            return null;
        }
    }
}
