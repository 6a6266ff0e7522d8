/*
 * Builds the path of a fixed Belverel/Ouvvi/Temp folder under the machine-wide application data
 * folder and tries to create it. If access is denied, the path is still returned even though the
 * folder may not exist. Other I/O errors propagate.
 */
using System;
using System.IO;

namespace Belverel.Console.Library
{
    public static class OuvviPath
    {
        public static string GetTempPath()
        {
            var cacheFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Belverel", "Ouvvi", "Temp");

            try
            {
                if (!Directory.Exists(cacheFolder))
                    Directory.CreateDirectory(cacheFolder);
            }
            catch (UnauthorizedAccessException)
            {
            }
            
            return cacheFolder;
        }
    }
}
